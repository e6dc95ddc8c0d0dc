/*
 * Builds the results screen once, hidden, then fills it from each RunResult passed to Show. Every
 * text line goes through Set, which hides a line whose text is null or empty, so results that
 * don't apply drop out of view. The weapon table and the achievement list are cleared and rebuilt
 * on each Show. Show resets the fade age and applies a first Tick, and later Tick calls raise the
 * opacity to full. The two buttons pass control to the run's Restart and ToHub.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Teeth
{
    // The results screen at the end of a run.
    public class ResultsView
    {
        private const float FadeTime = 0.4f;

        private readonly RunController m_Run;
        private readonly VisualElement m_Screen, m_Weapons, m_Achievements;
        private readonly Label m_Outcome, m_Phrase, m_Abandoned, m_Time, m_Souls, m_Gold, m_GreatSouls, m_Kills, m_KillList,
            m_Chests, m_Overflow, m_Archetype, m_Challenge, m_Endless, m_Record, m_Score, m_Entry, m_Vows, m_OathCap, m_EndlessOpened, m_Tip;
        private float m_Age;

        public ResultsView(VisualElement root, RunController run)
        {
            m_Run = run;
            m_Screen = HudView.Fill(root, "results");
            m_Screen.style.alignItems = Align.Center;
            // The background is nearly opaque, so the arena shows through only faintly.
            m_Screen.style.backgroundColor = Palette.WithAlpha(Palette.Outside, 0.94f);
            // The screen stays hidden until Show has filled it.
            HudView.Show(m_Screen, false);
            m_Outcome = HudView.Text(m_Screen, "outcome", 44f);
            m_Phrase = HudView.Text(m_Screen, "phrase", 22f);
            m_Phrase.style.color = Palette.Bone;
            m_Abandoned = HudView.Text(m_Screen, "abandoned", 18f);
            m_Time = HudView.Text(m_Screen, "time", 22f);
            m_Score = HudView.Text(m_Screen, "score", 22f);
            m_Souls = HudView.Text(m_Screen, "souls", 22f);
            m_Souls.style.color = Palette.Soul;
            m_Gold = HudView.Text(m_Screen, "gold", 22f);
            m_Gold.style.color = Palette.PaleGold;
            m_GreatSouls = HudView.Text(m_Screen, "great-souls", 22f);
            m_GreatSouls.style.color = Palette.GreatSoul;
            m_Kills = HudView.Text(m_Screen, "kills", 22f);
            m_KillList = HudView.Text(m_Screen, "kill-list", 16f);
            m_Chests = HudView.Text(m_Screen, "chest-items", 20f);
            m_Overflow = HudView.Text(m_Screen, "overflow", 18f);
            m_Weapons = HudView.Box(m_Screen, "weapons");
            m_Achievements = HudView.Box(m_Screen, "achievements");
            m_Archetype = HudView.Text(m_Screen, "archetype", 20f);
            m_Challenge = HudView.Text(m_Screen, "challenge", 20f);
            m_Endless = HudView.Text(m_Screen, "endless", 22f);
            m_Record = HudView.Text(m_Screen, "endless-record", 22f);
            m_Record.style.color = Palette.PaleGold;
            m_Entry = HudView.Text(m_Screen, "board-entry", 20f);
            m_Vows = HudView.Text(m_Screen, "vows-opened", 22f);
            m_OathCap = HudView.Text(m_Screen, "oath-cap", 22f);
            m_EndlessOpened = HudView.Text(m_Screen, "endless-opened", 22f);
            m_Tip = HudView.Text(m_Screen, "return-tip", 18f);
            m_Tip.style.color = Palette.Bone;
            VisualElement keys = HudView.Box(m_Screen, "keys", true);
            HudView.Button(keys, "restart", Loc.T("R — заново"), m_Run.Restart);
            HudView.Button(keys, "hub", Loc.T("Esc — в хаб"), m_Run.ToHub);
        }

        /// <summary>
        /// Each call rewrites every line, so nothing from an earlier result stays on screen.
        /// </summary>
        public void Show(RunResult result)
        {
            RunLoot loot = result.loot;
            string outcome;
            // Any outcome not listed, Abandoned included, falls to the default text; a boss kill
            // has its own wording when it is the final victory.
            switch (result.outcome)
            {
                case RunOutcome.HeartsLost: outcome = Loc.T("Герой пал"); break;
                case RunOutcome.RingClosed: outcome = Loc.T("Пасть сомкнулась"); break;
                case RunOutcome.BossKilled: outcome = result.finalVictory ? Loc.T("Бездна пройдена") : Loc.T("Босс повержен"); break;
                default: outcome = Loc.T("Забег брошен"); break;
            }
            Set(m_Outcome, outcome);
            Set(m_Phrase, Loc.T(result.phrase));
            // A null text hides the line, so the abandon notice appears only for abandoned runs.
            Set(m_Abandoned, result.abandoned ? Loc.T("Сдавшийся уносит половину душ и золота, а предметы из сундуков теряет") : null);
            Set(m_Time, Loc.F("Время: {0}", HudView.Clock(result.runTime)));
            Set(m_Score, Loc.F("Счёт: {0}", result.score));
            Set(m_Souls, Loc.F("Души: {0}", loot.souls));
            Set(m_Gold, Loc.F("Золото: {0}", loot.gold));
            // Great souls show only when at least one was earned.
            Set(m_GreatSouls, loot.greatSouls > 0 ? Loc.F("Великие души: {0}", loot.greatSouls) : null);

            int total = 0;
            // The kill counts are copied into a list so they can be sorted by count, highest
            // first, without touching the loot's dictionary. For example, {a: 3, b: 5} gives "b
            // ×5, a ×3" and a total of 8. List.Sort is not stable, so equal counts may come out in
            // any order.
            List<KeyValuePair<string, int>> kills = new List<KeyValuePair<string, int>>(loot.kills);
            kills.Sort((a, b) => b.Value.CompareTo(a.Value));
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, int> kill in kills)
            {
                total += kill.Value;
                // An id the database doesn't know is shown as the raw key.
                EnemyConfig enemy = m_Run.Db.Enemy(kill.Key);
                parts.Add(string.Format("{0} ×{1}", enemy != null ? enemy.Name : kill.Key, kill.Value));
            }
            Set(m_Kills, Loc.F("Убито врагов: {0}", total));
            // With no kills the joined text is empty, so the list line hides.
            Set(m_KillList, string.Join(", ", parts));

            // The same list is reused for the chest items.
            parts.Clear();
            foreach (LootItem item in loot.chestItems)
            {
                // A level of 1 or below shows the name alone, and higher levels add the level
                // text.
                parts.Add(item.level > 1 ? item.config.Name + " " + ItemShapeElement.LevelText(item.level) : item.config.Name);
            }
            Set(m_Chests, parts.Count > 0 ? Loc.F("Из сундуков: {0}", string.Join(", ", parts)) : null);
            Set(m_Overflow, result.overflowSold.Count > 0
                ? Loc.F("Не поместилось и продано: {0} (+{1} золота)", string.Join(", ", result.overflowSold), result.overflowGold) : null);

            // The old rows are cleared, or a second Show would add to the previous table.
            m_Weapons.Clear();
            // The table, header included, shows only when there is at least one weapon.
            HudView.Show(m_Weapons, result.weapons.Count > 0);
            if (result.weapons.Count > 0)
            {
                Row("weapons-header", Loc.T("Оружие"), Loc.T("Урон"), Loc.T("Убийства"));
                foreach (WeaponStat stat in result.weapons)
                {
                    // A level of 0 means the name alone. Damage is rounded to a whole number, so
                    // 12.6 shows as 13.
                    Row("weapon", stat.level > 0 ? stat.name + " " + ItemShapeElement.LevelText(stat.level) : stat.name,
                        Mathf.RoundToInt(stat.damage).ToString(), stat.kills.ToString());
                }
            }

            // The achievement lines from the last Show are cleared before the new ones are added.
            m_Achievements.Clear();
            foreach (AchievementConfig a in result.achievements)
            {
                HudView.Text(m_Achievements, "achievement", 20f).text = Loc.F("Достижение: {0}", Title(a, a.id));
            }

            string archetype = null;
            if (result.archetype != null)
            {
                string title = Title(result.archetype, result.archetype.id);
                // The level-up wording is used only when the level after the run is above the
                // level before it.
                archetype = result.archetypeLevelAfter > result.archetypeLevelBefore
                    ? Loc.F("{0}: +{1} опыта, новый уровень {2}!", title, result.archetypeXp, result.archetypeLevelAfter)
                    : Loc.F("{0}: +{1} опыта", title, result.archetypeXp);
            }
            Set(m_Archetype, archetype);

            string challenge = null;
            if (result.challenge != null)
            {
                // Three cases: not completed, completed for the first time, or completed again.
                challenge = !result.challengeCompleted ? Loc.F("Испытание «{0}» не пройдено", result.challenge.Name)
                    : result.challengeFirst ? Loc.F("Испытание «{0}» пройдено впервые", result.challenge.Name)
                    : Loc.F("Испытание «{0}» пройдено", result.challenge.Name);
            }
            Set(m_Challenge, challenge);
            Set(m_Endless, result.endless ? Loc.F("Бесконечный путь: боссов {0} за {1}", result.endlessBosses, HudView.Clock(result.endlessSeconds)) : null);
            // A new record is shown only for an endless run.
            Set(m_Record, result.endless && result.endlessRecord ? Loc.T("Новый рекорд!") : null);
            Set(m_Entry, result.entry != null ? Loc.F("В таблице лидеров: {0} очков, клятв {1}", result.entry.score, result.entry.oaths) : null);
            Set(m_Vows, result.firstVictory ? Loc.T("У Врат открылись обеты") : null);
            // A negative cap means no new cap was reached.
            Set(m_OathCap, result.newOathCap >= 0 ? Loc.F("Новый предел клятв: {0}", result.newOathCap) : null);
            Set(m_EndlessOpened, result.endlessOpened ? Loc.T("Открыт бесконечный путь") : null);
            Set(m_Tip, result.returnTip ? Loc.T("Вернись в хаб: там души и золото делают героя сильнее") : null);

            m_Age = 0f;
            // Tick(0) sets the opacity to its starting value of 0.3 before the screen is shown, so
            // it doesn't show for a frame at the old opacity.
            Tick(0f);
            HudView.Show(m_Screen, true);
        }

        // The screen fades in.
        public void Tick(float unscaledDt)
        {
            m_Age += unscaledDt;
            // Lerp clamps its t, so at an age of 0.2 the opacity is 0.65, and from 0.4 on it stays
            // at 1.
            m_Screen.style.opacity = Mathf.Lerp(0.3f, 1f, m_Age / FadeTime);
        }

        /// <summary>
        /// The header and the weapon rows use the same three cells and differ only by the row's
        /// name.
        /// </summary>
        private void Row(string name, string weapon, string damage, string kills)
        {
            VisualElement row = HudView.Box(m_Weapons, name, true);
            HudView.Text(row, "weapon-name", 18f).text = weapon;
            HudView.Text(row, "weapon-damage", 18f).text = damage;
            HudView.Text(row, "weapon-kills", 18f).text = kills;
        }

        // The config's asset name through Loc, else its id.
        private static string Title(Object config, string id)
        {
            // Object is UnityEngine.Object here, so name is the asset's name.
            return string.IsNullOrEmpty(config.name) ? id : Loc.T(config.name);
        }

        // A line shows only when it has text.
        private static void Set(Label label, string text)
        {
            label.text = text ?? "";
            // A null text and an empty text both hide the label.
            HudView.Show(label, !string.IsNullOrEmpty(text));
        }
    }
}

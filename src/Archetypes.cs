using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Архетипы: свой набор ячеек рюкзака, стартовое оружие, пассивки и таланты.
    /// Прогресс (опыт, открытые ячейки, раскладка) хранится по id архетипа.
    /// Все смены проходят через <see cref="Select"/>.
    /// </summary>
    public static class Archetypes
    {
        /// <summary>Опыт за обычного врага</summary>
        public const int XpNormal = 1;
        /// <summary>Опыт за элитного врага</summary>
        public const int XpElite = 5;
        /// <summary>Опыт за убитого босса</summary>
        public const int XpBoss = 50;

        static GameDatabase Db => GameDatabase.I;
        static SaveData Data => Profile.Data;

        /// <summary>Последний уровень режима</summary>
        public static int MaxLevel => LevelXp.Length;
        public static List<ArchetypeConfig> All => Db.archetypes;

        /// <summary>Наибольшее число строк среди рюкзака и раскладок архетипов</summary>
        public static int MaxRows
        {
            get
            {
                // Starts from the height of the base backpack, so the result is never less than it
                // even when every archetype layout is shorter or missing.
                int rows = Db.backpack.height;
                foreach (var a in Db.archetypes)
                    if (a.layout != null) rows = Mathf.Max(rows, a.layout.Length);
                return rows;
            }
        }

        /// <summary>Выбранный архетип (null — не выбран)</summary>
        public static ArchetypeConfig Current => Db.Archetype(Data.archetype);
        public static bool Chosen => Current != null;

        /// <summary>Прогресс режима в сэйве</summary>
        public static ArchetypeProgress Progress(ArchetypeConfig a, bool create = false)
        {
            // A null archetype has no progress, even when create is true.
            if (a == null) return null;
            var p = Data.archetypes.Find(x => x.id == a.id);
            // A progress record is added to the save only on request, so read-only queries never
            // grow the archetype list.
            if (p == null && create)
                Data.archetypes.Add(p = new ArchetypeProgress { id = a.id });
            return p;
        }

        public static bool Owned(ArchetypeConfig a) => Progress(a)?.owned ?? false;
        public static int Xp(ArchetypeConfig a) => Progress(a)?.xp ?? 0;

        /// <summary>Уровень по опыту: 1..MaxLevel</summary>
        public static int LevelOf(int xp)
        {
            int level = 1;
            for (int i = 1; i < LevelXp.Length; i++)
                if (xp >= LevelXp[i]) level = i + 1;
            return level;
        }

        public static int Level(ArchetypeConfig a) => LevelOf(Xp(a));

        /// <summary>Прогресс к следующему уровню 0..1 (на последнем — 1)</summary>
        public static float LevelProgress(int xp)
        {
            int level = LevelOf(xp);
            if (level >= MaxLevel) return 1f;
            // from and to are the thresholds around the current level; at level 2 they are 600 and
            // 2000, so 1300 XP gives 700 / 1400 = 0.5.
            int from = LevelXp[level - 1], to = LevelXp[level];
            return Mathf.Clamp01((float)(xp - from) / (to - from));
        }

        public static int XpToNext(int xp)
        {
            int level = LevelOf(xp);
            // On the last level nothing is left to earn, so the result is 0 instead of reading
            // past the end of the table.
            return level >= MaxLevel ? 0 : LevelXp[level] - xp;
        }

        public static int XpForKill(EnemyConfig e)
        {
            if (e == null) return 0;
            // Bosses are checked first, so an enemy marked both boss and elite gives boss XP.
            if (e.boss) return XpBoss;
            if (e.elite) return XpElite;
            return XpNormal;
        }

        /// <summary>Множитель опыта от узлов Пасти</summary>
        public static float XpMultiplier => 1f + Profile.TreeSum(TreeEffect.ArchetypeXp);
        /// <summary>Множитель силы пассивок выбранного архетипа от узлов Пасти</summary>
        public static float Power => 1f + Profile.TreeSum(TreeEffect.ArchetypePower);
        /// <summary>Скидка на покупку ячеек от узлов Пасти, не больше 90%</summary>
        public static float CellDiscount =>
            Mathf.Clamp(Profile.TreeSum(TreeEffect.ArchetypeCellDiscount), 0f, 0.9f);

        /// <summary>Приписать опыт выбранному архетипу с учётом <see cref="XpMultiplier"/>.
        /// xp — сколько добавлено, from — уровень до, to — уровень после</summary>
        public static (int xp, int from, int to) AddXp(int rawXp)
        {
            // Creates the progress record for the current archetype when missing; with no
            // archetype chosen it stays null and no XP is added.
            var progress = Progress(Current, true);
            if (progress == null || rawXp <= 0)
            {
                int level = progress == null ? 1 : LevelOf(progress.xp);
                return (0, level, level);
            }
            int before = LevelOf(progress.xp);
            // The multiplier is applied to the whole batch, and the result is rounded to the
            // nearest whole point; with a multiplier of 1.25, 3 raw XP gives 4.
            int gained = Mathf.RoundToInt(rawXp * XpMultiplier);
            progress.xp += gained;
            return (gained, before, LevelOf(progress.xp));
        }

        /// <summary>Выучен ли талант архетипа</summary>
        public static bool HasTalent(ArchetypeConfig a, ArchetypeTalentDef t) =>
            t != null && (Progress(a)?.talents?.Contains(t.id) ?? false);

        /// <summary>Выученный талант выбранного архетипа с таким эффектом (null, если таланта нет)</summary>
        public static ArchetypeTalentDef Talent(ArchetypeTalent effect)
        {
            var a = Current;
            if (a == null || effect == ArchetypeTalent.None || a.talents == null)
                return null;
            foreach (var t in a.talents)
                if (t.effect == effect && HasTalent(a, t))
                    return t;
            return null;
        }

        public static bool Has(ArchetypeTalent effect) => Talent(effect) != null;

        /// <summary>Почему талант сейчас нельзя купить (null — можно)</summary>
        public static string TalentBlock(ArchetypeConfig a, ArchetypeTalentDef t)
        {
            // The checks run in this order so the first reason shown to the player is the most
            // basic one: already learned, not designed yet, archetype locked, level too low, then
            // not enough souls.
            if (HasTalent(a, t)) return Loc.T("Изучен");
            if (t.Soon) return Loc.T("Этот талант ещё не придуман");
            if (!Owned(a) && !UnlockedByAchievement(a))
                return Loc.T("Сначала откройте архетип");
            if (Level(a) < t.Level)
                return Loc.F("Откроется на {0}-м уровне архетипа", t.Level);
            if (Data.souls < t.cost)
                return Loc.T("Не хватает душ");
            return null;
        }

        /// <summary>Купить талант: списать души, запомнить</summary>
        public static bool TryBuyTalent(ArchetypeConfig a, ArchetypeTalentDef t)
        {
            if (TalentBlock(a, t) != null) return false;
            Data.souls -= t.cost;
            // Progress is created here if missing, and the talents list is assumed to exist on it.
            Progress(a, true).talents.Add(t.id);
            Profile.Save();
            return true;
        }

        /// <summary>Первый открытый уровнем пассив выбранного архетипа данного вида; null, если архетипа нет или не набрано столько уровней</summary>
        public static ArchetypePassiveDef Passive(ArchetypePassive effect)
        {
            var a = Current;
            if (a == null || effect == ArchetypePassive.None) return null;
            int level = Level(a);
            foreach (var p in a.passives)
                if (p.effect == effect && level >= p.level)
                    return p;
            return null;
        }

        public static bool Has(ArchetypePassive effect) => Passive(effect) != null;
        /// <summary>Параметр пассива выбранного архетипа, умноженный на <see cref="Power"/></summary>
        public static float Value(ArchetypePassive effect) => (Passive(effect)?.value ?? 0f) * Power;
        public static float Value2(ArchetypePassive effect) => (Passive(effect)?.value2 ?? 0f) * Power;
        /// <summary>Параметр как записан в SO, без <see cref="Power"/></summary>
        public static float Raw(ArchetypePassive effect) => Passive(effect)?.value ?? 0f;
        public static float Raw2(ArchetypePassive effect) => Passive(effect)?.value2 ?? 0f;

        /// <summary>Ячейка есть в раскладке текущего архетипа</summary>
        public static bool HasCell(Vector2Int p) =>
            Current == null || Current.HasCell(p.x, p.y);

        /// <summary>Заговор архетипа на его текущем уровне
        /// (<see cref="ArchetypeConfig.EnchantAtLevel"/>)</summary>
        public static CellEnchant Enchant
        {
            get
            {
                return Current == null ? CellEnchant.None : Current.EnchantAtLevel(Level(Current));
            }
        }
        public static string EnchantName
        {
            get
            {
                return Current == null ? "" : Current.EnchantNameAtLevel(Level(Current));
            }
        }
        /// <summary>Заговор ячейки, если она зачарована у текущего архетипа; иначе None</summary>
        public static CellEnchant EnchantAt(Vector2Int p)
        {
            var a = Current;
            if (a == null || !a.IsEnchanted(p.x, p.y)) return CellEnchant.None;
            return Enchant;
        }
        /// <summary>Предмет лежит хотя бы одной ячейкой на зачарованной ячейке с таким заговором</summary>
        public static bool OnEnchant(ItemData d, CellEnchant kind)
        {
            // The archetype's enchant must match the requested kind at its current level; only
            // then do the item's occupied cells get checked.
            if (d == null || !d.onGrid || kind == CellEnchant.None || Enchant != kind) return false;
            foreach (var p in Backpack.Occupied(d))
                if (EnchantAt(p) == kind) return true;
            return false;
        }

        /// <summary>
        /// Индексы ячеек, открытых у архетипа на старте
        /// </summary>
        public static List<int> StartCells(ArchetypeConfig a)
        {
            var cells = new List<int>();
            for (int y = 0; y < (a.layout?.Length ?? 0); y++)
                for (int x = 0; x < Backpack.Width; x++)
                    if (a.StartsOpen(x, y))
                        cells.Add(y * Backpack.Width + x);
            return cells;
        }

        /// <summary>Покупается за золото и души</summary>
        public static bool Purchasable(ArchetypeConfig a) =>
            !a.comingSoon && string.IsNullOrEmpty(a.unlockAchievement);

        public static bool CanBuy(ArchetypeConfig a) =>
            !Owned(a) && Purchasable(a) && Data.gold >= a.goldPrice && Data.souls >= a.soulPrice;

        public static bool TryBuy(ArchetypeConfig a)
        {
            if (!CanBuy(a)) return false;
            Data.gold -= a.goldPrice;
            Data.souls -= a.soulPrice;
            Progress(a, true).owned = true;
            Profile.Save();
            return true;
        }

        /// <summary>Открыт достижением (<see cref="ArchetypeConfig.unlockAchievement"/>) —
        /// владеть не нужно, выбирается сразу</summary>
        public static bool UnlockedByAchievement(ArchetypeConfig a) =>
            !string.IsNullOrEmpty(a.unlockAchievement) && Data.achievements.Contains(a.unlockAchievement);

        /// <summary>Архетип ещё не выбран: первый выбор бесплатен</summary>
        public static bool FirstPick => !Chosen;
        public static bool CanPickFree(ArchetypeConfig a) =>
            FirstPick && Purchasable(a) && a.InFirstPick;

        /// <summary>
        /// Сменить архетип: предметы с сетки и открытые ячейки сохраняются в прогресс
        /// прежнего архетипа, у выбираемого восстанавливаются свои ячейки и раскладка.
        /// При первом бесплатном выборе предметы раскладываются автоматически,
        /// неразмещённое уходит в склад.
        /// </summary>
        /// <returns>Выбор состоялся (false — тот же архетип или выбрать нельзя)</returns>
        public static bool Select(ArchetypeConfig to, ItemConfig starter = null)
        {
            if (to == null || to == Current) return false;
            bool firstFree = FirstPick;
            // A free pick needs CanPickFree; any later switch needs the target to be owned or
            // opened by an achievement.
            if (firstFree ? !CanPickFree(to) : !Owned(to) && !UnlockedByAchievement(to))
                return false;
            var from = Current;
            // Collects the items on the grid before anything moves, so both the saved layout and
            // the later restore work from the same set.
            var moved = Data.items.FindAll(d => d.onGrid);
            if (from != null)
            {
                var progress = Progress(from, true);
                // Copies the cell list rather than sharing it, so later changes to the live
                // backpack do not alter the stored progress.
                progress.openCells = new(Data.openCells);
                progress.cellsBought = Data.cellsBought;
                progress.layout.Clear();
                foreach (var d in moved)
                    progress.layout.Add(new ItemPlacement { uid = d.uid, x = d.x, y = d.y, rot = d.rot });
            }
            // Every item leaves the grid before the target's cells are applied, so nothing stays
            // on a cell the new archetype lacks.
            foreach (var d in moved) Backpack.ToStorage(d);
            var target = Progress(to, true);
            target.owned = true;
            Data.archetype = to.id;
            // первый заход в архетип: открыты только его стартовые ячейки
            if (target.openCells.Count == 0) target.openCells = StartCells(to);
            Data.openCells = new(target.openCells);
            Data.cellsBought = target.cellsBought;
            if (firstFree)
            {
                if (starter != null && to.starterWeapons.Contains(starter))
                    GiveStarter(starter, moved);
                foreach (var d in moved)
                    if (!Backpack.TryAutoPlace(d)) Backpack.ToStorage(d);
            }
            else
            {
                // Saved positions are replayed; items that are gone or already on the grid are
                // skipped, and any that no longer fit go to storage.
                foreach (var p in target.layout)
                {
                    var d = Profile.FindItem(p.uid);
                    if (d != null && !d.onGrid && !Backpack.Place(d, p.x, p.y, p.rot))
                        Backpack.ToStorage(d);
                }
            }
            // The layout is cleared once it has been used, so it is saved again on the next switch
            // away from this archetype.
            target.layout.Clear();
            Profile.Save();
            return true;
        }

        /// <summary>
        /// Выдать выбранное стартовое оружие первым в очередь раскладки. Если оно уже среди
        /// стартовых предметов рюкзака — ничего не делать; до первого забега
        /// (<see cref="SaveData.runsPlayed"/> == 0) базовые стартовые копии первого уровня убираются
        /// </summary>
        static void GiveStarter(ItemConfig starter, List<ItemData> moved)
        {
            var starters = Db.backpack.startingItems;
            // Compares by id, so a starter already among the backpack's starting items is not
            // given a second time.
            if (starters.Exists(i => i != null && i.id == starter.id))
                return;
            if (Data.runsPlayed == 0)
            {
                foreach (var basic in starters)
                {
                    if (basic == null) continue;
                    // Removes only one level-1 copy of each starting item, so upgraded copies are
                    // kept.
                    var copy = Data.items.Find(x => x.id == basic.id && x.level == 1);
                    if (copy != null)
                    {
                        moved.Remove(copy);
                        Profile.RemoveItem(copy);
                    }
                }
            }
            // Inserted at the front so auto-placement puts the starter weapon in the backpack
            // first.
            moved.Insert(0, Profile.AddItem(starter.id, 1));
        }

        /// <summary>Проверка сохранённого выбора: исчезнувший архетип сбрасывается;
        /// у существующего открытые ячейки вне его раскладки удаляются</summary>
        public static void Validate()
        {
            var a = Current;
            if (a == null)
            {
                if (!string.IsNullOrEmpty(Data.archetype)) Data.archetype = null;
                return;
            }
            // Owning is forced on, because a chosen archetype must stay selectable.
            Progress(a, true).owned = true;
            // Removes open cells that the archetype's layout lacks, such as after the layout
            // changes; a flat index is split back into x = i % Width and y = i / Width.
            Data.openCells.RemoveAll(i => !a.HasCell(i % Backpack.Width, i / Backpack.Width));
        }

        /// <summary>Пороги уровней</summary>
        public static readonly int[] LevelXp = { 0, 600, 2000, 5000, 10000 };
    }
}

/*
 * Builds the meta-progression content: archetypes with their backpack layouts and talents, vows,
 * challenges, the tree of the maw, the altar of souls and achievements. Each kind has a local
 * factory that creates a config with CreateInstance, copies its arguments in and appends it to the
 * matching list, so list order is the order of the calls. Challenges index difficulties, and the
 * helpers resolve items through Item, enemies through Enemy and challenges through Challenge by
 * id, so the run content they name must already be in place. Tree nodes and achievements are
 * returned so later calls can chain requirements or set extra fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Данные мета-прогрессии: архетипы, обеты, испытания, древо, алтарь, достижения.
    public partial class GameDatabase
    {
        /// <summary>
        /// Every helper only appends, so running this a second time would add a second copy of each
        /// archetype, vow, challenge, node and achievement; only the altar would be replaced by a
        /// fresh instance.
        /// </summary>
        private void AddMetaContent()
        {
            // Клятвы наполняют Гнев Пасти: с 3, 6 и 10 клятв меняются враги и босс (кодекс)
            wrathMax = 10;
            endlessMinOaths = 7;

            // ---- Archetypes: the grid is BackpackConfig.width (6) wide ----
            void AddArchetype(string id, string name, CellEnchant enchant, string enchantName, string[] layout, params string[] starters)
            {
                var a = CreateInstance<ArchetypeConfig>();
                a.id = id; a.name = name; a.enchant = enchant; a.enchantName = enchantName; a.layout = layout;
                // Every archetype gets the same price, 1500 gold and 1500 souls, whatever its
                // starters.
                a.goldPrice = 1500; a.soulPrice = 1500;
                // Starter ids are resolved one by one through Item and kept in argument order, so
                // the warrior's list is the lance, then the claws.
                foreach (var s in starters) a.starterWeapons.Add(Item(s));
                // Two talents per row; rows open on levels 1, 3 and 5. None is designed yet.
                int[] costs = { 100, 100, 300, 300, 600, 600 };
                // i / 2 pairs the talents into rows. For example, i 0 and 1 give row 0 at cost
                // 100, i 2 and 3 give row 1 at 300, and i 4 and 5 give row 2 at 600. Ids run from
                // warrior_talent_1 to warrior_talent_6 for the warrior, so warrior_talent_3 sits
                // in row 1.
                for (int i = 0; i < costs.Length; i++)
                    a.talents.Add(new ArchetypeTalentDef { id = id + "_talent_" + (i + 1), row = i / 2, cost = costs[i] });
                archetypes.Add(a);
            }

            // Each layout string is one grid row of exactly six characters, to match the backpack
            // width. The warrior's grid is four rows tall, the mage's five and the hunter's four.
            // The warrior starts with two Melee weapons.
            AddArchetype("warrior", "Воин", CellEnchant.Superiority, "Превосходство", new[]
            {
                "######",
                "#OOOO#",
                "#OEOO#",
                "######",
            }, "lance", "claws");
            // The mage starts with static and love_pact, items that first enter the chest pools at
            // wrath 3 and at wrath 6 in the run content.
            AddArchetype("mage", "Маг", CellEnchant.Awareness, "Осознанность", new[]
            {
                "..##..",
                ".#OO#.",
                "#EOOE#",
                ".#OO#.",
                "..##..",
            }, "static", "love_pact");
            // The hunter's starters, arrow and blowpipe, are both Ranged weapons that fire
            // projectiles.
            AddArchetype("hunter", "Охотник", CellEnchant.Resonance, "Резонанс", new[]
            {
                ".####.",
                "eOOOOe",
                "#OOOO#",
                ".####.",
            }, "arrow", "blowpipe");

            // ---- Vows: one per VowEffect ----
            void AddVow(string id, string name, string desc, IconShape icon, VowEffect effect, float value, int cost = 1,
                float bonus = 0.05f, float value2 = 0f)
            {
                var v = CreateInstance<VowConfig>();
                v.id = id; v.displayName = name; v.description = desc; v.icon = icon;
                // cost and bonus keep their defaults of 1 and 0.05 unless a call passes them; only
                // less_hearts and second_boss do, with cost 2 and bonus 0.1.
                v.effect = effect; v.value = value; v.value2 = value2; v.cost = cost; v.bonus = bonus;
                vows.Add(v);
            }

            // value holds each vow's strength as the fraction or count its description states. For
            // example, it is 0.25 here for enemies 25% tougher, 2 for two extra elites and 1 for
            // one heart fewer.
            AddVow("enemy_hp", "Живучие враги", "Враги на 25% живучее.", IconShape.Shield, VowEffect.EnemyHp, 0.25f);
            AddVow("maw_speed", "Голодная пасть", "Время тает на 20% быстрее.", IconShape.Tooth, VowEffect.MawSpeed, 0.2f);
            AddVow("enemy_speed", "Быстрые враги", "Враги на 15% быстрее.", IconShape.Dash, VowEffect.EnemySpeed, 0.15f);
            AddVow("night", "Ночь", "В бездне вдвое темнее.", IconShape.Eye, VowEffect.Night, 0.5f);
            AddVow("kill_time", "Скупая пасть", "Убийства дают на 30% меньше времени.", IconShape.Timer, VowEffect.KillTime, 0.3f);
            AddVow("dash_cooldown", "Тяжёлые ноги", "Рывок восстанавливается на 50% дольше.", IconShape.Dash, VowEffect.DashCooldown, 0.5f);
            AddVow("spawn_rate", "Орда", "Враги появляются на 25% чаще.", IconShape.Skull, VowEffect.SpawnRate, 0.25f);
            AddVow("extra_elites", "Громилы", "В каждом забеге на две элиты больше.", IconShape.Swords, VowEffect.ExtraElites, 2f);
            AddVow("boss_fury", "Ярость босса", "Босс на 30% живучее и атакует на 30% чаще.", IconShape.Star, VowEffect.BossFury, 0.3f);
            // rotten_ground and death_blast are the only vows that set value2. Here value is the
            // 25% faster spit and value2 goes with the puddle bonus. For death_blast, 0.2 is one
            // enemy in five and value2 is the one-second delay.
            AddVow("rotten_ground", "Гнилая земля", "Плевки летят на 25% быстрее, лужи держатся вдвое дольше.", IconShape.Flask,
                VowEffect.RottenGround, 0.25f, value2: 1f);
            AddVow("less_hearts", "Хрупкость", "На одно сердце меньше.", IconShape.Heart, VowEffect.LessHearts, 1f, 2, 0.1f);
            AddVow("death_blast", "Посмертный взрыв", "Каждый пятый враг взрывается через секунду после смерти.", IconShape.Flame,
                VowEffect.DeathBlast, 0.2f, value2: 1f);
            // 0.6 is the second boss's share of health, the 60% the description names.
            AddVow("second_boss", "Второй босс", "Вслед за боссом выходит второй, с 60% здоровья.", IconShape.Oath,
                VowEffect.SecondBoss, 0.6f, 2, 0.1f);

            // ---- Challenges: one per ChallengeRule; the tier sets the Wrath, the reward joins the chests ----
            void AddChallenge(string id, string name, ChallengeRule rule, int tier, string reward, float value = 0f)
            {
                var c = CreateInstance<ChallengeConfig>();
                c.id = id; c.displayName = name; c.rule = rule; c.value = value;
                // tier indexes difficulties, clamped to its last entry. Tier 0 picks wrath_0, tier
                // 1 wrath_3 and tier 2 wrath_6, and any tier past the end takes the final one.
                // With difficulties still empty the index would be -1 and the lookup would throw.
                c.tier = difficulties[Mathf.Min(tier, difficulties.Count - 1)];
                c.reward = Item(reward);
                challenges.Add(c);
            }

            // Tiers 0, 1 and 2 cover the challenges, so none uses wrath_10. value stays 0 for the
            // first five; only invasion and wandering_maw pass one.
            AddChallenge("one_life", "Одна жизнь", ChallengeRule.OneLife, 0, "hungry_blade");
            AddChallenge("no_dash", "Без рывка", ChallengeRule.NoDash, 0, "scythe");
            AddChallenge("darkness", "Тьма", ChallengeRule.Darkness, 1, "med_bag");
            AddChallenge("sealed_magic", "Запечатанная магия", ChallengeRule.SealedMagic, 1, "superconductor");
            AddChallenge("loner", "Одиночка", ChallengeRule.Loner, 1, "spin_knife");
            // Invasion: only elites come, at this share of the usual spawn rate.
            AddChallenge("invasion", "Нашествие", ChallengeRule.Invasion, 2, "love_pact", 0.25f);
            // Wandering maw: the ring's centre drifts at this speed, units per second.
            AddChallenge("wandering_maw", "Блуждающая пасть", ChallengeRule.WanderingMaw, 2, "static", 1.5f);

            // ---- Tree of the maw: one node per TreeEffect but archetype power (no passives), costs in great souls ----
            TreeNodeConfig AddNode(string id, string name, string desc, TreeEffect effect, float value, TreeBranch branch,
                int column, int row, int cost, TreeNodeConfig requires)
            {
                var n = CreateInstance<TreeNodeConfig>();
                n.id = id; n.displayName = name; n.description = desc; n.effect = effect; n.value = value;
                // layout stores the column and row as a Vector2Int inside the node's branch.
                // requires is a node reference rather than an id, which is why AddNode returns the
                // node for the next call to chain on.
                n.branch = branch; n.layout = new Vector2Int(column, row); n.cost = cost; n.requires = requires;
                treeNodes.Add(n);
                return n;
            }

            // profit is the only node with requires set to null. Every other node's chain of
            // requires ends at it, and the first node of every branch, Progression included, names
            // it directly.
            var profit = AddNode("soul_gain", "Прибыль", "+10% душ в забеге.", TreeEffect.SoulGain, 0.1f,
                TreeBranch.Progression, 0, 0, 3, null);
            var vein = AddNode("gold_gain", "Жила", "+10% золота в забеге.", TreeEffect.GoldGain, 0.1f,
                TreeBranch.Progression, 0, 1, 6, profit);
            // Costs rise down the Progression chain: 3, then 6, then 12 great souls.
            AddNode("boss_great_souls", "Трофей вожака", "Босс даёт на 2 великие души больше.", TreeEffect.BossGreatSouls, 2f,
                TreeBranch.Progression, 0, 2, 12, vein);
            // hearts_in_flesh starts the Survival branch in column 0 but still hangs off profit
            // from the Progression branch.
            var hearts = AddNode("hearts_in_flesh", "Сердца во плоти", "Враги иногда роняют сердца, элиты чаще.",
                TreeEffect.HeartsInFlesh, 1f, TreeBranch.Survival, 0, 0, 6, profit);
            AddNode("shrine_silhouette", "Зов храмов", "Храмы видны сквозь тьму за кольцом.", TreeEffect.ShrineSilhouette, 1f,
                TreeBranch.Survival, 0, 1, 8, hearts);
            // blood_altars sits beside hearts_in_flesh in row 0, one column over, and also
            // requires profit directly rather than the node above it.
            AddNode("blood_altars", "Кровавые алтари", "В бездне встают два кровавых алтаря.", TreeEffect.BloodAltars, 2f,
                TreeBranch.Survival, 1, 0, 10, profit);
            var remains = AddNode("rich_remains", "Богатые останки", "Останки дают в полтора раза больше золота.",
                TreeEffect.RichRemains, 1.5f, TreeBranch.Arrangement, 0, 0, 4, profit);
            // The values 25 and 45 are the seconds into the run that the two descriptions name for
            // the spat chests; generous_maw requires spit_chest, which requires rich_remains.
            var spit = AddNode("spit_chest", "Сундук из пасти", "На 25-й секунде пасть выплёвывает сундук.", TreeEffect.SpitChest, 25f,
                TreeBranch.Arrangement, 0, 1, 8, remains);
            AddNode("generous_maw", "Щедрая пасть", "На 45-й секунде пасть выплёвывает ещё один сундук.", TreeEffect.GenerousMaw, 45f,
                TreeBranch.Arrangement, 0, 2, 14, spit);
            var xp = AddNode("archetype_xp", "Опыт архетипа", "Архетип получает на 25% больше опыта.", TreeEffect.ArchetypeXp, 0.25f,
                TreeBranch.Archetypes, 0, 0, 5, profit);
            // 0.25 is the discount fraction. The Archetypes branch has two nodes, costing 5 and 8.
            AddNode("archetype_cells", "Дешёвые клетки", "Клетки рюкзака на 25% дешевле.",
                TreeEffect.ArchetypeCellDiscount, 0.25f, TreeBranch.Archetypes, 0, 1, 8, xp);

            // ---- Altar of souls: one node per AltarEffect but artifact cooldown (no item has one), around a root without effect ----
            altar = CreateInstance<AltarConfig>();
            // rootId names the node in the list below that the others grow from; its own value is
            // 0.
            altar.rootId = "heart";
            altar.baseCost = 30;
            altar.costStep = 20;
            // links name neighbour nodes by id string, not by reference, so a node may name one
            // added later in the list, as heart names might before might is added.
            void AddAltar(string id, AltarEffect effect, float value, params string[] links) =>
                altar.nodes.Add(new AltarNode { id = id, effect = effect, value = value, links = new List<string>(links) });

            // heart opens four groups: might leads to elements and haste, vigor to dash, hourglass
            // to reaper and trickle, and greed to gold and discount.
            AddAltar("heart", AltarEffect.WeaponDamage, 0f, "might", "vigor", "hourglass", "greed");
            AddAltar("might", AltarEffect.WeaponDamage, 0.1f, "elements", "haste");
            AddAltar("elements", AltarEffect.ElementDamage, 0.15f);
            AddAltar("haste", AltarEffect.AttackSpeed, 0.08f);
            AddAltar("vigor", AltarEffect.MaxHearts, 1f, "dash");
            AddAltar("dash", AltarEffect.DashCharges, 1f);
            AddAltar("hourglass", AltarEffect.StartTime, 3f, "reaper", "trickle");
            AddAltar("reaper", AltarEffect.TimeOnKill, 0.15f);
            AddAltar("trickle", AltarEffect.TimeTrickle, 1f);
            AddAltar("greed", AltarEffect.SoulGain, 0.1f, "gold", "discount");
            // gold leads on to sell, while discount branches twice, to haggle, with free_rerolls
            // after it, and to pledge.
            AddAltar("gold", AltarEffect.GoldGain, 0.1f, "sell");
            AddAltar("sell", AltarEffect.SellBonus, 0.25f);
            AddAltar("discount", AltarEffect.ShopDiscount, 0.1f, "haggle", "pledge");
            AddAltar("haggle", AltarEffect.ShopReroll, 1f, "free_rerolls");   // «Торг»
            AddAltar("free_rerolls", AltarEffect.FreeRerolls, 1f);
            AddAltar("pledge", AltarEffect.ShopLock, 1f);                     // «Зарок»
            // light_feet, long_dash and magnet are named in no other node's links; each lists the
            // node it attaches to, dash or greed, in its own links instead.
            AddAltar("light_feet", AltarEffect.DashCooldown, 0.25f, "dash");   // «Лёгкие ноги»
            AddAltar("long_dash", AltarEffect.DashDistance, 1f, "dash");       // «Долгий рывок»
            AddAltar("magnet", AltarEffect.PickupRadius, 1f, "greed");         // «Притяжение»

            // ---- Achievements: one per AchievementType; killCount is the goal of every type ----
            AchievementConfig AddAchievement(string id, string name, AchievementType type, int goal, int souls = 0, int gold = 0, int greatSouls = 0,
                string stat = null, params string[] unlocks)
            {
                var a = CreateInstance<AchievementConfig>();
                // For example, the goal of 500 is crawler kills for crawler_hunter, 5 is altar
                // nodes for devotee and 4 is an item level for smith.
                a.id = id; a.name = name; a.type = type; a.killCount = goal; a.stat = stat;
                // Currencies not passed stay 0, and every call below passes exactly one of souls,
                // gold or great souls.
                a.rewardSouls = souls; a.rewardGold = gold; a.rewardGreatSouls = greatSouls;
                // unlocks is the params tail, so a call passes it by name as unlocks: with a
                // single id, and each id is resolved through Item.
                foreach (var u in unlocks) a.unlocks.Add(Item(u));
                achievements.Add(a);
                // Returning the config lets the call site set enemy, weapon or challenge, which
                // this factory leaves unset.
                return a;
            }

            // The Kills goal is tied to crawlers only through the enemy field set on the returned
            // config.
            AddAchievement("crawler_hunter", "Гроза ползунов", AchievementType.Kills, 500, souls: 100).enemy = Enemy("crawler");
            AddAchievement("shrine_keeper", "Хранитель храмов", AchievementType.ShrineBonuses, 25, gold: 100);
            AddAchievement("elementalist", "Стихийник", AchievementType.ElementStacks, 1000, souls: 150);
            // knife_master both sets weapon to the knife and unlocks spin_knife; its goal is 300
            // kills of WeaponKills.
            AddAchievement("knife_master", "Мастер ножа", AchievementType.WeaponKills, 300, gold: 100, unlocks: "spin_knife").weapon = Item("knife");
            AddAchievement("pit_feeder", "Кормилец пасти", AchievementType.PitSouls, 20, greatSouls: 2);
            AddAchievement("wanderer", "Странник", AchievementType.Runs, 10, souls: 150);
            AddAchievement("customer", "Постоянный покупатель", AchievementType.ShopPurchases, 10, gold: 150);
            AddAchievement("grave_robber", "Расхититель останков", AchievementType.RemainsBroken, 100, gold: 100);
            // commander's reward unlocks love_pact on top of 100 souls.
            AddAchievement("commander", "Полководец", AchievementType.MinionKills, 100, souls: 100, unlocks: "love_pact");
            AddAchievement("devotee", "Приверженец алтаря", AchievementType.AltarNodes, 5, souls: 200);
            // long_road and massacre pass stat as distance and kills alongside goals of 5000 and
            // 300. scholar passes codex with HubPlace and a goal of 1.
            AddAchievement("long_road", "Долгая дорога", AchievementType.Total, 5000, souls: 150, stat: "distance");
            AddAchievement("massacre", "Бойня", AchievementType.BestRun, 300, greatSouls: 2, stat: "kills");
            AddAchievement("hoarder", "Скопидом", AchievementType.GoldHeld, 1000, souls: 100);
            AddAchievement("smith", "Кузнец", AchievementType.ItemLevel, 4, gold: 200);
            // Challenge("one_life") relies on the one_life challenge added earlier in this same
            // method. This is the only achievement of the Challenge type.
            AddAchievement("one_life_done", "Одна жизнь", AchievementType.Challenge, 1, greatSouls: 3).challenge = Challenge("one_life");
            AddAchievement("scholar", "Книжник", AchievementType.HubPlace, 1, souls: 50, stat: "codex");
        }
    }
}

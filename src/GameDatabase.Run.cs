/*
 * Builds the run content: item configs for weapons and companions, enemy configs, wave tables, the
 * four wrath difficulty tiers, the endless mode and the configs of the run's systems. Local
 * factories create each config with CreateInstance or new, fill it and append it to a list. The
 * returned configs are held in locals so later lines can cross-link them. Call order matters: foes
 * are declared before the summon pools, splits and waves that name them, and Tier grows one shared
 * chest pool, so each tier inherits the items of the tiers before it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Данные забега: предметы, враги, сложности и настройки систем.
    public partial class GameDatabase
    {
        /// <summary>
        /// Like the meta content, this only appends to lists and assigns fields; the locals below
        /// are the only handles to the new configs inside the method.
        /// </summary>
        private void AddRunContent()
        {
            // ---- Items: one per weapon and companion [Id]; behaviour = id; kind defaults to Weapon ----
            ItemConfig Gear(string id, string name, WeaponClass cls, int price, float damage, float cooldown, float range,
                string glyph, int color, string effect, params int[] cells)
            {
                var c = CreateInstance<ItemConfig>();
                c.id = c.behaviour = id; c.displayName = name; c.weaponClass = cls;
                c.price = price; c.damage = damage; c.cooldown = cooldown; c.range = range;
                c.glyph = glyph; c.color = Palette.Hex(color); c.effectText = effect;
                c.cells = new List<Vector2Int>();
                // Cells come in x, y pairs read two at a time. For example, the knife's 0, 0, 0, 1
                // gives cells (0,0) and (0,1), a vertical pair. An odd count would read past the
                // end and throw.
                for (int i = 0; i < cells.Length; i += 2) c.cells.Add(new Vector2Int(cells[i], cells[i + 1]));
                items.Add(c);
                return c;
            }

            // Damage, cooldown and range follow the class and price, so the knife has 8 damage,
            // 0.8 cooldown and 6 range.
            var knife = Gear("knife", "Нож", WeaponClass.Ranged, 15, 8f, 0.8f, 6f, "†", 0xC8CDD6,
                "Бросает нож в ближайшего врага.", 0, 0, 0, 1);
            // Projectile weapons set firesProjectiles together with a projectileSpeed: 14 for the
            // knife against 18 for arrows.
            knife.firesProjectiles = true; knife.projectileSpeed = 14f;

            var knuckles = Gear("knuckles", "Кастет", WeaponClass.Melee, 15, 6f, 0.45f, 0.8f, "✊", 0xB08D6E,
                "Быстрые удары по ближайшему врагу вплотную, то правой, то левой.", 0, 0, 1, 0);
            // knocksBack is the flag and knockback the strength. Knuckles push 0.6, claws 1 and
            // the scythe 1.5.
            knuckles.knocksBack = true; knuckles.knockback = 0.6f;

            // Three cells in a column, (0,0), (0,1) and (0,2).
            var arrow = Gear("arrow", "Стрелы", WeaponClass.Ranged, 20, 11f, 1.1f, 9f, "➶", 0xD9C38A,
                "Стреляет в ближайшего врага издалека.", 0, 0, 0, 1, 0, 2);
            arrow.firesProjectiles = true; arrow.projectileSpeed = 18f;

            var blowpipe = Gear("blowpipe", "Духовая трубка", WeaponClass.Ranged, 25, 4f, 0.9f, 7f, "⁃", 0x9BD35A,
                "Отравленная игла: каждое попадание добавляет врагу стаки яда.", 0, 0, 1, 0, 2, 0);
            blowpipe.elements = ElementTag.Poison; blowpipe.firesProjectiles = true; blowpipe.projectileSpeed = 15f;
            // levelValues has six entries, one per level up to backpack.maxLevel 6; every
            // per-level array in this method has the same length.
            blowpipe.levelValues = new[] { 1f, 1f, 2f, 2f, 3f, 3f };

            // The purse occupies a single cell, (0,0), as the superconductor and the mirror do.
            var purse = Gear("purse", "Кошель ростовщика", WeaponClass.Ranged, 25, 7f, 1f, 6f, "¤", 0xF2C14E,
                "Швыряет веер монет, тратя золотой на бросок. Без золота бросает камешки, они слабее.", 0, 0);
            // noShadow is set on the purse, the lance and the med bag.
            purse.firesProjectiles = true; purse.noShadow = true; purse.projectileSpeed = 12f;
            purse.levelValues = new[] { 2f, 2f, 3f, 3f, 4f, 5f };

            // The spin knife's cells (0,0), (1,0), (1,1) and (2,1) form a stepped four-cell piece.
            var spinKnife = Gear("spin_knife", "Крутящиеся ножи", WeaponClass.Ranged, 30, 6f, 1.1f, 5f, "✣", 0xA9B8C9,
                "Разбрасывает крутящиеся ножи во все стороны, даже когда врагов рядом нет.", 0, 0, 1, 0, 1, 1, 2, 1);
            spinKnife.firesProjectiles = true; spinKnife.projectileSpeed = 10f;
            spinKnife.levelValues = new[] { 2f, 2f, 3f, 3f, 4f, 5f };

            var claws = Gear("claws", "Когти", WeaponClass.Melee, 25, 7f, 1f, 1.9f, "ᛉ", 0xE0E4F0,
                "Два удара когтями подряд, справа и слева от цели.", 0, 0, 1, 0, 0, 1);
            // arcDegrees is set only on the claws, at 100, and on the hungry blade, at 150.
            claws.knocksBack = true; claws.arcDegrees = 100f; claws.knockback = 1f;

            // Four cells in a row along x, the widest item here; width 0.3 is set only on the
            // lance.
            var lance = Gear("lance", "Копьё всадника", WeaponClass.Melee, 30, 14f, 1.2f, 3.5f, "⟶", 0xD8B25A,
                "Колет вперёд по ходу движения, пронзая всех на линии. Чем быстрее бег, тем сильнее удар.", 0, 0, 1, 0, 2, 0, 3, 0);
            lance.noShadow = true; lance.width = 0.3f;

            var scythe = Gear("scythe", "Коса", WeaponClass.Melee, 35, 12f, 1.6f, 2.3f, "☾", 0x9AA6B8,
                "Круговой взмах вокруг героя. Каждые 10 собранных душ прибавляют урон, до предела уровня.", 0, 0, 1, 0, 0, 1, 0, 2);
            scythe.knocksBack = true; scythe.knockback = 1.5f;
            // The scythe's values climb faster near the top: 3 to 6 by one, then 8 and 10.
            scythe.levelValues = new[] { 3f, 4f, 5f, 6f, 8f, 10f };

            var hungryBlade = Gear("hungry_blade", "Голодный клинок", WeaponClass.Melee, 35, 18f, 1.3f, 2.4f, "⚔", 0xB0303A,
                "Широкий взмах. Каждый взмах отнимает у пасти немного времени, каждое убийство добавляет время.", 0, 0, 0, 1, 0, 2);
            // duration 0.2 is set only on the hungry blade.
            hungryBlade.arcDegrees = 150f; hungryBlade.duration = 0.2f;

            var staticFx = Gear("static", "Эффект статики", WeaponClass.Magic, 40, 5f, 2.4f, 2f, "ϟ", 0xA9D8FF,
                "Кольцо тока расходится от центра пасти и возвращается: бьёт, замедляет и заряжает врагов. Чем шире пасть, тем сильнее.",
                0, 0, 1, 0, 2, 0, 1, 1);
            // Four items set a second per-level array, levelValues2: static, the med bag, copper
            // wire and the superconductor.
            staticFx.elements = ElementTag.Lightning;
            staticFx.levelValues = new[] { 0f, 1f, 2f, 3f, 4f, 5f };
            staticFx.levelValues2 = new[] { 6f, 8f, 10f, 12f, 15f, 18f };

            var medBag = Gear("med_bag", "Мед сумка", WeaponClass.Magic, 40, 0f, 7f, 2f, "✚", 0xFF5A3C,
                "Роняет на героя колбу: Ярость ускоряет оружие, Лёгкость — героя, Ясность ума сокращает перезарядку другого оружия.",
                0, 0, 1, 0, 0, 1, 1, 1);
            // fixedDamage is set only on the med bag, which also has damage 0 and the longest
            // cooldown, 7.
            medBag.throwsFlasks = true; medBag.noShadow = true; medBag.fixedDamage = true;
            medBag.levelValues = new[] { 4f, 5f, 6f, 7f, 8f, 10f };
            medBag.levelValues2 = new[] { 0.05f, 0.06f, 0.07f, 0.08f, 0.09f, 0.1f };

            var lovePact = Gear("love_pact", "Любовный договор", WeaponClass.Magic, 45, 6f, 1.3f, 6f, "♥", 0xFF7AB6,
                "Купидон кружит вокруг героя и стреляет сердечками. Попадание может очаровать врага.", 1, 0, 0, 1, 1, 1);
            // fraction 0.25 appears only on the love pact, which also both summons minions and
            // fires projectiles.
            lovePact.summonsMinions = true; lovePact.firesProjectiles = true; lovePact.fraction = 0.25f;
            lovePact.levelValues = new[] { 4f, 5f, 6f, 7f, 8f, 10f };

            var copperWire = Gear("copper_wire", "Медная проволока", WeaponClass.Magic, 25, 0f, 1f, 0f, "∿", 0xD9824B,
                "Молния связанного оружия перескакивает на больше врагов и бьёт дальше.", 0, 0, 1, 0);
            // Copper wire and the superconductor become companions but keep behaviour equal to
            // their id.
            copperWire.kind = ItemKind.Companion; copperWire.elements = ElementTag.Lightning;
            copperWire.levelValues = new[] { 1f, 1f, 2f, 2f, 3f, 3f };
            copperWire.levelValues2 = new[] { 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f };

            var superconductor = Gear("superconductor", "Сверхпроводник", WeaponClass.Magic, 35, 0f, 1f, 0f, "❄", 0x8FE3FF,
                "Каждый эффект холода на цели усиливает молнию связанного оружия, и молния перескакивает даром.", 0, 0);
            // ElementTag values combine with |, so the superconductor carries both Cold and
            // Lightning.
            superconductor.kind = ItemKind.Companion; superconductor.elements = ElementTag.Cold | ElementTag.Lightning;
            superconductor.levelValues = new[] { 0.03f, 0.04f, 0.05f, 0.06f, 0.08f, 0.1f };
            superconductor.levelValues2 = new[] { 1f, 1f, 1f, 2f, 2f, 3f };

            // Зеркальце и Скобы действуют через связи рюкзака: своего эффекта у них нет.
            var mirror = Gear("mirror", "Зеркальце", WeaponClass.Magic, 30, 0f, 1f, 0f, "◐", 0xCFE8F2,
                "Ставит по ту сторону от себя фантом касающегося артефакта.", 0, 0);
            // Gear has already set behaviour to the id, so it is cleared here afterwards; brackets
            // do the same.
            mirror.kind = ItemKind.Companion; mirror.behaviour = null; mirror.mirrorsArtifacts = true;
            mirror.levelValues = new[] { 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f };

            var brackets = Gear("brackets", "Скобы", WeaponClass.Magic, 30, 0f, 1f, 0f, "⊓", 0x8C8C8C,
                "Скрепляет оружия, которых касается: артефакты каждого действуют на все скреплённые.", 0, 0, 1, 0);
            brackets.kind = ItemKind.Companion; brackets.behaviour = null; brackets.bridgesWeapons = true;
            brackets.levelValues = new[] { 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f };

            // ---- Enemies ----
            EnemyConfig Foe(string id, string name, string desc, float hp, float speed, float radius, EnemyShape shape, int color)
            {
                var e = CreateInstance<EnemyConfig>();
                // Every foe's behaviour starts as its id. For chest_runner and pixie this matches
                // the [Id] of ChestRunnerBehaviour and PixieBehaviour, and crawler alone is
                // switched to chaser below.
                e.id = e.behaviour = id; e.displayName = name; e.description = desc;
                e.hp = hp; e.speed = speed; e.radius = radius; e.shape = shape; e.color = Palette.Hex(color);
                enemies.Add(e);
                return e;
            }

            // The numbers after the description are hp, speed and radius: the crawler has 8 hp,
            // speed 2.4 and radius 0.35.
            var crawler = Foe("crawler", "Ползун", "Ползёт к герою и ранит касанием.", 8f, 2.4f, 0.35f, EnemyShape.Circle, 0x8C6F9E);
            crawler.behaviour = "chaser";
            var flyer = Foe("flyer", "Летун", "Быстрый, летит к герою волной, над препятствиями.", 6f, 3.2f, 0.3f, EnemyShape.Triangle, 0x6FA3C7);
            flyer.flying = true;
            var spitter = Foe("spitter", "Плевун", "Держится поодаль и плюётся в героя.", 10f, 2f, 0.38f, EnemyShape.Diamond, 0x9BC45A);
            // The spitter's preferredDistance of 5 lies inside its attackRange of 7, as the
            // flasker's 6 lies inside 8.
            spitter.attackInterval = 2.4f; spitter.projectileSpeed = 6f; spitter.preferredDistance = 5f; spitter.attackRange = 7f;
            var shieldbearer = Foe("shieldbearer", "Щитоносец", "Спереди прикрыт щитом: бей сбоку или со спины, пока щит не расколется.",
                22f, 1.8f, 0.45f, EnemyShape.Square, 0x8A8F99);
            shieldbearer.frontArmorHalfAngle = 50f; shieldbearer.armorHits = 3;
            var shadow = Foe("shadow", "Тень", "Исчезает и появляется ближе к герою.", 12f, 2.6f, 0.35f, EnemyShape.Diamond, 0x4B3F66);
            shadow.teleportInterval = 4f; shadow.teleportDistance = 2.5f;
            var brute = Foe("brute", "Громила", "Элита: живучий, бросается на героя и даёт великую душу.", 90f, 1.7f, 0.65f, EnemyShape.Square, 0xA8483C);
            // brute is the only elite foe. maxAlive appears on the brute at 3, the exploder at 8,
            // and the chest runner and pixie at 1.
            brute.elite = true; brute.greatSouls = 1; brute.souls = 5; brute.gold = 5; brute.timeReward = 1.5f; brute.maxAlive = 3;
            brute.attackInterval = 3.5f; brute.telegraph = 0.7f; brute.dashSpeed = 10f; brute.dashDistance = 5f;
            var splitter = Foe("splitter", "Делитель", "Погибая, распадается на двух ползунов.", 16f, 2.2f, 0.45f, EnemyShape.Circle, 0xC77FB0);
            // splitInto holds the crawler config itself, so crawler must be declared above; each
            // splitter yields two.
            splitter.splitInto = crawler; splitter.splitCount = 2;
            var exploder = Foe("exploder", "Взрывун", "Подбегает к герою и взрывается, раня и соседних врагов.", 8f, 3f, 0.35f, EnemyShape.Circle, 0xE08A2E);
            exploder.explodeRadius = 1.6f; exploder.explodeDelay = 0.6f; exploder.explodeEnemyDamage = 15f; exploder.maxAlive = 8;
            var flasker = Foe("flasker", "Склянщик", "Держится поодаль и бросает колбу туда, где стоит герой; колба оставляет лужу.",
                12f, 2f, 0.4f, EnemyShape.Diamond, 0x5FAF8A);
            flasker.attackInterval = 3f; flasker.preferredDistance = 6f; flasker.attackRange = 8f;
            var bannerman = Foe("bannerman", "Знаменосец", "Держится позади; враги под его знаменем бегут быстрее.",
                18f, 2.2f, 0.42f, EnemyShape.Square, 0xC9A227);
            bannerman.preferredDistance = 6f; bannerman.auraRadius = 3f;
            var worshipper = Foe("worshipper", "Богомолец", "Молится у храма, и пока он молится, храм не захватить. Без храма идёт к герою.",
                14f, 2.2f, 0.38f, EnemyShape.Circle, 0xB7A8D9);
            var leaper = Foe("leaper", "Прыгун", "Приседает и прыгает туда, где стоит герой: приземление ранит, а от его волны спасает только рывок.",
                14f, 2.4f, 0.4f, EnemyShape.Triangle, 0x9E6B4A);
            leaper.attackInterval = 3.5f; leaper.telegraph = 0.5f; leaper.waveRadius = 3.5f; leaper.waveSpeed = 7f;

            var chestRunner = Foe("chest_runner", "Сундук на ножках", "Убегает от героя. Догони и убей его, и он уронит сундук.",
                40f, 3.4f, 0.45f, EnemyShape.Square, 0xC9A15A);
            // fleeTime 14 is the time FleeingBehaviour counts in t0 before the runner burrows.
            // Killed sooner, it calls DropChest with chestDropRadius 4 around where it died.
            chestRunner.souls = 2; chestRunner.gold = 3; chestRunner.maxAlive = 1;
            chestRunner.fleeTime = 14f; chestRunner.chestDropRadius = 4f;
            var pixie = Foe("pixie", "Живчик", "Удирает от героя. Если его убить, на его месте останется круг силы для оружия.",
                15f, 3.6f, 0.3f, EnemyShape.Diamond, 0x9CF0D8);
            pixie.maxAlive = 1; pixie.fleeTime = 14f;
            // Killed, the pixie leaves a PixieZone of radius 1.8 that lives 6 seconds. While the
            // hero stands inside it, PixieZone.Damage is 1 + 0.3 = 1.3 and
            // WeaponInstance.ZoneHaste is 1 + 0.1 = 1.1.
            pixie.auraRadius = 1.8f; pixie.buffZoneTime = 6f; pixie.buffZoneDamage = 0.3f; pixie.buffZoneHaste = 0.1f;

            var vulture = Foe("boss_vulture", "Стервятник", "Кружит у края бездны, проносится над героем, роняя зубы, и пикирует сверху.",
                2500f, 4f, 0.9f, EnemyShape.Triangle, 0x7A5C48);
            vulture.boss = true; vulture.flying = true;
            // Both bosses zero gold and timeReward and pay only in souls, 40 here and 60 for the
            // Maw.
            vulture.souls = 40; vulture.gold = 0; vulture.timeReward = 0f;
            vulture.attackInterval = 3f; vulture.ramTelegraph = 0.8f; vulture.ramSpeed = 14f;
            vulture.leapTime = 0.9f; vulture.leapRadius = 1.4f; vulture.projectileCount = 10; vulture.projectileSpeed = 5.5f;
            // The vulture summons 3 every 8 from flyers and crawlers; summonPool holds the configs
            // declared above.
            vulture.summonInterval = 8f; vulture.summonCount = 3; vulture.summonPool = new[] { flyer, crawler };
            var teeth = Foe("boss_teeth", "Пасть", "Сама Пасть: сидит в кольце зубов напротив героя, кусает его кусками кольца, плюётся и бросает колбы.",
                3000f, 5f, 1.2f, EnemyShape.Circle, 0xE6DCC3);
            teeth.boss = true;
            teeth.souls = 60; teeth.gold = 0; teeth.timeReward = 0f;
            teeth.attackInterval = 2.2f; teeth.projectileCount = 5; teeth.projectileSpeed = 6f;
            teeth.sectorInterval = 4f; teeth.summonInterval = 8f; teeth.summonCount = 4;
            // The Maw summons 4 every 8 and alone draws exploders into its pool.
            teeth.summonPool = new[] { crawler, flyer, exploder };

            // ---- Wrath tiers: 0, 3, 6 and 10 oaths; the last ends with the Maw itself ----
            WaveRow Row(float start, float rate, float hp, params (EnemyConfig enemy, float weight)[] mix)
            {
                var row = new WaveRow { startTime = start, spawnsPerSecond = rate, hpMultiplier = hp };
                // Entries with weight 0 are dropped, so a mix term scaled by t vanishes at t 0: in
                // the calm tier the first row holds crawlers only.
                foreach (var (enemy, weight) in mix)
                    if (weight > 0f) row.enemies.Add(new WeightedEnemy { enemy = enemy, weight = weight });
                return row;
            }

            // t is the tier index 0 to 3, not the oath count. Spawn rates climb 0.3 per tier, so
            // the first row spawns 1.2 per second at t 0 and 2.1 at t 3.
            WaveTable Waves(int t)
            {
                var w = CreateInstance<WaveTable>();
                // bossTime 60 follows the last row's start at 48; rows start at 0, 10, 22, 36 and
                // 48.
                w.bossTime = 60f;
                w.maxEnemies = 150;
                w.rows.Add(Row(0f, 1.2f + 0.3f * t, 1f, (crawler, 3f), (flyer, t)));
                // The exploder's weight is t, so exploders join this row only from wrath 3 up;
                // flasker weights of 0.5 * t are dropped at t 0 the same way.
                w.rows.Add(Row(10f, 1.7f + 0.3f * t, 1.15f, (crawler, 3f), (flyer, 2f), (spitter, 1f), (exploder, t), (flasker, 0.5f * t)));
                w.rows.Add(Row(22f, 2.3f + 0.3f * t, 1.3f, (crawler, 2f), (flyer, 2f), (spitter, 1f), (exploder, 1f),
                    (shieldbearer, 1f), (splitter, t), (flasker, 0.5f * t), (bannerman, 0.5f * t), (worshipper, 0.5f * t), (leaper, 0.5f * t)));
                // The brute weight 0.1 * t keeps brutes out of the 36-second row at t 0, while the
                // 48-second row always has at least 0.2.
                w.rows.Add(Row(36f, 2.9f + 0.3f * t, 1.5f, (crawler, 2f), (flyer, 2f), (spitter, 1f), (exploder, 1f),
                    (shieldbearer, 1f), (splitter, 1f), (shadow, 1f), (brute, 0.1f * t), (flasker, 0.5f * t), (bannerman, 0.5f * t),
                    (worshipper, 0.5f * t), (leaper, 0.5f * t)));
                w.rows.Add(Row(48f, 3.5f + 0.3f * t, 1.7f, (crawler, 2f), (flyer, 2f), (spitter, 1.5f), (exploder, 1f),
                    (shieldbearer, 1.5f), (splitter, 1f), (shadow, 2f), (brute, 0.2f + 0.1f * t), (flasker, 0.5f * t), (bannerman, 0.5f * t),
                    (worshipper, 0.5f * t), (leaper, 0.5f * t)));
                // The chest runner and the pixie come only once their offering gift is open.
                w.scheduled.Add(new ScheduledSpawn { time = 20f, enemy = chestRunner });
                // count 1 + t / 2 uses integer division, giving one brute at t 0 and 1 and two at
                // t 2 and 3.
                w.scheduled.Add(new ScheduledSpawn { time = 30f, enemy = brute, count = 1 + t / 2 });
                w.scheduled.Add(new ScheduledSpawn { time = 40f, enemy = pixie });
                return w;
            }

            // pool is shared by every Tier call and only grows. Calm gets these 8, wrath 3 adds 5
            // for 13, wrath 6 adds 3 for 16 and wrath 10 adds none. Each tier keeps its own copy,
            // so later growth does not reach earlier tiers.
            var pool = new List<ItemConfig> { knife, knuckles, arrow, blowpipe, purse, claws, lance, copperWire };
            DifficultyConfig Tier(int t, int wrathFrom, float hp, float spawn, float reward, float bossHp, int bossGold, int greatSouls,
                int goldMin, int goldMax, int chestMin, params ItemConfig[] newItems)
            {
                var d = CreateInstance<DifficultyConfig>();
                // The id is built from wrathFrom, giving wrath_0, wrath_3, wrath_6 and wrath_10,
                // while the waves take t.
                d.id = "wrath_" + wrathFrom; d.wrathFrom = wrathFrom; d.waves = Waves(t);
                d.hpMultiplier = hp; d.spawnMultiplier = spawn;
                d.killRewardMultiplier = 2f;   // common enemies give twice their reward (codex)
                // The chained assignment gives souls and gold the same reward multiplier.
                d.soulMultiplier = d.goldMultiplier = reward;
                d.bossHp = bossHp; d.bossGold = bossGold; d.bossGreatSouls = greatSouls;
                // remainsGold holds the min and max as x and y, 4 to 10 in the calm tier.
                d.remainsGold = new Vector2Int(goldMin, goldMax); d.chestMinLevel = chestMin;
                pool.AddRange(newItems);
                d.chestPool = new List<ItemConfig>(pool);
                difficulties.Add(d);
                return d;
            }

            // After the tier index and wrath threshold come the hp, spawn and reward multipliers,
            // boss hp, boss gold, great souls, remains gold min and max, the chest minimum level,
            // and then the new chest items.
            var calm = Tier(0, 0, 1f, 1f, 1f, 2500f, 50, 2, 4, 10, 1);
            // Calm and wrath 10 set a single boss, while wrath 3 and 6 fill bosses with both the
            // vulture and the Maw.
            calm.boss = vulture;
            var wrath3 = Tier(1, 3, 1.5f, 1.1f, 1.2f, 4000f, 80, 3, 6, 14, 1, spinKnife, scythe, staticFx, mirror, brackets);
            wrath3.bosses.AddRange(new[] { vulture, teeth });
            var wrath6 = Tier(2, 6, 2.2f, 1.2f, 1.4f, 6000f, 120, 4, 8, 18, 2, hungryBlade, medBag, lovePact);
            wrath6.bosses.AddRange(new[] { vulture, teeth });
            var wrath10 = Tier(3, 10, 3f, 1.3f, 1.7f, 9000f, 200, 6, 10, 24, 2);
            // Only wrath 10 is marked final, and its boss is the Maw.
            wrath10.boss = teeth; wrath10.isFinal = true;

            endless = CreateInstance<EndlessConfig>();
            // Endless mode builds on the wrath 6 tier, not on the final one.
            endless.baseDifficulty = wrath6;
            endless.finalBoss = teeth;
            // bosses holds only the vulture, and the Maw comes in as finalBoss.
            endless.bosses.Add(vulture);
            endless.finalEvery = 2;   // a lap is the vulture, then the Maw

            // ---- Systems ----
            player = CreateInstance<PlayerConfig>();
            // These system configs keep their defaults apart from the fields set here: arena size
            // 56 and the shrine's Spheres choice mode; player and shop are left as created.
            arena = CreateInstance<ArenaConfig>();
            arena.size = 56f;
            shrine = CreateInstance<ShrineConfig>();
            shrine.choiceMode = ShrineChoiceMode.Spheres;
            shop = CreateInstance<ShopConfig>();

            vortex = CreateInstance<VortexConfig>();
            vortex.bossMinRadius = 4.5f;
            // Ten offerings alternate between Run and Hub, starting with Run, and only the first
            // three carry an unlock and a description. Their ChestRunner and Pixie unlocks go with
            // the scheduled chest runner and pixie spawns in Waves.
            vortex.offeringRewards = new[]
            {
                new OfferingReward { title = "Сундук на ножках", place = OfferingPlace.Run, unlock = OfferingUnlock.ChestRunner,
                    description = "В бездне появляется сундук на ножках: догони его, и он уронит сундук." },
                new OfferingReward { title = "Сверхпроводник", place = OfferingPlace.Hub, unlock = OfferingUnlock.Item(superconductor.id),
                    description = "Сверхпроводник попадает в сундуки и к торговцу." },
                new OfferingReward { title = "Живчик", place = OfferingPlace.Run, unlock = OfferingUnlock.Pixie,
                    description = "В бездне появляется живчик: убей его, и оружие в круге силы бьёт сильнее и чаще." },
                new OfferingReward { title = "Дар IV", place = OfferingPlace.Hub },
                new OfferingReward { title = "Дар V", place = OfferingPlace.Run },
                new OfferingReward { title = "Дар VI", place = OfferingPlace.Hub },
                new OfferingReward { title = "Дар VII", place = OfferingPlace.Run },
                new OfferingReward { title = "Дар VIII", place = OfferingPlace.Hub },
                new OfferingReward { title = "Дар IX", place = OfferingPlace.Run },
                new OfferingReward { title = "Дар X", place = OfferingPlace.Hub },
            };

            backpack = CreateInstance<BackpackConfig>();
            backpack.width = 6;
            backpack.height = 4;
            // The 6 by 4 grid starts with a 4 by 2 open block from cell (1,1), the eight cells at
            // x 1 to 4 and y 1 to 2, leaving a one-cell border around it.
            backpack.startOpen = new RectInt(1, 1, 4, 2);
            // The knife and knuckles take two cells each, four of the eight open cells.
            backpack.startingItems.AddRange(new[] { knife, knuckles });
            // maxLevel 6 matches the six entries of every levelValues and levelValues2 array
            // above.
            backpack.maxLevel = 6;
            // Weapons and artifacts get the same per-level steps, 0.5 for damage and 0.08 for
            // cooldown.
            backpack.damagePerLevel = 0.5f;
            backpack.cooldownPerLevel = 0.08f;
            backpack.artifactDamagePerLevel = 0.5f;
            backpack.artifactCooldownPerLevel = 0.08f;

            phrases = CreateInstance<PhraseConfig>();
            phrases.finalPhrase = "Пасть сомкнулась в последний раз. Бездна молчит.";
            // Death phrases are split into early, mid and late buckets of two lines each.
            phrases.deathEarly.AddRange(new[] { "Бездна даже не заметила тебя.", "Слишком рано. Зубы ещё не распробовали." });
            phrases.deathMid.AddRange(new[] { "Зубы помнят каждого.", "Ещё немного, и вожак вышел бы к тебе." });
            phrases.deathLate.AddRange(new[] { "Почти. Пасть запомнит тебя.", "Так близко к вожаку." });
            phrases.victoryPhrases.AddRange(new[] { "Вожак пал. Пасть голодна по-прежнему.", "Бездна отступила. Ненадолго." });
            phrases.endlessPhrases.AddRange(new[] { "Путь не кончается. Кончился ты.", "Круг за кругом, пока зубы не устанут." });

            heartDropChance = 0.03f;
            // Elites are given ten times the common chance, 0.3 against 0.03.
            eliteHeartDropChance = 0.3f;
            heartDropCooldown = 10f;
            heartLifetime = 8f;
            // The spit chest fractions form a range from 0.35 to 0.75.
            spitChestMinFraction = 0.35f;
            spitChestMaxFraction = 0.75f;
            maxRewardParticles = 8;
        }
    }
}

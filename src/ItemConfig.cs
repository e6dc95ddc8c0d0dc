/*
 * Defines an inventory item, weapon or artifact, as an asset with its grid shape, behaviour
 * identifier, price and per-level combat values, and turns a level into concrete numbers. Each
 * XAtLevel method maps level 1 to the base value. Where an explicit per-level array exists, the
 * index is clamped, so out-of-range levels reuse the first or last entry. Otherwise a rule from
 * the shared backpack config scales the base value, with different rates for weapons and
 * artifacts. ItemStats then multiplies those level values by Profile multipliers to get the
 * numbers used in play. The many boolean flags only describe which items can link with which.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    [CreateAssetMenu(menuName = "Teeth/Item Config")]
    public class ItemConfig : ScriptableObject
    {
        public string id;
        public string displayName;
        public ItemKind kind;
        public WeaponClass weaponClass;

        [Tooltip("Стихии предмета: его уровень входит в силу этих стихий (ElementPower)")]
        public ElementTag elements;

        /// <summary>
        /// Local grid offsets of the shape. The constructor gives a single cell at (0,0).
        /// </summary>
        [Tooltip("Клетки фигуры в локальных координатах (x вправо, y вниз)")]
        public List<Vector2Int> cells;

        [Tooltip("Идентификатор атаки (оружие) или эффекта (артефакт)")]
        public string behaviour;
        public string glyph;
        public Color color;
        public string Name { get { return Loc.T(displayName); } }
        public string EffectTemplate { get { return Loc.T(effectText); } }
        public string Flavor { get { return Loc.T(flavor); } }
        public string DamageTemplate { get { return Loc.T(damageText); } }

        [TextArea] public string effectText;
        [TextArea] public string flavor;

        [Header("Цена")]
        [Tooltip("Цена предмета 1-го уровня в золоте")]
        public int price;
        /// <summary>
        /// Compounding growth, not added growth: 1 doubles the price at each level, as PriceAtLevel
        /// shows.
        /// </summary>
        [Tooltip("Рост цены за каждый следующий уровень: 1 = +100% (20, 40, 80…)")]
        public float priceGrowthPerLevel;

        [Header("Оружие")]
        [Tooltip("Оружие выпускает снаряды (для артефактов, работающих только со снарядами)")]
        public bool firesProjectiles;
        [Tooltip("Работает постоянно, без атак: урон указан в секунду, строки «время атаки» в подсказке нет")]
        public bool continuous;
        [Tooltip("Срабатывает от события (например, рывка): строки «время атаки» в подсказке нет")]
        public bool noAttackTime;
        [Tooltip("Бросает колбы (Сумка алхимика, Мед сумка): их полёт ускоряют артефакты снарядов с acceptsFlasks (Бильярдный шар). Снарядами колбы не считаются: Колчан, Бронебойная закалка и прочие с ними не работают.")]
        public bool throwsFlasks;
        [Tooltip("Нет отдельной атаки, которую можно сделать вне очереди (огонь, кружащие вороны, отряд): артефакты дополнительной атаки (Совиное перо) с ним не работают, связь рисуется красной")]
        public bool noExtraAttack;
        [Tooltip("Урон не растёт с уровнем")]
        public bool fixedDamage;
        [Tooltip("Текст урона в подсказке вместо числа (например, «5–30»)")]
        public string damageText;
        public float damage;
        // Свой урон по уровням (если задан — вместо общего правила в балансе)
        [Tooltip("Свой урон по уровням (если задан — вместо общего правила)")]
        public float[] damageLevels;
        [Tooltip("Время между атаками на 1-м уровне, с")]
        public float cooldown;
        // Своя перезарядка по уровням (если задана — вместо общего правила)
        [Tooltip("Своя перезарядка по уровням (если задана — вместо общего правила)")]
        public float[] cooldownLevels;
        public float range;
        /// <summary>
        /// Linear growth from the base range, not compounding growth.
        /// </summary>
        [Tooltip("Рост дальности за каждый уровень после первого: 0.1 = +10% от базовой")]
        public float rangePerLevel;
        public float arcDegrees;
        public float projectileSpeed;
        public float orbitRadius;
        public float hitInterval;
        public float knockback;
        public float width;

        [Header("Артефакт")]
        [Tooltip("Показывать урон и перезарядку в подсказке (для артефактов, которые сами наносят урон)")]
        public bool showCombatStats;
        [Tooltip("Работает только с оружием, которое выпускает снаряды. С ближним боем связь рисуется красной.")]
        public bool needsProjectiles;
        [Tooltip("Вместе с needsProjectiles: работает и с оружием, которое бросает колбы (throwsFlasks) — Бильярдный шар.")]
        public bool acceptsFlasks;
        [Tooltip("Призывает миньонов — оружие само или артефакт для связанного оружия (для артефактов, усиливающих миньонов)")]
        public bool summonsMinions;
        [Tooltip("Работает только с оружием, которое призывает миньонов. С остальным связь рисуется красной.")]
        public bool needsMinions;
        [Tooltip("Даёт оружию дополнительную атаку вне очереди (Совиное перо). С оружием без отдельных атак (noExtraAttack) связь красная.")]
        public bool needsExtraAttack;
        [Tooltip("Работает только с оружием, которое отбрасывает врагов (knocksBack, Тяжёлая гиря). С остальным связь красная.")]
        public bool needsKnockback;
        [Tooltip("Оружие отбрасывает врагов ударом (Коса, Когти, Щит павшего, Бревно, Копьё) — для Тяжёлой гири. Поле knockback есть у всех, этот флаг — у тех, кто им пользуется.")]
        public bool knocksBack;
        [Tooltip("Скрепляет оружия: если касается двух и больше, артефакты каждого из них действуют на все скреплённые. Значение уровня — сила переданных артефактов (0.5 = 50%: эффекты срабатывают вдвое реже, прибавки вдвое меньше).")]
        public bool bridgesWeapons;
        [Tooltip("Зеркальце: связывается только с артефактами — по ту сторону от себя ставит их фантом (копию на значение уровня силы). С оружием не связывается.")]
        public bool mirrorsArtifacts;
        [Tooltip("Оружие, которое связывается с соседним оружием, как артефакт (Альтер-эго): его эффект — CompanionEffect с тем же behaviour. С артефактами и с таким же оружием не связывается.")]
        public bool linksWeapons;
        [Tooltip("Двойник Альтер-эго не копирует это оружие (оно завязано на самого героя: ловит удары, бьёт от рывка, тратит золото). Связь красная.")]
        public bool noShadow;
        [Tooltip("Особый предмет без уровней (Шулерская перчатка): всегда I уровня, не сливается, вместо уровня рисуется звёздочка.")]
        public bool noLevels;
        [Tooltip("Проклятый артефакт (Проклятое сечение): ломает привычную работу оружия ради своей силы. В подсказке — «Проклятый артефакт».")]
        public bool cursed;
        [Tooltip("Зеркальце не отражает этот артефакт (эффект на весь забег, который фантом удвоил бы: Последняя молитва). Скобы, Зеркальца и предметы, забирающие сердце, не отражаются и без этой метки.")]
        public bool noMirror;
        [Tooltip("Забирает у героя сердце (Ржавая корона). Если сердце осталось одно — не работает, связи красные.")]
        public bool costsHeart;
        // Урон артефакта — стихийный: его усиливают узлы алтаря «Урон стихий»
        [Tooltip("Урон артефакта — стихийный: его усиливают узлы алтаря «Урон стихий» (и подсказка показывает урон с ними)")]
        public bool elementalDamage;
        [Tooltip("Перезарядка не сокращается с уровнем")]
        public bool fixedCooldown;
        /// <summary>
        /// Read through ValueAtLevel with a clamped index, so level 4 on a three-entry array
        /// returns the third value.
        /// </summary>
        [Tooltip("Значение эффекта по уровням 1/2/3")]
        public float[] levelValues;
        [Tooltip("Второе значение эффекта по уровням (например, урон крита у Клевера)")]
        public float[] levelValues2;
        [Tooltip("Третье значение эффекта по уровням (например, холод Коньков)")]
        public float[] levelValues3;
        public float duration;
        public float effectRadius;
        public float fraction;
        public float delay;

        /// <summary>
        /// Field defaults are set in the constructor. levelValues2 and levelValues3 start as one
        /// zero entry, so Value2AtLevel and Value3AtLevel return 0 at every level until filled.
        /// </summary>
        public ItemConfig()
        {
            cells = new List<Vector2Int> { Vector2Int.zero };
            glyph = "?";
            color = Color.white;
            price = 20;
            priceGrowthPerLevel = 1f;
            damage = 10f;
            cooldown = 1f;
            range = 2f;
            arcDegrees = 120f;
            projectileSpeed = 16f;
            orbitRadius = 2f;
            hitInterval = 0.35f;
            knockback = 1.5f;
            width = 0.25f;
            levelValues = new[] { 1f, 2f, 3f };
            levelValues2 = new float[1];
            levelValues3 = new float[1];
            duration = 3f;
            effectRadius = 2.5f;
            fraction = 0.5f;
            delay = 0.3f;
        }

        /// <summary>
        /// Reads backpack from GameDatabase.I on each access, so the level methods below depend on
        /// that being assigned before they run.
        /// </summary>
        private static BackpackConfig Rules { get { return GameDatabase.I.backpack; } }

        /// <summary>
        /// Without damageLevels: base damage, or base × (1 + rate × (level - 1)), where weapons and
        /// artifacts use different rates. With damage 10 and a rate of 0.5, level 3 gives 10 × 2 =
        /// 20. Levels at or below 1 give the base value.
        /// </summary>
        public float DamageAtLevel(int level)
        {
            if (damageLevels == null || damageLevels.Length == 0)
                return fixedDamage ? damage : damage * (1f + (kind == ItemKind.Weapon ? Rules.damagePerLevel : Rules.artifactDamagePerLevel) * Mathf.Max(0, level - 1));
            // Clamped index: level 0 reads the first entry, and a level past the end reads the
            // last.
            return damageLevels[Mathf.Clamp(level - 1, 0, damageLevels.Length - 1)];
        }

        /// <summary>
        /// Like DamageAtLevel, but the no-array case multiplies by LevelSpeedFactor unless
        /// fixedCooldown is set.
        /// </summary>
        public float CooldownAtLevel(int level)
        {
            if (cooldownLevels == null || cooldownLevels.Length == 0)
                return fixedCooldown ? cooldown : cooldown * LevelSpeedFactor(level);
            return cooldownLevels[Mathf.Clamp(level - 1, 0, cooldownLevels.Length - 1)];
        }

        // Атака предмета идёт быстрее с уровнем: множитель интервала (время между атаками и ударами)
        private float LevelSpeedFactor(int level)
        {
            int lv = Mathf.Max(0, level - 1);
            return kind == ItemKind.Weapon
                ? Mathf.Pow(Mathf.Clamp01(1f - Rules.cooldownPerLevel), lv)
                : Mathf.Max(0.05f, 1f - Rules.artifactCooldownPerLevel * lv);
        }

        /// <summary>
        /// Scales with level even when fixedCooldown is set, because that flag is only checked in
        /// CooldownAtLevel.
        /// </summary>
        public float HitIntervalAtLevel(int level)
        {
            return hitInterval * LevelSpeedFactor(level);
        }

        /// <summary>
        /// With range 2 and rangePerLevel 0.1, level 3 gives 2 × 1.2 = 2.4.
        /// </summary>
        public float RangeAtLevel(int level)
        {
            return range * (1f + rangePerLevel * Mathf.Max(0, level - 1));
        }

        /// <summary>
        /// Price 20 with growth 1 gives 20, 40, 80. Growth 0.5 at level 3 gives 20 × 2.25 = 45,
        /// rounded to an int.
        /// </summary>
        public int PriceAtLevel(int level)
        {
            return Mathf.RoundToInt(price * Mathf.Pow(1f + priceGrowthPerLevel, Mathf.Max(0, level - 1)));
        }

        /// <summary>
        /// Unlike the two methods below, this has no null or empty fallback, so levelValues needs
        /// at least one entry, as the constructor default has.
        /// </summary>
        public float ValueAtLevel(int level)
        {
            return levelValues[Mathf.Clamp(level - 1, 0, levelValues.Length - 1)];
        }

        /// <summary>
        /// A null or empty array yields 0 instead of an index.
        /// </summary>
        public float Value2AtLevel(int level)
        {
            return levelValues2 != null && levelValues2.Length > 0
                ? levelValues2[Mathf.Clamp(level - 1, 0, levelValues2.Length - 1)]
                : 0f;
        }

        public float Value3AtLevel(int level)
        {
            return levelValues3 != null && levelValues3.Length > 0
                ? levelValues3[Mathf.Clamp(level - 1, 0, levelValues3.Length - 1)]
                : 0f;
        }
    }

    // Итоговые числа предмета с учётом прокачки героя (Profile)
    public static class ItemStats
    {
        /// <summary>
        /// Weapons use the weapon multiplier. Artifacts marked elementalDamage use the element
        /// multiplier, and every other non-weapon item keeps its level damage.
        /// </summary>
        public static float Damage(ItemConfig c, int level)
        {
            return c.DamageAtLevel(level)
                * (c.kind == ItemKind.Weapon
                    ? Profile.WeaponDamageMultiplier
                    : c.elementalDamage ? Profile.ElementDamageMultiplier : 1f);
        }

        /// <summary>
        /// Any kind other than Weapon takes the artifact cooldown multiplier.
        /// </summary>
        public static float Cooldown(ItemConfig c, int level)
        {
            float cd = c.CooldownAtLevel(level);
            if (c.kind != ItemKind.Weapon) return cd * Profile.ArtifactCooldownMultiplier;
            // Миньоны — не «атаки оружия»: скорость атак их не ускоряет
            return c.summonsMinions ? cd : cd * Profile.AttackSpeedMultiplier;
        }

        /// <summary>
        /// Unlike Cooldown, summoning weapons are scaled here as well, and non-weapons are left
        /// unscaled.
        /// </summary>
        public static float HitInterval(ItemConfig c, int level)
        {
            return c.HitIntervalAtLevel(level) * (c.kind == ItemKind.Weapon ? Profile.AttackSpeedMultiplier : 1f);
        }
    }
}

/*
 * Holds the data assets and small helpers for the upgrade tree, the offering track, the closing
 * ring, vows and enemy waves. Tree nodes can be hidden until an offering with a matching key is
 * granted. Offering rewards carry those keys, and OfferingUnlock builds and parses the item form
 * of a key through GameDatabase. VortexConfig turns elapsed time into a ring radius. WaveTable
 * picks the wave row that is active at a given moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Teeth
{
    /// <summary>Ветви Пасти: Прогрессия — корень, остальные разветвляются из него.</summary>
    public static class TreeBranches
    {
        /// <summary>
        /// Only three branches are matched by name, so the root and any enum value added later both
        /// fall through to the default arm and show the root's name.
        /// </summary>
        public static string Name(TreeBranch b) => b switch
        {
            TreeBranch.Survival => Loc.T("Выживание"),
            TreeBranch.Arrangement => Loc.T("Обустройство"),
            TreeBranch.Archetypes => Loc.T("Архетипы"),
            _ => Loc.T("Прогрессия"),
        };
    }

    [CreateAssetMenu(menuName = "Teeth/Tree Node Config")]
    public class TreeNodeConfig : ScriptableObject
    {
        public string id;
        public string displayName;
        [TextArea] public string description;
        public TreeEffect effect;
        [Tooltip("Параметр эффекта: время выплёвывания сундука, множитель золота, интервал храмов и т.п.")]
        public float value;
        public TreeNodeConfig requires;
        [Tooltip("Узел виден в Пасти только после дара подношений с этим ключом (OfferingUnlock). Пусто — виден всегда")]
        public string requiredOffering;
        public TreeBranch branch;
        [Tooltip("Колонка внутри ветви и строка")]
        public Vector2Int layout;

        public string Name => Loc.T(displayName);
        public string Desc => Loc.T(description);
        public int cost = 30;
    }

    /// <summary>Награда Шкалы подношений.</summary>
    [Serializable]
    public class OfferingReward
    {
        public string title;
        [TextArea] public string description;
        public OfferingPlace place;
        [Tooltip("Что открывает дар (см. OfferingUnlock): враг в забеге, узлы Пасти с таким же requiredOffering. Пусто — заглушка")]
        public string unlock;
        public string Title => Loc.T(title);
        public string Desc => Loc.T(description);
    }

    /// <summary>Ключи <see cref="OfferingReward.unlock"/>, по которым дар что-то открывает.</summary>
    public static class OfferingUnlock
    {
        public const string Pixie = "pixie";
        public const string ChestRunner = "chest_runner";
        public const string ItemPrefix = "item:";

        /// <summary>Ключ дара, открывающего предмет</summary>
        public static string Item(string itemId) => ItemPrefix + itemId;

        /// <summary>Предмет из ключа дара, если это ключ вида «item:&lt;id&gt;»</summary>
        public static ItemConfig ItemOf(string key)
        {
            // A null or empty key, a key without the prefix, or a database that is not loaded yet
            // all return null instead of throwing. The Pixie and ChestRunner keys therefore never
            // resolve to an item.
            if (string.IsNullOrEmpty(key) || !key.StartsWith(ItemPrefix) || GameDatabase.I == null)
                return null;
            // The range slice drops the prefix characters, so "item:saw" is looked up as "saw".
            return GameDatabase.I.Item(key[ItemPrefix.Length..]);
        }
    }

    [CreateAssetMenu(menuName = "Teeth/Vortex Config")]
    public class VortexConfig : ScriptableObject
    {
        [Header("Время")]
        public float baseStartTime = 10f;
        public float timeCap = 30f;
        [Tooltip("Уровней кормления Пасти (ромб «Накормить» в Гробнице); цена уровня в великих душах — 1, 2, 3…")]
        [FormerlySerializedAs("maxBoughtSeconds")]
        public int maxFeedLevels = 3;
        [Tooltip("Сколько секунд к старту даёт один уровень кормления")]
        public float secondsPerFeed = 1f;
        [Tooltip("Из времён раздельных великих душ (обмен между сложностями): не используется")]
        public int greatSoulExchangeRate = 5;
        [Tooltip("Из времён раздельных великих душ (обмен вниз): не используется")]
        public int greatSoulExchangeDownRate = 3;

        [Header("Подношения")]
        [Tooltip("Длина шкалы подношений в делениях")]
        public int offeringMax = 100;
        [Tooltip("Каждые столько делений открывается дар")]
        public int offeringStep = 10;
        [Tooltip("Сколько делений даёт одна великая душа")]
        public int offeringPerSoul = 1;
        [Tooltip("Дары шкалы по порядку: первый — на offeringStep делениях. Пока заглушки")]
        public OfferingReward[] offeringRewards =
        {
            new() { title = "Дар I",   place = OfferingPlace.Run },
            new() { title = "Дар II",  place = OfferingPlace.Hub },
            new() { title = "Дар III", place = OfferingPlace.Run },
            new() { title = "Дар IV",  place = OfferingPlace.Hub },
            new() { title = "Дар V",   place = OfferingPlace.Run },
            new() { title = "Дар VI",  place = OfferingPlace.Hub },
            new() { title = "Дар VII",  place = OfferingPlace.Run },
            new() { title = "Дар VIII", place = OfferingPlace.Hub },
            new() { title = "Дар IX",   place = OfferingPlace.Run },
            new() { title = "Дар X",    place = OfferingPlace.Hub },
        };

        [Header("Радиус: R = Rmin + (Rmax - Rmin) * (T / Tcap)^p")]
        public float rMin = 0.8f;
        public float rMax = 8.5f;
        public float exponent = 0.6f;

        [Header("Центр")]
        public float centerFollowGain = 2.5f;
        public float centerMaxSpeed = 3f;

        [Header("Отталкивание")]
        [Tooltip("За сколько секунд видимый радиус догоняет настоящий")]
        public float pushSettleTime = 0.15f;
        /// <summary>
        /// Range only limits the inspector slider to 0.2–1. Values set from code are not clamped.
        /// </summary>
        [Range(0.2f, 1f)]
        public float pushDamping = 0.5f;

        [Header("Смыкание")]
        public float closeDuration = 0.5f;

        [Header("Босс")]
        public float bossMinRadius = 3f;
        public float bossExpandDuration = 0.5f;
        [Tooltip("За сколько секунд боя с боссом кольцо сжимается (раз в секунду понемногу) до bossEndRadius")]
        public float bossTime = 60f;
        [Tooltip("Радиус кольца в конце отсчёта боя с боссом: дальше оно не сжимается, бой идёт в тесноте")]
        public float bossEndRadius = 3f;
        [Tooltip("На сколько секунд отодвигает отсчёт каждый убитый приспешник босса (не больше полного времени)")]
        public float bossKillTime = 1f;

        [Header("Вид")]
        public float wobbleAmplitude = 0.1f;
        public float wobbleWaves = 7f;
        public float wobbleSpeed = 4f;
        public float toothSpacing = 0.42f;
        public float toothLength = 0.42f;
        public float toothWidth = 0.34f;
        public float cameraHalfHeight = 9f;

        /// <summary>
        /// Time is divided by timeCap and clamped to 0..1, so the radius stays at rMax after
        /// timeCap and at rMin for negative time. With the defaults, t = 15 gives n = 0.5 and
        /// 0.5^0.6 ≈ 0.66, so R ≈ 0.8 + 7.7 × 0.66 ≈ 5.88. An exponent below 1 makes the ring widen
        /// fast early and slowly near the cap.
        /// </summary>
        public float RadiusFor(float t)
        {
            float n = Mathf.Clamp01(t / timeCap);
            return rMin + (rMax - rMin) * Mathf.Pow(n, exponent);
        }
    }

    [CreateAssetMenu(menuName = "Teeth/Vow Config")]
    public class VowConfig : ScriptableObject
    {
        public string id;
        public string displayName;
        [TextArea] public string description;
        public IconShape icon = IconShape.Skull;
        [Tooltip("Значок в углу иконки (стрелки у «Усиленных врагов»). Diamond — без значка")]
        public IconShape badge = IconShape.Diamond;
        public bool hasBadge;
        [Min(1)] public int cost = 1;
        [Tooltip("Прибавка к золоту, душам и счёту забега: 0.05 = +5%")]
        public float bonus = 0.05f;
        public VowEffect effect;
        public float value;
        public float value2;

        public string Name => Loc.T(displayName);
        public string Desc => Loc.T(description);
        /// <summary>
        /// Rounds the fraction to a whole percent, so 0.05 becomes 5 and 0.125 becomes 13.
        /// </summary>
        public int BonusPercent => Mathf.RoundToInt(bonus * 100f);
    }

    [Serializable]
    public class WeightedEnemy
    {
        public EnemyConfig enemy;
        public float weight = 1f;
    }

    [Serializable]
    public class WaveRow
    {
        public float startTime;
        public List<WeightedEnemy> enemies = new();
        public float hpMultiplier = 1f;
        public float spawnsPerSecond = 3f;
    }

    [Serializable]
    public class ScheduledSpawn
    {
        public float time;
        public EnemyConfig enemy;
        public int count = 1;
    }

    [CreateAssetMenu(menuName = "Teeth/Wave Table")]
    public class WaveTable : ScriptableObject
    {
        public List<WaveRow> rows = new();
        public List<ScheduledSpawn> scheduled = new();
        public float bossTime = 60f;
        public int maxEnemies = 150;
        [Tooltip("Враги появляются на расстоянии R + offset от центра")]
        public float spawnRingOffset = 1.5f;

        public WaveRow RowAt(float time)
        {
            // The first row is the fallback, so a time earlier than every startTime still gets row
            // 0, and an empty list returns null.
            WaveRow best = rows.Count > 0 ? rows[0] : null;
            // The loop keeps the last row in list order whose startTime has been reached, so rows
            // must be sorted by startTime. With rows at 0, 30 and 60, time 45 selects the 30 row.
            foreach (var r in rows)
                if (time >= r.startTime) best = r;
            return best;
        }
    }
}

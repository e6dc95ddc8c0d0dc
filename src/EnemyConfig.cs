/*
 * Describes one enemy kind as an asset: identity, localized name and description, movement,
 * reward, look, attack timing and the settings of each special ability and boss attack. Behaviour
 * holds a string identifier rather than code, and splitInto and summonPool point at other enemy
 * assets. Many fields belong to only one behaviour, and the tooltips say which. Several fields
 * switch their feature off at 0, and waveRadius and shieldFraction default to 0.
 */
using UnityEngine;

namespace Teeth
{
    [CreateAssetMenu(menuName = "Teeth/Enemy Config")]
    public class EnemyConfig : ScriptableObject
    {
        public string id;
        public string displayName;
        // Описание для Кодекса
        [Tooltip("Описание для Кодекса")] [TextArea] public string description;
        /// <summary>
        /// Name and Desc pass the stored strings through Loc.T on each read. The serialized
        /// displayName and description fields hold what the asset stores.
        /// </summary>
        public string Name { get { return Loc.T(displayName); } }
        public string Desc { get { return Loc.T(description); } }

        [Tooltip("Идентификатор поведения из EnemyBehaviours")]
        public string behaviour = "chaser";
        [Header("Основное")]
        public float hp = 8f;
        public float speed = 2.6f;
        public float radius = 0.35f;

        [Header("Награда")]
        public float timeReward = 0.35f;
        public int souls = 1;
        public int gold = 1;
        /// <summary>
        /// No initializer, so a new asset gives no great souls unless the value is set.
        /// </summary>
        public int greatSouls;

        [Header("Вид")]
        public Color color = Color.gray;
        public EnemyShape shape;
        public bool flying;
        /// <summary>
        /// Elite and boss are separate flags, and an asset may set both.
        /// </summary>
        public bool elite;
        public bool boss;

        [Header("Атака")]
        public float attackInterval = 2.2f;
        public float telegraph = 0.5f;
        public float projectileSpeed = 6f;
        public int projectileCount = 1;
        public float preferredDistance = 5f;
        public float attackRange = 7f;
        public float dashSpeed = 12f;
        public float dashDistance = 6f;

        [Header("Особые свойства")]
        [Tooltip("Щитоносец: половина угла неуязвимого фронта, 0 — нет щита")]
        public float frontArmorHalfAngle;
        [Tooltip("Сколько ударов в щит он выдерживает, прежде чем расколоться")]
        public int armorHits = 3;
        public float explodeRadius = 2f;
        public float explodeDelay = 0.6f;
        [Tooltip("Урон взрыва по другим врагам в радиусе (герою взрыв снимает сердце)")]
        public float explodeEnemyDamage = 15f;
        public int splitCount = 2;
        /// <summary>
        /// Holds a reference to another enemy asset that stays null until set, so splitCount only
        /// has something to spawn once this is assigned.
        /// </summary>
        public EnemyConfig splitInto;
        public float teleportInterval = 4f;
        public float teleportDistance = 2.5f;
        public float waveAmplitude = 1.2f;
        public float waveFrequency = 3f;
        [Tooltip("Знаменосец: радиус знамени (враги в нём быстрее). Живчик: радиус области усиления после смерти")]
        public float auraRadius = 1.4f;
        [Tooltip("Живчик: сколько секунд держится область усиления; оружие героя в ней бьёт сильнее и чаще")]
        public float buffZoneTime = 6f;
        public float buffZoneDamage = 0.3f;
        public float buffZoneHaste = 0.1f;
        [Tooltip("Убегающие (живчик, сундук на ножках): через столько секунд зарываются и уходят без награды. 0 — не уходят")]
        public float fleeTime = 14f;
        [Tooltip("Сундук на ножках: в каком радиусе от места смерти падает сундук")]
        public float chestDropRadius = 4f;
        [Tooltip("Падальщик: сколько здоровья возвращает съеденный миньон (растёт вместе со здоровьем сложности)")]
        public float healPerMinion = 5f;

        /// <summary>
        /// Defaults to 0, which the tooltip reads as no limit.
        /// </summary>
        [Tooltip("Сколько таких врагов может быть на арене одновременно (0 — без предела). Сверх предела волна выпускает других врагов.")]
        public int maxAlive;

        [Header("Босс")]
        public float ramInterval = 6f;
        public float ramTelegraph = 0.8f;
        public float ramSpeed = 14f;
        public float summonInterval = 8f;
        public float summonTelegraph = 0.5f;
        public int summonCount = 4;
        /// <summary>
        /// Range keeps this fraction between 0 and 1: at 0.5 the summon condition concerns the boss
        /// being below half of its health.
        /// </summary>
        [Range(0f, 1f)] public float summonBelowHpFraction = 0.5f;
        /// <summary>
        /// May be null or empty on a new asset, because the array has no initializer.
        /// </summary>
        public EnemyConfig[] summonPool;

        [Tooltip("Трек боя (Music/<имя>); пусто — трек с id босса")]
        public string music;

        /// <summary>
        /// Sector attack settings: interval, telegraph and hold are in seconds, and the width is in
        /// degrees. Range keeps sectorDepth between 0 and 1.
        /// </summary>
        public float sectorInterval = 3.5f;
        public float sectorTelegraph = 0.9f;
        public float sectorWidthDeg = 55f;
        [Range(0f, 1f)] public float sectorDepth = 0.55f;
        public float sectorHold = 0.45f;

        [Tooltip("Teeth: раз в столько секунд в первой фазе бросает колбу туда, где стоит герой. 0 — не бросает")]
        public float flaskInterval = 5f;
        [Tooltip("Сколько секунд колба летит — столько же горит красный круг на месте падения")]
        public float flaskFlightTime = 1f;
        [Tooltip("Радиус, в котором разбитая колба ранит героя")]
        public float flaskRadius = 0.85f;
        [Tooltip("Сколько секунд после разбитой колбы на её месте остаётся лужа, ранящая героя. 0 — без лужи")]
        public float flaskPuddleTime = 2.5f;
        [Tooltip("Радиус лужи от колбы")]
        public float flaskPuddleRadius = 0.85f;

        [Header("Прыжок (прыгун, латник, пике стервятника)")]
        [Tooltip("Сколько секунд враг в прыжке: после приседа столько же горит красный круг приземления")]
        public float leapTime = 0.75f;
        [Tooltip("Радиус приземления: герой в нём теряет сердце")]
        public float leapRadius = 1.2f;

        // Волна от приземления прыгуна: пока расходится, герой ранен; увернуться можно только рывком
        [Tooltip("Волна от приземления: до какого радиуса расходится (0 — без волны). Увернуться можно только рывком")]
        public float waveRadius;
        public float waveSpeed = 7f;

        [Header("Щит босса (латник)")]
        [Tooltip("Запас щита в долях здоровья босса: удары спереди (frontArmorHalfAngle) бьют по щиту, пока он цел")]
        [Range(0f, 1f)] public float shieldFraction;
    }
}

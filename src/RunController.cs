using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Random = UnityEngine.Random;

namespace Teeth
{
    /// <summary>
    /// Also implements IDebugHost, so the debug panel can read a status line, skip stage time and
    /// trigger weapon rebuilds while a run is live.
    /// </summary>
    public class RunController : MonoBehaviour, IDebugHost
    {
        [SerializeField]
        private UIDocument hudDocument;
        [SerializeField]
        private UIDocument resultsDocument;
        [SerializeField]
        private UIDocument debugDocument;
        [SerializeField]
        private Camera worldCamera;

        /// <summary>
        /// Arena objects that TickObjects updates and tests for touches. Dead entries are removed
        /// only after the whole pass, so indices stay valid when an object dies partway through the
        /// loop.
        /// </summary>
        private readonly List<ArenaObject> m_Objects = new List<ArenaObject>();
        /// <summary>
        /// Run times, in seconds, at which the maw spits a chest. Start fills the list from tree
        /// nodes and TickPlaying drains it, so each entry fires once.
        /// </summary>
        private readonly List<float> m_SpitTimes = new List<float>();
        /// <summary>
        /// Starts far in the past, so the first heart drop is never held back by the drop cooldown.
        /// </summary>
        private float m_LastHeartDrop = -999f;
        /// <summary>
        /// Next RunTime at which the trickle adds vortex time. It starts at TrickleFirst and steps
        /// by TrickleEvery, giving 5, 15, 25 and so on.
        /// </summary>
        private float m_NextTrickle = TrickleFirst;
        /// <summary>
        /// Seconds added to the vortex per trickle, summed from altars in Start. A value of zero
        /// turns the trickle off entirely.
        /// </summary>
        private float m_Trickle;
        private const float TrickleFirst = 5f;
        private const float TrickleEvery = 10f;

        /// <summary>
        /// Global light intensity in a normal run is GlobalLight × Vows.Light, further multiplied
        /// by DarknessLight under the Darkness rule. For example, Light 1 in darkness gives 0.26 ×
        /// 0.05 = 0.013, while a showcase always uses ShowcaseLight.
        /// </summary>
        private const float DarknessLight = 0.05f;
        private const float GlobalLight = 0.26f;
        private const float ShowcaseLight = 0.5f;

        /// <summary>
        /// Length of the intro zoom in unscaled seconds. m_IntroT counts up toward it, and setting
        /// m_IntroT equal to it skips the intro.
        /// </summary>
        private const float IntroTime = 0.85f;
        private float m_IntroT;
        /// <summary>
        /// Set before the run scene loads. When it is true, the intro plays behind a black fade.
        /// Start clears it for normal runs but leaves it untouched for a showcase.
        /// </summary>
        public static bool IntroFromHub;
        private VisualElement m_IntroFade;

        /// <summary>
        /// RunTime when the boss appeared, which the fast_boss feat in RecordBossFeats measures
        /// from.
        /// </summary>
        private float m_BossStart;
        /// <summary>
        /// Radius the ring shrinks from during the boss phase. It is never below the config's
        /// bossMinRadius.
        /// </summary>
        private float m_BossStartRadius;
        /// <summary>
        /// Last whole second of BossTimeLeft that ApplyBossRing acted on, so the ring radius
        /// changes once per second rather than every frame.
        /// </summary>
        private int m_BossShownSeconds;
        /// <summary>
        /// Static, so it outlives a scene reload. It is handed to PickBoss as the previous boss and
        /// is updated only when the difficulty picks its boss at random and the run is not endless.
        /// </summary>
        private static EnemyConfig s_LastBoss;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points to this instance, so a
        /// newer controller keeps the slot.
        /// </summary>
        public static RunController I { get; private set; }
        public GameDatabase Db { get; private set; }
        public DifficultyConfig Difficulty { get; private set; }
        public RunVows Vows { get; private set; }
        public ChallengeConfig Challenge { get; private set; }
        /// <summary>
        /// False whenever no challenge is active, so the rule checks elsewhere need no null test.
        /// </summary>
        public bool Rule(ChallengeRule rule) { return Challenge != null && Challenge.rule == rule; }
        public bool InDarkness { get { return Rule(ChallengeRule.Darkness); } }
        // The only weapon that works in the Loner challenge.
        public int LonerUid { get; set; } = -1;
        public SpritePool Pool { get; private set; }
        public FxSystem Fx { get; private set; }
        public Scheduler Schedule { get; private set; }
        public Arena Arena { get; private set; }
        public VortexSystem Vortex { get; private set; }
        public Player Player { get; private set; }
        public EnemyManager Enemies { get; private set; }
        public ProjectileSystem Projectiles { get; private set; }
        public WeaponRunner Weapons { get; private set; }
        public ShrineSystem Shrines { get; private set; }
        public HazardSystem Hazards { get; private set; }
        public BloodBoons Blood { get; private set; }
        public SpawnDirector Spawner { get; private set; }
        public RunStats Stats { get; private set; }
        public RunLoot Loot { get; private set; }
        public HudView Hud { get; private set; }
        public Camera Camera { get { return worldCamera; } }

        public float RunTime { get; private set; }
        public bool BossPhase { get; private set; }
        public float BossTimeLeft { get; private set; }
        public Enemy Boss { get; private set; }
        public RunPhase Phase { get; private set; }
        public bool Paused { get; private set; }
        /// <summary>
        /// True in every phase except Playing, which includes Dying, Closing and Victory as well as
        /// Results.
        /// </summary>
        public bool Ended { get { return Phase != RunPhase.Playing; } }
        public int Seed { get; private set; }
        /// <summary>
        /// Uses stage time, so the spawner's hp curve restarts at each endless stage.
        /// </summary>
        public float CurrentHpMultiplier { get { return Spawner.HpMultiplier(StageTime); } }
        public EndlessConfig Endless { get; private set; }
        public int EndlessStage { get; private set; }
        /// <summary>
        /// Time since the current endless stage began. m_StageStart stays 0 outside endless mode,
        /// so there it equals RunTime.
        /// </summary>
        public float StageTime { get { return RunTime - m_StageStart; } }
        public IReadOnlyList<ArenaObject> Objects { get { return m_Objects; } }

        private float m_StageStart;
        private TeethRingView m_Ring;
        private RewardFx m_Rewards;
        private LootDrops m_Drops;
        private SilhouetteView m_Silhouettes;
        private EnemyOverlay m_Overlay;
        private AbyssVoidView m_Abyss;
        private ResultsView m_Results;
        private DebugPanel m_Debug;
        /// <summary>
        /// Boss chosen for each endless stage, built lazily by EndlessBoss. Both the HUD label and
        /// StartBoss read this list, so they always agree on a stage's boss.
        /// </summary>
        private readonly List<EnemyConfig> m_EndlessBosses = new List<EnemyConfig>();
        /// <summary>
        /// Each kill adds one and resets m_StreakTimer to 0.7 s. TickPlaying zeroes the streak once
        /// 0.7 s of game time pass without a kill.
        /// </summary>
        private int m_KillStreak;
        private float m_StreakTimer;

        /// <summary>
        /// Start sets the gloom fields. Under Darkness, enemies get zero gloom and the near and far
        /// gloom distances shrink to 1.6 and 3.4.
        /// </summary>
        public float EnemyGloom { get; private set; } = 1f;
        public float GloomNear { get; private set; } = 3.5f;
        public float GloomFar { get; private set; } = 9f;
        public float WeaponDamageMultiplier { get; private set; } = 1f;
        public float ElementDamageMultiplier { get; private set; } = 1f;
        public float ArtifactCooldownMultiplier { get; private set; } = 1f;
        /// <summary>
        /// Current camera shake strength. Shake raises it and DrawWorld decays it by 2.5 per
        /// second.
        /// </summary>
        private float m_Shake;
        /// <summary>
        /// Unscaled seconds since Victory began, which drive the final-victory animation and the
        /// minimum victory wait.
        /// </summary>
        private float m_VictoryT;
        private bool m_FinalVictory;
        /// <summary>
        /// Accumulated animation time for the teeth ring. It also advances in Closing, Dying and
        /// showcase, where RunTime does not.
        /// </summary>
        private float m_RingTime;
        /// <summary>
        /// Keeps Update idle until Start has built every subsystem.
        /// </summary>
        private bool m_Ready;

        // showcase mode: a sandbox render build for the hub display screen

        public class ShowcaseRequest
        {
            /// <summary>
            /// build is handed to Profile.BeginSandbox, target becomes the camera's render texture,
            /// and radius pins the ring and sets the camera half-height to radius + 0.35.
            /// </summary>
            public string build;
            public RenderTexture target;
            public float radius;
        }

        /// <summary>
        /// Set by the caller before the scene loads. Awake takes it and clears it, so a later
        /// normal load does not inherit the showcase.
        /// </summary>
        public static ShowcaseRequest PendingShowcase;
        /// <summary>
        /// A showcase keeps at most five enemies alive, each spawned with a hit-point multiplier of
        /// ShowcaseHp.
        /// </summary>
        private const int ShowcaseCrowd = 5;
        private const float ShowcaseHp = 5f;
        private static readonly string[] k_ShowcaseEnemies =
            { "crawler", "flyer", "spitter", "shieldbearer", "shadow", "brute", "splitter", "exploder" };
        public ShowcaseRequest Showcase { get; private set; }
        private float m_ShowcaseSpawn;

        private void Awake()
        {
            I = this;
            Showcase = PendingShowcase;
            PendingShowcase = null;
            if (Showcase == null)
            {
                // A normal run resets the time scale in case the previous scene left it at zero.
                Time.timeScale = 1f;
                return;
            }
            if (worldCamera != null)
            {
                // The sandbox camera draws into the request's texture, and its AudioListener is
                // turned off so it does not act as a second listener.
                worldCamera.targetTexture = Showcase.target;
                AudioListener listener;
                if (worldCamera.TryGetComponent(out listener))
                {
                    listener.enabled = false;
                }
            }
        }

        /// <summary>
        /// Restores the global time scale and, for a showcase, ends the sandbox profile and unmutes
        /// sound effects that TickShowcase muted.
        /// </summary>
        private void OnDestroy()
        {
            if (I == this) { I = null; }
            Time.timeScale = 1f;
            if (Showcase != null)
            {
                Profile.EndSandbox();
                Sfx.Muted = false;
            }
        }

        /// <summary>
        /// Builds the run in dependency order: profile selections first, then lighting and the
        /// pool, then the world systems, the arena objects, the UI views and finally the intro.
        /// m_Ready is set last so Update never sees a half-built run.
        /// </summary>
        private void Start()
        {
            Shapes.UseArt();
            Db = GameDatabase.I;
            if (Showcase != null)
            {
                // Must come before anything else reads Profile, so the sandbox build is what the
                // rest of Start sees.
                Profile.BeginSandbox(Showcase.build);
            }
            // Precedence: a challenge only outside a showcase, and endless only when no challenge
            // is active. Difficulty comes from the challenge tier, then the endless base
            // difficulty, then the player's selection.
            Challenge = Showcase == null ? Profile.SelectedChallenge : null;
            Endless = Challenge == null && Profile.EndlessActive ? Db.endless : null;
            Difficulty = Challenge != null && Challenge.tier != null ? Challenge.tier
                : Endless != null ? Endless.baseDifficulty
                : Profile.SelectedDifficulty;
            // Challenge runs ignore the chosen vows and pass the tier's wrathFrom. Other runs use
            // the selected vows only once vows are unlocked, and never in a showcase.
            Vows = Challenge != null ? new RunVows(null, Difficulty.wrathFrom)
                : new RunVows(Showcase == null && Profile.Data.vowsUnlocked ? Profile.SelectedVows : null, -1);
            // Gloom is 1 in a showcase and 0 in Darkness. Otherwise it is 0.42 when a vow dims the
            // light and 0.6 when it does not.
            EnemyGloom = Showcase != null ? 1f
                : InDarkness ? 0f
                : Vows.Light < 1f ? 0.42f : 0.6f;
            Enemy.EffectsSealed = Rule(ChallengeRule.SealedMagic);
            if (InDarkness)
            {
                GloomNear = 1.6f;
                GloomFar = 3.4f;
            }
            // Tick count at launch, so each run gets a new arena layout. The debug panel shows it.
            Seed = System.Environment.TickCount;

            if (Showcase == null)
            {
                Music.Play("run", 2f, false);
                Ambience.StopAll(1.5f);
                Ambience.Loop("drone", "abyss_drone", 0.35f, 3f);
            }

            Transform worldRoot = new GameObject("World").transform;
            Pool = new SpritePool(worldRoot, 700);
            // Night art is lit by the visibility light and the player's aura
            Pool.Unlit = order => order >= 20 || order == -4
                || (order >= 9 && order <= 14);
            // Only sorting order 16 is routed to the effects layer.
            Pool.Effects = order => order == 16;
            // Every global 2D light in the scene gets the same intensity and a cool blue tint.
            // Other light types are left alone.
            foreach (UnityEngine.Rendering.Universal.Light2D light in FindObjectsByType<UnityEngine.Rendering.Universal.Light2D>(FindObjectsSortMode.None))
            {
                if (light.lightType == UnityEngine.Rendering.Universal.Light2D.LightType.Global)
                {
                    light.intensity = Showcase != null ? ShowcaseLight
                        : GlobalLight * Vows.Light * (InDarkness ? DarknessLight : 1f);
                    light.color = new Color(0.78f, 0.8f, 0.95f);
                }
            }
            Fx = new FxSystem(Pool);
            Fx.Particles = new RunParticles(worldRoot);
            Schedule = new Scheduler();
            Stats = new RunStats();
            Loot = new RunLoot();

            Arena = new Arena(Db.arena.size);
            Arena.BuildVisuals(Pool);
            // The vortex starts with the profile's start time inside the arena bounds, and its
            // drain rate is then scaled by the MawSpeed vow.
            Vortex = new VortexSystem(Db.vortex, Profile.StartTime(), Arena.bounds);
            Vortex.DrainRate = Vows.MawSpeed;
            m_Ring = new TeethRingView(Db.vortex, Pool);
            if (Showcase != null)
            {
                // The showcase pins a fixed ring at the origin and hides the teeth and darkness,
                // so only the fight inside is visible.
                Vortex.Pin(Vector2.zero, Showcase.radius);
                m_Ring.TeethAlpha = 0f;
                m_Ring.DarknessAlpha = 0f;
            }

            // Hearts never drop below 1 from vows; for example, 3 starting hearts with LessHearts
            // 4 still gives 1. OneLife and NoDash are applied afterwards and override everything.
            int hearts = Mathf.Max(1, Profile.StartHearts() - Vows.LessHearts);
            int dashes = Db.player.dashCharges + Profile.AltarCount(AltarEffect.DashCharges);
            if (Rule(ChallengeRule.OneLife)) { hearts = 1; }
            if (Rule(ChallengeRule.NoDash)) { dashes = 0; }
            WeaponDamageMultiplier = Profile.WeaponDamageMultiplier;
            ElementDamageMultiplier = Profile.ElementDamageMultiplier;
            ArtifactCooldownMultiplier = Profile.ArtifactCooldownMultiplier;
            m_Trickle = Profile.AltarSum(AltarEffect.TimeTrickle);
            Player = new Player(this, Db.player, hearts, dashes);
            Enemies = new EnemyManager(this);
            Projectiles = new ProjectileSystem(this);
            Shrines = new ShrineSystem(this, Db.shrine);
            Hazards = new HazardSystem(this);
            Blood = new BloodBoons(this);
            // Wave spawn rate combines the difficulty multiplier with the SpawnRate vow.
            Spawner = new SpawnDirector(this, Difficulty.waves, Difficulty.hpMultiplier,
                Difficulty.spawnMultiplier * Vows.SpawnRate, Vows.ExtraElites);
            // Invasion and WanderingMaw both take their strength from the challenge's value.
            if (Rule(ChallengeRule.Invasion)) { Spawner.EliteOnly(Challenge.value); }
            if (Rule(ChallengeRule.WanderingMaw)) { Vortex.Wander = Challenge.value; }
            m_Rewards = new RewardFx(this);
            m_Drops = new LootDrops(this);
            m_Silhouettes = new SilhouetteView(this);
            m_Overlay = new EnemyOverlay(this);
            m_Abyss = new AbyssVoidView(Pool);

            // Generated arena objects appear only in a real run. A showcase starts with an empty
            // object list.
            if (Showcase == null)
            {
                foreach (ArenaSpawn spawn in ArenaGenerator.Generate(Db.arena, Difficulty, Profile.Data.treeNodes, Seed))
                {
                    ArenaObjectFactory.Create(this, spawn);
                }
            }
            // Each node's value is compared with RunTime, so it is a spit time in seconds. If both
            // nodes are owned, two chests are queued and can fire in the same frame.
            TreeNodeConfig chest = Profile.Node(TreeEffect.SpitChest);
            if (chest != null) { m_SpitTimes.Add(chest.value); }
            TreeNodeConfig generous = Profile.Node(TreeEffect.GenerousMaw);
            if (generous != null) { m_SpitTimes.Add(generous.value); }

            // With Ignore on the roots, the roots themselves do not catch pointer events while
            // their child elements still can.
            hudDocument.rootVisualElement.pickingMode = PickingMode.Ignore;
            resultsDocument.rootVisualElement.pickingMode = PickingMode.Ignore;
            debugDocument.rootVisualElement.pickingMode = PickingMode.Ignore;

            Loc.Apply(hudDocument.rootVisualElement);
            Loc.Apply(resultsDocument.rootVisualElement);
            Hud = new HudView(hudDocument.rootVisualElement, this);
            // In endless mode the boss bar is replaced by a label naming the stage and its
            // upcoming boss. Building that label already picks the boss for stage 0.
            if (Endless != null) { Hud.HideBoss(EndlessLabel); }
            Weapons = new WeaponRunner(this);
            Weapons.Build();
            m_Results = new ResultsView(resultsDocument.rootVisualElement, this);
            // Only schedules the toasts. They appear 1.2 s later through Schedule.
            if (Challenge != null) { AnnounceChallenge(); }
            m_Debug = new DebugPanel(debugDocument.rootVisualElement, this);

            if (Showcase != null)
            {
                // The showcase skips the intro zoom and hides all three UI documents.
                m_IntroT = IntroTime;
                hudDocument.rootVisualElement.style.display = DisplayStyle.None;
                resultsDocument.rootVisualElement.style.display = DisplayStyle.None;
                debugDocument.rootVisualElement.style.display = DisplayStyle.None;
            }
            if (worldCamera != null)
            {
                worldCamera.orthographic = true;
                worldCamera.orthographicSize = Db.vortex.cameraHalfHeight;
                worldCamera.backgroundColor = Palette.Outside;
            }

            // The intro zoom plays only when the run was entered from the hub. Otherwise m_IntroT
            // starts full and DrawWorld skips the zoom.
            if (!IntroFromHub) { m_IntroT = IntroTime; }
            if (Showcase == null && IntroFromHub)
            {
                // Full-screen black overlay stretched to every edge. DrawWorld fades it out and
                // then removes it from the hierarchy.
                m_IntroFade = new VisualElement { pickingMode = PickingMode.Ignore };
                m_IntroFade.style.position = Position.Absolute;
                m_IntroFade.style.left = m_IntroFade.style.top =
                    m_IntroFade.style.right = m_IntroFade.style.bottom = 0;
                m_IntroFade.style.backgroundColor = Color.black;
                hudDocument.rootVisualElement.Add(m_IntroFade);
            }
            // The flag is used up here. A showcase leaves it alone for the next real run.
            if (Showcase == null) { IntroFromHub = false; }

            Phase = RunPhase.Playing;
            SaveData save = Profile.Data;
            // The controls panel shows once: on the first run, with the tutorial enabled and
            // controls not yet taught. The flag is set in save data before the panel opens.
            if (Showcase == null && save.runsPlayed == 0 && !save.tutorialOff && !save.controlsTaught)
            {
                save.controlsTaught = true;
                Hud.Controls.Show();
            }
            m_Ready = true;
        }

        /// <summary>
        /// Each gate returns early in order: showcase, Results, open shrine hint, practice, then
        /// pause. Only after all of them does the phase tick run with a scaled and clamped delta.
        /// </summary>
        private void Update()
        {
            if (!m_Ready) { return; }
            if (Showcase != null) { TickShowcase(); return; }

            Keyboard kb = Keyboard.current;
            // UI timers use real time capped at 0.1 s, so a long hitch cannot jump them forward.
            float unscaled = Mathf.Min(Time.unscaledDeltaTime, 0.1f);

            if (kb != null && kb.f1Key.wasPressedThisFrame) { m_Debug.ToggleVisible(); }
            m_Debug.Tick();
            // While the debug panel takes text input, the keyboard is treated as absent, which
            // turns off every key check below.
            if (m_Debug.Typing) { kb = null; }

            // Results run at normal time. R restarts the scene and Esc returns to the hub.
            if (Phase == RunPhase.Results)
            {
                Time.timeScale = 1f;
                if (kb != null && kb.rKey.wasPressedThisFrame) { Restart(); }
                else if (kb != null && kb.escapeKey.wasPressedThisFrame) { ToHub(); }
                m_Results.Tick(unscaled);
                return;
            }

            // The shrine hint freezes the world. Any key or a left click closes it, but only once
            // the hint reports it can close.
            if (Hud.ShrineHint.Open)
            {
                Time.timeScale = 0f;
                Mouse hintMouse = Mouse.current;
                bool any = (kb != null && kb.anyKey.wasPressedThisFrame)
                    || (hintMouse != null && hintMouse.leftButton.wasPressedThisFrame);
                if (any && Hud.ShrineHint.CanClose) { Hud.ShrineHint.Close(); }
                Hud.Tick(unscaled);
                return;
            }

            // Practice mode moves only the player and effects, and RunTime does not advance, so
            // spawns, the vortex clock and every timer stay still.
            if (Practice)
            {
                Time.timeScale = 1f;
                float t = Mathf.Min(Time.deltaTime, 0.05f);
                Player.Tick(t, MoveInput(kb), kb != null && kb.spaceKey.wasPressedThisFrame);
                Fx.Tick(t);
                DrawWorld(0f);
                Hud.Tick(unscaled);
                return;
            }

            // Esc first closes the settings panel, and only when that panel is shut does it toggle
            // pause.
            if (Phase == RunPhase.Playing && kb != null && kb.escapeKey.wasPressedThisFrame)
            {
                if (Hud.SettingsOpen) { Hud.CloseSettings(); }
                else { SetPaused(!Paused); }
            }

            if (Paused)
            {
                Time.timeScale = 0f;
                if (kb != null && kb.rKey.wasPressedThisFrame && !Hud.SettingsOpen) { Restart(); }
                Hud.Tick(unscaled);
                return;
            }

            // The step is capped at 0.05 s scaled by the time scale, with the scale floored at
            // 0.05. At scale 1 the cap is 0.05 s and at 0.3 it is 0.015 s, so a hitch never
            // advances the world by more than 50 ms of real time.
            Time.timeScale = DebugFlags.TimeScale * Shrines.ChoiceTimeScale;
            float dt = Mathf.Min(Time.deltaTime, 0.05f * Mathf.Max(0.05f, Time.timeScale));
            m_RingTime += dt;

            switch (Phase)
            {
                case RunPhase.Playing: TickPlaying(dt, unscaled, kb); break;
                case RunPhase.Dying: TickDying(dt); break;
                // While the ring closes, only the vortex, effects and scheduled actions run. The
                // run ends as RingClosed when the close animation reports it has finished.
                case RunPhase.Closing:
                    Vortex.Tick(dt, Player.pos);
                    Fx.Tick(dt);
                    Schedule.Tick(dt);
                    if (Vortex.CloseFinished) { EndRun(RunOutcome.RingClosed); }
                    break;
                case RunPhase.Victory: TickVictory(dt, unscaled, kb); break;
            }

            // Drawing happens in every unpaused phase except Results, which returned earlier.
            DrawWorld(dt);
            Hud.Numbers.Tick(dt, worldCamera);
            Hud.Tick(unscaled);
        }

        /// <summary>
        /// True while the controls panel holds the player in practice mode. It is false before the
        /// HUD exists.
        /// </summary>
        public bool Practice { get { return Hud != null && Hud.Controls.Holding; } }

        /// <summary>
        /// Builds a raw direction from WASD or arrow keys. Opposite keys cancel to zero, and
        /// diagonals come out as (±1, ±1), which has a length of about 1.41.
        /// </summary>
        private static Vector2 MoveInput(Keyboard kb)
        {
            Vector2 move = Vector2.zero;
            if (kb == null) { return move; }
            if (kb.wKey.isPressed || kb.upArrowKey.isPressed) { move.y++; }
            if (kb.sKey.isPressed || kb.downArrowKey.isPressed) { move.y--; }
            if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) { move.x--; }
            if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) { move.x++; }
            return move;
        }

        /// <summary>
        /// Advances the clock and player first, then the vortex, boss timer and spawner, timed
        /// rewards, and every world system. After all of that it checks for death and for the
        /// vortex running out.
        /// </summary>
        private void TickPlaying(float dt, float unscaled, Keyboard kb)
        {
            RunTime += dt;
            Vector2 move = MoveInput(kb);
            bool dash = kb != null && kb.spaceKey.wasPressedThisFrame;

            Player.Tick(dt, move, dash);
            Vortex.Tick(dt, Player.pos);
            // The boss timer and the spawner are mutually exclusive. The boss starts in the same
            // frame the spawner's stage time reaches BossTime.
            if (BossPhase)
            {
                TickBossTime(dt);
            }
            if (!BossPhase)
            {
                Spawner.Tick(dt, StageTime);
            }
            if (!BossPhase && StageTime >= Spawner.BossTime)
            {
                StartBoss();
            }
            // m_NextTrickle steps by a fixed 10 s rather than from the current time, so the
            // schedule stays on 5, 15, 25 and so on. It does not run during a boss phase.
            if (!BossPhase && m_Trickle > 0f && RunTime >= m_NextTrickle)
            {
                m_NextTrickle += TrickleEvery;
                Vortex.AddTime(m_Trickle);
                Fx.Ring(Player.pos, 0.3f, 1.2f, Palette.Burn, 0.35f, 14);
            }

            // Walks backwards so RemoveAt does not skip the entry that shifts into the freed slot.
            for (int i = m_SpitTimes.Count - 1; i >= 0; i--)
            {
                if (RunTime < m_SpitTimes[i]) { continue; }
                m_SpitTimes.RemoveAt(i);
                SpitChest();
            }

            Shrines.Tick(dt, unscaled, RunTime, true);
            Weapons.Tick(dt);
            Enemies.Tick(dt);
            Hazards.Tick(dt);
            Blood.Tick(dt);
            Projectiles.Tick(dt);
            TickObjects(dt);
            m_Rewards.Tick(dt);
            m_Drops.Tick(dt);
            Fx.Tick(dt);
            Schedule.Tick(dt);

            m_StreakTimer -= dt;
            if (m_StreakTimer <= 0f) { m_KillStreak = 0; }

            // A system tick above may already have left Playing, for example a boss kill moving to
            // Victory, so the death and timeout checks apply only while the run is still Playing.
            if (Phase != RunPhase.Playing) { return; }
            // Death is checked before vortex timeout, so losing the last heart in the same frame
            // as time runs out counts as HeartsLost.
            if (Player.hearts <= 0)
            {
                Phase = RunPhase.Dying;
                Player.Die();
                Shrines.Cancel();
                Shake(0.35f);
                Sfx.Play("hurt", 0.9f, 0.6f, 0.02f);
                return;
            }
            // A frozen vortex in the boss phase cannot time out. The player is hidden at 60% of
            // the close animation through Schedule, which keeps ticking in the Closing phase.
            if (!BossPhase && Vortex.T <= 0f)
            {
                Phase = RunPhase.Closing;
                Vortex.StartClosing();
                Shrines.Cancel();
                Sfx.Play("teeth", 1f, 0.6f, 0.02f);
                Shake(0.4f);
                Schedule.After(Db.vortex.closeDuration * 0.6f, () => Player.SetVisible(false));
            }
        }

        /// <summary>
        /// Showcase tick: no input, spawner, shrines or drops, just a scripted crowd for the
        /// weapons to fight. Sound stays muted for the tick and is unmuted in finally even if a
        /// tick throws.
        /// </summary>
        private void TickShowcase()
        {
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            m_RingTime += dt;
            Sfx.Muted = true;
            try
            {
                RunTime += dt;
                Player.Tick(dt, Vector2.zero, false);
                Vortex.Tick(dt, Player.pos);
                SpawnShowcaseEnemies(dt);
                Weapons.Tick(dt);
                Enemies.Tick(dt);
                Hazards.Tick(dt);
                Blood.Tick(dt);
                Projectiles.Tick(dt);
                TickObjects(dt);
                m_Rewards.Tick(dt);
                Fx.Tick(dt);
                Schedule.Tick(dt);
                DrawWorld(dt);
            }
            finally
            {
                Sfx.Muted = false;
            }
        }

        /// <summary>
        /// Waits a random 0.6–1.4 s between spawns and spawns nothing while five enemies are alive.
        /// An id not found in the database just waits out the next interval. Enemies appear just
        /// inside the ring, for example radius 4 and enemy radius 0.5 gives 4 − 0.5 − 0.4 = 3.1
        /// from the centre, with 0.5 as the minimum.
        /// </summary>
        private void SpawnShowcaseEnemies(float dt)
        {
            m_ShowcaseSpawn -= dt;
            if (m_ShowcaseSpawn > 0f || Enemies.Count >= ShowcaseCrowd) { return; }
            m_ShowcaseSpawn = Random.Range(0.6f, 1.4f);
            string id = k_ShowcaseEnemies[Random.Range(0, k_ShowcaseEnemies.Length)];
            EnemyConfig config = Db.enemies.Find(e => e != null && e.id == id && !e.boss);
            if (config == null) { return; }
            Vector2 at = Vortex.C + Geo.Dir(Random.Range(0f, 360f)) * Mathf.Max(0.5f, Vortex.Radius - config.radius - 0.4f);
            Enemies.Spawn(config, at, ShowcaseHp, true);
        }

        /// <summary>
        /// An object counts as touched when the squared distance is below the squared sum of radii;
        /// for example, 0.5 + 0.4 means touching inside 0.9. A dash is delivered first, and the
        /// touch only if the object survived the dash. Objects added during the loop are ticked in
        /// the same pass, because Count is read on every iteration.
        /// </summary>
        private void TickObjects(float dt)
        {
            for (int i = 0; i < m_Objects.Count; i++)
            {
                ArenaObject obj = m_Objects[i];
                if (!obj.alive) { continue; }
                obj.Tick(this, dt);
                if (!obj.alive || !obj.CanPickUp) { continue; }
                float reach = obj.radius + Player.Radius;
                if ((obj.pos - Player.pos).sqrMagnitude >= reach * reach) { continue; }
                if (Player.Dashing) { obj.OnDash(this); }
                if (obj.alive) { obj.OnTouch(this); }
            }
            m_Objects.RemoveAll(o => !o.alive);
        }

        private void DrawWorld(float dt)
        {
            float ringRadius = Vortex.VisualRadius;
            // Over 3.5 s the ring radius grows by t² × 20, so at t = 0.5 it is 5 wider. Darkness
            // fades out over the whole span, while the teeth start fading only from t = 0.2.
            if (Phase == RunPhase.Victory && m_FinalVictory)
            {
                // the wall opens and the wave washes out over the whole arena
                float t = Mathf.Clamp01(m_VictoryT / 3.5f);
                ringRadius += t * t * 20f;
                m_Ring.DarknessAlpha = 1f - Mathf.SmoothStep(0f, 1f, t);
                m_Ring.TeethAlpha = 1f - Mathf.SmoothStep(0.2f, 1f, t);
            }
            m_Ring.Draw(Vortex.C, ringRadius, m_RingTime, dt, Vortex.sectors);
            m_Abyss.Draw(Vortex.C, ringRadius, dt, BossPhase, m_Ring.DarknessAlpha, Vortex.C);
            if (Phase == RunPhase.Playing)
            {
                // Silhouettes are drawn only while Playing.
                m_Silhouettes.Draw(m_Objects);
            }
            if (Showcase == null)
            {
                m_Overlay.Draw(dt);
            }
            if (worldCamera != null)
            {
                // Shake decays at 2.5 per second, so a 0.6 shake lasts 0.24 s. The random camera
                // offset is at most half the current strength.
                m_Shake = Mathf.Max(0f, m_Shake - dt * 2.5f);
                Vector2 offset = Random.insideUnitCircle * m_Shake * 0.5f;
                worldCamera.transform.position = new Vector3(Vortex.C.x + offset.x, Vortex.C.y + offset.y, -10f);
                // The showcase frames its pinned radius plus a 0.35 margin. Normal runs use the
                // configured half-height.
                float halfHeight = Showcase != null ? Showcase.radius + 0.35f : Db.vortex.cameraHalfHeight;
                // Ease-out cubic e = 1 − (1 − t)³ on unscaled time. At t = 0.5, e = 0.875, so the
                // half-height is scaled by 0.3 + 0.7 × 0.875 ≈ 0.91 and the roll is 1°. The black
                // fade reaches zero at t = 0.7.
                if (m_IntroT < IntroTime)
                {
                    m_IntroT += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                    float t = Mathf.Clamp01(m_IntroT / IntroTime);
                    float e = 1f - (1f - t) * (1f - t) * (1f - t);
                    halfHeight *= Mathf.Lerp(0.3f, 1f, e);
                    worldCamera.transform.rotation = Quaternion.Euler(0f, 0f, 8f * (1f - e));
                    if (m_IntroFade != null)
                    {
                        m_IntroFade.style.opacity = 1f - Mathf.Clamp01(t / 0.7f);
                    }
                    if (t >= 1f)
                    {
                        worldCamera.transform.rotation = Quaternion.identity;
                        m_IntroFade?.RemoveFromHierarchy();
                        m_IntroFade = null;
                    }
                }
                // During a final victory the camera zooms out by up to 6 units over 4 s, on top of
                // the ring widening.
                if (Phase == RunPhase.Victory && m_FinalVictory)
                {
                    halfHeight += Mathf.SmoothStep(0f, 6f, m_VictoryT / 4f);
                }
                worldCamera.orthographicSize = halfHeight;
            }
        }

        /// <summary>
        /// Keeps the stronger of the current and requested shake rather than adding them, so
        /// repeated small hits never stack.
        /// </summary>
        public void Shake(float amount)
        {
            m_Shake = Mathf.Max(m_Shake, amount);
        }

        /// <summary>
        /// Appended objects are ticked and touch-tested from the next TickObjects pass, or later in
        /// the current pass if added during it.
        /// </summary>
        public void AddObject(ArenaObject o)
        {
            m_Objects.Add(o);
        }

        /// <summary>
        /// The gold penalty is the fraction from Weapons rounded to whole gold; for example, 0.1 of
        /// 57 gold takes 6. Nothing is taken when the rounded amount is 0.
        /// </summary>
        public void OnPlayerHurt(string cause)
        {
            Sfx.Play("hurt", 0.9f, 1f, 0.02f);
            Shake(0.3f);
            Fx.Flash(Player.pos, 1.2f, Palette.WithAlpha(Palette.Danger, 0.6f), 0.25f, 60);
            Hud.OnHurt();
            Loot.Add("hearts_lost", 1);
            float loss = Weapons.GoldLossOnHurt();
            int taken = Mathf.RoundToInt(Loot.gold * loss);
            if (taken > 0)
            {
                Loot.gold -= taken;
                Hud.Toast(Loc.F("Долг взыскан: −{0} золота", taken));
                Sfx.Play("coin", 0.5f, 0.6f, 0.02f);
            }
        }

        /// <summary>
        /// Handles every enemy death in a fixed order: boss-phase timer, vortex time, weapon hooks
        /// and altars, statistics, then effects and streak sound, then currency, great souls and
        /// hearts for rewarding kills. The boss kill is resolved last.
        /// </summary>
        public void OnEnemyKilled(Enemy e, DamageInfo info)
        {
            EnemyConfig cfg = e.cfg;
            float timeGain = 0f;
            bool rewarding = !e.noReward;

            // Killing a non-boss enemy during a live boss phase extends the boss timer.
            if (BossPhase && Phase == RunPhase.Playing && !cfg.boss && e != Boss)
            {
                OnBossMinionKilled();
            }

            // Elites and bosses ignore the difficulty's kill reward multiplier and always get a
            // multiplier of 1.
            bool important = cfg.elite || cfg.boss;
            float diffMult = important ? 1f : Difficulty.killRewardMultiplier;

            // Vortex time is earned only outside the boss phase, using the kill info as it stands
            // after ApplyKill. For example, timeReward 2 × diffMult 0.8 × multiplier 1.5 with no
            // bonus seconds and KillTime 1 gives 2.4 s.
            if (rewarding && !BossPhase && Phase == RunPhase.Playing)
            {
                KillInfo kill = new KillInfo { enemy = e, timeMultiplier = 1f + Profile.AltarSum(AltarEffect.TimeOnKill) };
                Weapons.ApplyKill(info.source, kill);
                timeGain = (cfg.timeReward * diffMult * kill.timeMultiplier + kill.bonusSeconds) * Vows.KillTime;
                Vortex.AddTime(timeGain);
            }

            if (Phase == RunPhase.Playing) { Vows.TryDeathBlast(this, e); }

            Weapons.ApplyAnyKill(info.source, e);
            Enemies.SpreadOnDeath(e);
            // Every live blood altar hears about every death, including non-rewarding ones.
            foreach (ArenaObject obj in m_Objects)
            {
                if (!obj.alive) { continue; }
                if (obj is BloodAltarObject altar) { altar.OnKill(this, e); }
            }
            Stats.AddKill(info, timeGain);
            if (info.minion && rewarding) { Loot.minionKills++; }

            if (rewarding)
            {
                if (cfg.elite) { Loot.Add("elite_kills", 1); }
                if (e.freeze > 0f) { Loot.Add("frozen_kills", 1); }
                if (e.freeze > 0f && info.lightning) { Loot.Add("frozen_lightning_kills", 1); }
                if (e.burnStacks > 0) { Loot.Add("burning_kills", 1); }
                if (e.poisonStacks > 0) { Loot.Add("poisoned_kills", 1); }
            }
            if (cfg.boss && e == Boss && info.minion) { Loot.Add("boss_by_minion", 1); }

            Fx.Burst(e.pos, cfg.color, important ? 18 : 5, important ? 7f : 4f, important ? 0.3f : 0.16f, important ? 0.7f : 0.4f, 10);
            Fx.Flash(e.pos, e.radius * (important ? 2.5f : 1.4f), Palette.WithAlpha(Color.white, 0.7f), 0.15f, 11);

            // Pitch rises 0.035 per streak kill, counting at most 25, so it tops out at 1.875.
            m_KillStreak++;
            m_StreakTimer = 0.7f;
            Loot.Best("kill_streak", m_KillStreak);
            Sfx.Play("kill", important ? 1f : 0.55f, 1f + Mathf.Min(m_KillStreak, 25) * 0.035f, 0.025f);

            if (rewarding)
            {
                // Bosses and elites get three times the particle budget.
                int particleBudget = Db.maxRewardParticles * (important ? 3 : 1);
                float soulMult = 1f + Profile.TreeSum(TreeEffect.SoulGain) + Profile.AltarSum(AltarEffect.SoulGain) + Vows.Bonus;
                float goldMult = GoldGain;
                // Fractional rewards carry over in Loot's remainders. At 0.4 souls per kill the
                // drops are 0, 0, 1 (0.4, 0.8, then 1.2 pays 1 and keeps 0.2).
                int soulValue = Accumulate(ref Loot.soulRemainder, cfg.souls * diffMult * Difficulty.soulMultiplier * soulMult);
                int goldValue = Accumulate(ref Loot.goldRemainder, cfg.gold * diffMult * Difficulty.goldMultiplier * goldMult);
                if (soulValue > 0) { DropReward(e.pos, Currency.Souls, soulValue, particleBudget, important); }
                if (goldValue > 0) { DropReward(e.pos, Currency.Gold, goldValue, particleBudget, important); }

                // Non-boss elites give one extra great soul for each oath taken.
                int great = cfg.greatSouls + (cfg.elite && !cfg.boss ? Vows.Oaths : 0);
                if (great > 0)
                {
                    Loot.greatSouls += great;
                    Fx.Ring(e.pos, 0.3f, 2.4f, Palette.Soul, 0.6f, 14);
                    Hud.Toast(Loc.F("+{0} великая душа", great));
                }

                // A missing id reads as 0, so the first kill of a type stores 1.
                int killCount;
                Loot.kills.TryGetValue(cfg.id, out killCount);
                Loot.kills[cfg.id] = killCount + 1;
                Weapons.OnKillForFury();
                Weapons.OnKillBySource(info.source, e);
                TryDropHeart(e);
            }

            Weapons.OnEnemyDied(e);

            // Comes after every reward, because OnBossKilled collects drops and silently kills the
            // rest of the field.
            if (cfg.boss && e == Boss)
            {
                OnBossKilled(e);
            }
        }

        /// <summary>
        /// flawless_boss checks hearts lost over the whole run, not just the fight. fast_boss needs
        /// the kill within 30 s of the boss appearing. balanced_win needs at least one weapon on
        /// the grid and as many non-weapon grid items as weapons.
        /// </summary>
        private void RecordBossFeats()
        {
            if (Loot.Get("hearts_lost") == 0) { Loot.Best("flawless_boss", 1); }
            if (RunTime - m_BossStart <= 30f) { Loot.Best("fast_boss", 1); }
            int active = 0;
            int filled = 0;
            foreach (ItemData item in Profile.Data.items)
            {
                if (!item.onGrid || item.Config == null) { continue; }
                if (item.Config.kind == ItemKind.Weapon) { active++; }
                else { filled++; }
            }
            if (active > 0 && active == filled) { Loot.Best("balanced_win", 1); }
        }

        /// <summary>
        /// Adds the carried remainder, floors with a 0.0001 tolerance and keeps the rest. For
        /// example, 2.99995 pays 3 and its slightly negative remainder is clamped to 0.
        /// </summary>
        private static int Accumulate(ref float remainder, float value)
        {
            value += remainder;
            int whole = Mathf.FloorToInt(value + 0.0001f);
            remainder = Mathf.Max(0f, value - whole);
            return whole;
        }

        /// <summary>
        /// Sums tree and altar gold bonuses with the vow bonus on top of a base of 1.
        /// </summary>
        private float GoldGain
        {
            get { return 1f + Profile.TreeSum(TreeEffect.GoldGain) + Profile.AltarSum(AltarEffect.GoldGain) + Vows.Bonus; }
        }

        /// <summary>
        /// Waits 1.2 s and does nothing if the run has already ended. The Loner toast appears only
        /// if a weapon with LonerUid exists.
        /// </summary>
        private void AnnounceChallenge()
        {
            Schedule.After(1.2f, () =>
            {
                if (Ended) { return; }
                Hud.Toast(Loc.F("Испытание: {0}", Challenge.Name));
                if (Rule(ChallengeRule.Loner))
                {
                    WeaponInstance chosen = Weapons.weapons.Find(x => x.uid == LonerUid);
                    if (chosen != null) { Hud.Toast(Loc.F("Работает только {0}", chosen.Name)); }
                }
            });
        }

        /// <summary>
        /// Gates apply in order: no hearts in OneLife, only with the HeartsInFlesh node, respecting
        /// the cooldown, then a roll against the elite or normal chance. A drop outside the ring is
        /// pulled in to 0.6 inside the edge; for example, centre 0, radius 5 and a kill at (6, 0)
        /// drops at (4.4, 0).
        /// </summary>
        private void TryDropHeart(Enemy e)
        {
            if (Rule(ChallengeRule.OneLife)) { return; }
            if (!Profile.Has(TreeEffect.HeartsInFlesh)) { return; }
            if (RunTime - m_LastHeartDrop < Db.heartDropCooldown) { return; }
            float chance = e.cfg.elite ? Db.eliteHeartDropChance : Db.heartDropChance;
            if (Random.value >= chance) { return; }
            m_LastHeartDrop = RunTime;
            Vector2 at = e.pos;
            if (!Vortex.Inside(at, 0.6f))
            {
                at = Vortex.C + (at - Vortex.C).normalized * Mathf.Max(0f, Vortex.Radius - 0.6f);
            }
            AddObject(new HeartPickup(this, at, Db.heartLifetime));
        }

        /// <summary>
        /// In a showcase the reward is emitted straight away. Otherwise it becomes a drop that
        /// LootDrops tracks.
        /// </summary>
        private void DropReward(Vector2 at, Currency currency, int amount, int maxParticles, bool big)
        {
            if (Showcase != null) { m_Rewards.Emit(at, currency, amount, maxParticles, big); return; }
            m_Drops.Spawn(at, currency, amount, maxParticles, big);
        }

        public void EmitReward(Vector2 at, Currency currency, int amount)
        {
            m_Rewards.Emit(at, currency, amount, Db.maxRewardParticles, false);
        }

        /// <summary>
        /// Adds the value to the run's loot (souls or gold), plays a slightly varied pickup sound
        /// and bumps the matching HUD counter.
        /// </summary>
        public void Credit(Currency currency, int value)
        {
            if (currency == Currency.Souls)
            {
                Loot.souls += value;
                Sfx.Play("soul", 0.12f, Random.Range(0.95f, 1.15f), 0.04f);
            }
            else
            {
                Loot.gold += value;
                Sfx.Play("coin", 0.1f, Random.Range(0.95f, 1.15f), 0.04f);
            }
            Hud.Bump(currency);
        }

        /// <summary>
        /// The chest is despawned with effects even when the pool is empty, in which case it yields
        /// nothing. Otherwise the item level is the rolled level, raised to the difficulty's chest
        /// minimum, or 1 for items without levels.
        /// </summary>
        public void OpenChest(ChestObject chest)
        {
            List<ItemConfig> pool = Profile.ChestPool(Difficulty);
            chest.Despawn(this);
            Fx.Flash(chest.pos, 1.2f, Palette.PaleGold, 0.4f, 16);
            Fx.Burst(chest.pos, Palette.PaleGold, 10, 5f, 0.15f, 0.5f, 14);
            Sfx.Play("upgrade", 0.6f, 1f, 0.02f);
            if (pool.Count == 0) { return; }
            ItemConfig config = pool[Random.Range(0, pool.Count)];
            int level = config.noLevels ? 1 : Mathf.Max(Profile.RollItemLevel(), Difficulty.chestMinLevel);
            Loot.chestItems.Add(new LootItem { config = config, level = level });
            Hud.SetChests(Loot.chestItems.Count);
            Hud.Toast(level > 1 ? Loc.F("Сундук: {0} {1}", config.Name, ItemShapeElement.LevelText(level)) : Loc.F("Сундук: {0}", config.Name));
        }

        /// <summary>
        /// Gold is drawn from x to max(x, y) inclusive, then scaled by the RichRemains node and the
        /// vow bonus. For example, 4 × 1.5 = 6, then × 1.2 = 7.2, which rounds to 7.
        /// </summary>
        public void BreakRemains(RemainsObject remains)
        {
            remains.Despawn(this);
            Loot.remainsBroken++;
            Vector2Int gold = Difficulty.remainsGold;
            int value = Random.Range(gold.x, Mathf.Max(gold.x, gold.y) + 1);
            TreeNodeConfig rich = Profile.Node(TreeEffect.RichRemains);
            if (rich != null) { value = Mathf.RoundToInt(value * rich.value); }
            value = Mathf.RoundToInt(value * (1f + Vows.Bonus));
            Fx.Burst(remains.pos, Palette.Remains, 8, 4f, 0.15f, 0.5f, 0);
            Sfx.Play("hit", 0.6f, 0.7f, 0.02f);
            m_Rewards.Emit(remains.pos, Currency.Gold, value, Db.maxRewardParticles, false);
        }

        /// <summary>
        /// Tries up to 40 random points within the radius that are 1 inside the ring and not
        /// blocked. If none qualifies, it pulls the start point toward the centre to radius − 1.2
        /// (at least 0.5). The chest starts at the kill point and is launched to the chosen spot.
        /// </summary>
        public void DropChest(Vector2 at, float radius)
        {
            VortexSystem v = Vortex;
            Vector2 spot = at;
            bool found = false;
            for (int i = 0; i < 40 && !found; i++)
            {
                Vector2 candidate = at + Random.insideUnitCircle * radius;
                if (v.Inside(candidate, 1f) && !Arena.Blocked(candidate, 0.5f))
                {
                    spot = candidate;
                    found = true;
                }
            }
            if (!found)
            {
                Vector2 toward = at - v.C;
                float safe = Mathf.Max(0.5f, v.Radius - 1.2f);
                spot = toward.magnitude > safe ? v.C + toward.normalized * safe : at;
            }
            spot = Arena.ClampInside(spot, 1f);
            ChestObject chest = new ChestObject(this, at);
            chest.Launch(at, spot);
            AddObject(chest);
            Sfx.Play("chest", 0.6f, 1.2f, 0.02f);
        }

        /// <summary>
        /// The chest leaves the ring edge at a random angle and lands within ±40° of it, at a
        /// configured fraction of the radius. If all 30 tries are blocked, the last try is still
        /// used, clamped into the arena.
        /// </summary>
        private void SpitChest()
        {
            VortexSystem v = Vortex;
            float angle = Random.Range(0f, 360f);
            Vector2 from = v.C + Geo.Dir(angle) * v.Radius;
            Vector2 to = from;
            for (int i = 0; i < 30; i++)
            {
                to = v.C + Geo.Dir(angle + Random.Range(-40f, 40f)) * v.Radius * Random.Range(Db.spitChestMinFraction, Db.spitChestMaxFraction);
                if (!Arena.Blocked(to, 0.5f)) { break; }
            }
            to = Arena.ClampInside(to, 1f);
            ChestObject chest = new ChestObject(this, from);
            chest.Launch(from, to);
            AddObject(chest);
            Sfx.Play("teeth", 0.6f, 1.4f, 0.02f);
            Hud.Toast(Loc.T("Пасть выплюнула сундук"));
        }

        /// <summary>
        /// Freezes the vortex clock, sets the boss timer and start radius, and picks and scales the
        /// boss. It spawns the boss on the wall opposite the player, optionally adds a second boss,
        /// then switches music and HUD.
        /// </summary>
        private void StartBoss()
        {
            BossPhase = true;
            m_BossStart = RunTime;
            Vortex.Freeze();
            VortexConfig vc = Db.vortex;
            // The timer is at least 1 s, so the ring lerp in ApplyBossRing never divides by a tiny
            // duration.
            BossTimeLeft = Mathf.Max(1f, vc.bossTime);
            m_BossShownSeconds = Mathf.CeilToInt(BossTimeLeft);
            m_BossStartRadius = Mathf.Max(Vortex.Radius, vc.bossMinRadius);
            Vector2 center = Vortex.BossCenter;
            Vector2 fromPlayer = center - Player.pos;
            // If the player stands on the boss centre, a random direction replaces the near-zero
            // one.
            if (fromPlayer.sqrMagnitude < 0.01f) { fromPlayer = Random.insideUnitCircle.normalized; }
            float wallRadius = Mathf.Max(Vortex.Radius, Db.vortex.bossMinRadius);
            // The direction points from the player through the centre, so the boss enters on the
            // far wall.
            Vector2 entry = center + fromPlayer.normalized * wallRadius;
            EnemyConfig config = Endless != null ? EndlessBoss(EndlessStage) : Difficulty.PickBoss(s_LastBoss);
            if (Endless == null && Difficulty.RandomBoss) { s_LastBoss = config; }
            // In endless mode the multiplier turns the stage's target hp into a ratio of the
            // config's hp; for example, 3000 / 1000 = 3.
            float hpMult = Endless != null ? Endless.BossHp(EndlessStage) / Mathf.Max(1f, config.hp)
                : Difficulty.BossHpMultiplier(config);
            hpMult *= Vows.BossHp;
            entry = Arena.ClampInside(entry, config.radius);
            Boss = Enemies.Spawn(config, entry, hpMult, false);
            Fx.Ring(entry, 0.5f, 4f, Palette.Bone, 0.6f, 22);
            Fx.Burst(entry, Palette.Bone, 20, 6f, 0.25f, 0.8f, 22);
            float secondMult = 1f;
            EnemyConfig second = Vows.SecondBoss > 0f ? SecondBoss(config, out secondMult) : null;
            if (second != null)
            {
                // The second boss enters 90° around the wall from the first.
                Vector2 side = center + new Vector2(-fromPlayer.normalized.y, fromPlayer.normalized.x) * wallRadius;
                side = Arena.ClampInside(side, second.radius);
                Enemies.Spawn(second, side, secondMult, false);
                Fx.Ring(side, 0.5f, 4f, Palette.Wrath, 0.6f, 22);
                Fx.Burst(side, Palette.Wrath, 20, 6f, 0.25f, 0.8f, 22);
                Hud.Toast(Loc.F("Два вожака: {0} и {1}", config.Name, second.Name));
            }
            Sfx.Play("boss", 1f, 1f, 0.02f);
            // Uses the boss's own track name, falling back to its id.
            Music.Play(string.IsNullOrEmpty(config.music) ? config.id : config.music, 1.2f, false);
            Shake(0.6f);
            Hud.ShowBoss(config.Name);
        }

        /// <summary>
        /// The timer only counts down while the boss is alive.
        /// </summary>
        private void TickBossTime(float dt)
        {
            if (Boss == null || !Boss.alive) { return; }
            BossTimeLeft = Mathf.Max(0f, BossTimeLeft - dt);
            ApplyBossRing();
        }

        /// <summary>
        /// Acts only when the displayed whole second changes and the vortex is not expanding; a
        /// skipped change is applied on a later call. The radius is lerped by shown / bossTime:
        /// with bossTime 60, start 8, end 4 and 30 shown, it is 6. The tick sound plays only while
        /// counting down through the last 10 seconds.
        /// </summary>
        private void ApplyBossRing()
        {
            VortexConfig vc = Db.vortex;
            int shown = Mathf.CeilToInt(BossTimeLeft);
            if (shown == m_BossShownSeconds || Vortex.Expanding) { return; }
            bool falling = shown < m_BossShownSeconds;
            m_BossShownSeconds = shown;
            float endRadius = Mathf.Min(m_BossStartRadius, vc.bossEndRadius);
            float t = Mathf.Clamp01(shown / Mathf.Max(1f, vc.bossTime));
            Vortex.SetFrozenRadius(Mathf.Lerp(endRadius, m_BossStartRadius, t));
            if (falling && shown <= 10 && shown > 0) { Sfx.Play("teeth", 0.25f, 1.5f, 0.05f); }
        }

        /// <summary>
        /// Each minion kill adds bossKillTime, capped at the full boss time, which can widen the
        /// ring again without the tick sound.
        /// </summary>
        private void OnBossMinionKilled()
        {
            VortexConfig vc = Db.vortex;
            BossTimeLeft = Mathf.Min(vc.bossTime, BossTimeLeft + vc.bossKillTime);
            ApplyBossRing();
        }

        /// <summary>
        /// Endless picks a random boss other than the main and final ones, with hp set from the
        /// stage's target. Otherwise it uses the previous difficulty's boss, and there is none on
        /// the first difficulty or when that pick matches the main boss.
        /// </summary>
        private EnemyConfig SecondBoss(EnemyConfig main, out float hpMultiplier)
        {
            hpMultiplier = 1f;
            if (Endless != null)
            {
                var pool = Endless.bosses.FindAll(b => b != null && b != main && b != Endless.finalBoss);
                if (pool.Count == 0) { return null; }
                EnemyConfig second = pool[Random.Range(0, pool.Count)];
                hpMultiplier = Endless.BossHp(EndlessStage) * Vows.SecondBoss / Mathf.Max(1f, second.hp);
                return second;
            }
            int index = Db.difficulties.IndexOf(Difficulty);
            if (index < 1) { return null; }
            DifficultyConfig earlier = Db.difficulties[index - 1];
            EnemyConfig earlierBoss = earlier.PickBoss(main);
            if (earlierBoss == null || earlierBoss == main) { return null; }
            hpMultiplier = earlier.BossHpMultiplier(earlierBoss) * Vows.SecondBoss * Vows.BossHp;
            return earlierBoss;
        }

        /// <summary>
        /// Extends the list up to the requested stage. Every finalEvery-th stage, counting from 1,
        /// gets the final boss; with finalEvery 5 that is index 4, 9 and so on. Other stages avoid
        /// bosses used since the last final and the one just before, relaxing those limits step by
        /// step if the pool runs dry.
        /// </summary>
        private EnemyConfig EndlessBoss(int stage)
        {
            EnemyConfig final = Endless.finalBoss;
            while (m_EndlessBosses.Count <= stage)
            {
                int next = m_EndlessBosses.Count;
                if (final != null && Endless.finalEvery > 0 && (next + 1) % Endless.finalEvery == 0)
                {
                    m_EndlessBosses.Add(final);
                    continue;
                }
                var used = new List<EnemyConfig>();
                for (int i = next - 1; i >= 0 && m_EndlessBosses[i] != final; i--)
                {
                    used.Add(m_EndlessBosses[i]);
                }
                EnemyConfig prev = next > 0 ? m_EndlessBosses[next - 1] : null;
                var pool = Endless.bosses.FindAll(b => b != null && b != final && !used.Contains(b) && b != prev);
                if (pool.Count == 0)
                {
                    pool = Endless.bosses.FindAll(b => b != null && b != final && b != prev);
                }
                if (pool.Count == 0)
                {
                    pool = Endless.bosses.FindAll(b => b != null);
                }
                m_EndlessBosses.Add(pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : (final ?? Endless.baseDifficulty.boss));
            }
            return m_EndlessBosses[stage];
        }

        /// <summary>
        /// Scores feats and collects drops, awards great souls and gold, then clears enemies,
        /// projectiles, hazards, shrines and sectors. The run then either moves to the next endless
        /// stage or enters Victory.
        /// </summary>
        private void OnBossKilled(Enemy e)
        {
            RecordBossFeats();
            m_Drops.CollectAll();
            int greatSouls = Endless != null ? Endless.greatSoulsPerBoss : Difficulty.bossGreatSouls;
            Loot.greatSouls += greatSouls
                + Mathf.RoundToInt(Profile.TreeSum(TreeEffect.BossGreatSouls)) + Vows.Oaths;
            // Boss gold is scaled by the difficulty gold multiplier and GoldGain, then rounded
            // once.
            int gold = Mathf.RoundToInt((Endless != null ? Endless.goldPerBoss : Difficulty.bossGold)
                * Difficulty.goldMultiplier * GoldGain);
            m_Rewards.Emit(e.pos, Currency.Gold, gold, 20, true);
            Enemies.KillAllSilently();
            Projectiles.ClearEnemy();
            Hazards.ClearEnemy();
            Shrines.Cancel();
            Vortex.sectors.Clear();
            Shake(0.8f);
            Sfx.Play("boss", 1f, 1.4f, 0.02f);

            if (Endless != null)
            {
                Music.Play("run", 2f, false);
                NextEndlessStage(e.cfg);
                return;
            }
            Phase = RunPhase.Victory;
            m_VictoryT = 0f;
            Music.Stop(1.5f);
            Music.Stinger("stinger_victory", 1f);
            m_FinalVictory = Difficulty.isFinal;
            if (m_FinalVictory)
            {
                Hud.ShowFinalPhrase(Db.phrases.finalPhrase);
            }
        }

        /// <summary>
        /// A normal boss win gets a victory phrase, or the fixed final phrase on the final
        /// difficulty. Endless runs past their first boss get an endless phrase, and every other
        /// run gets a death phrase chosen by how long it lasted.
        /// </summary>
        private string PickPhrase(RunOutcome outcome)
        {
            PhraseConfig ph = Db.phrases;
            if (outcome == RunOutcome.BossKilled && Endless == null)
            {
                if (!Difficulty.isFinal) { return Profile.NextPhrase(ph.victoryPhrases, 4); }
                return ph.finalPhrase;
            }
            if (Endless != null && EndlessStage >= 1)
            {
                return Profile.NextPhrase(ph.endlessPhrases, 5);
            }
            if (RunTime < ph.earlySeconds) { return Profile.NextPhrase(ph.deathEarly, 1); }
            if (RunTime < ph.lateSeconds) { return Profile.NextPhrase(ph.deathMid, 2); }
            return Profile.NextPhrase(ph.deathLate, 3);
        }

        /// <summary>
        /// Resetting m_StageStart sets StageTime back to 0, so the spawner's waves and BossTime
        /// start again with the new stage's hp and rate. Live altars are renewed with the new kill
        /// requirement.
        /// </summary>
        private void NextEndlessStage(EnemyConfig killed)
        {
            BossPhase = false;
            Boss = null;
            EndlessStage++;
            m_StageStart = RunTime;
            Vortex.Unfreeze();
            Spawner.StageHp = Endless.EnemyHp(EndlessStage);
            Spawner.StageRate = Endless.SpawnRate(EndlessStage);
            Spawner.ResetStage();
            Hud.HideBoss(EndlessLabel);
            bool altars = false;
            float kills = Endless.AltarKills(EndlessStage);
            foreach (ArenaObject obj in m_Objects)
            {
                if (!obj.alive) { continue; }
                if (obj is BloodAltarObject altar && altar.Renew(this, kills)) { altars = true; }
            }
            Hud.Toast(altars
                ? Loc.F("{0} повержен. Дальше будет сильнее. Алтари снова жаждут крови", killed.Name)
                : Loc.F("{0} повержен. Дальше будет сильнее", killed.Name));
        }

        /// <summary>
        /// Reading the label calls EndlessBoss, so it may choose the boss for the current stage.
        /// </summary>
        private string EndlessLabel
        {
            get { return Loc.F("Бесконечный путь · босс {0}: {1}", EndlessStage + 1, EndlessBoss(EndlessStage).Name); }
        }

        /// <summary>
        /// Victory lasts at least 1.6 s, or max(5, phrase duration + 2) for a final victory. R, Esc
        /// or Space end it early, but only after 0.5 s.
        /// </summary>
        private void TickVictory(float dt, float unscaled, Keyboard kb)
        {
            m_VictoryT += unscaled;
            Enemies.Tick(dt);
            Projectiles.Tick(dt);
            m_Rewards.Tick(unscaled);
            m_Drops.Tick(unscaled);
            Fx.Tick(dt);
            Schedule.Tick(dt);
            float minimum = m_FinalVictory ? Mathf.Max(5f, Hud.FinalPhraseDuration + 2f) : 1.6f;
            bool skip = kb != null && (kb.rKey.wasPressedThisFrame || kb.escapeKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame);
            if (m_VictoryT >= minimum || (skip && m_VictoryT > 0.5f))
            {
                EndRun(RunOutcome.BossKilled);
            }
        }

        /// <summary>
        /// Enemies, projectiles and hazards run at half speed while the death animation plays at
        /// full speed. The run ends as HeartsLost once the animation is done.
        /// </summary>
        private void TickDying(float dt)
        {
            float slow = dt * 0.5f;
            Enemies.Tick(slow);
            Projectiles.Tick(slow);
            Hazards.Tick(slow);
            Fx.Tick(dt);
            Player.TickDeath(dt);
            if (!Player.DeathDone) { return; }
            Player.SetVisible(false);
            EndRun(RunOutcome.HeartsLost);
        }

        /// <summary>
        /// Runs once, as the Results guard shows. It banks the loot into the save, records kills,
        /// stats, achievements, challenge and endless results, writes history and saves, then fills
        /// and shows the results view.
        /// </summary>
        public void EndRun(RunOutcome outcome)
        {
            if (Phase == RunPhase.Results) { return; }
            Phase = RunPhase.Results;
            Paused = false;
            if (outcome != RunOutcome.BossKilled)
            {
                Music.Stop(1f);
                Music.Stinger("stinger_death", 1f);
            }
            Ambience.Loop("drone", null, 1f, 3f);
            Hud.ShowPause(false);
            Shrines.Cancel();
            m_Rewards.Flush();
            m_Drops.Finish(outcome == RunOutcome.BossKilled);
            Time.timeScale = 1f;

            SaveData save = Profile.Data;
            RunResult result = new RunResult { outcome = outcome, runTime = RunTime, loot = Loot, oaths = Vows.Oaths, finalVictory = outcome == RunOutcome.BossKilled && Difficulty.isFinal };
            result.phrase = PickPhrase(outcome);
            // Abandoning halves souls and gold with integer division, so 7 becomes 3, and forfeits
            // every chest item.
            if (outcome == RunOutcome.Abandoned)
            {
                Loot.souls /= 2;
                Loot.gold /= 2;
                Loot.chestItems.Clear();
                result.abandoned = true;
            }

            save.souls += Loot.souls;
            save.soulsEarned += Loot.souls;
            save.gold += Loot.gold;
            save.greatSouls += Loot.greatSouls;
            foreach (LootItem loot in Loot.chestItems)
            {
                Profile.AddItem(loot.config.id, loot.level);
            }
            // Sells items beyond capacity right after chest items are added, reporting the count
            // and the gold earned.
            result.overflowSold = Profile.SellOverflow(out result.overflowGold);
            foreach (KeyValuePair<string, int> kill in Loot.kills)
            {
                Profile.AddKill(kill.Key, kill.Value);
            }
            if (Archetypes.Current != null)
            {
                int xp = 0;
                foreach (KeyValuePair<string, int> kill in Loot.kills)
                {
                    // Archetype XP is summed per enemy type as XP per kill × kill count.
                    xp += Archetypes.XpForKill(Db.Enemy(kill.Key)) * kill.Value;
                }
                (int gained, int before, int after) = Archetypes.AddXp(xp);
                result.archetype = Archetypes.Current;
                result.archetypeXp = gained;
                result.archetypeLevelBefore = before;
                result.archetypeLevelAfter = after;
            }
            foreach (WeaponInstance weapon in Weapons.weapons)
            {
                WeaponStat stat;
                // Skips weapons with a negative uid and shadow copies, so only real weapons get
                // kill credit.
                if (weapon.uid < 0 || weapon.shadowOf != null) { continue; }
                if (Stats.bySource.TryGetValue(weapon.index, out stat))
                {
                    Profile.AddWeaponKills(weapon.Config.id, stat.allKills);
                }
            }
            save.shrineBonuses += Loot.shrineBonuses;
            save.elementStacks += Loot.elementStacks;
            save.remainsBroken += Loot.remainsBroken;
            save.minionKills += Loot.minionKills;
            if (outcome == RunOutcome.HeartsLost) { Loot.Add("deaths", 1); }
            Loot.Add("distance", Mathf.FloorToInt(Loot.distance));
            int totalKills = 0;
            foreach (KeyValuePair<string, int> pair in Loot.kills) { totalKills += pair.Value; }
            Loot.Best("kills", totalKills);
            Loot.Best("gold", Loot.gold);
            foreach (KeyValuePair<string, int> stat in Loot.stats)
            {
                Profile.AddStat(stat.Key, stat.Value);
                Profile.RecordStat(stat.Key, stat.Value);
            }
            foreach (KeyValuePair<string, int> best in Loot.bests)
            {
                Profile.RecordStat(best.Key, best.Value);
            }
            save.runsPlayed++;
            result.achievements = Profile.CheckAchievements();
            // The return tip shows only while the tutorial is on and its stage is 0 or 1.
            result.returnTip = !save.tutorialOff && save.tutorialStage >= 0 && save.tutorialStage <= 1;

            if (Challenge != null)
            {
                result.challenge = Challenge;
                result.challengeCompleted = outcome == RunOutcome.BossKilled;
                // Achievements are checked again only after a first challenge completion, and the
                // new ones are appended to the list.
                if (result.challengeCompleted) { result.challengeFirst = Profile.CompleteChallenge(Challenge); }
                if (result.challengeFirst) { result.achievements.AddRange(Profile.CheckAchievements()); }
            }
            else if (outcome == RunOutcome.BossKilled && Endless == null)
            {
                result.firstVictory = !save.vowsUnlocked;
                result.newOathCap = Profile.RecordVictory(Vows.Oaths);
                // Winning with the maximum oaths unlocks endless mode once and turns on the
                // leaderboard preview.
                if (Vows.Oaths >= Db.wrathMax && !save.endlessUnlocked)
                {
                    GameSettings.EnableLeaderboardPreviewOnce();
                    save.endlessUnlocked = true;
                    result.endlessOpened = true;
                }
            }

            int seconds = Mathf.FloorToInt(RunTime);
            if (Endless != null)
            {
                result.endless = true;
                result.endlessBosses = EndlessStage;
                result.endlessSeconds = seconds;
                // Bosses dominate and seconds break ties; for example, 3 bosses in 120 s (30120)
                // beats 2 bosses in 9000 s (29000).
                result.endlessRecord = EndlessStage * 10000 + seconds > save.endlessBestBosses * 10000 + save.endlessBestSeconds;
                if (result.endlessRecord)
                {
                    save.endlessBestBosses = EndlessStage;
                    save.endlessBestSeconds = seconds;
                }
            }

            // Endless counts every stage cleared. Otherwise a win counts as one boss.
            int bossesBeaten = Endless != null ? EndlessStage : (outcome == RunOutcome.BossKilled ? 1 : 0);
            result.score = Vows.Score(totalKills, Loot.Get("elite_kills"), bossesBeaten, RunTime);
            if (Endless != null)
            {
                result.entry = EndlessBoard.Record(result.score, Vows.Oaths, Vows.Ids, bossesBeaten, seconds, Endless != null, Profile.BuildString());
            }

            if (Showcase == null)
            {
                RunHistory.Add(Record(outcome, result, totalKills, bossesBeaten));
            }
            Profile.RestockShop();
            Profile.Save();

            // Non-artifact weapons are always listed. Artifacts appear only with at least 0.5
            // damage or a kill, and the list is sorted by damage, highest first.
            foreach (WeaponStat stat in Stats.All)
            {
                if (!stat.artifact || stat.damage >= 0.5f || stat.kills > 0) { result.weapons.Add(stat); }
            }
            result.weapons.Sort((a, b) => b.damage.CompareTo(a.damage));
            Hud.SetVisible(false);
            Hud.Numbers.Clear();
            m_Overlay.Clear();
            m_Results.Show(result);
        }

        /// <summary>
        /// Builds the history entry. The boss field prefers the live boss, then a fixed difficulty
        /// boss, and the per-weapon lines use the same filter and sort as the results list.
        /// </summary>
        private RunRecord Record(RunOutcome outcome, RunResult result, int kills, int bosses)
        {
            RunRecord record = new RunRecord
            {
                time = System.DateTime.Now.ToBinary(),
                outcome = (int)outcome,
                seconds = RunTime,
                archetype = result.archetype != null ? result.archetype.id : null,
                archetypeLevel = result.archetypeLevelAfter,
                mode = Challenge != null ? "challenge" : Endless != null ? "endless" : "abyss",
                challenge = Challenge != null ? Challenge.id : null,
                challengeDone = result.challengeCompleted,
                tier = Difficulty != null ? Difficulty.id : null,
                oaths = Vows.Oaths,
                vows = Vows.Ids,
                boss = Boss != null ? Boss.cfg.id : Endless == null && Difficulty != null && !Difficulty.RandomBoss && Difficulty.boss != null ? Difficulty.boss.id : null,
                bosses = bosses,
                kills = kills,
                elites = Loot.Get("elite_kills"),
                heartsLost = Loot.Get("hearts_lost"),
                souls = Loot.souls,
                gold = Loot.gold,
                greatSouls = Loot.greatSouls,
                score = result.score,
                finalVictory = result.finalVictory,
                build = Profile.BuildString()
            };
            foreach (WeaponStat stat in Stats.All)
            {
                if (!stat.artifact || stat.damage >= 0.5f || stat.kills > 0)
                {
                    record.stats.Add(new RunRecordStat
                    {
                        id = stat.id, name = stat.name, level = stat.level,
                        artifact = stat.artifact, damage = stat.damage,
                        kills = stat.kills, seconds = stat.seconds
                    });
                }
            }
            record.stats.Sort((a, b) => b.damage.CompareTo(a.damage));
            foreach (LootItem loot in Loot.chestItems)
            {
                if (loot.config != null) { record.chestItems.Add(new RunRecordItem { id = loot.config.id, level = loot.level }); }
            }
            return record;
        }

        /// <summary>
        /// Ignored outside Playing, so dying, closing or victory cannot be paused.
        /// </summary>
        public void SetPaused(bool paused)
        {
            if (Phase != RunPhase.Playing) { return; }
            Paused = paused;
            Time.timeScale = paused ? 0f : 1f;
            Hud.ShowPause(paused);
        }

        /// <summary>
        /// Clears pause first, then ends the run as Abandoned, which halves the earnings.
        /// </summary>
        public void Abandon()
        {
            Paused = false;
            EndRun(RunOutcome.Abandoned);
        }

        /// <summary>
        /// Reloads the run scene at normal time scale.
        /// </summary>
        public void Restart()
        {
            Time.timeScale = 1f;
            SceneNames.Load("Run");
        }

        public void ToHub()
        {
            Time.timeScale = 1f;
            SceneNames.Load("Hub");
        }

        // IDebugHost

        bool IDebugHost.InRun { get { return true; } }

        /// <summary>
        /// Status line for the debug panel: vortex time and radius, run time, enemy and projectile
        /// counts, arena seed and FPS.
        /// </summary>
        string IDebugHost.Info
        {
            get
            {
                return string.Format("T = {0:0.00} с   R = {1:0.00}\n", Vortex.T, Vortex.Radius)
                     + string.Format("Забег: {0:0.0} с   врагов: {1}   снарядов: {2}\n",
                         RunTime, Enemies.Count, Projectiles.EnemyCount)
                     + string.Format("Зерно арены: {0}   FPS: {1:0}", Seed,
                         1f / Mathf.Max(Time.unscaledDeltaTime, 0.0001f));
            }
        }

        /// <summary>
        /// Only moves forward, relative to the stage start. With the stage starting at 200, a
        /// target of 60 and RunTime 230, RunTime becomes 260, and the spawner is then skipped to
        /// the new stage time.
        /// </summary>
        void IDebugHost.SkipTo(float time)
        {
            if (Phase != RunPhase.Playing || BossPhase) { return; }
            RunTime = Mathf.Max(RunTime, m_StageStart + time);
            Spawner.SkipTo(StageTime);
        }

        void IDebugHost.ProfileChanged()
        {
        }

        /// <summary>
        /// Burns every weapon and its companions, resets player hooks and damage stats, then builds
        /// a fresh weapon runner from the current profile.
        /// </summary>
        public void DebugRebuildWeapons()
        {
            if (Weapons != null)
            {
                foreach (WeaponInstance weapon in Weapons.weapons)
                {
                    weapon.behaviour.Burn(this, weapon);
                    foreach (CompanionLink companion in weapon.companions)
                    {
                        companion.effect.OnWeaponBurned(this, weapon, companion);
                    }
                }
            }
            Player.ResetWeaponHooks();
            Stats = new RunStats();
            Weapons = new WeaponRunner(this);
            Weapons.Build();
        }

        /// <summary>
        /// Pays out every pending reward emission at once.
        /// </summary>
        public void DebugFlushRewards()
        {
            m_Rewards.Flush();
        }
    }
}

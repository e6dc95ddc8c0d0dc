/*
 * Runs a pooled horde of enemies for one run. Spawn takes an instance from a free stack (or
 * allocates one), resets its per-life state and attaches pooled sprites. Tick rebuilds a 28×28
 * grid of 2-unit cells, then advances each live enemy: element ticks, one movement source, speed
 * scaling, moving, separation, arena resolution, contact damage and view. Dead enemies are swapped
 * out and recycled at the end of Tick. Query and the searches built on it read that grid, so the
 * cells they visit hold each enemy where it stood when Tick began. Damage, Kill and the
 * death-spread methods route hits, kills and leftover element stacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Owns the enemies: pool, per-frame update, the spatial hash the weapons query, and
    /// damage. Behaviour lives in <see cref="EnemyBehaviour"/> objects — adding a creature
    /// means a config plus, at most, a behaviour.
    ///
    /// <para>Spatial hash: 2 u cells over the 56 u arena, rebuilt each frame. Queries walk
    /// only the cells their radius touches, so a weapon asking for its near band never looks
    /// at the whole horde.</para>
    /// </summary>
    public class EnemyManager
    {
        private const float CellSize = 2f;
        /// <summary>
        /// Offsets a cell index so world coordinates from -28 up to just under 28 land in cells
        /// 0..27, e.g. x = -28 gives floor(-14) + 14 = 0 and x = 27.9 gives 13 + 14 = 27; positions
        /// outside that range are clamped into the edge cells by Cell.
        /// </summary>
        private const int GridHalf = 14; // 28×28 cells covers (-28..28) = 56
        private const int GridSize = 28;

        private readonly RunController m_Run;
        /// <summary>
        /// Holds live enemies plus any killed this frame; the dead stay here until the compaction
        /// pass at the end of Tick.
        /// </summary>
        private readonly List<Enemy> m_Active = new(200);
        /// <summary>
        /// Instances handed back by Recycle; Spawn pops from here before allocating.
        /// </summary>
        private readonly Stack<Enemy> m_Free = new();
        /// <summary>
        /// Flattened row-major grid, indexed cy * GridSize + cx, cleared and refilled by
        /// RebuildGrid.
        /// </summary>
        private readonly List<Enemy>[] m_Grid = new List<Enemy>[GridSize * GridSize];
        /// <summary>
        /// One result buffer shared by every Query call, so each call overwrites what the previous
        /// one returned.
        /// </summary>
        private readonly List<Enemy> m_Query = new(64);
        /// <summary>
        /// Run-local clock, advanced only by Tick; heavy-run windows, burn tick stamps and
        /// animation phases are measured against it.
        /// </summary>
        private float m_Time;
        /// <summary>
        /// Incremented on every spawn, so a pooled instance gets a new, larger serial each time it
        /// is reused.
        /// </summary>
        private int m_Serial;

        public IReadOnlyList<Enemy> Active => m_Active;
        public int Count => m_Active.Count;
        public float Now => m_Time;

        /// <summary>
        /// Elite non-boss enemies spawn with 1.25× hit points.
        /// </summary>
        public const float EliteHpBonus = 0.25f;

        /// <summary>A shove faster than this (m/s) counts as a heavy run.</summary>
        private const float HeavyMinKnock = 2.5f;

        /// <summary>
        /// Radius of the neighbour search in Transfer; BurstRadius is the blast area of DeathBurst.
        /// </summary>
        public const float TransferRadius = 2f;
        public const float BurstRadius = 1.5f;
        /// <summary>
        /// A poison death burst deals the per-stack poison rate multiplied by this many seconds.
        /// </summary>
        public const float PoisonBurstSeconds = 3f;

        public EnemyManager(RunController run)
        {
            m_Run = run;
            // Every cell list exists before the first Tick, so RebuildGrid only clears and refills
            // them.
            for (int i = 0; i < m_Grid.Length; i++) m_Grid[i] = new List<Enemy>(8);
        }

        /// <summary>
        /// Prepares an enemy for a fresh life; the instance may be a recycled one, so every
        /// gameplay field is reset here, since Recycle only releases sprites.
        /// </summary>
        public Enemy Spawn(EnemyConfig cfg, Vector2 pos, float hpMultiplier, bool noReward = false)
        {
            var e = m_Free.Count > 0 ? m_Free.Pop() : new Enemy();
            e.cfg = cfg;
            // A behaviour name with no registered entry falls back to the "chaser" behaviour.
            e.behaviour = Registry<EnemyBehaviour>.Get(cfg.behaviour) ?? Registry<EnemyBehaviour>.Get("chaser");
            e.pos = pos;
            e.vel = e.knock = Vector2.zero;
            // Bosses skip the vow's EnemyHp factor but still take OathHp, and the elite bonus
            // applies only to non-bosses. E.g. cfg.hp 100, multiplier 1.5, EnemyHp 1.2, OathHp 1,
            // elite: 100 × 1.5 × 1.2 × 1 × 1.25 = 225. Missing vows count as 1.
            e.maxHp = e.hp = cfg.hp * hpMultiplier * (cfg.boss ? 1f : m_Run.Vows?.EnemyHp ?? 1f)
                * (m_Run.Vows?.OathHp ?? 1f) * (cfg.elite && !cfg.boss ? 1+EliteHpBonus : 1f);
            e.radius = cfg.radius;
            e.alive = true;
            e.serial = ++m_Serial;
            e.overkill = 0f;
            e.heavyUntil = 0f;
            e.heavySource = null;
            e.noReward = noReward;
            e.flash = 0f;
            e.tint = 0f;
            e.burnStacks = 0; e.burnTick = 0f;
            e.burnCap = Enemy.MaxBurnStacks; e.burnTickAt = float.NegativeInfinity;
            e.burnFresh = false; e.fuseReadyAt = 0f;
            e.chargeStacks = 0; e.lightningReadyAt = 0f;
            e.frostStacks = 0; e.frostIdle = 0f;
            e.frostSource = null; e.frostFreezeSeconds = 1f; e.thawKeep = 0;
            e.evilEye = null; e.frostSpread = false; e.freeze = 0f;
            e.poisonStacks = 0; e.poisonTick = 0f;
            e.poisonCap = Enemy.MaxPoisonStacks; e.poisonSource = -1; e.poisonArtifact = null;
            e.armorHitsTaken = 0; e.armorBroken = false;
            e.shield = e.shieldMax = 0f; e.stun = 0f; e.root = 0f; e.fear = 0f; e.drunk = e.drunkTurn = 0f; e.charm = e.charmTimer = 0f;
            e.charmSource = -1; e.vulnerable = e.vulnerableBonus = 0f; e.shock = e.shockBonus = 0f;
            e.slow = e.slowTime = 0f; e.vulnerableSource = null; e.hunt = e.huntBonus = 0f; e.rally = 0f;
            e.brands = 0; e.brandPerStack = 0f; e.brandSource = null; e.burnArtifact = null; e.burnSource = -1;
            // Every last-hit slot starts ten seconds before the clock's zero point.
            for (int i = 0; i < e.lastHitAt.Length; i++) e.lastHitAt[i] = -10f;
            e.state = 0;
            e.t0 = e.t1 = e.t2 = e.t3 = 0f;
            // A random phase offsets each enemy's animation and the sine flickers in UpdateView,
            // so a crowd doesn't pulse in step.
            e.phase = Random.Range(0f, 10f);
            e.v0 = e.v1 = Vector2.zero;
            e.data = null;
            // Faces the player unless spawned within 0.1 units of them (squared distance 0.01),
            // where normalising a near-zero vector would be meaningless, so it faces down instead.
            e.facing = (m_Run.Player.pos - pos).sqrMagnitude > 0.01f
                ? (m_Run.Player.pos - pos).normalized : Vector2.down;

            // Skinned enemies are posed, not rotated.
            e.look = EnemyArt.For(cfg);
            if (e.look != null)
            {
                e.flip = e.facing.x < 0f;
                // Sort order 10 for ordinary enemies and 12 for bosses, so bosses draw over the
                // crowd; the shadow at -5 sits beneath.
                e.body = m_Run.Pool.Get(e.look.frames[0], Color.white, 10 + (cfg.boss ? 2 : 0));
                EnemyArt.Pose(e.body, e.look, pos, e.ArtSize, e.flip, 0f, m_Time, e.phase);
                if (e.look.shadow > 0f)
                {
                    e.shadow = m_Run.Pool.Get(EnemyArt.Shadow, Color.black, -5);
                    EnemyArt.PlaceShadow(e.shadow, e.look, pos, e.ArtSize, 1f);
                }
            }
            else
            {
                // Shape enemies are scaled to their diameter so the sprite matches the collision
                // radius.
                e.body = m_Run.Pool.Get(Shapes.ForEnemy(cfg.shape), cfg.color, 10 + (cfg.boss ? 2 : 0));
                e.body.SetScale(e.radius * 2f);
                e.body.Position = pos;
            }

            // OnSpawn runs after every field is reset, so the behaviour sees only this life's
            // state.
            e.behaviour.OnSpawn(m_Run, e);
            // The new enemy joins the active list but not the grid until the next RebuildGrid, so
            // Query can't find it during the rest of this frame.
            m_Active.Add(e);
            return e;
        }

        // ================================================================
        // Per frame
        // ================================================================

        public void Tick(float dt)
        {
            // The grid is rebuilt once, before anything moves, so every query made this frame uses
            // cells filled from start-of-frame positions.
            m_Time += dt;
            RebuildGrid();

            Player player = m_Run.Player;

            // Count is re-read each pass, so enemies spawned during the loop are appended and also
            // ticked this frame.
            for (int i = 0; i < m_Active.Count; i++)
            {
                Enemy e = m_Active[i];
                // Enemies killed earlier this frame by another enemy's turn wait here for the
                // compaction pass.
                if (!e.alive)
                {
                    continue;
                }

                // Ignite burns on its own clock, fading one stack per tick.
                if (e.burnStacks > 0)
                {
                    // Keeps the remainder after each one-second tick, so ticks stay a second apart
                    // whatever the frame rate.
                    e.burnTick += dt;
                    if (e.burnTick >= 1f)
                    {
                        e.burnTick -= 1f;
                        e.burnTickAt = Now;
                        // Damage uses the stack count before the decrement, and a fresh ignite
                        // skips one decrement. E.g. 5 stacks deal 5, 4, 3, 2, 1 stack-bites over
                        // five ticks, 15 in all.
                        int pool = e.burnStacks;
                        if (e.burnFresh) e.burnFresh = false;
                        else e.burnStacks--;
                        m_Run.Fx.Flash(e.pos, e.radius * 1.4f, Palette.Burn, 0.18f, 16);
                        float burn = m_Run.Weapons.ElementCrit(e.pos,
                            pool * m_Run.Weapons.BurnPerStack
                            * m_Run.ElementDamageMultiplier, 1f);
                        // Ticks are flagged as burn, which in Damage means a short flash, no sound
                        // and no max-hit record.
                        Damage(e, new DamageInfo
                        {
                            amount = burn, source = e.burnSource,
                            from = e.pos, burn = true, artifact = e.burnArtifact
                        });
                        if (!e.alive)
                        {
                            continue;
                        }
                    }
                }

                // Poison erodes hit points on its own clock.
                if (e.poisonStacks > 0)
                {
                    // Unlike burn, poison stacks are not decremented here.
                    e.poisonTick += dt;
                    if (e.poisonTick >= Enemy.PoisonTickInterval)
                    {
                        e.poisonTick -= Enemy.PoisonTickInterval;
                        // PoisonPerStack is a per-second rate; multiplying by the interval turns
                        // it into the damage of one tick.
                        float bite = e.poisonStacks * m_Run.Weapons.PoisonPerStack * Enemy.PoisonTickInterval;
                        float poisonDamage = m_Run.Weapons.ElementCrit(e.pos,
                            bite * m_Run.ElementDamageMultiplier, 1f);
                        Damage(e, new DamageInfo
                        {
                            amount = poisonDamage, source = e.poisonSource,
                            from = e.pos, burn = true, artifact = e.poisonArtifact
                        });
                        if (!e.alive)
                        {
                            continue;
                        }
                    }
                }

                // A charmed enemy's mind lives in CharmBrain.
                bool charmed = e.charm > 0f;
                // Charm is sampled before the countdown, so on the frame it runs out the enemy
                // still uses CharmBrain and still skips the weapon and vow speed factors below.
                if (charmed)
                {
                    e.charm -= dt;
                    if (e.charm <= 0f)
                    {
                        m_Run.Fx.Flash(e.pos, e.radius * 2f, Palette.WithAlpha(Enemy.CharmColor, 0.5f),
                            0.20f, 16);
                    }
                }

                // Frozen or stunned: stood still, no mind, knockback still applies.
                if (e.freeze > 0f || e.stun > 0f)
                {
                    // Freeze and stun take priority over charm, fear, drunk and behaviour;
                    // velocity is zeroed, but knockback is still added when the position is
                    // integrated.
                    if (e.freeze > 0f)
                    {
                        e.freeze -= dt;
                        if (e.freeze <= 0f)
                        {
                            // Thawing drops the frost stacks to what thawKeep holds.
                            e.frostStacks = Mathf.Min(e.frostStacks, e.thawKeep);
                            e.frostIdle = 0f;
                        }
                    }
                    if (e.stun > 0f)
                    {
                        e.stun -= dt;
                    }
                    e.vel = Vector2.zero;
                }
                else if (charmed)
                {
                    CharmBrain.Tick(m_Run, e, dt);
                }
                else if (e.fear > 0f)
                {
                    // Fear runs the enemy straight away from the player at full config speed, with
                    // a random direction if they are on the same spot.
                    e.fear -= dt;
                    Vector2 flee = e.pos - player.pos;
                    if (flee.sqrMagnitude < 0.0001f)
                    {
                        flee = Random.insideUnitCircle;
                    }

                    flee.Normalize();
                    e.vel = flee * e.cfg.speed;
                    e.facing = flee;
                }
                else if (e.drunk > 0f)
                {
                    // Stagger about at random, bending back toward the vortex centre when far out.
                    e.drunk -= dt;
                    e.drunkTurn -= dt;
                    // A new stagger direction is chosen every 0.3–0.6 s, or at once when none has
                    // been set.
                    if (e.drunkTurn <= 0f || e.drunkDir == Vector2.zero)
                    {
                        e.drunkTurn = Random.Range(0.3f, 0.6f);
                        e.drunkDir = Random.insideUnitCircle.normalized;
                        Vector2 home = m_Run.Vortex.C - e.pos;
                        // Beyond 75% of the vortex radius the random direction is bent homeward.
                        // E.g. random (1, 0) with home direction (-1, 0): (1, 0) + (-1.2, 0) =
                        // (-0.2, 0), normalised to (-1, 0), straight home.
                        if (home.magnitude > m_Run.Vortex.Radius * 0.75f)
                        {
                            e.drunkDir = (e.drunkDir + home.normalized * 1.2f).normalized;
                        }
                    }

                    // Drunk enemies move at 80% of their config speed.
                    e.vel = e.drunkDir * e.cfg.speed * 0.8f;
                    e.facing = e.drunkDir;
                }
                else
                {
                    // Only the boss's behaviour clock is scaled by the vow's attack speed; its
                    // movement is still integrated with the real dt below.
                    float brainDt = e.cfg.boss
                        ? dt * (m_Run.Vows?.BossAttackSpeed ?? 1f)
                        : dt;
                    e.behaviour.Tick(m_Run, e, brainDt);
                }

                // The behaviour may have killed the enemy, which then skips all movement and view
                // work.
                if (e.alive)
                {
                    // A rally speeds the enemy up for its short spell.
                    if (e.rally > 0f)
                    {
                        e.rally -= dt;
                        e.vel *= 1f + Enemy.RallySpeedBonus;
                    }

                    // Frost dragging on the movement, whatever the behaviour decided.
                    if (e.frostStacks > 0)
                    {
                        // Each frost stack scales speed by 1 − SlowPerFrost × stacks, floored at
                        // zero so enough stacks stop the enemy but never reverse it.
                        e.vel *= Mathf.Max(0f, 1f - Enemy.SlowPerFrost * e.frostStacks);
                        // Left alone, the frost stacks wear off one by one.
                        e.frostIdle += dt;
                        // After 2.5 s of idle time counted here one stack drops, and resetting to
                        // 2 means each further stack drops 0.5 s later.
                        if (e.frostIdle > 2.5f)
                        {
                            e.frostStacks--;
                            e.frostIdle = 2f;
                        }
                    }
                    if (e.slowTime > 0f)
                    {
                        e.slowTime -= dt;
                        // The slow fraction applies until slowTime runs out, then is cleared so a
                        // later slow starts from zero.
                        e.vel *= 1f - e.slow;
                        if (e.slowTime <= 0f) e.slow = 0f;
                    }

                    // Weapon zones change the pace of enemies that aren't charmed.
                    if (m_Run.Weapons != null && !charmed)
                    {
                        // The multipliers compound: rally, frost, slow, weapon zones and vows all
                        // scale the velocity the movement source chose.
                        e.vel *= m_Run.Weapons.EnemySpeed(e.pos);
                    }

                    // So do the vows.
                    if (!charmed && m_Run.Vows != null)
                    {
                        e.vel *= m_Run.Vows.EnemySpeed;
                    }

                    if (e.vulnerable > 0f) e.vulnerable -= dt;
                    if (e.shock > 0f) e.shock -= dt;
                    if (e.hunt > 0f) e.hunt -= dt;

                    // Root zeroes knockback as well as velocity, unlike freeze and stun, which let
                    // knockback carry the enemy.
                    if (e.root > 0f) { e.root -= dt; e.vel = Vector2.zero; e.knock = Vector2.zero; }
                    e.pos += (e.vel + e.knock) * dt;
                    // Exponential decay is frame-rate independent; after 0.1 s the knockback is
                    // exp(-0.7) ≈ 0.50 of what it was.
                    e.knock *= Mathf.Exp(-7f * dt);

                    // A heavy run ends in an impact when it meets a body or the arena pushes back.
                    bool heavyRun = e.heavyUntil > m_Time && e.knock.sqrMagnitude > HeavyMinKnock * HeavyMinKnock;
                    // The overlap test runs before Separate, because separation pushes bodies
                    // apart and would hide the contact that ends a heavy run.
                    Enemy impactBody = heavyRun ? Overlapping(e) : null;

                    Separate(e);
                    // Comparing the position before and after arena resolution shows whether a
                    // wall pushed the enemy back.
                    Vector2 beforeArena = e.pos;
                    if (e.Grounded)
                    {
                        m_Run.Arena.Resolve(ref e.pos, e.radius);
                    }
                    else
                    {
                        // Enemies that aren't grounded skip wall resolution and are only clamped
                        // inside the arena.
                        e.pos = m_Run.Arena.ClampInside(e.pos, -4f);
                    }

                    // A push of more than 0.01 units (squared 0.0001) by the arena, or an
                    // overlapped body, ends the heavy run.
                    if (heavyRun && (impactBody != null || (e.pos - beforeArena).sqrMagnitude > 0.0001f))
                    {
                        // Clearing heavyUntil first means one heavy run yields at most one impact.
                        e.heavyUntil = 0f;
                        m_Run.Weapons.HeavyImpact(e, impactBody);
                        if (!e.alive)
                        {
                            continue;
                        }
                    }

                    // Contact damage.
                    float reach = e.radius + player.Radius;
                    // Feared and charmed enemies never hurt the player, and the behaviour can veto
                    // contact damage; the check runs every frame the bodies overlap.
                    if (e.fear <= 0f && !e.Charmed && (e.pos - player.pos).sqrMagnitude < reach * reach
                        && e.behaviour.ContactDamage(e))
                    {
                        player.Hurt(e.cfg.id);
                    }

                    // The hit flash fades at 8 per second: a full flash of 1 is gone in 0.125 s, a
                    // tick's 0.2 in 0.025 s.
                    e.flash = Mathf.Max(0f, e.flash - dt * 8f);
                    UpdateView(e);
                }
            }

            // Compact out the dead (swap-with-last keeps it cheap).
            for (int i = m_Active.Count - 1; i >= 0; i--)
            {
                // Walking backwards means the last element swapped into slot i has already been
                // visited and kept, so no enemy is skipped; list order is not preserved.
                if (!m_Active[i].alive)
                {
                    Recycle(m_Active[i]);
                    // Recycle runs before the slot is overwritten, while the reference is still at
                    // hand.
                    m_Active[i] = m_Active[m_Active.Count - 1];
                    m_Active.RemoveAt(m_Active.Count - 1);
                }
            }
        }

        /// <summary>
        /// Syncs sprites with the simulation and builds the body colour by lerping a base colour
        /// through each active state in a fixed order, so later states tint over earlier ones.
        /// </summary>
        private void UpdateView(Enemy e)
        {
            EnemyLook look = e.look;
            // Skinned enemies are mirrored rather than rotated, unless their look rotates.
            if (look != null)
            {
                // Hysteresis: crossing the midline flips it, stopping next to it doesn't.
                if (e.facing.x > 0.2f)
                {
                    // With a ±0.2 dead zone, a facing near vertical keeps whatever flip it had.
                    e.flip = false;
                }
                else if (e.facing.x < -0.2f)
                {
                    e.flip = true;
                }

                float artSize = e.ArtSize;
                // Rush is speed as a fraction of config speed, clamped to 0..1, e.g. 1.5 m/s at
                // speed 3 gives 0.5; the 0.1 floor avoids dividing by zero for a config speed of
                // zero.
                float rush = Mathf.Clamp01(e.vel.magnitude / Mathf.Max(0.1f, e.cfg.speed));
                bool staggered = e.freeze > 0f || e.stun > 0f;
                // Frost and stun hold the current frame.
                e.body.sr.sprite = staggered
                    ? e.body.sr.sprite
                    : EnemyArt.Frame(look, m_Time, e.phase, rush);
                // Mirroring applies only to looks that don't rotate.
                EnemyArt.Pose(e.body, look, e.pos, artSize,
                    e.flip && !look.rotate, rush, m_Time, e.phase, freeze: staggered);
                if (e.shadow != null)
                {
                    EnemyArt.PlaceShadow(e.shadow, look, e.pos, artSize, 1);
                }
            }
            else
            {
                e.body.Position = e.pos;
            }

            // Skinned sprites start from white so their own art shows; shape enemies start from
            // their config colour.
            Color c = look != null ? Color.white : e.cfg.color;
            if (e.burnStacks > 0)
            {
                // Deep orange, with a fast flicker that gets stronger as the stacks pile up.
                float w = 0.3f + 0.4f * Mathf.Min(1f, e.burnStacks / 10f);
                // Weight is 0.3 + 0.4 × min(1, stacks / 10) plus a ±0.15 flicker: 5 stacks give
                // 0.5 ± 0.15, ten or more give 0.7 ± 0.15.
                c = Color.Lerp(c, Palette.Burn,
                    w + 0.15f * Mathf.Sin(m_Time * 20f + e.phase));
            }

            if (e.tint > 0f)
            {
                c = Color.Lerp(c, Palette.Danger, e.tint);
            }

            // Color.Lerp clamps its weight, so from 8 charge stacks (0.15 + 0.96) the colour is
            // fully soul blue.
            if (e.chargeStacks > 0)
            {
                // Soul-blue lifting as the charge builds.
                c = Color.Lerp(c, Palette.Soul,
                    0.15f + 0.12f * e.chargeStacks);
            }

            if (e.poisonStacks > 0)
            {
                // Poison reaches full toxic colour at 16 stacks (0.20 + 0.80).
                c = Color.Lerp(c, Palette.Toxic, 0.20f + 0.05f * e.poisonStacks);
            }

            if (e.frostStacks > 0)
            {
                c = Color.Lerp(c, Palette.Frost, 0.10f + 0.05f * e.frostStacks);
            }

            if (e.freeze > 0f)
            {
                c = Color.Lerp(c, Palette.Frost, 0.8f);
            }

            if (e.stun > 0f)
            {
                c = Color.Lerp(c, Palette.Silhouette, 0.55f);
            }
            if (e.fear > 0f)
            {
                c = Color.Lerp(c, Enemy.FearColor, 0.4f + 0.15f
                    * Mathf.Sin(m_Time * 16f + e.phase));
            }
            if (e.drunk > 0f)
            {
                c = Color.Lerp(c, Enemy.DrunkColor, 0.35f + 0.1f
                    * Mathf.Sin(m_Time * 9f + e.phase));
            }
            if (e.charm > 0f)
            {
                c = Color.Lerp(c, Enemy.CharmColor, 0.45f + 0.1f
                    * Mathf.Sin(m_Time * 6f + e.phase));
            }
            if (e.slowTime > 0f)
            {
                c = Color.Lerp(c, Palette.Soul, 0.12f + 0.4f * e.slow);
            }
            if (e.vulnerable > 0f)
            {
                c = Color.Lerp(c, Palette.Danger, 0.25f + 0.1f
                    * Mathf.Sin(m_Time * 14f + e.phase));
            }
            if (e.shock > 0f)
            {
                // The absolute sine pulses the shock tint between 0 and 0.45 at a rapid rate.
                c = Color.Lerp(c, LightningStaffWeapon.ShockColor,
                    Mathf.Abs(Mathf.Sin(m_Time * 22f + e.phase)) * 0.45f);
            }

            // Only shape enemies whiten the body itself; skinned enemies get the overlay from
            // UpdateHitFx instead.
            if (look == null && e.flash > 0f)
            {
                c = Color.Lerp(c, Color.white, e.flash);
            }

            // Distance darkening is applied last, on top of every state tint.
            e.body.sr.color = Gloom(c, e.pos);

            // Only triangle and diamond shapes are turned to point along their facing.
            if (look == null && (e.cfg.shape == EnemyShape.Triangle || e.cfg.shape == EnemyShape.Diamond))
            {
                e.body.Point(e.facing);
            }

            // The behaviour's own view hook runs after the base colour is set, so it can override
            // it.
            e.behaviour.UpdateView(m_Run, e);
            if (look != null)
            {
                UpdateHitFx(e);
            }
        }

        /// <summary>Darkens far-away enemies, so the world keeps clarity near the hero. Does nothing when <see cref="RunController.EnemyGloom"/> is at or above 1.</summary>
        private Color Gloom(Color c, Vector2 pos)
        {
            float strength = m_Run.EnemyGloom;
            if (strength >= 1f)
            {
                return c;
            }

            // Distance is mapped to 0..1 between GloomNear and GloomFar, then eased with
            // smoothstep (f²(3 − 2f)). E.g. near 5, far 15, distance 10: f = 0.5, eased 0.5, t =
            // lerp(1, 0.4, 0.5) = 0.7 for strength 0.4. Alpha is left unchanged.
            float far = Mathf.Clamp01(((pos - m_Run.Player.pos).magnitude - m_Run.GloomNear)
                / (m_Run.GloomFar - m_Run.GloomNear));
            float t = Mathf.Lerp(1f, strength, far * far * (3f - 2f * far));
            return new Color(c.r * t, c.g * t, c.b * t, c.a);
        }

        /// <summary>Blink overlay: a white twin of the body, faded out along with the hit flash.</summary>
        private void UpdateHitFx(Enemy e)
        {
            // Below 0.01 the overlay goes back to the pool and is re-fetched only when the next
            // hit flashes.
            if (e.flash <= 0.01f)
            {
                if (e.hitFx != null)
                {
                    m_Run.Pool.Release(e.hitFx);
                }

                e.hitFx = null;
                return;
            }
            if (e.hitFx == null)
            {
                // The overlay sorts one step above the body so it draws over it.
                e.hitFx = m_Run.Pool.GetSolid(e.body.sr.sprite, Color.white,
                    e.body.sr.sortingOrder + 1);
            }

            SpriteObj twin = e.hitFx;
            twin.sr.sprite = e.body.sr.sprite;
            // Copies the body's transform so the twin covers it exactly.
            twin.tr.position = e.body.tr.position;
            twin.tr.rotation = e.body.tr.rotation;
            twin.tr.localScale = e.body.tr.localScale;
            // Overlay alpha follows the flash, at most 0.85.
            twin.sr.color = new Color(1f, 1f, 1f, 0.85f * Mathf.Clamp01(e.flash));
        }

        private void Recycle(Enemy e)
        {
            // Releases every pooled sprite the enemy holds and clears the references; gameplay
            // fields are left as they are for Spawn to reset.
            m_Run.Pool.Release(e.body);
            e.body = null;
            if (e.shadow != null)
            {
                m_Run.Pool.Release(e.shadow);
            }

            if (e.hitFx != null)
            {
                m_Run.Pool.Release(e.hitFx);
            }

            e.shadow = e.hitFx = null;
            e.look = null;
            if (e.detail != null) { m_Run.Pool.Release(e.detail); e.detail = null; }
            foreach (SpriteObj part in e.parts) m_Run.Pool.Release(part);
            e.parts.Clear();
            m_Free.Push(e);
        }

        // ================================================================
        // Spatial hash
        // ================================================================

        /// <summary>A live enemy overlapping <paramref name="e"/>'s body, if any.</summary>
        private Enemy Overlapping(Enemy e)
        {
            // Scans the 3×3 cells around the enemy, using the cells from the start-of-frame
            // rebuild but the neighbours' current positions.
            int cx0 = Cell(e.pos.x), cy0 = Cell(e.pos.y);
            for (int cy = cy0 - 1; cy <= cy0 + 1; cy++)
            for (int cx = cx0 - 1; cx <= cx0 + 1; cx++)
            {
                // Casting to uint folds the negative and too-large checks into one comparison per
                // axis.
                if ((uint)cx >= GridSize || (uint)cy >= GridSize)
                {
                    continue;
                }
                foreach (Enemy other in m_Grid[cy * GridSize + cx])
                {
                    if (other == e || !other.alive)
                    {
                        continue;
                    }
                    // Bodies count as touching at 90% of their summed radii, the same gap Separate
                    // uses.
                    float gap = (e.radius + other.radius) * 0.9f;
                    if ((e.pos - other.pos).sqrMagnitude < gap * gap)
                    {
                        return other;
                    }
                }
            }
            return null;
        }

        /// <summary>Soft separation against the crowd; bosses push harder and are never pushed.</summary>
        private void Separate(Enemy e)
        {
            // Only e is moved here; a neighbour is pushed apart when its own turn comes.
            int cx0 = Cell(e.pos.x), cy0 = Cell(e.pos.y);
            for (int cy = cy0 - 1; cy <= cy0 + 1; cy++)
            for (int cx = cx0 - 1; cx <= cx0 + 1; cx++)
            {
                if ((uint)cx >= GridSize || (uint)cy >= GridSize)
                {
                    continue;
                }
                foreach (Enemy other in m_Grid[cy * GridSize + cx])
                {
                    if (other == e || !other.alive)
                    {
                        continue;
                    }
                    Vector2 d = e.pos - other.pos;
                    float gap = (e.radius + other.radius) * 0.9f;
                    float sq = d.sqrMagnitude;
                    // Exactly coincident centres (squared distance below 1e-6) are skipped, since
                    // there is no direction to push along.
                    if (sq >= gap * gap || sq < 1e-6f)
                    {
                        continue;
                    }
                    float len = Mathf.Sqrt(sq);
                    // Each side normally closes half the overlap, a boss neighbour pushes the full
                    // overlap, and a boss is never moved. E.g. radii 0.5 and 0.5, gap 0.9,
                    // distance 0.5: overlap 0.4, pushed 0.2, or 0.4 beside a boss.
                    float push = (gap - len) * (other.cfg.boss ? 1f : 0.5f);
                    if (!e.cfg.boss)
                    {
                        e.pos += d / len * push;
                    }
                }
            }
        }

        /// <summary>
        /// E.g. x = -3: floor(-1.5) = -2, plus 14 gives cell 12.
        /// </summary>
        private static int Cell(float v) => Mathf.Clamp(Mathf.FloorToInt(v / CellSize) + GridHalf, 0, GridSize - 1);

        private void RebuildGrid()
        {
            foreach (List<Enemy> cell in m_Grid)
            {
                cell.Clear();
            }
            foreach (Enemy e in m_Active)
            {
                if (e.alive)
                {
                    // Dead enemies still in the active list are left out of the grid.
                    m_Grid[Cell(e.pos.y) * GridSize + Cell(e.pos.x)].Add(e);
                }
            }
        }

        /// <summary>Every live enemy near <paramref name="p"/>. The returned list is reused — copy it if you keep it.</summary>
        public List<Enemy> Query(Vector2 p, float radius)
        {
            m_Query.Clear();
            // The cell range is widened by 1.5 so that an enemy whose centre is outside radius but
            // whose body reaches in still sits in a visited cell; the exact test then uses radius
            // plus the enemy's radius.
            float reach = radius + 1.5f;
            int cx0 = Cell(p.x - reach), cx1 = Cell(p.x + reach);
            int cy0 = Cell(p.y - reach), cy1 = Cell(p.y + reach);
            for (int cy = cy0; cy <= cy1; cy++)
            for (int cx = cx0; cx <= cx1; cx++)
            {
                foreach (Enemy e in m_Grid[cy * GridSize + cx])
                {
                    // Charmed enemies are left out, so every search built on Query, including
                    // targeting, transfer and bursts, skips them.
                    if (!e.alive || e.charm > 0f)
                    {
                        continue;
                    }

                    float r = radius + e.radius;
                    if ((e.pos - p).sqrMagnitude > r * r)
                    {
                        continue;
                    }
                    m_Query.Add(e);
                }
            }
            // The caller gets the shared buffer itself; the next Query call clears and refills it.
            return m_Query;
        }

        public Enemy Nearest(Vector2 p, float range, Enemy exclude = null)
        {
            Enemy best = null;
            float bestSq = float.MaxValue;
            // Compares squared distances and keeps only enemies inside the vortex; a null result
            // means none qualified.
            foreach (Enemy e in Query(p, range))
            {
                if (e == exclude || !Visible(e))
                {
                    continue;
                }

                float sq = (e.pos - p).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = e;
                }
            }
            return best;
        }

        public Enemy Toughest(Vector2 p, float range, Enemy exclude = null)
        {
            Enemy best = null;
            foreach (Enemy e in Query(p, range))
            {
                if (e == exclude || !Visible(e))
                {
                    continue;
                }

                // Picks by current hit points, and on a tie keeps the first one found.
                if (best == null || e.hp > best.hp)
                {
                    best = e;
                }
            }
            return best;
        }

        public bool AnyWithin(Vector2 p, float range)
        {
            foreach (Enemy e in Query(p, range))
            {
                // Only enemies the player can see count.
                if (Visible(e))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Visible(Enemy e)
        {
            // Nearest, Toughest and AnyWithin use this to skip enemies outside the vortex, passing
            // the enemy's negated radius as the margin.
            return m_Run.Vortex.Inside(e.pos, -e.radius);
        }

        /// <summary>An extra half-second poison tick, scaled and credited to the given source.</summary>
        public void PoisonFlare(Enemy e, int source, float scale = 1f, ItemConfig artifact = null)
        {
            // Uses the same formula as a regular poison tick times scale, but credits the caller's
            // source and artifact instead of the stored poison source, and leaves the tick timer
            // alone.
            if (!e.alive || e.poisonStacks <= 0)
            {
                return;
            }

            float bite = m_Run.Weapons.ElementCrit(e.pos,
                e.poisonStacks * m_Run.Weapons.PoisonPerStack * Enemy.PoisonTickInterval
                * m_Run.ElementDamageMultiplier, 1f) * scale;
            Damage(e, new DamageInfo
            {
                amount = bite, source = source,
                from = e.pos, burn = true, artifact = artifact
            });
        }

        /// <returns>false if it was absorbed (shield up / shell intact).</returns>
        public bool Damage(Enemy e, DamageInfo info)
        {
            // Zero, negative or post-death hits return false, just like an absorbed hit.
            if (!e.alive || info.amount <= 0f)
            {
                return false;
            }

            // An elemental amount may read as a crit too.
            bool crit = info.crit || (m_Run.Weapons?.IsElementCrit(info.amount) ?? false);

            // Bonuses compound in order (vulnerable, shock, hunt, brands, boss frost), and each
            // credited share is taken from the amount as it stands at that step. E.g. 100 with
            // vulnerable 0.2 credits 20 and becomes 120; shock 0.5 makes 180; a brand of 0.1
            // credits 18 and makes 198.
            if (e.vulnerable > 0f)
            {
                // The source of the vulnerability is credited with its share of the wound.
                if (e.vulnerableSource != null && e.vulnerableBonus > 0f)
                {
                    (info.bonuses ??= new()).Add((e.vulnerableSource,
                        info.amount * e.vulnerableBonus));
                }

                info.amount *= 1f + e.vulnerableBonus;
            }
            if (e.shock > 0f && e.shockBonus > 0f)
            {
                info.amount *= 1f + e.shockBonus;
            }
            if (e.hunt > 0f && e.huntBonus > 0f)
            {
                info.amount *= 1f + e.huntBonus;
            }
            // Brands add their bonus, credited to the brand's source.
            if (e.brands > 0 && e.brandPerStack > 0f)
            {
                float brandMul = e.BrandBonus;
                if (e.brandSource != null)
                {
                    (info.bonuses ??= new()).Add((e.brandSource, info.amount * brandMul));
                }

                info.amount *= 1f + brandMul;
            }
            // Frost on a boss adds 3% a stack, up to 10 stacks.
            if (e.cfg.boss && e.frostStacks > 0)
            {
                // The bonus counts at most MaxFrostStacks stacks however many are present.
                float bonus = Enemy.BossFrostBonusPerStack * Mathf.Min(e.frostStacks, Enemy.MaxFrostStacks);
                if (e.frostSource != null)
                {
                    (info.bonuses ??= new()).Add((e.frostSource, info.amount * bonus));
                }

                info.amount *= 1f + bonus;
            }

            // Shells, wards and dodges eat the blow before it lands.
            bool wasIntact = !e.armorBroken;
            float wasShield = e.shield;
            // Blocks may drain the shield or break the shell; the snapshots taken just before show
            // how much it soaked and whether the shell broke on this very hit.
            if (e.behaviour.Blocks(e, info))
            {
                float soaked = wasShield - e.shield;
                if (soaked > 0f)
                {
                    m_Run.Stats.AddDamage(info, soaked);
                    if (m_Run.Showcase == null)
                    {
                        m_Run.Hud?.Numbers.Show(e.pos + Vector2.up * (e.ArtSize * 0.1f),
                            e.ArtSize * 0.45f, soaked, crit);
                    }
                }

                // The hit that breaks the shell does no damage to hit points.
                if (wasIntact && e.armorBroken)
                {
                    // The shell lets go — a burst of chips and a clap.
                    Vector2 burst = e.pos + e.facing * e.radius;
                    m_Run.Fx.Burst(burst, Palette.BoneShadow, 10, 4f, 0.14f, 0.35f, 11);
                    m_Run.Fx.Flash(burst, 0.5f, Palette.Bone, 0.15f, 16);
                    Sfx.Play("explode", 0.35f, 1.8f, 0.05f);
                    return false;
                }

                m_Run.Fx.Flash(e.pos + (info.from - e.pos).normalized * e.radius, 0.25f,
                    Palette.HeroAttack, 0.12f, 16);
                Sfx.Play("hit", 0.3f, 2f, 0.05f);
                return false;
            }

            // Stats only count what the hit points actually held.
            float taken = Mathf.Min(e.hp, info.amount);
            // Stats get at most the remaining hit points, while the HUD shows the full amount.
            // E.g. hp 30 hit for 50: 30 recorded, hp becomes -20, overkill 20.
            e.hp -= info.amount;
            e.overkill = Mathf.Max(0f, -e.hp);
            // Direct hits flash fully, ticks only faintly.
            e.flash = info.burn ? 0.2f : 1f;
            m_Run.Stats.AddDamage(info, taken);
            // Hits flagged as evil eye don't feed the pool, so the eye's own damage never refills
            // it.
            if (e.evilEye != null && !info.evilEye)
            {
                e.evilEye.pool += taken;
            }

            // No floating numbers are shown while a showcase is running.
            if (m_Run.Showcase == null)
            {
                m_Run.Hud?.Numbers.Show(e.pos + Vector2.up * (e.ArtSize * 0.1f),
                    e.ArtSize * 0.45f, info.amount, crit, info.burn);
            }
            if (!info.burn)
            {
                // Element ticks can't set a strike record.
                m_Run.Loot.Best("max_hit", Mathf.FloorToInt(info.amount));
            }

            // Ticks are silent — a burning crowd is a wash of clicks otherwise.
            if (!info.burn)
            {
                Sfx.Play("hit", 0.25f, Random.Range(0.9f, 1.2f), 0.03f);
            }

            // Damage returns true whether or not the hit killed.
            if (e.hp <= 0f)
            {
                Kill(e, info);
            }
            return true;
        }

        public void Kill(Enemy e, DamageInfo info)
        {
            // Safe to call twice; only the first call runs death hooks.
            if (!e.alive)
            {
                return;
            }

            // The enemy is only flagged here; it stays in the active list until Tick's compaction
            // recycles it.
            e.alive = false;
            e.killedBy = info.artifact;
            // The behaviour's death hook runs before the run is told of the kill.
            e.behaviour.OnDeath(m_Run, e);
            m_Run.OnEnemyKilled(e, info);
        }

        /// <summary>On death, half of each element passes to the nearest neighbour, and burn and poison burst.</summary>
        public void SpreadOnDeath(Enemy dead)
        {
            // Nothing spreads once the run has ended or when the enemy carried no element stacks.
            if (m_Run.Ended || dead.ElementStacks <= 0)
            {
                return;
            }

            Vector2 at = dead.pos;
            int burn = dead.burnStacks, poison = dead.poisonStacks, frost = dead.frostStacks,
                charge = dead.chargeStacks;
            int burnSource = dead.burnSource, poisonSource = dead.poisonSource;
            ItemConfig burnArtifact = dead.burnArtifact, poisonArtifact = dead.poisonArtifact;

            // Half of each element, rounded down, moves to a neighbour: 5 burn stacks move 2.
            // Frost doesn't move when the corpse's frostSpread flag is set.
            Transfer(dead, burn / 2, poison / 2,
                dead.frostSpread ? 0 : frost / 2, charge / 2);

            float f = m_Run.ElementDamageMultiplier;
            // Remaining ticks of n stacks fading one per second deal n + (n − 1) + … + 1; e.g. 5
            // stacks burst for 15 stack-bites, times BurnPerStack and the element multiplier.
            if (burn > 0)
            {
                // S_n = n(n+1)/2: what *every* stack would have bitten, not just the visible ones.
                DeathBurst(dead, at,
                    m_Run.Weapons.ElementCrit(at, burn * (burn + 1) / 2f
                        * m_Run.Weapons.BurnPerStack * f, 1f),
                    burnSource, burnArtifact, Palette.Burn);
            }

            if (poison > 0)
            {
                // Poison bursts for stacks × per-stack rate × 3 seconds × element multiplier.
                DeathBurst(dead, at,
                    m_Run.Weapons.ElementCrit(at, poison
                        * m_Run.Weapons.PoisonPerStack * PoisonBurstSeconds * f, 1f),
                    poisonSource, poisonArtifact, Palette.Toxic);
            }
        }

        private void Transfer(Enemy dead, int burn, int poison, int frost, int charge)
        {
            if (burn + poison + frost + charge <= 0)
            {
                return;
            }

            Enemy to = null;
            float bestSq = float.MaxValue;
            // The nearest non-charmed enemy within TransferRadius receives the stacks, whether or
            // not it is visible; with none, nothing moves.
            foreach (Enemy e in Query(dead.pos, TransferRadius))
            {
                if (e == dead)
                {
                    continue;
                }

                float sq = (e.pos - dead.pos).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    to = e;
                }
            }
            if (to == null)
            {
                return;
            }

            // Moved stacks skip the hero's element scaling.
            RunLoot loot = m_Run.Loot;
            // The static element scale is forced to 1 while stacks move and restored in finally,
            // even if a transfer throws.
            int scale = Enemy.HeroElementScale;
            Enemy.HeroElementScale = 1;
            try
            {
                TransferStacks(dead, to, loot, burn, poison, frost, charge);
            }
            finally
            {
                Enemy.HeroElementScale = scale;
            }
            // The link colour is the first element present in the order burn, poison, frost,
            // otherwise charge.
            Color c = burn > 0 ? Palette.Burn : poison > 0 ? Palette.Toxic : frost > 0 ? Palette.Frost : Palette.Soul;
            m_Run.Fx.Line(dead.pos, to.pos, 0.05f, Palette.WithAlpha(c, 0.8f),
                0.20f, 16, true);
            m_Run.Fx.Flash(to.pos, to.radius * 1.4f, c, 0.15f, 16);
        }

        private void TransferStacks(Enemy dead, Enemy to, RunLoot loot,
            int burn, int poison, int frost, int charge)
        {
            // Each element adds to the loot tally whatever count the enemy's own stacking call
            // returns.
            if (burn > 0)
            {
                loot.elementStacks += to.Ignite(burn, dead.burnSource, dead.burnArtifact, dead.burnCap, spread: true);
            }
            if (poison > 0)
            {
                loot.elementStacks += to.Poison(poison, dead.poisonSource, dead.poisonArtifact, dead.poisonCap);
            }
            if (frost > 0)
            {
                // The frost flash plays only when this transfer is what froze the receiver.
                bool wasFrozen = to.freeze > 0f;
                loot.elementStacks += to.Chill(frost, dead.frostFreezeSeconds, dead.frostSource);
                if (!wasFrozen && to.freeze > 0f)
                {
                    m_Run.Fx.Flash(to.pos, to.radius * 2f, Palette.Frost, 0.20f, 16);
                }
            }
            if (charge > 0)
            {
                int old = to.chargeStacks;
                // Charge is capped at MaxChargeStacks and only the stacks actually added are
                // counted; if the cap leaves room for one, one is counted.
                to.chargeStacks = Mathf.Min(Enemy.MaxChargeStacks,
                    to.chargeStacks + charge);
                loot.elementStacks += to.chargeStacks - old;
                loot.Add("charges", to.chargeStacks - old);
            }
        }

        /// <summary>The blast and the proc belong to whichever element carried the kill.</summary>
        private void DeathBurst(Enemy dead, Vector2 at, float amount,
            int source, ItemConfig artifact, Color color)
        {
            // Zero or negative burst amounts skip the effects and the damage.
            if (amount <= 0f)
            {
                return;
            }

            m_Run.Fx.Flash(at, BurstRadius, Palette.WithAlpha(color, 0.45f), 0.20f, 16);
            m_Run.Fx.Ring(at, BurstRadius * 0.3f, BurstRadius, color, 0.25f, 16);
            // Burn bursts play at a higher pitch (1.7) than poison (1.2).
            Sfx.Play("explode", 0.22f, color == Palette.Burn ? 1.7f : 1.2f, 0.06f);
            // The query result is copied, so any Query made while damaging (Damage can end in
            // Kill) can't change the list being walked.
            foreach (Enemy e in new List<Enemy>(Query(at, BurstRadius)))
            {
                if (e == dead || !e.alive)
                {
                    continue;
                }

                // Burst damage is flagged as burn, so it is silent and sets no max-hit record.
                Damage(e, new DamageInfo { amount = amount, source = source,
                    from = at, burn = true, artifact = artifact });
            }
        }

        /// <summary>Leave the arena — no reward, no drops.</summary>
        public void Despawn(Enemy e)
        {
            // Despawning skips Kill, so no death hooks run and no kill is reported; sprites are
            // released when Tick next compacts.
            if (!e.alive)
            {
                return;
            }

            e.alive = false;
            // The puff uses the config colour, even for skinned enemies.
            m_Run.Fx.Burst(e.pos, e.cfg.color, 8, 3f, 0.15f, 0.4f, -4);
        }

        /// <summary>
        /// Heals clamp to max hit points, e.g. 80/100 healed by 30 gives 100; dead targets and
        /// non-positive amounts are ignored.
        /// </summary>
        public void Heal(Enemy e, float amount)
        {
            if (!e.alive || amount <= 0f)
            {
                return;
            }

            e.hp = Mathf.Min(e.maxHp, e.hp + amount);
        }

        /// <summary>Run end / stage clear — no reward, no loot, no death pop.</summary>
        public void KillAllSilently()
        {
            // Flags every live enemy dead without Kill, so no hooks or kill reports fire; they are
            // recycled on the next Tick.
            foreach (Enemy e in m_Active)
            {
                if (!e.alive)
                {
                    continue;
                }

                e.alive = false;
                // Just enough of a puff to see them go.
                m_Run.Fx.Burst(e.pos, e.cfg.color, 6, 4f, 0.2f, 0.5f, 10);
            }
        }
    }
}

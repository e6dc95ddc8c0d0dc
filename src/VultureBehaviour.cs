/*
 * Runs a boss as a state machine on e.state: 0 orbits the player, 1 telegraphs a swoop, 2 swoops,
 * 3 rains teeth, 4 dives, and any other value recovers. While orbiting, e.t0 counts up to the
 * attack interval, and Begin then picks an attack and its state. Each attack ends in Done, which
 * returns to orbit. e.t1 is time spent in the current state, e.v0 is the swoop direction, and e.v1
 * is the swoop start or the dive landing point. The summon phase shortens the interval, drops more
 * teeth and summons minions while orbiting. UpdateView lifts the drawn body during the rain and
 * dive states only.
 */
using UnityEngine;

namespace Teeth
{
    // Circles the arena edge. Three moves: a swoop down a straight line that drops teeth behind it, a rain of teeth
    // on and around the player, and a dive onto a spot near the player that lands with a ring of shots.
    [Id("boss_vulture")] public class VultureBehaviour : BossBehaviour
    {
        const float Orbit = 5f, ToothDelay = 0.6f, ToothRadius = 0.7f;
        const float DropEvery = 1f;                          // one tooth per distance unit
        const float RainDelay = 0.75f, RainRadius = 0.75f, RainStep = 0.14f, RainStart = 0.5f;
        const float DiveHeight = 2.6f, Recover = 0.7f;

        enum Attack { Swoop, Rain, Dive }
        class State
        {
            public Attack attack;
            public Attack? last;
            public int dropped;
            public float travelled, length, nextDrop;
            public float orbitSign = 1f;
        }

        public override void OnSpawn(RunController run, Enemy e)
        {
            base.OnSpawn(run, e);
            e.data = new State();
            e.phase = Geo.Angle(e.pos - run.Player.pos);
            // Starting the attack clock at half an interval makes the first attack come sooner
            // than later ones.
            e.t0 = e.cfg.attackInterval * 0.5f;
        }

        /// <summary>
        /// No contact damage while raining (state 3), and during a dive only from 85% of leapTime
        /// on, when UpdateView has it falling back down.
        /// </summary>
        public override bool ContactDamage(Enemy e) => e.state != 3 && (e.state != 4 || e.t1 >= e.cfg.leapTime * 0.85f);   // not while up in the air

        public override void Tick(RunController run, Enemy e, float dt)
        {
            var st = (State)e.data;
            var cfg = e.cfg;
            Vector2 playerPos = run.Player.pos;
            bool rage = InSummonPhase(e);

            switch (e.state)
            {
                case 0:                                      // orbiting the player, kept inside the ring
                    // Angular speed is linear speed over the orbit radius, converted to degrees
                    // per second.
                    e.phase += st.orbitSign * cfg.speed / Orbit * Mathf.Rad2Deg * dt;
                    // The orbit direction reverses with a chance of about 0.15 per second.
                    if (Random.value < dt * 0.15f) st.orbitSign = -st.orbitSign;
                    // The next line pulls this point inside the arena ring, so the orbit flattens
                    // against the edge.
                    var want = playerPos + Geo.Dir(e.phase) * Orbit;
                    { var v = run.Vortex; var d = want - v.C; float r = Mathf.Max(0.5f, v.Radius - e.radius - 0.3f); if (d.magnitude > r) want = v.C + d.normalized * r; }
                    // The boss steers toward the wanted point with a gain of 3, capped at 1.4
                    // times its speed.
                    e.vel = Vector2.ClampMagnitude((want - e.pos) * 3f, cfg.speed * 1.4f);
                    Face(e, e.vel.sqrMagnitude > 0.1f ? e.vel.normalized : (playerPos - e.pos).normalized, dt, 8f);
                    e.tint = 0f;
                    e.t0 += dt;
                    if (e.t0 >= (rage ? cfg.attackInterval * 0.7f : cfg.attackInterval)) Begin(run, e, st, rage);
                    break;

                case 1:                                      // telegraphed, still
                    e.vel = Vector2.zero;
                    Face(e, e.v0, dt, 12f);
                    e.t1 += dt;
                    e.tint = Mathf.Clamp01(e.t1 / cfg.ramTelegraph);
                    if (e.t1 >= cfg.ramTelegraph)
                    {
                        // The first tooth falls half a unit from the start point, and each later
                        // one a full DropEvery further.
                        e.state = 2; e.t1 = 0f; st.travelled = 0f; st.nextDrop = 0.5f;
                        Sfx.Play("dash", 0.7f, 0.7f, 0.02f);
                    }
                    break;

                case 2:                                      // swooping; teeth pop where it passed (one every unit)
                {
                    e.vel = e.v0 * cfg.ramSpeed; e.facing = e.v0; e.tint = 1f; e.t1 += dt;
                    st.travelled += cfg.ramSpeed * dt;
                    var perp = new Vector2(-e.v0.y, e.v0.x);
                    // This is a loop because a long frame can carry the swoop past several drop
                    // points at once.
                    while (st.travelled >= st.nextDrop)
                    {
                        var at = e.v1 + e.v0 * st.nextDrop;
                        // n alternates between sides: drop 0.5 gives n=0 and the +0.6 side, drop
                        // 1.5 gives n=1 and the -0.6 side. In the summon phase a pair drops at
                        // ±0.9 instead.
                        int n = Mathf.FloorToInt(st.nextDrop / DropEvery);
                        if (rage)
                        {
                            run.Hazards.DropTooth(at + perp * 0.9f, ToothDelay, ToothRadius);
                            run.Hazards.DropTooth(at - perp * 0.9f, ToothDelay, ToothRadius);
                        }
                        else run.Hazards.DropTooth(at + perp * (n % 2 == 0 ? 0.6f : -0.6f), ToothDelay, ToothRadius);
                        st.nextDrop += DropEvery;
                    }
                    // The 2.5 s cap ends the swoop even if it never covers the planned length.
                    if (st.travelled >= st.length || e.t1 > 2.5f) Done(e);
                    break;
                }

                case 3:                                      // hovering above, raining teeth on the player
                {
                    // e.phase is not advanced here, so the boss hovers 2.5 units from the player
                    // at a fixed bearing.
                    Vector2 wantR = playerPos + Geo.Dir(e.phase) * 2.5f;
                    e.vel = Vector2.ClampMagnitude((wantR - e.pos) * 2f, cfg.speed);
                    e.t1 += dt;
                    int count = rage ? 18 : 12;
                    // Tooth k falls at RainStart + k*RainStep. With 12 teeth the last falls at
                    // 2.04 s, and the rain ends at 0.5 + 12*0.14 + 0.4 = 2.58 s. Teeth 0, 3, 6 and
                    // so on land on the player, the rest scattered within 3.5 units.
                    while (st.dropped < count && e.t1 >= RainStart + st.dropped * RainStep)
                    {
                        Vector2 at = st.dropped % 3 == 0 ? playerPos : playerPos + Random.insideUnitCircle * 3.5f;
                        run.Hazards.DropTooth(at, RainDelay, RainRadius);
                        st.dropped++;
                    }
                    if (st.dropped >= count && e.t1 >= RainStart + count * RainStep + 0.4f) Done(e);
                    break;
                }

                case 4:                                      // diving on a spot near the player
                    // A steep gain of 6, capped at ramSpeed, lets the dive reach the marked spot
                    // within leapTime.
                    e.vel = Vector2.ClampMagnitude((e.v1 - e.pos) * 6f, cfg.ramSpeed);
                    e.t1 += dt;
                    e.tint = Mathf.Clamp01(e.t1 / cfg.leapTime) * 0.8f;
                    if (e.t1 >= cfg.leapTime)
                    {
                        e.vel = Vector2.zero;
                        LeaperBehaviour.Land(run, e, e.v1, cfg.leapRadius, 0f, 0f, cfg.id);
                        // A random offset within one gap between shots varies where the ring's
                        // gaps fall.
                        Ring(run, e.pos, cfg.projectileCount, cfg.projectileSpeed, Random.Range(0f, 360f / Mathf.Max(1, cfg.projectileCount)));
                        e.state = 5; e.t1 = 0f; e.tint = 0f;
                    }
                    break;

                default:                                     // recovering after a dive
                    e.vel = Vector2.zero;
                    e.t1 += dt;
                    if (e.t1 >= Recover) Done(e);
                    break;
            }

            // Minions are only summoned while orbiting, so an attack in progress pauses the summon
            // timer.
            if (rage && e.state == 0) { e.t3 += dt; if (e.t3 >= cfg.summonInterval) { e.t3 = 0f; Summon(run, e, cfg.summonCount, 2f); } }
            KeepInsideRing(run, e, 0f);
        }

        void Begin(RunController run, Enemy e, State st, bool rage)
        {
            var cfg = e.cfg;
            e.t0 = 0f; e.t1 = 0f;
            Attack pick;
            // The previous attack is rerolled, so the same move never comes twice in a row; on the
            // first pick last is null and any move can come.
            do pick = (Attack)Random.Range(0, 3);
            while (pick == st.last);
            st.attack = pick; st.last = pick;
            var playerPos = run.Player.pos;
            switch (pick)
            {
                case Attack.Swoop:
                {
                    var dir = playerPos - e.pos;
                    dir = dir.sqrMagnitude > 0.01f ? dir.normalized : e.facing;
                    // The swoop runs to the ring edge, less the boss's radius, but never shorter
                    // than 3 units.
                    float toEdge = Geo.RayToCircle(e.pos, dir, run.Vortex.C, run.Vortex.Radius - e.radius);
                    st.length = Mathf.Max(3f, toEdge);
                    // v1 keeps the start point, so teeth are placed along the fixed line and not
                    // where the body drifted.
                    e.v0 = dir; e.v1 = e.pos;
                    run.Fx.TelegraphLine(e.pos, e.pos + dir * st.length, e.radius * 1.6f, cfg.ramTelegraph);
                    Sfx.Play("telegraph", 0.8f, 0.7f, 0.02f);
                    e.state = 1;
                    break;
                }
                case Attack.Rain:
                    st.dropped = 0;
                    e.state = 3;
                    Sfx.Play("telegraph", 0.6f, 1.2f, 0.02f);
                    break;
                default:
                {
                    e.v1 = LeaperBehaviour.LandingPoint(run, playerPos, e.radius);
                    run.Fx.TelegraphCircle(e.v1, cfg.leapRadius, cfg.leapTime);
                    Sfx.Play("telegraph", 0.8f, 0.6f, 0.02f);
                    e.state = 4;
                    break;
                }
            }
        }

        /// <summary>
        /// Done resets the phase to the boss's current bearing from the player, so the orbit
        /// resumes where it is instead of snapping to the old angle.
        /// </summary>
        static void Done(Enemy e)
        {
            e.state = 0; e.t0 = 0f; e.t1 = 0f; e.tint = 0f;
            e.phase = Geo.Angle(e.pos - RunController.I.Player.pos);
        }

        public override void UpdateView(RunController run, Enemy e)
        {
            float hover = 0f;
            if (e.state == 3)                                // climbing, hovering, coming down
            {
                // The body climbs over 0.4 s to 70% of DiveHeight. After the last drop it sinks
                // over 0.4 s, matching the rain's 0.4 s tail.
                hover = DiveHeight * 0.70f * Mathf.Clamp01(e.t1 / 0.4f);
                int count = InSummonPhase(e) ? 18 : 12;
                float end = RainStart + count * RainStep;
                if (e.t1 > end) hover *= Mathf.Clamp01(1f - (e.t1 - end) / 0.4f);
            }
            else if (e.state == 4)                           // arcing up and slamming down
            {
                float p = e.t1 / Mathf.Max(0.1f, e.cfg.leapTime);
                // SmoothStep clamps its input, so the body reaches full height at p≈0.425 and
                // holds it until 0.85. It then falls linearly to the ground at p=1.
                hover = p < 0.85f ? DiveHeight * Mathf.SmoothStep(0f, 1f, p / 0.85f * 2f) : DiveHeight * (1f - (p - 0.85f) / 0.15f);
            }
            if (hover <= 0f) return;
            // Only the drawn body is raised; the transform, and so the shadow and hit position,
            // stays on the ground.
            e.body.Position = (Vector2)e.body.tr.position + Vector2.up * hover;
            // The shadow shrinks by factor k, down to 0.65 at full DiveHeight.
            if (e.shadow != null)
            { float k = 1f - 0.35f * hover / DiveHeight; var l = e.shadow.tr.localScale; e.shadow.tr.localScale = new Vector3(l.x * k, l.y * k, 1f); }
        }
    }
}

using UnityEngine;

namespace Teeth
{
    // The hero: movement, dash, hearts and death.
    public class Player
    {
        private const float DeathTime = 1.2f;

        public Vector2 pos;
        public Vector2 moveDir;
        public Vector2 lastDir = new Vector2(1f, 0f);
        public int hearts;
        // Dash charges ready now, and how many there are at most.
        public int dashes;
        public readonly int maxDashes;
        // Hero speed factor weapons set (lightness); ResetWeaponHooks takes it off.
        public float weaponSpeed = 1f;
        // Hero speed factor from blood altar boons, for the rest of the run.
        public float boonSpeed = 1f;

        private readonly RunController m_Run;
        private readonly PlayerConfig m_Cfg;
        private readonly SpriteObj m_View;
        private Vector2 m_DashDir;
        private float m_DashT;
        private float m_Recharge;
        private float m_Invulnerable;
        private Vector2 m_KnockVel;
        private float m_KnockT;
        private bool m_Dead;
        private float m_DeathT;

        public bool Dashing { get; private set; }
        public bool DeathDone { get; private set; }
        public float Radius => m_Cfg.radius;
        public float BaseSpeed => m_Cfg.moveSpeed;
        public float CurrentSpeed { get; private set; }
        private float ViewSize => 0.7f * Props.Scale(m_View.sr.sprite, 1.4f);
        private Color HeroColor => Props.Tint(m_View.sr.sprite, Palette.Hero);

        public Player(RunController run, PlayerConfig config, int hearts, int dashes)
        {
            m_Run = run;
            m_Cfg = config;
            this.hearts = hearts;
            this.dashes = maxDashes = dashes;
            pos = run.Vortex != null ? run.Vortex.C : Vector2.zero;
            Sprite sprite = Art.Or("World/Hero/hero", Shapes.Circle);
            m_View = run.Pool.Get(sprite, Props.Tint(sprite, Palette.Hero), 11);
            m_View.SetScale(ViewSize);
            m_View.Position = pos;
        }

        public void Tick(float dt, Vector2 move, bool dash)
        {
            if (m_Dead) { return; }
            m_Invulnerable -= dt;
            if (dashes < maxDashes)
            {
                // One charge comes back per cooldown; the vows stretch or shorten it, the altar shortens it.
                float cooldown = m_Cfg.dashCooldown * m_Run.Vows.DashCooldown * (1f - Profile.AltarSum(AltarEffect.DashCooldown));
                m_Recharge += dt;
                if (m_Recharge >= cooldown)
                {
                    dashes++;
                    m_Recharge = dashes < maxDashes ? m_Recharge - cooldown : 0f;
                }
            }

            // Diagonals are normalised so they are not faster than straight moves.
            moveDir = move.sqrMagnitude > 1f ? move.normalized : move;
            if (moveDir != Vector2.zero) { lastDir = moveDir.normalized; }
            if (dash && !Dashing && dashes > 0)
            {
                dashes--;
                Dashing = true;
                m_DashT = m_Cfg.dashDuration;
                m_DashDir = lastDir;
                m_KnockT = 0f;
                Sfx.Play("dash", 0.5f, 1f, 0.05f);
            }

            Vector2 vel;
            if (Dashing)
            {
                // The last frame moves only for the time left, so the dash covers its distance.
                float distance = m_Cfg.dashDistance + Profile.AltarSum(AltarEffect.DashDistance);
                vel = m_DashDir * (distance / Mathf.Max(0.01f, m_Cfg.dashDuration)) * Mathf.Min(1f, m_DashT / dt);
                m_DashT -= dt;
                if (m_DashT <= 0f) { Dashing = false; }
                m_Run.Fx.Spawn(m_View.sr.sprite, pos, 0f, Vector2.one * ViewSize, Vector2.one * ViewSize * 0.7f,
                    Palette.WithAlpha(HeroColor, 0.4f), Palette.WithAlpha(HeroColor, 0f), 0.2f, 10);
            }
            else if (m_KnockT > 0f)
            {
                vel = m_KnockVel * Mathf.Min(1f, m_KnockT / dt);
                m_KnockT -= dt;
            }
            else
            {
                vel = moveDir * BaseSpeed * weaponSpeed * boonSpeed;
            }

            Vector2 before = pos;
            Vector2 wanted = pos + vel * dt;
            pos = wanted;
            m_Run.Arena.Resolve(ref pos, Radius);
            // A wall stops the dash where it stands.
            if (Dashing && (pos - wanted).sqrMagnitude > 0.0001f) { Dashing = false; }
            CheckTeeth();

            float moved = (pos - before).magnitude;
            CurrentSpeed = dt > 0f ? moved / dt : 0f;
            m_Run.Loot.distance += moved;
            UpdateView();
        }

        // Touching the ring's edge bites and throws the hero back toward the centre; a dash
        // stops at the teeth instead of passing through.
        private void CheckTeeth()
        {
            VortexSystem v = m_Run.Vortex;
            Vector2 outward = pos - v.C;
            float d = outward.magnitude;
            float edge = v.Radius - Radius;
            if (d <= edge) { return; }
            Vector2 dir = d > 0.0001f ? outward / d : Vector2.zero;
            if (Dashing)
            {
                pos = v.C + dir * Mathf.Max(0f, edge - 0.01f);
                Dashing = false;
                return;
            }
            if (m_KnockT > 0f) { return; }
            // The throw never carries past the centre, so a tiny ring does not bite twice.
            float time = Mathf.Max(0.01f, m_Cfg.teethKnockbackDuration);
            m_KnockVel = -dir * Mathf.Min(m_Cfg.teethKnockback, d) / time;
            m_KnockT = time;
            Sfx.Play("teeth", 0.7f, 1.1f, 0.03f);
            m_Run.Fx.Burst(pos, Palette.Bone, 6, 4f, 0.12f, 0.3f, 16);
            // The controls tutorial only pushes, it does not take hearts.
            if (!m_Run.Practice) { Hurt("teeth"); }
        }

        public bool Hurt(string source)
        {
            // No hit lands during a dash, within the window after a hit, once the run has left play,
            // or in the hub's showcase.
            if (m_Dead || hearts <= 0 || Dashing || m_Invulnerable > 0f || m_Run.Ended || m_Run.Showcase != null) { return false; }
            hearts--;
            m_Invulnerable = m_Cfg.invulnerabilityAfterHit;
            m_Run.OnPlayerHurt(source);
            return true;
        }

        public void Die()
        {
            m_Dead = true;
            Dashing = false;
            m_DeathT = 0f;
            CurrentSpeed = 0f;
            m_Run.Fx.Burst(pos, Palette.Danger, 16, 5f, 0.18f, 0.6f, 16);
            m_Run.Fx.Ring(pos, 0.3f, 2f, Palette.Danger, 0.5f, 16);
        }

        public void TickDeath(float dt)
        {
            m_DeathT += dt;
            float k = Mathf.Clamp01(m_DeathT / DeathTime);
            // The hero spins, shrinks and reddens into the dark.
            m_View.Position = pos;
            m_View.SetAngle(k * 540f);
            m_View.SetScale(ViewSize * (1f - k * 0.8f));
            Color c = Color.Lerp(HeroColor, Palette.Danger, k);
            m_View.sr.color = Palette.WithAlpha(c, 1f - k);
            DeathDone = k >= 1f;
        }

        public void SetVisible(bool visible)
        {
            m_View.go.SetActive(visible);
        }

        public void ResetWeaponHooks()
        {
            weaponSpeed = 1f;
        }

        private void UpdateView()
        {
            m_View.Position = pos;
            m_View.sr.flipX = lastDir.x < 0f;
            // Blinks while the hit window lasts.
            bool blink = m_Invulnerable > 0f && Mathf.FloorToInt(m_Invulnerable * 16f) % 2 == 0;
            m_View.sr.color = Palette.WithAlpha(HeroColor, blink ? 0.35f : 1f);
        }
    }
}

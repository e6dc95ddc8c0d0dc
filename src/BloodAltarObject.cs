using UnityEngine;

namespace Teeth
{
    // A blood altar: kills near it fill it, then it offers three boons.
    public class BloodAltarObject : ArenaObject
    {
        // How far around the altar its ring is drawn.
        public const float ZoneRadius = 2.5f;
        // Kills that fill a fresh altar; endless stages raise it (EndlessConfig.AltarKills).
        public const int KillsToFill = 12;
        private static readonly Color k_Blood = Palette.Hex(0xB0303A);

        private readonly SpriteObj m_Zone;
        private readonly ArcProgress m_Arc;
        private float m_Need = KillsToFill;
        private int m_Kills;
        private bool m_Spent;

        public BloodAltarObject(RunController run, Vector2 at)
        {
            pos = at;
            radius = 0.6f;
            Color blood = k_Blood;
            view = run.Pool.Get(Props.BloodAltar, Props.Tint(Props.BloodAltar, blood), 1);
            view.Position = at + Vector2.up * 0.3f * Props.Scale(Props.BloodAltar, 1.6f);
            view.SetScale(1.1f * Props.Scale(Props.BloodAltar, 1.45f));
            m_Zone = run.Pool.Get(Shapes.RingThin, Palette.WithAlpha(blood, 0.4f), 0);
            m_Zone.Position = at;
            m_Zone.SetScale(ZoneRadius * 2f);
            m_Arc = new ArcProgress(run.Pool, at, ZoneRadius, blood);
        }

        public override bool CanPickUp => false;

        public override void OnTouch(RunController run)
        {
        }

        // A kill inside the ring, or any kill while the hero stands in it, feeds the altar.
        public void OnKill(RunController run, Enemy e)
        {
            if (m_Spent) { return; }
            float reachSq = ZoneRadius * ZoneRadius;
            if ((e.pos - pos).sqrMagnitude > reachSq && (run.Player.pos - pos).sqrMagnitude > reachSq) { return; }
            m_Kills++;
            m_Arc.Set(m_Kills / m_Need);
            run.Fx.Line(e.pos, pos, 0.06f, Palette.WithAlpha(Palette.Danger, 0.6f), 0.25f, 16, true);
            if (m_Kills < m_Need) { return; }
            m_Spent = true;
            m_Zone.sr.color = Palette.WithAlpha(Palette.Danger, 0.15f);
            run.Fx.Ring(pos, 0.3f, ZoneRadius * 1.4f, Palette.Danger, 0.6f, 16);
            Sfx.Play("heart", 0.8f, 0.7f, 0.02f);
            run.Blood.Offer(pos);
            SaveData save = Profile.Data;
            if (!save.bloodAltarTaught)
            {
                save.bloodAltarTaught = true;
                run.Hud.Toast(Loc.T("Алтарь насытился кровью: коснись одной из трёх сфер"));
            }
        }

        // A new endless stage sets the altar's threshold and wakes it if it was spent.
        public bool Renew(RunController run, float kills)
        {
            m_Need = kills;
            if (!m_Spent) { return false; }
            m_Spent = false;
            m_Kills = 0;
            m_Arc.Set(0f);
            m_Zone.sr.color = Palette.WithAlpha(k_Blood, 0.4f);
            return true;
        }

        public override void Despawn(RunController run)
        {
            run.Pool.Release(m_Zone);
            m_Arc.Release();
            base.Despawn(run);
        }
    }
}

using System;
using UnityEngine;

namespace Teeth
{
    // A blood altar: kills near it fill it, then it offers three boons.
    public class BloodAltarObject : ArenaObject
    {
        // How far around the altar its ring is drawn.
        public const float ZoneRadius = 2.5f;

        private readonly SpriteObj m_Zone;

        public BloodAltarObject(RunController run, Vector2 at)
        {
            pos = at;
            radius = 0.6f;
            Color blood = Palette.Hex(0xB0303A);
            view = run.Pool.Get(Props.BloodAltar, Props.Tint(Props.BloodAltar, blood), 1);
            view.Position = at + Vector2.up * 0.3f * Props.Scale(Props.BloodAltar, 1.6f);
            view.SetScale(1.1f * Props.Scale(Props.BloodAltar, 1.45f));
            m_Zone = run.Pool.Get(Shapes.RingThin, Palette.WithAlpha(blood, 0.4f), 0);
            m_Zone.Position = at;
            m_Zone.SetScale(ZoneRadius * 2f);
        }

        public override bool CanPickUp => false;

        public override void OnTouch(RunController run)
        {
        }

        public void OnKill(RunController run, Enemy e) => throw new NotImplementedException();
        public bool Renew(RunController run, float kills) => throw new NotImplementedException();

        public override void Despawn(RunController run)
        {
            run.Pool.Release(m_Zone);
            base.Despawn(run);
        }
    }
}

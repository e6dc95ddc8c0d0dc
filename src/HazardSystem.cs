using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Hazards on the floor: falling teeth and spit puddles.
    public class HazardSystem
    {
        private class Tooth
        {
            public Vector2 at;
            public float delay, radius;
        }

        private readonly RunController m_Run;
        private readonly List<Tooth> m_Teeth = new List<Tooth>();

        public HazardSystem(RunController run)
        {
            m_Run = run;
        }

        // A fresh puddle is full toxic green; it fades out as fresh falls to 0.
        public static Color PuddleColor(float fresh) => Palette.WithAlpha(Palette.Toxic, 0.55f * Mathf.Clamp01(fresh));

        // A tooth falls on `at`: its circle is telegraphed for `delay`, then it lands and bites inside `radius`.
        public void DropTooth(Vector2 at, float delay, float radius)
        {
            m_Run.Fx.TelegraphCircle(at, radius, delay);
            m_Teeth.Add(new Tooth { at = at, delay = delay, radius = radius });
        }

        public void Tick(float dt)
        {
            for (int i = m_Teeth.Count - 1; i >= 0; i--)
            {
                Tooth t = m_Teeth[i];
                t.delay -= dt;
                if (t.delay > 0f) continue;
                m_Teeth.RemoveAt(i);
                Land(t);
            }
        }

        private void Land(Tooth t)
        {
            Sprite s = Props.Tooth;
            Vector2 size = Vector2.one * t.radius * 1.4f;
            m_Run.Fx.Spawn(s, t.at, 0f, size * 1.4f, size, Props.Tint(s, Palette.Bone),
                Props.Tint(s, Palette.WithAlpha(Palette.Bone, 0f)), 0.5f, 12);
            m_Run.Fx.Burst(t.at, Palette.Bone, 6, 3f, 0.1f, 0.3f, 12);
            Sfx.Play("teeth", 0.5f, 1.3f, 0.05f);
            Player hero = m_Run.Player;
            float reach = t.radius + hero.Radius;
            if ((hero.pos - t.at).sqrMagnitude < reach * reach) hero.Hurt("tooth");
            m_Run.Weapons.HurtMinions(t.at, t.radius);
        }

        public void ClearEnemy() => m_Teeth.Clear();
    }
}

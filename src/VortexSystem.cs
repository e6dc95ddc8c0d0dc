using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The maw: the ring of teeth whose radius follows the time left.
    public class VortexSystem
    {
        // How far the wandering maw's aim may drift from the hero, as a share of the radius.
        private const float WanderReach = 0.6f;

        public readonly List<ToothSector> sectors = new List<ToothSector>();
        public float DrainRate { get; set; } = 1f;
        // The wandering maw's aim drifts off the hero at this speed, units per second.
        public float Wander { get; set; }
        public VortexConfig Config { get; private set; }
        public float T { get; private set; }
        public Vector2 C { get; private set; }
        public float Radius { get; private set; }
        public float VisualRadius { get; private set; }
        public bool Expanding { get; private set; }
        public bool Shifting { get; private set; }
        public bool CloseFinished { get; private set; }
        // Where the frozen boss ring stands: the centre moved so the ring fits in the arena (where
        // the arena is wide enough).
        public Vector2 BossCenter => Arena.ClampInside(m_Bounds, C, Mathf.Max(Radius, Config.bossMinRadius));

        private readonly Rect m_Bounds;
        private bool m_Frozen;
        private bool m_Pinned;
        private bool m_Closing;
        private Vector2 m_Anchor;
        private float m_FrozenRadius;
        private float m_ExpandFrom;
        private float m_ExpandT;
        private float m_CloseFrom;
        private float m_CloseT;
        private float m_WanderAngle = Random.Range(0f, 360f);
        private Vector2 m_WanderOffset;

        public VortexSystem(VortexConfig config, float startTime, Rect bounds)
        {
            Config = config;
            m_Bounds = bounds;
            T = Mathf.Clamp(startTime, 0f, config.timeCap);
            C = new Vector2((bounds.xMin + bounds.xMax) * 0.5f, (bounds.yMin + bounds.yMax) * 0.5f);
            Radius = VisualRadius = config.RadiusFor(T);
        }

        public void Tick(float dt, Vector2 playerPos)
        {
            Vector2 before = C;
            if (m_Closing)
            {
                m_CloseT += dt;
                float k = Mathf.Clamp01(m_CloseT / Mathf.Max(0.01f, Config.closeDuration));
                Radius = VisualRadius = Mathf.Lerp(m_CloseFrom, 0f, k * k);
                CloseFinished = k >= 1f;
            }
            else if (m_Frozen)
            {
                // The frozen ring neither drains nor follows; it only moves to its boss spot and
                // widens when it was too narrow.
                C += Vector2.ClampMagnitude(m_Anchor - C, Config.centerMaxSpeed * dt);
                if (Expanding)
                {
                    m_ExpandT += dt;
                    float k = Mathf.Clamp01(m_ExpandT / Mathf.Max(0.01f, Config.bossExpandDuration));
                    Radius = Mathf.Lerp(m_ExpandFrom, m_FrozenRadius, Mathf.SmoothStep(0f, 1f, k));
                    Expanding = k < 1f;
                }
                else { Radius = m_FrozenRadius; }
            }
            else if (!m_Pinned)
            {
                T = Mathf.Max(0f, T - DrainRate * dt);
                Radius = Config.RadiusFor(T);
                if (Wander > 0f)
                {
                    // The aim meanders; past its reach it turns back toward the hero.
                    m_WanderAngle += Random.Range(-90f, 90f) * dt;
                    if (m_WanderOffset.magnitude > Radius * WanderReach)
                    {
                        m_WanderAngle = Geo.Angle(-m_WanderOffset) + Random.Range(-45f, 45f);
                    }
                    m_WanderOffset += Geo.Dir(m_WanderAngle) * Wander * dt;
                }
                Vector2 target = playerPos + m_WanderOffset;
                // The centre chases its target in proportion to the gap, never faster than the cap.
                Vector2 step = Vector2.ClampMagnitude((target - C) * Config.centerFollowGain, Config.centerMaxSpeed);
                C = Arena.ClampInside(m_Bounds, C + step * dt, 0f);
            }
            Shifting = dt > 0f && (C - before).magnitude > 0.1f * dt;
            // The drawn ring catches up with the real one in about pushSettleTime.
            if (!m_Closing)
            {
                float settle = Mathf.Max(0.01f, Config.pushSettleTime);
                VisualRadius = Mathf.Lerp(VisualRadius, Radius, 1f - Mathf.Exp(-3f * dt / settle));
            }
        }

        public void AddTime(float seconds)
        {
            if (!Live) { return; }
            T = Mathf.Clamp(T + seconds, 0f, Config.timeCap);
            Radius = Config.RadiusFor(T);
        }

        // Takes up to the given seconds from the time left and returns what it took.
        public float Drain(float seconds)
        {
            if (!Live) { return 0f; }
            float taken = Mathf.Clamp(seconds, 0f, T);
            T -= taken;
            Radius = Config.RadiusFor(T);
            return taken;
        }

        // True when p lies at least margin inside the ring (a negative margin reaches past it).
        public bool Inside(Vector2 p, float margin)
        {
            float r = Radius - margin;
            return r >= 0f && (p - C).sqrMagnitude <= r * r;
        }

        // p, pulled toward the centre until it lies at least margin inside the ring.
        public Vector2 PullInside(Vector2 p, float margin)
        {
            Vector2 d = p - C;
            float r = Mathf.Max(0f, Radius - margin);
            return d.magnitude > r ? C + d.normalized * r : p;
        }

        public void Pin(Vector2 center, float radius)
        {
            m_Pinned = true;
            C = center;
            Radius = VisualRadius = radius;
        }

        public void Freeze()
        {
            m_Frozen = true;
            m_Anchor = BossCenter;
            m_FrozenRadius = Mathf.Max(Radius, Config.bossMinRadius);
            Expanding = Radius < m_FrozenRadius;
            m_ExpandFrom = Radius;
            m_ExpandT = 0f;
        }

        public void Unfreeze()
        {
            m_Frozen = false;
            Expanding = false;
            Radius = Config.RadiusFor(T);
        }

        public void SetFrozenRadius(float radius)
        {
            m_FrozenRadius = radius;
            if (!Expanding) { Radius = radius; }
        }

        public void StartClosing()
        {
            m_Closing = true;
            m_CloseT = 0f;
            m_CloseFrom = VisualRadius;
            T = 0f;
            Expanding = false;
        }

        private bool Live => !m_Frozen && !m_Pinned && !m_Closing;
    }

    // A sector of the ring whose teeth bite inward (the jaw boss's maw attack).
    public class ToothSector
    {
        public float angle;
        public float halfWidth;
        public float depth;
        public float extend;
        public bool telegraph;
    }
}

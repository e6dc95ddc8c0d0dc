// Stand-in for the Unity engine, written from this project's callers.
using System;

namespace UnityEngine
{
    public enum ParticleSystemAnimationMode { Grid }
    public enum ParticleSystemAnimationType { WholeSheet }
    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    // Holds its settings and counts what it is asked to emit; it simulates and draws nothing.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// The system starts as playing whatever playOnAwake says, and nothing advances
        /// particleCount over time, while in Unity a system starts playing only when playOnAwake is
        /// set and emits by its own settings as it runs.
        /// </summary>
        private bool m_Playing = true;
        private int m_Count;
        private bool m_Loop = true, m_PlayOnAwake = true;
        private int m_MaxParticles = 1000;
        private MinMaxCurve m_StartSpeed = 5f;
        private ParticleSystemSimulationSpace m_SimulationSpace;
        private ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        private bool m_EmissionEnabled = true, m_ShapeEnabled = true;
        private bool m_VelEnabled;
        private ParticleSystemSimulationSpace m_VelSpace;
        private MinMaxCurve m_VelX, m_VelY, m_VelZ;
        private bool m_NoiseEnabled, m_NoiseDamping = true;
        private float m_NoiseFrequency = 0.5f;
        private MinMaxCurve m_NoiseStrength = 1f, m_NoiseScrollSpeed;
        private bool m_RotEnabled;
        private MinMaxCurve m_RotZ;
        private bool m_LimitEnabled, m_DragBySize = true, m_DragByVelocity = true;
        private float m_Dampen;
        private MinMaxCurve m_Limit = 1f, m_Drag;
        private bool m_ColorEnabled;
        private MinMaxGradient m_Color;
        private bool m_SizeEnabled;
        private MinMaxCurve m_Size = 1f;
        private bool m_SheetEnabled;
        private ParticleSystemAnimationMode m_SheetMode;
        private ParticleSystemAnimationType m_SheetAnimation;
        private int m_TilesX = 1, m_TilesY = 1, m_CycleCount = 1;
        private MinMaxCurve m_FrameOverTime;

        public bool isPlaying => m_Playing;
        public int particleCount => m_Count;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public void Emit(EmitParams emitParams, int count)
        {
            // emitParams is ignored and no particle is made: the count only rises and is capped at
            // maxParticles, so Emit(p, 5) on a count of 998 gives 1000, while Unity spawns
            // particles with the given values.
            m_Count = Math.Min(m_Count + count, m_MaxParticles);
        }

        public void Play()
        {
            m_Playing = true;
        }

        /// <summary>
        /// withChildren is ignored here, unlike Unity, which also stops child systems when it is
        /// true.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Count = 0;
        }

        public void Clear()
        {
            m_Count = 0;
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float rotation { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; }
            public float constantMax { get; }
            public float curveMultiplier { get; }
            public AnimationCurve curve { get; }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient { get; }

            public MinMaxGradient(Gradient gradient)
            {
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // The modules write through to the system they were read from, as in Unity.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem s) { m_System = s; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => m_System.m_ScalingMode; set => m_System.m_ScalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_ShapeEnabled; set => m_System.m_ShapeEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal VelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_VelEnabled; set => m_System.m_VelEnabled = value; }
            public ParticleSystemSimulationSpace space { get => m_System.m_VelSpace; set => m_System.m_VelSpace = value; }
            public MinMaxCurve x { get => m_System.m_VelX; set => m_System.m_VelX = value; }
            public MinMaxCurve y { get => m_System.m_VelY; set => m_System.m_VelY = value; }
            public MinMaxCurve z { get => m_System.m_VelZ; set => m_System.m_VelZ = value; }
        }

        public struct NoiseModule
        {
            private readonly ParticleSystem m_System;
            internal NoiseModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_NoiseEnabled; set => m_System.m_NoiseEnabled = value; }
            public MinMaxCurve strength { get => m_System.m_NoiseStrength; set => m_System.m_NoiseStrength = value; }
            public float frequency { get => m_System.m_NoiseFrequency; set => m_System.m_NoiseFrequency = value; }
            public MinMaxCurve scrollSpeed { get => m_System.m_NoiseScrollSpeed; set => m_System.m_NoiseScrollSpeed = value; }
            public bool damping { get => m_System.m_NoiseDamping; set => m_System.m_NoiseDamping = value; }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal RotationOverLifetimeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_RotEnabled; set => m_System.m_RotEnabled = value; }
            public MinMaxCurve z { get => m_System.m_RotZ; set => m_System.m_RotZ = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal LimitVelocityOverLifetimeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_LimitEnabled; set => m_System.m_LimitEnabled = value; }
            public MinMaxCurve limit { get => m_System.m_Limit; set => m_System.m_Limit = value; }
            public float dampen { get => m_System.m_Dampen; set => m_System.m_Dampen = value; }
            public MinMaxCurve drag { get => m_System.m_Drag; set => m_System.m_Drag = value; }
            public bool multiplyDragByParticleSize { get => m_System.m_DragBySize; set => m_System.m_DragBySize = value; }
            public bool multiplyDragByParticleVelocity { get => m_System.m_DragByVelocity; set => m_System.m_DragByVelocity = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal ColorOverLifetimeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_ColorEnabled; set => m_System.m_ColorEnabled = value; }
            public MinMaxGradient color { get => m_System.m_Color; set => m_System.m_Color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal SizeOverLifetimeModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_SizeEnabled; set => m_System.m_SizeEnabled = value; }
            public MinMaxCurve size { get => m_System.m_Size; set => m_System.m_Size = value; }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem m_System;
            internal TextureSheetAnimationModule(ParticleSystem s) { m_System = s; }
            public bool enabled { get => m_System.m_SheetEnabled; set => m_System.m_SheetEnabled = value; }
            public ParticleSystemAnimationMode mode { get => m_System.m_SheetMode; set => m_System.m_SheetMode = value; }
            public int numTilesX { get => m_System.m_TilesX; set => m_System.m_TilesX = value; }
            public int numTilesY { get => m_System.m_TilesY; set => m_System.m_TilesY = value; }
            public ParticleSystemAnimationType animation { get => m_System.m_SheetAnimation; set => m_System.m_SheetAnimation = value; }
            public MinMaxCurve frameOverTime { get => m_System.m_FrameOverTime; set => m_System.m_FrameOverTime = value; }
            public int cycleCount { get => m_System.m_CycleCount; set => m_System.m_CycleCount = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    public class AnimationCurve
    {
        private float m_T0, m_V0, m_T1, m_V1;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { m_T0 = timeStart, m_V0 = valueStart, m_T1 = timeEnd, m_V1 = valueEnd };
        }

        public float Evaluate(float time)
        {
            if (m_T1 <= m_T0) return m_V0;
            float t = Math.Clamp((time - m_T0) / (m_T1 - m_T0), 0f, 1f);
            return m_V0 + (m_V1 - m_V0) * t;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}

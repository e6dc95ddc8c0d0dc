/*
 * Keeps a lazily built set of particle systems under one root, one per pair of kind and sorting
 * order, and feeds them single particles by hand. Emit looks up or builds the system through
 * SystemFor, which fixes the kind's look at creation: drag, fade and size curve, plus drift, noise
 * or a texture sheet for some kinds. Each built system gets its own new material, kept in a list
 * so Tick can retint all of them when the effects opacity setting changes. Clear empties particles
 * but keeps every system and material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The run's particle systems, one per (kind, sorting order), created on first use.
    public class RunParticles
    {
        public enum Kind
        {
            Spark,
            Ember,
            Smoke,
            Glow
        }

        private readonly Transform m_Root;
        /// <summary>
        /// Keyed by kind and sorting order together, so the same kind drawn at two orders gets two
        /// separate systems, each with its own material.
        /// </summary>
        private readonly Dictionary<(Kind, int), ParticleSystem> m_Systems =
            new Dictionary<(Kind, int), ParticleSystem>();
        /// <summary>
        /// One material per system built, in creation order; entries are only added, never removed,
        /// and Tick writes their color.
        /// </summary>
        private readonly List<Material> m_Materials = new List<Material>();
        /// <summary>
        /// The last opacity Tick applied; the starting -1 makes the first Tick retint for any
        /// setting from 0 up.
        /// </summary>
        private float m_Opacity = -1f;

        public RunParticles(Transform root) => m_Root = root;

        // Emits one particle into the system for (kind, order). Under a shadow the particle is dimmed.
        public void Emit(Kind kind, int order, Vector2 pos, Vector2 velocity, Color color, float size, float life,
                         float rotation = 0f)
        {
            // The dimming scales alpha only, e.g. 1 becomes 0.8 and 0.5 becomes 0.4; Color is a
            // struct passed by value, so the caller's color is unaffected.
            if (Shadow.Current != null) color.a *= 0.8f;
            var system = SystemFor(kind, order);
            // Each call emits exactly one particle with its own start values; the shape module is
            // not applied, so the particle starts exactly at pos on the z = 0 plane.
            system.Emit(new ParticleSystem.EmitParams
            {
                position = new Vector3(pos.x, pos.y, 0f),
                velocity = new Vector3(velocity.x, velocity.y, 0f),
                startColor = color,
                startSize = size,
                startLifetime = life,
                rotation = rotation,
                applyShapeToPosition = false
            }, 1);
        }

        // The opacity setting retints existing materials and every later system at once.
        public void Tick()
        {
            float opacity = GameSettings.EffectsOpacity;
            if (Mathf.Approximately(opacity, m_Opacity)) return;
            m_Opacity = opacity;
            foreach (var material in m_Materials) material.color = Palette.WithAlpha(Color.white, opacity);
        }

        public void Clear()
        {
            foreach (var system in m_Systems.Values) system.Clear();
        }

        private ParticleSystem SystemFor(Kind kind, int order)
        {
            if (m_Systems.TryGetValue((kind, order), out ParticleSystem found)) return found;
            var go = new GameObject(string.Format("particles {0} {1}", kind, order));
            go.transform.SetParent(m_Root, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared before configuring and started with Play at the end; emission
            // and shape are turned off, so particles come only from Emit.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            main.startSpeed = 0f;
            // Caps live particles per system: 600 for Smoke, 1500 for every other kind.
            main.maxParticles = kind == Kind.Smoke ? 600 : 1500;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var emission = ps.emission;
            emission.enabled = false;
            var shape = ps.shape;
            shape.enabled = false;

            var material = FxMaterials.Particles(kind == Kind.Smoke ? Shapes.SmokeSheet : Shapes.Glow.texture);
            // A new system takes the current opacity directly, since Tick only rewrites materials
            // when the setting changes.
            material.color = Palette.WithAlpha(Color.white, GameSettings.EffectsOpacity);
            m_Materials.Add(material);
            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.sortingOrder = order;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;

            switch (kind)
            {
                case Kind.Spark:
                    renderer.renderMode = ParticleSystemRenderMode.Stretch;
                    renderer.velocityScale = 0.05f;
                    renderer.lengthScale = 1.6f;
                    Drag(ps, 7f);
                    Fade(ps, 0f, 0.35f);
                    Shrink(ps, 1f, 0.2f);
                    break;
                case Kind.Ember:
                    var vel = ps.velocityOverLifetime;
                    vel.enabled = true;
                    vel.space = ParticleSystemSimulationSpace.World;
                    // Each ember gets a random drift between these constants, sideways -0.15 to
                    // 0.15 and upward 0.25 to 0.6, on top of its launch velocity.
                    vel.x = new ParticleSystem.MinMaxCurve(-0.15f, 0.15f);
                    vel.y = new ParticleSystem.MinMaxCurve(0.25f, 0.6f);
                    vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
                    var noise = ps.noise;
                    noise.enabled = true;
                    noise.strength = 0.35f;
                    noise.frequency = 1.4f;
                    noise.scrollSpeed = 0.6f;
                    noise.damping = true;
                    Drag(ps, 1.5f);
                    Flicker(ps);
                    Shrink(ps, 1f, 0.35f);
                    break;
                case Kind.Smoke:
                    var rotation = ps.rotationOverLifetime;
                    rotation.enabled = true;
                    rotation.z = new ParticleSystem.MinMaxCurve(-0.6f, 0.6f);
                    var smokeNoise = ps.noise;
                    smokeNoise.enabled = true;
                    smokeNoise.strength = 0.2f;
                    smokeNoise.frequency = 0.5f;
                    smokeNoise.scrollSpeed = 0.2f;
                    smokeNoise.damping = true;
                    Drag(ps, 2.5f);
                    Fade(ps, 0.25f, 0.55f);
                    Shrink(ps, 0.7f, 1.35f);
                    var tex = ps.textureSheetAnimation;
                    tex.enabled = true;
                    tex.mode = ParticleSystemAnimationMode.Grid;
                    tex.numTilesX = 2;
                    tex.numTilesY = 2;
                    tex.animation = ParticleSystemAnimationType.WholeSheet;
                    // A random constant between 0 and 0.999 fixes one frame per particle, so each
                    // smoke puff shows one of the four tiles of the 2 by 2 sheet.
                    tex.frameOverTime = new ParticleSystem.MinMaxCurve(0f, 0.999f);
                    tex.cycleCount = 1;
                    break;
                case Kind.Glow:
                    Fade(ps, 0f, 0.15f);
                    Shrink(ps, 0.85f, 1.25f);
                    break;
            }

            ps.Play();
            m_Systems[(kind, order)] = ps;
            return ps;
        }

        private static void Drag(ParticleSystem ps, float drag)
        {
            // With a speed limit of 1000 and zero dampen the limit itself does not bite in
            // practice; only the drag term slows particles, the same for all sizes and speeds.
            var limit = ps.limitVelocityOverLifetime;
            limit.enabled = true;
            limit.limit = 1000f;
            limit.dampen = 0f;
            limit.drag = drag;
            limit.multiplyDragByParticleSize = false;
            limit.multiplyDragByParticleVelocity = false;
        }

        private static void Fade(ParticleSystem ps, float inEnd, float outStart)
        {
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // Alpha keys over normalized lifetime: with inEnd at 0 or below the particle starts
            // opaque, holds until outStart and fades to 0 at death; otherwise it first fades in.
            // Smoke's (0.25, 0.55) gives alpha 0 at birth, 1 from 0.25 to 0.55, then 0. Color keys
            // stay white so only alpha changes.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                inEnd <= 0f
                    ? new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, outStart), new GradientAlphaKey(0f, 1f) }
                    : new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, inEnd), new GradientAlphaKey(1f, outStart), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
        }

        // Quick to flare, dips and flares again before it fades out.
        private static void Flicker(ParticleSystem ps)
        {
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.12f), new GradientAlphaKey(0.45f, 0.4f), new GradientAlphaKey(0.9f, 0.6f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
        }

        private static void Shrink(ParticleSystem ps, float from, float to)
        {
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // The size multiplier runs linearly from 'from' to 'to' over the lifetime; a 'to'
            // above 'from' grows the particle, as Smoke's 0.7 to 1.35 does.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, from, 1f, to));
        }
    }
}

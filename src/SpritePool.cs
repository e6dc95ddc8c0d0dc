/*
 * Recycles SpriteRenderer objects under one root and picks each object's material from its sorting
 * order through the Unlit and Effects predicates. Objects handed out while Shadow.Current is
 * non-null are tracked, so TintShadows can later swap their materials for cached translucent
 * copies. The file also holds a registry that builds instances from IdAttribute ids, and
 * degree-based vector helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public sealed partial class SpritePool
    {
        private readonly Transform m_Root;
        /// <summary>
        /// Captured from the first SpriteRenderer any pool creates, so it is the renderer's default
        /// material, shared by all pools.
        /// </summary>
        private static Material s_Default;

        /// <summary>Слои, которые рисуются без освещения</summary>
        public Func<int, bool> Unlit;
        /// <summary>Слои, которые идут на свечении поверх сцены</summary>
        public Func<int, bool> Effects;
        /// <summary>
        /// Stays -1 until SetEffectsOpacity stores a value.
        /// </summary>
        private static float s_FxOpacity = -1f;
        private static Material s_FxLit;
        private static Material s_FxUnlit;

        private readonly Stack<SpriteObj> m_Free = new Stack<SpriteObj>();
        /// <summary>
        /// Holds only objects handed out while Shadow.Current was non-null; Release removes them.
        /// </summary>
        private readonly HashSet<SpriteObj> m_Shadow = new HashSet<SpriteObj>();

        /// <summary>
        /// Skips materials that are already shadow copies, so repeated calls do not compound the
        /// fade (alpha 1 would become 0.8, then 0.64).
        /// </summary>
        public void TintShadows()
        {
            foreach (var o in m_Shadow)
            {
                var m = o.sr.sharedMaterial;
                if (m == null || s_ShadowMaterials.Contains(m)) continue;
                o.sr.sharedMaterial = ShadowMaterial(m);
            }
        }

        /// <summary>
        /// Caches one copy per source material, so each material is cloned at most once;
        /// s_ShadowMaterials holds the results for the check in TintShadows.
        /// </summary>
        private static readonly Dictionary<Material, Material> s_ShadowOf = new Dictionary<Material, Material>();
        private static readonly HashSet<Material> s_ShadowMaterials = new HashSet<Material>();
        private static Material ShadowMaterial(Material m)
        {
            if (s_ShadowOf.TryGetValue(m, out var shadow)) return shadow;
            // A material without _Color maps to itself, and it is still recorded as a shadow
            // material. With _Color, the copy keeps the colour and scales alpha by 0.8, so alpha 1
            // becomes 0.8.
            if (m.HasProperty("_Color"))
            {
                var c = m.color;
                shadow = new Material(m)
                {
                    name = m.name + " (двойник)",
                    color = new Color(c.r, c.g, c.b, c.a * 0.8f)
                };
            }
            else shadow = m;
            s_ShadowOf[m] = shadow;
            s_ShadowMaterials.Add(shadow);
            return shadow;
        }

        public static void SetEffectsOpacity(float opacity)
        {
            // Pushes white with the given alpha into whichever effect materials already exist.
            s_FxOpacity = opacity;
            var c = new Color(1f, 1f, 1f, opacity);
            if (s_FxLit != null) s_FxLit.color = c;
            if (s_FxUnlit != null) s_FxUnlit.color = c;
        }

        public SpritePool(Transform root, int prewarm)
        {
            m_Root = root;
            // A zero or negative prewarm creates nothing.
            for (int i = 0; i < prewarm; i++) m_Free.Push(Create());
        }

        private SpriteObj Create()
        {
            var go = new GameObject("s");
            go.transform.SetParent(m_Root, false);
            go.SetActive(false);
            var sr = go.AddComponent<SpriteRenderer>();
            if (s_Default == null) s_Default = sr.sharedMaterial;
            return new SpriteObj { go = go, tr = go.transform, sr = sr };
        }

        public SpriteObj GetSolid(Sprite sprite, Color color, int order)
        {
            var o = Get(sprite, color, order);
            // Overrides the material Get chose; Get has already done the shadow tracking.
            o.sr.sharedMaterial = FxMaterials.Solid;
            return o;
        }

        public SpriteObj Get(Sprite sprite, Color color, int order)
        {
            var o = m_Free.Count > 0 ? m_Free.Pop() : Create();
            o.sr.sprite = sprite;
            o.sr.color = color;
            o.sr.sortingOrder = order;
            bool unlit = Unlit != null && Unlit(order);
            // Effects takes precedence over Unlit, and a null predicate counts as false. An order
            // that matches both gets FxMaterial(true); one that matches neither gets s_Default.
            var mat = Effects != null && Effects(order) ? FxMaterial(unlit) : unlit ? FxMaterials.Unlit : s_Default;
            if (mat != null && o.sr.sharedMaterial != mat) o.sr.sharedMaterial = mat;
            // Clears flip, draw mode, scale and rotation left by the object's previous user.
            o.sr.flipX = o.sr.flipY = false;
            if (o.sr.drawMode != SpriteDrawMode.Simple) o.sr.drawMode = SpriteDrawMode.Simple;
            o.tr.localScale = Vector3.one;
            o.tr.rotation = Quaternion.identity;
            o.go.SetActive(true);
            if (Shadow.Current != null) m_Shadow.Add(o);
            return o;
        }

        public void Release(SpriteObj o)
        {
            // A null argument is ignored.
            if (o == null) return;
            m_Shadow.Remove(o);
            o.go.SetActive(false);
            m_Free.Push(o);
        }
    }

    /// <summary>
    /// Marks a class with the string id that Registry uses to find it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IdAttribute : Attribute
    {
        public readonly string id;
        public IdAttribute(string id) { this.id = id; }
    }

    /// <summary>Создает объекты по <see cref="IdAttribute"/></summary>
    public static class Registry<T> where T : class
    {
        /// <summary>
        /// Built on the first Create call by scanning only the assembly that declares T. If two
        /// types share an id, the later one in GetTypes order wins.
        /// </summary>
        private static Dictionary<string, Type> s_Types;
        private static readonly Dictionary<string, T> s_Shared = new Dictionary<string, T>();

        /// <summary>Общий экземпляр на каждый id</summary>
        public static T Get(string id)
        {
            // A null id returns null without logging. A failed lookup caches null too, so each
            // unknown id logs its warning only once through Get.
            if (id == null) return null;
            if (s_Shared.TryGetValue(id, out var v)) return v;
            v = Create(id);
            s_Shared[id] = v;
            return v;
        }

        /// <summary>Новый экземпляр на каждый вызов</summary>
        public static T Create(string id)
        {
            if (s_Types == null)
            {
                s_Types = new Dictionary<string, Type>();
                foreach (var t in typeof(T).Assembly.GetTypes())
                {
                    if (t.IsAbstract || !typeof(T).IsAssignableFrom(t)) continue;
                    var a = (IdAttribute)Attribute.GetCustomAttribute(t, typeof(IdAttribute));
                    if (a != null) s_Types[a.id] = t;
                }
            }
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // registered type.
            if (id != null && s_Types.TryGetValue(id, out var type)) return (T)Activator.CreateInstance(type);
            Debug.LogWarning($"Teeth: не найдено {typeof(T).Name} с id '{id}'");
            return null;
        }
    }

    /// <summary>Углы в градусах</summary>
    public static class Geo
    {
        public static Vector2 Dir(float degrees)
        {
            // Returns a unit vector: 0 gives (1,0), 90 gives (0,1).
            float r = degrees * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(r), Mathf.Sin(r));
        }

        /// <summary>
        /// The result lies in -180..180; (0,1) gives 90.
        /// </summary>
        public static float Angle(Vector2 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;

        public static Vector2 Rotate(Vector2 v, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad;
            float c = Mathf.Cos(r), s = Mathf.Sin(r);
            // Rotates counterclockwise: (1,0) turned by 90 becomes (0,1).
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        /// <summary>Расстояние от точки до отрезка ab</summary>
        public static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            // Projects p onto ab and clamps the result to the segment. For p=(1,1), a=(0,0),
            // b=(2,0), t=0.5, the closest point is (1,0) and the distance is 1. If a equals b, the
            // guard gives t=0 and the distance to a.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 0.00001f));
            return Vector2.Distance(p, a + ab * t);
        }

        public static float RayToCircle(Vector2 origin, Vector2 dir, Vector2 center, float radius)
        {
            // The formula assumes dir has unit length and returns the distance to the far
            // intersection. For origin (0,0), dir (1,0) and a circle of radius 1 at (5,0): b=-5,
            // c=24, disc=1, result 6. A miss, or a circle wholly behind the origin, gives 0.
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, dir);
            float c = m.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            if (disc < 0f) return 0f;
            return Mathf.Max(0f, -b + Mathf.Sqrt(disc));
        }
    }
}

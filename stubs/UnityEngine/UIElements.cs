// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum PickingMode { Position, Ignore }
    public enum LineCap { Butt, Round }
    public enum LineJoin { Miter, Bevel, Round }
    public enum ArcDirection { Clockwise, CounterClockwise }
    public enum FlexDirection { Column, Row }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float v) => new Length(v);
    }

    public struct StyleColor
    {
        public Color value;
        public static implicit operator StyleColor(Color v) => new StyleColor { value = v };
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value;
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { value = v };
    }

    public struct StyleFloat
    {
        public float value;
        public static implicit operator StyleFloat(float v) => new StyleFloat { value = v };
    }

    public struct StyleLength
    {
        public Length value;
        public static implicit operator StyleLength(float v) => new StyleLength { value = v };
        public static implicit operator StyleLength(Length v) => new StyleLength { value = v };
    }

    public interface IStyle
    {
        StyleColor backgroundColor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength fontSize { get; set; }
        StyleColor color { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Align> alignItems { get; set; }
    }

    class InlineStyle : IStyle
    {
        public StyleColor backgroundColor { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleFloat opacity { get; set; } = 1f;
        public StyleEnum<Position> position { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength right { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleColor color { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
    }

    public struct Angle
    {
        float m_Degrees;
        public static Angle Degrees(float value) => new Angle { m_Degrees = value };
        public float ToDegrees() => m_Degrees;
    }

    /// Draws nothing: keeps each filled or stroked path, so a drawing can be read back.
    public class Painter2D
    {
        public class Drawing
        {
            public bool filled;
            public Color color;
            public float lineWidth;
            public List<Vector2[]> subpaths;
        }

        public readonly List<Drawing> drawings = new List<Drawing>();
        List<List<Vector2>> m_Path = new List<List<Vector2>>();

        public Color fillColor { get; set; } = Color.white;
        public Color strokeColor { get; set; } = Color.black;
        public float lineWidth { get; set; } = 1f;
        /// <summary>
        /// The stub keeps lineCap and lineJoin but records neither in a Drawing, so caps and joins
        /// do not show in what is read back, unlike Unity, which draws with them.
        /// </summary>
        public LineCap lineCap { get; set; }
        public LineJoin lineJoin { get; set; }

        public void BeginPath() => m_Path = new List<List<Vector2>>();
        public void MoveTo(Vector2 pos) => m_Path.Add(new List<Vector2> { pos });

        public void LineTo(Vector2 pos)
        {
            if (m_Path.Count == 0) MoveTo(pos);
            else m_Path[m_Path.Count - 1].Add(pos);
        }

        public void ClosePath()
        {
            if (m_Path.Count > 0) LineTo(m_Path[m_Path.Count - 1][0]);
        }

        // Sampled every 15 degrees or less; joined to the current subpath as Unity does.
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise)
        {
            float a = startAngle.ToDegrees(), sweep = endAngle.ToDegrees() - a;
            if (direction == ArcDirection.Clockwise) { while (sweep < 0f) sweep += 360f; }
            else { while (sweep > 0f) sweep -= 360f; }
            int n = Math.Max(1, (int)MathF.Ceiling(MathF.Abs(sweep) / 15f));
            for (int i = 0; i <= n; i++)
            {
                float r = (a + sweep * i / n) * MathF.PI / 180f;
                LineTo(center + new Vector2(MathF.Cos(r), MathF.Sin(r)) * radius);
            }
        }

        public void Fill() => Keep(true, fillColor, 0f);
        public void Stroke() => Keep(false, strokeColor, lineWidth);

        void Keep(bool filled, Color color, float width)
        {
            drawings.Add(new Drawing { filled = filled, color = color, lineWidth = width, subpaths = m_Path.ConvertAll(p => p.ToArray()) });
        }
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }

    public class FocusController
    {
        public VisualElement focusedElement { get; internal set; }
    }

    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_Classes = new List<string>();
        readonly IStyle m_Style = new InlineStyle();
        MeshGenerationContext m_Painted;
        bool m_Dirty = true;

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => m_Style;
        public VisualElement parent { get; private set; }
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        FocusController m_FocusController;
        /// Stand-in: one controller for a whole tree, kept by its top element.
        public FocusController focusController => parent != null ? parent.focusController : m_FocusController ??= new FocusController();

        public IEnumerable<VisualElement> Children() => m_Children;

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            m_Children.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (m_Children.Remove(child)) child.parent = null;
        }

        public void RemoveFromHierarchy() => parent?.Remove(this);

        public void Clear()
        {
            foreach (VisualElement c in m_Children) c.parent = null;
            m_Children.Clear();
        }

        public void AddToClassList(string className)
        {
            if (!m_Classes.Contains(className)) m_Classes.Add(className);
        }

        public bool ClassListContains(string className) => m_Classes.Contains(className);
        /// <summary>
        /// The stub sets the focus on any element, unlike Unity, where Focus does nothing on an
        /// element that is not focusable.
        /// </summary>
        public void Focus() => focusController.focusedElement = this;
        public void Blur() { if (focusController.focusedElement == this) focusController.focusedElement = null; }
        public void MarkDirtyRepaint() => m_Dirty = true;

        /// Stand-in: runs generateVisualContent when marked dirty and returns the latest drawing.
        public MeshGenerationContext Repaint()
        {
            if (m_Dirty || m_Painted == null)
            {
                m_Painted = new MeshGenerationContext();
                generateVisualContent?.Invoke(m_Painted);
                m_Dirty = false;
            }
            return m_Painted;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }
        /// Stand-in: raises clicked, as a click on the button would.
        public void SimulateClick() => clicked?.Invoke();
    }

    public class TextField : VisualElement
    {
        public string value { get; set; } = "";
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement m_Root;
        readonly string m_Name, m_Class;

        public UQueryBuilder(VisualElement root, string name, string className)
        {
            m_Root = root;
            m_Name = name;
            m_Class = className;
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            Collect(m_Root, list);
            return list;
        }

        void Collect(VisualElement e, List<T> list)
        {
            if (e is T t && (m_Name == null || e.name == m_Name) && (m_Class == null || e.ClassListContains(m_Class))) list.Add(t);
            foreach (VisualElement c in e.Children()) Collect(c, list);
        }

        public T First()
        {
            List<T> list = ToList();
            return list.Count > 0 ? list[0] : null;
        }

        public void ForEach(Action<T> funcCall) => ToList().ForEach(funcCall);
    }

    /// Queries walk the element and its descendants, depth first.
    public static class UQueryExtensions
    {
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className);

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => e.Query<T>(name, className).First();

        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
            => e.Q<VisualElement>(name, className);
    }

    public class UIDocument : MonoBehaviour
    {
        VisualElement m_Root;
        public VisualElement rootVisualElement => m_Root ??= new VisualElement();
    }
}

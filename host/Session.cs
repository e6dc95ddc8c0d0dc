using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

namespace Teeth.Host
{
    // Plays the engine's part for the Run scene: builds it as the scene asset would and steps its frames.
    public class Session
    {
        public const float Frame = 1f / 60f;

        public RunController Run { get; private set; }
        public UIDocument Hud { get; private set; }
        public UIDocument Results { get; private set; }
        public UIDocument Debug { get; private set; }
        public Camera Camera { get; private set; }
        /// <summary>Simulated seconds since the session began, in frames of real time.</summary>
        public float Clock { get; private set; }
        public int ScenesBuilt { get; private set; }
        public bool InHub { get; private set; }
        /// <summary>When the script's last entry falls due; 0 without a script.</summary>
        public float ScriptEnd => m_Script.Count > 0 ? m_Script[m_Script.Count - 1].at : 0f;

        private readonly List<(float at, Key key, int mode, string verb, string text)> m_Script = new List<(float, Key, int, string, string)>();
        private readonly List<Key> m_Tapped = new List<Key>();
        private int m_NextEntry;

        public Session(string script = null)
        {
            EngineLoop.Reset();
            foreach (Key k in Enum.GetValues(typeof(Key))) { if (k != Key.None) Keyboard.current.Release(k); }
            Mouse.current.leftButton.Release();
            if (!string.IsNullOrEmpty(script)) { m_Script.AddRange(ParseScript(script)); }
            Build();
        }

        /// <summary>The Run scene: camera, global light, three UI documents and the controller with
        /// its serialized fields.</summary>
        public void Build()
        {
            var cam = new GameObject("Main Camera");
            Camera = cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            new GameObject("Global Light 2D").AddComponent<Light2D>().lightType = Light2D.LightType.Global;
            Hud = new GameObject("HUD").AddComponent<UIDocument>();
            Results = new GameObject("Results").AddComponent<UIDocument>();
            Debug = new GameObject("Debug").AddComponent<UIDocument>();
            var go = new GameObject("Run");
            go.SetActive(false);
            Run = go.AddComponent<RunController>();
            SetSerializedField(Run, "hudDocument", Hud);
            SetSerializedField(Run, "resultsDocument", Results);
            SetSerializedField(Run, "debugDocument", Debug);
            SetSerializedField(Run, "worldCamera", Camera);
            go.SetActive(true);
            ScenesBuilt++;
        }

        private static void SetSerializedField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>One frame: the taps of the last frame let go, the script's keys, clicks and typing due by now,
        /// then the player loop.</summary>
        public void Step()
        {
            foreach (Key key in m_Tapped) Release(key);
            m_Tapped.Clear();
            for (; m_NextEntry < m_Script.Count && m_Script[m_NextEntry].at <= Clock + 1e-4f; m_NextEntry++)
            {
                var (_, key, mode, verb, text) = m_Script[m_NextEntry];
                if (verb != null)
                {
                    if (!(verb == "click" ? Click(text) : Type(text)))
                        Console.WriteLine("[{0,4:0.0}s] {1}: no visible {2} \"{3}\"", Clock, verb, verb == "click" ? "button" : "text field for", text);
                    continue;
                }
                if (mode >= 0) Press(key);
                if (mode < 0) Release(key);
                if (mode == 0) m_Tapped.Add(key);
            }
            string next = EngineLoop.Step(Frame);
            Clock += Frame;
            if (next == "Run") { Build(); }
            else if (next != null) { InHub = true; Run = null; }
        }

        /// <summary>Steps until the time passes or the scene leaves for the hub.</summary>
        public void Play(float seconds, Action<Session> everySecond = null)
        {
            float end = Clock + seconds;
            int shown = (int)Clock;
            while (Clock < end - 1e-4f && !InHub)
            {
                Step();
                if (everySecond != null && (int)(Clock + 1e-4f) > shown)
                {
                    shown = (int)(Clock + 1e-4f);
                    everySecond(this);
                }
            }
        }

        public void Press(Key key) { Keyboard.current.Press(key); }
        public void Release(Key key) { Keyboard.current.Release(key); }

        /// <summary>Taps a key: down for one frame, up from the next.</summary>
        public void Tap(Key key)
        {
            Press(key);
            Step();
            Release(key);
        }

        /// <summary>Clicks the first shown button of the HUD, results or debug document whose text is the
        /// given one, else whose name is, as a mouse click would; false when none is shown.</summary>
        public bool Click(string text)
        {
            foreach (bool byName in new[] { false, true })
            {
                foreach (VisualElement e in ShownElements())
                {
                    if (e is Button b && (byName ? b.name : b.text?.Trim()) == text) { b.SimulateClick(); return true; }
                }
            }
            return false;
        }

        /// <summary>Puts the text into the first shown text field and focuses it, as clicking into it and
        /// typing would; false when none is shown.</summary>
        public bool Type(string text)
        {
            foreach (VisualElement e in ShownElements())
            {
                if (e is TextField field) { field.value = text; field.Focus(); return true; }
            }
            return false;
        }

        private IEnumerable<VisualElement> ShownElements()
        {
            foreach (UIDocument doc in new[] { Hud, Results, Debug })
            {
                foreach (VisualElement e in Shown(doc.rootVisualElement)) yield return e;
            }
        }

        /// <summary>"TIME:KEY" taps, "TIME:+KEY" holds, "TIME:-KEY" lets go, "TIME:click:TEXT" clicks a button
        /// by its text or name, "TIME:type:TEXT" fills the text field (spaces in TEXT as _); entries apart by
        /// spaces or commas.</summary>
        public static List<(float at, Key key, int mode, string verb, string text)> ParseScript(string script)
        {
            var list = new List<(float, Key, int, string, string)>();
            foreach (string entry in script.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Split(':', 3);
                string name = p.Length == 2 ? p[1] : "";
                int mode = name.StartsWith("+") ? 1 : name.StartsWith("-") ? -1 : 0;
                if (mode != 0) { name = name.Substring(1); }
                Key key = Key.None;
                bool ui = p.Length == 3 && (p[1] == "click" || p[1] == "type") && p[2].Length > 0;
                if (!float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float at)
                    || !ui && !Enum.TryParse(Array.Find(Enum.GetNames(typeof(Key)), n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? "", out key))
                    throw new ArgumentException("Bad script entry: " + entry);
                list.Add((at, key, mode, ui ? p[1] : null, ui ? p[2].Replace('_', ' ') : null));
            }
            list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            return list;
        }

        /// <summary>The texts a person would see: the non-empty texts of shown elements.</summary>
        public static List<string> VisibleTexts(VisualElement root)
        {
            var texts = new List<string>();
            foreach (VisualElement e in Shown(root))
            {
                if (e is TextElement t && !string.IsNullOrWhiteSpace(t.text)) texts.Add(t.text.Trim());
            }
            return texts;
        }

        // The element and its descendants, in tree order, but none under a hidden or transparent one.
        private static IEnumerable<VisualElement> Shown(VisualElement e)
        {
            if (e.style.display.value == DisplayStyle.None || e.style.opacity.value <= 0f) yield break;
            yield return e;
            foreach (VisualElement c in e.Children())
            {
                foreach (VisualElement d in Shown(c)) yield return d;
            }
        }
    }
}

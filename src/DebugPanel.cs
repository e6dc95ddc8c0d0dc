/*
 * A debug panel built from UI Toolkit elements, hidden until ToggleVisible shows it. Its buttons
 * reset or reveal profile data and report it through ProfileChanged. Another cycles the shared
 * DebugFlags.TimeScale. When the host is a RunController, two more rebuild weapons or flush
 * rewards. Tick is meant to run each frame: while the panel is visible it refreshes the host's
 * info text, shows the time-skip row only during a run, and submits the skip when Enter is pressed
 * in the focused field.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Teeth
{
    // The F1 debug panel.
    public class DebugPanel
    {
        /// <summary>
        /// The speed button steps through these in order, wrapping from 0.5 back to 1.
        /// </summary>
        private static readonly float[] k_Speeds = { 1f, 2f, 4f, 0.25f, 0.5f };

        private readonly IDebugHost m_Host;
        private readonly VisualElement m_Panel, m_SkipRow;
        private readonly Label m_Info;
        private readonly TextField m_Skip;
        private readonly Button m_Speed;
        private bool m_Visible;

        // While the skip field has focus, typed keys belong to it.
        public bool Typing => m_Visible && m_Skip.focusController.focusedElement == m_Skip;

        public DebugPanel(VisualElement root, IDebugHost host)
        {
            m_Host = host;
            RunController run = host as RunController;
            m_Panel = HudView.Box(root, "debug");
            m_Panel.style.backgroundColor = Palette.WithAlpha(Color.black, 0.8f);
            HudView.Show(m_Panel, false);
            m_Info = HudView.Text(m_Panel, "debug-info", 14f);
            m_SkipRow = HudView.Box(m_Panel, "debug-skip-row", true);
            HudView.Text(m_SkipRow, "debug-skip-label", 14f).text = Loc.T("Перейти к секунде:");
            m_Skip = new TextField { name = "debug-skip" };
            m_SkipRow.Add(m_Skip);
            HudView.Button(m_SkipRow, "debug-skip-go", Loc.T("Перейти"), Skip);
            m_Speed = HudView.Button(m_Panel, "debug-speed", "", NextSpeed);
            HudView.Button(m_Panel, "debug-reset", Loc.T("Сбросить профиль"), () => { Profile.ResetAll(); m_Host.ProfileChanged(); });
            HudView.Button(m_Panel, "debug-reveal", Loc.T("Открыть всё в кодексе"), () => { Profile.DiscoverAll(); m_Host.ProfileChanged(); });
            HudView.Button(m_Panel, "debug-cells", Loc.T("Открыть все клетки"), () => { Backpack.OpenAll(); m_Host.ProfileChanged(); });
            if (run != null)
            {
                HudView.Button(m_Panel, "debug-weapons", Loc.T("Пересобрать оружие"), run.DebugRebuildWeapons);
                HudView.Button(m_Panel, "debug-rewards", Loc.T("Зачесть награды в полёте"), run.DebugFlushRewards);
            }
            ShowSpeed();
        }

        public void ToggleVisible()
        {
            m_Visible = !m_Visible;
            HudView.Show(m_Panel, m_Visible);
            // Blurring on hide releases keyboard focus, so Typing becomes false.
            if (!m_Visible) { m_Skip.Blur(); }
            // Filling the info right away avoids a stale text for a frame.
            Tick();
        }

        public void Tick()
        {
            if (!m_Visible) { return; }
            m_Info.text = m_Host.Info;
            HudView.Show(m_SkipRow, m_Host.InRun);
            Keyboard kb = Keyboard.current;
            if (Typing && kb != null && kb[Key.Enter].wasPressedThisFrame) { Skip(); }
        }

        private void Skip()
        {
            float time;
            // Commas become dots and parsing is culture-invariant, so "12,5" and "12.5" both skip
            // to 12.5 seconds; text that doesn't parse skips nothing, but the field is still
            // blurred.
            if (float.TryParse(m_Skip.value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out time))
            {
                m_Host.SkipTo(time);
            }
            m_Skip.Blur();
        }

        private void NextSpeed()
        {
            // A scale not in the list gives IndexOf −1, so the next one is the first, 1.
            int i = System.Array.IndexOf(k_Speeds, DebugFlags.TimeScale);
            DebugFlags.TimeScale = k_Speeds[(i + 1) % k_Speeds.Length];
            ShowSpeed();
        }

        private void ShowSpeed()
        {
            m_Speed.text = Loc.F("Скорость времени: ×{0}", DebugFlags.TimeScale);
        }
    }

    public static class DebugFlags
    {
        // The debug panel's time scale; the run multiplies its own time scale by it.
        public static float TimeScale = 1f;
    }
}

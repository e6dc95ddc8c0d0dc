/*
 * Builds the in-run HUD from code with UI Toolkit in the constructor, then refreshes it from Tick
 * on every frame. Tick reads the run's player, loot, vortex timer, boss, camera and database, and
 * decays short-lived values that events set: currency bumps, the hurt flash, the boss banner,
 * toast ages and the typed phrase. The static helpers create named, styled elements, and the
 * nested tutorial card, damage numbers and shrine hint panel reuse them. The pause and settings
 * panels take turns being visible, tracked by SettingsOpen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Teeth
{
    // The run's HUD: bars, currencies, boss name, toasts, pause and the small panels below.
    public class HudView
    {
        /// <summary>
        /// A toast lives ToastTime seconds and fades over the last ToastFade of them: opacity is (3
        /// − age) / 0.6 clamped, so it stays 1 until age 2.4 and reaches 0 at 3.
        /// </summary>
        private const float ToastTime = 3f;
        private const float ToastFade = 0.6f;
        /// <summary>
        /// At this many toasts the oldest is removed before a new one is added.
        /// </summary>
        private const int MaxToasts = 5;
        private const float BannerTime = 2.5f;
        /// <summary>
        /// Bump and hurt values fall from 1 to 0 over these times, so a currency bump lasts 0.25 s
        /// and the red flash 0.35 s.
        /// </summary>
        private const float BumpTime = 0.25f;
        private const float HurtTime = 0.35f;
        private const float CurrencySize = 20f;

        private readonly RunController m_Run;
        private readonly VisualElement m_Hud;
        private readonly Label m_Time, m_Hearts, m_Dashes, m_Souls, m_Gold, m_Chests, m_Boss, m_Banner, m_Phrase;
        private readonly VisualElement m_Flash, m_Toasts, m_Keys, m_KeysBar, m_Pause, m_Settings;
        /// <summary>
        /// Parallel lists where age i belongs to label i; they must be added to and removed from
        /// together, as Toast and DropToast do.
        /// </summary>
        private readonly List<Label> m_ToastLabels = new List<Label>();
        private readonly List<float> m_ToastAges = new List<float>();
        /// <summary>
        /// Hint labels are reused across ShowHints calls; surplus ones are hidden, not removed.
        /// </summary>
        private readonly List<Label> m_Hints = new List<Label>();
        private readonly VisualElement m_HintLayer;
        /// <summary>
        /// The highest heart count seen this run, so lost hearts still show as empty outlines.
        /// </summary>
        private int m_MaxHearts;
        private float m_SoulBump, m_GoldBump, m_Hurt, m_BannerT, m_PhraseT;
        private string m_BossName;
        /// <summary>
        /// Null means no phrase is being typed.
        /// </summary>
        private string m_PhraseText;

        public ControlsTutorial Controls { get; private set; }
        public DamageNumbers Numbers { get; private set; }
        public ShrineHintPanel ShrineHint { get; private set; }
        public bool SettingsOpen { get; private set; }
        /// <summary>
        /// Seconds the full final phrase takes to type out, set by ShowFinalPhrase.
        /// </summary>
        public float FinalPhraseDuration { get; private set; }

        /// <summary>
        /// The order of the Add calls sets sibling order, and UI Toolkit draws later siblings over
        /// earlier ones, so the pause and settings panels made last cover the bars and the tutorial
        /// card.
        /// </summary>
        public HudView(VisualElement root, RunController run)
        {
            m_Run = run;
            m_Hud = Fill(root, "hud");
            Numbers = new DamageNumbers(Fill(m_Hud, "numbers"), run);
            m_HintLayer = Fill(m_Hud, "sphere-hints");
            m_Flash = Fill(m_Hud, "hurt-flash");
            // The flash colour is fixed here; only its opacity changes afterwards.
            m_Flash.style.backgroundColor = Palette.WithAlpha(Palette.Danger, 0.35f);
            m_Flash.style.opacity = 0f;

            VisualElement bar = Box(m_Hud, "bar", true);
            m_Time = Text(bar, "time", 32f);
            m_Hearts = Text(bar, "hearts", 26f);
            m_Hearts.style.color = Palette.Danger;
            m_Dashes = Text(bar, "dashes", CurrencySize);
            m_Souls = Text(bar, "souls", CurrencySize);
            m_Souls.style.color = Palette.Soul;
            m_Gold = Text(bar, "gold", CurrencySize);
            m_Gold.style.color = Palette.PaleGold;
            m_Chests = Text(bar, "chests", CurrencySize);
            Show(m_Chests, false);
            m_Boss = Text(m_Hud, "boss", 22f);
            Show(m_Boss, false);
            m_Banner = Text(m_Hud, "boss-banner", 48f);
            m_Banner.style.color = Palette.Bone;
            Show(m_Banner, false);
            m_Toasts = Box(m_Hud, "toasts");
            m_Phrase = Text(m_Hud, "final-phrase", 30f);
            Show(m_Phrase, false);

            m_Keys = Panel(m_Hud, "shrine-keys");
            ShrineConfig shrine = run.Db.shrine;
            // The shrine bonuses are formatted once, so these labels do not follow later changes
            // to the shrine config.
            Text(m_Keys, "shrine-key-1", 22f).text = Loc.F("1 — урон +{0:0}%", shrine.damageBonus * 100f);
            Text(m_Keys, "shrine-key-2", 22f).text = Loc.F("2 — время +{0:0} с", shrine.timeBonus);
            Text(m_Keys, "shrine-key-3", 22f).text = Loc.T("3 — волна хаоса");
            m_KeysBar = Box(m_Keys, "shrine-timer");
            m_KeysBar.style.height = 6f;
            m_KeysBar.style.backgroundColor = Palette.Shrine;

            Controls = new ControlsTutorial(m_Hud, run);
            ShrineHint = new ShrineHintPanel(m_Hud);

            m_Pause = Panel(m_Hud, "pause");
            Text(m_Pause, "pause-title", 40f).text = Loc.T("Пауза");
            Button(m_Pause, "resume", Loc.T("Продолжить"), () => m_Run.SetPaused(false));
            Button(m_Pause, "settings", Loc.T("Настройки"), OpenSettings);
            Button(m_Pause, "restart", Loc.T("Начать заново"), m_Run.Restart);
            Button(m_Pause, "abandon", Loc.T("Сдаться"), m_Run.Abandon);
            Button(m_Pause, "hub", Loc.T("Выйти в хаб"), m_Run.ToHub);
            Text(m_Pause, "pause-keys", 16f).text = Loc.T("Esc — продолжить · R — заново");

            m_Settings = Panel(m_Hud, "settings-panel");
            Text(m_Settings, "settings-title", 32f).text = Loc.T("Настройки");
            Stepper("volume", "Громкость: {0}%", () => GameSettings.Volume, v => GameSettings.Volume = v);
            Stepper("music", "Музыка: {0}%", () => GameSettings.MusicVolume, v => GameSettings.MusicVolume = v);
            Stepper("effects", "Звуки: {0}%", () => GameSettings.EffectsVolume, v => GameSettings.EffectsVolume = v);
            Stepper("fx-opacity", "Яркость эффектов: {0}%", () => GameSettings.EffectsOpacity, v => GameSettings.EffectsOpacity = v);
            Toggle("damage-numbers", "Числа урона: {0}", () => GameSettings.DamageNumbers, v => GameSettings.DamageNumbers = v);
            Toggle("void-background", "Фон бездны: {0}", () => GameSettings.VoidBackground, v => GameSettings.VoidBackground = v);
            Toggle("fullscreen", "Полный экран: {0}", () => GameSettings.Fullscreen, v => GameSettings.Fullscreen = v);
            Button(m_Settings, "settings-back", Loc.T("Назад"), CloseSettings);

            // Seeded with the starting hearts so the outline count begins at that number.
            m_MaxHearts = run.Player.hearts;
            // Fills every label before the first frame without advancing any timer.
            Tick(0f);
        }

        /// <summary>
        /// Every timer in the HUD decays by the step it is given here, and the nested tutorial and
        /// shrine panel are ticked last.
        /// </summary>
        public void Tick(float unscaledDt)
        {
            Player player = m_Run.Player;
            // The clock rounds the vortex time up: T = 61.2 gives 62 and "1:02".
            m_Time.text = Clock(Mathf.CeilToInt(m_Run.Vortex.T));
            m_MaxHearts = Mathf.Max(m_MaxHearts, player.hearts);
            // With 2 hearts and a maximum of 4 this reads "♥♥♡♡"; a negative count draws no filled
            // hearts.
            m_Hearts.text = new string('♥', Mathf.Max(0, player.hearts)) + new string('♡', m_MaxHearts - Mathf.Max(0, player.hearts));
            m_Dashes.text = Loc.F("Рывки: {0}/{1}", player.dashes, player.maxDashes);
            // The dash counter is hidden for a hero with no dashes.
            Show(m_Dashes, player.maxDashes > 0);
            m_Souls.text = Loc.F("Души: {0}", m_Run.Loot.souls);
            m_Gold.text = Loc.F("Золото: {0}", m_Run.Loot.gold);
            m_SoulBump = Mathf.Max(0f, m_SoulBump - unscaledDt / BumpTime);
            m_GoldBump = Mathf.Max(0f, m_GoldBump - unscaledDt / BumpTime);
            // A bump of 1 enlarges the text by 35%, from 20 to 27, shrinking back as the bump
            // decays.
            m_Souls.style.fontSize = CurrencySize * (1f + 0.35f * m_SoulBump);
            m_Gold.style.fontSize = CurrencySize * (1f + 0.35f * m_GoldBump);

            // Refreshed only while both a boss name and a boss exist; after HideBoss the label
            // keeps the text HideBoss gave it.
            if (m_BossName != null && m_Run.Boss != null)
            {
                // Health is rounded up, so 0.421 shows 43% and any health left never shows 0%; the
                // percentage is clamped at 0.
                m_Boss.text = Loc.F("{0}: {1}% · {2}", m_BossName, Mathf.Max(0, Mathf.CeilToInt(m_Run.Boss.HpFraction * 100f)), Clock(Mathf.CeilToInt(m_Run.BossTimeLeft)));
            }
            // The banner timer may go below zero; the banner is shown only while it is positive.
            m_BannerT -= unscaledDt;
            Show(m_Banner, m_BannerT > 0f);
            m_Hurt = Mathf.Max(0f, m_Hurt - unscaledDt / HurtTime);
            m_Flash.style.opacity = m_Hurt;

            // Walks backwards because DropToast removes index i and shifts the later entries.
            for (int i = m_ToastLabels.Count - 1; i >= 0; i--)
            {
                m_ToastAges[i] += unscaledDt;
                m_ToastLabels[i].style.opacity = Mathf.Clamp01((ToastTime - m_ToastAges[i]) / ToastFade);
                if (m_ToastAges[i] >= ToastTime) { DropToast(i); }
            }

            if (m_PhraseText != null)
            {
                m_PhraseT += unscaledDt;
                // At 20 letters per second and 0.33 s elapsed, floor(6.6) = 6 letters show; the
                // count is capped at the phrase length.
                int letters = Mathf.Min(m_PhraseText.Length, Mathf.FloorToInt(m_PhraseT * m_Run.Db.phrases.lettersPerSecond));
                m_Phrase.text = m_PhraseText.Substring(0, letters);
            }
            Controls.Tick();
            ShrineHint.Tick(unscaledDt);
        }

        public void SetVisible(bool visible) => Show(m_Hud, visible);

        public void Toast(string text)
        {
            if (m_ToastLabels.Count >= MaxToasts) { DropToast(0); }
            Label label = Text(m_Toasts, "toast", 20f);
            label.text = text;
            m_ToastLabels.Add(label);
            m_ToastAges.Add(0f);
        }

        private void DropToast(int i)
        {
            m_ToastLabels[i].RemoveFromHierarchy();
            m_ToastLabels.RemoveAt(i);
            m_ToastAges.RemoveAt(i);
        }

        // The shrine spheres' hints, each placed at its sphere in the world; null hides them.
        public void ShowHints(IEnumerable<(Vector2 at, string text)> hints)
        {
            int n = 0;
            // A null sequence is treated as empty, which hides every hint.
            foreach ((Vector2 at, string text) in hints ?? new (Vector2, string)[0])
            {
                // The label pool grows only when there are more hints than labels so far.
                if (n == m_Hints.Count) { m_Hints.Add(Text(m_HintLayer, "sphere-hint", 16f)); }
                m_Hints[n].text = text;
                Place(m_Hints[n++], at, m_Run.Camera);
            }
            for (int i = 0; i < m_Hints.Count; i++) { Show(m_Hints[i], i < n); }
        }

        // A label over a point of the world, as the camera sees it.
        private static void Place(Label label, Vector2 at, Camera camera)
        {
            label.style.position = Position.Absolute;
            // Without a camera the label becomes absolute but keeps its last position.
            if (camera == null) { return; }
            Vector3 view = camera.WorldToViewportPoint(at);
            label.style.left = Length.Percent(view.x * 100f);
            // Viewport y grows upward while UI top grows downward, so viewport (0.25, 0.8) becomes
            // left 25%, top 20%.
            label.style.top = Length.Percent((1f - view.y) * 100f);
        }

        public void Bump(Currency currency)
        {
            // Any currency other than Souls bumps the gold counter.
            if (currency == Currency.Souls) { m_SoulBump = 1f; }
            else { m_GoldBump = 1f; }
        }

        public void SetChests(int count)
        {
            m_Chests.text = Loc.F("Сундуки: {0}", count);
            // The chest counter is hidden at zero.
            Show(m_Chests, count > 0);
        }

        public void OnHurt()
        {
            m_Hurt = 1f;
            // Opacity is set at once so the flash shows before the next Tick starts fading it.
            m_Flash.style.opacity = 1f;
        }

        public void ShowBoss(string name)
        {
            m_BossName = name;
            m_Banner.text = name;
            // The banner shows for BannerTime seconds; the boss line stays until HideBoss.
            m_BannerT = BannerTime;
            Show(m_Banner, true);
            m_Boss.text = name;
            Show(m_Boss, true);
        }

        // Hides the boss bar; a non-empty label (the endless path's next boss) stays in its place.
        public void HideBoss(string label)
        {
            m_BossName = null;
            m_BannerT = 0f;
            Show(m_Banner, false);
            // A null label becomes empty text and the line is hidden.
            m_Boss.text = label ?? "";
            Show(m_Boss, !string.IsNullOrEmpty(label));
        }

        // The phrase appears letter by letter at the phrase config's lettersPerSecond.
        public void ShowFinalPhrase(string phrase)
        {
            // An empty translation types nothing and gives a duration of 0.
            m_PhraseText = Loc.T(phrase) ?? "";
            m_PhraseT = 0f;
            m_Phrase.text = "";
            // 30 letters at 20 per second take 1.5 s; a rate below 1 counts as 1 here, so the
            // division never uses zero.
            FinalPhraseDuration = m_PhraseText.Length / Mathf.Max(1f, m_Run.Db.phrases.lettersPerSecond);
            Show(m_Phrase, true);
        }

        public void ShowPause(bool paused)
        {
            // Unpausing closes the settings first, which also saves them.
            if (!paused) { CloseSettings(); }
            // While settings are open the pause panel stays hidden behind them.
            Show(m_Pause, paused && !SettingsOpen);
        }

        private void OpenSettings()
        {
            SettingsOpen = true;
            Show(m_Settings, true);
            Show(m_Pause, false);
        }

        public void CloseSettings()
        {
            // Repeated calls do nothing, and settings are saved only when the panel was open.
            if (!SettingsOpen) { return; }
            SettingsOpen = false;
            GameSettings.Save();
            Show(m_Settings, false);
            // The pause panel returns only if the run is still paused.
            Show(m_Pause, m_Run.Paused);
        }

        public void ShowShrineKeys(bool show)
        {
            // The timer bar starts full each time the keys are shown or hidden.
            SetShrineKeysTimer(1f);
            Show(m_Keys, show);
        }

        public void SetShrineKeysTimer(float fraction)
        {
            m_KeysBar.style.width = Length.Percent(Mathf.Clamp01(fraction) * 100f);
        }

        // A 0..1 setting in steps of 10%, with − and + buttons.
        private void Stepper(string name, string format, Func<float> get, Action<float> set)
        {
            VisualElement row = Box(m_Settings, name, true);
            Label label = Text(row, name + "-value", 20f);
            Action show = () => label.text = Loc.F(format, Mathf.RoundToInt(get() * 100f));
            // Working in tenths with rounding removes float drift: 0.7 gives round(7 − 1) = 6, so
            // 0.6. The value goes to the setter without clamping, so any range limit is the
            // setter's.
            Button(row, name + "-down", "−", () => { set(Mathf.RoundToInt(get() * 10f - 1f) / 10f); show(); });
            Button(row, name + "-up", "+", () => { set(Mathf.RoundToInt(get() * 10f + 1f) / 10f); show(); });
            show();
        }

        private void Toggle(string name, string format, Func<bool> get, Action<bool> set)
        {
            // The button is made without a handler because the handler must refer to the button to
            // update its text.
            Button button = Button(m_Settings, name, "", null);
            Action show = () => button.text = Loc.F(format, get() ? Loc.T("вкл") : Loc.T("выкл"));
            button.clicked += () => { set(!get()); show(); };
            show();
        }

        internal static string Clock(float seconds)
        {
            // Floors and clamps at zero: 125.9 gives "2:05" and any negative gives "0:00".
            int s = Mathf.Max(0, Mathf.FloorToInt(seconds));
            return string.Format("{0}:{1:00}", s / 60, s % 60);
        }

        internal static void Show(VisualElement e, bool show)
        {
            // DisplayStyle.None also removes the element from layout, so its siblings close up.
            e.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
        }

        internal static VisualElement Box(VisualElement parent, string name, bool row = false)
        {
            // Ignore keeps plain boxes and labels from catching pointer events; only buttons made
            // by Button receive clicks.
            VisualElement e = new VisualElement { name = name, pickingMode = PickingMode.Ignore };
            e.style.flexDirection = row ? FlexDirection.Row : FlexDirection.Column;
            parent.Add(e);
            return e;
        }

        // A layer over the whole screen.
        internal static VisualElement Fill(VisualElement parent, string name)
        {
            VisualElement e = Box(parent, name);
            e.style.position = Position.Absolute;
            // Pinned to all four edges, so it covers its parent.
            e.style.left = e.style.top = e.style.right = e.style.bottom = 0f;
            return e;
        }

        // A centred card, hidden until shown.
        internal static VisualElement Panel(VisualElement parent, string name)
        {
            VisualElement e = Box(parent, name);
            e.style.alignItems = Align.Center;
            e.style.backgroundColor = Palette.WithAlpha(Palette.Background, 0.92f);
            Show(e, false);
            return e;
        }

        internal static Label Text(VisualElement parent, string name, float size)
        {
            Label label = new Label { name = name, pickingMode = PickingMode.Ignore };
            label.style.fontSize = size;
            parent.Add(label);
            return label;
        }

        internal static Button Button(VisualElement parent, string name, string text, Action click)
        {
            // A null click adds no handler; Toggle attaches its own afterwards.
            Button button = new Button(click) { name = name, text = text };
            parent.Add(button);
            return button;
        }

        // The first run's controls card; while it is held only the hero moves.
        public class ControlsTutorial
        {
            private readonly RunController m_Run;
            private readonly VisualElement m_Card;
            private readonly Label m_Move, m_Dash;
            private bool m_Moved, m_Dashed;

            /// <summary>
            /// True from Show until both a move and a dash have been seen.
            /// </summary>
            public bool Holding { get; private set; }

            internal ControlsTutorial(VisualElement parent, RunController run)
            {
                m_Run = run;
                m_Card = Panel(parent, "controls");
                Text(m_Card, "controls-title", 32f).text = Loc.T("Как играть");
                m_Move = Text(m_Card, "controls-move", 22f);
                m_Dash = Text(m_Card, "controls-dash", 22f);
                Text(m_Card, "controls-note", 16f).text = Loc.T("Пасть ждёт, пока ты не попробуешь и то и другое");
            }

            public void Show()
            {
                Holding = true;
                // Resetting the flags means each Show requires both actions again.
                m_Moved = m_Dashed = false;
                HudView.Show(m_Card, true);
                Tick();
            }

            // Released once the hero has moved and dashed.
            internal void Tick()
            {
                if (!Holding) { return; }
                // The |= keeps each flag set once it has been seen, even after the hero stops.
                m_Moved |= m_Run.Player.moveDir.sqrMagnitude > 0f;
                // A hero with no dashes counts as having dashed, so the card can still be
                // released.
                m_Dashed |= m_Run.Player.Dashing || m_Run.Player.maxDashes == 0;
                m_Move.text = (m_Moved ? "✓ " : "") + Loc.T("WASD или стрелки — идти");
                m_Dash.text = (m_Dashed ? "✓ " : "") + Loc.T("Пробел — рывок");
                if (!m_Moved || !m_Dashed) { return; }
                Holding = false;
                HudView.Show(m_Card, false);
            }
        }

        // Damage numbers floating over the world.
        public class DamageNumbers
        {
            private const float Life = 0.8f;
            /// <summary>
            /// At this many live numbers the oldest is dropped before a new one is added.
            /// </summary>
            private const int MaxNumbers = 40;

            private class Number
            {
                public Label label;
                public Vector2 at;
                public float rise;
                public float age;
            }

            private readonly VisualElement m_Layer;
            private readonly RunController m_Run;
            private readonly List<Number> m_Live = new List<Number>();

            internal DamageNumbers(VisualElement layer, RunController run)
            {
                m_Layer = layer;
                m_Run = run;
            }

            // The number rises by size world units over its life; crits are larger, burns smaller.
            public void Show(Vector2 at, float size, float amount, bool crit, bool burn = false)
            {
                // With damage numbers turned off in the settings, nothing is created.
                if (!GameSettings.DamageNumbers) { return; }
                if (m_Live.Count >= MaxNumbers) { Drop(0); }
                Label label = Text(m_Layer, "damage", crit ? 26f : burn ? 14f : 18f);
                // 12.6 shows "13", 0.46 shows "0.5", and a crit adds "!".
                label.text = (amount >= 1f ? Mathf.RoundToInt(amount).ToString() : amount.ToString("0.#")) + (crit ? "!" : "");
                label.style.color = crit ? Palette.PaleGold : burn ? Palette.Burn : Color.white;
                Number n = new Number { label = label, at = at, rise = size };
                m_Live.Add(n);
                Place(n, m_Run.Camera);
            }

            /// <summary>
            /// The camera is passed on every tick so the numbers follow its movement.
            /// </summary>
            public void Tick(float dt, Camera camera)
            {
                for (int i = m_Live.Count - 1; i >= 0; i--)
                {
                    Number n = m_Live[i];
                    n.age += dt;
                    // Numbers are removed once their age reaches Life.
                    if (n.age >= Life) { Drop(i); continue; }
                    Place(n, camera);
                }
            }

            private void Place(Number n, Camera camera)
            {
                float t = n.age / Life;
                // Opacity (1 − t) · 3 stays full until t = 2/3 (about 0.53 s) and then falls to 0.
                n.label.style.opacity = Mathf.Clamp01((1f - t) * 3f);
                // The label rises linearly, so a number with size 1 ends one world unit above its
                // start.
                HudView.Place(n.label, n.at + Vector2.up * (n.rise * t), camera);
            }

            private void Drop(int i)
            {
                m_Live[i].label.RemoveFromHierarchy();
                m_Live.RemoveAt(i);
            }

            public void Clear()
            {
                // Clearing the layer removes every child element, including labels not held in the
                // list.
                m_Layer.Clear();
                m_Live.Clear();
            }
        }

        // The shrine explanation that freezes the game until it is closed.
        public class ShrineHintPanel
        {
            // Closing waits a moment, so a key already held does not dismiss the hint unread.
            private const float CloseDelay = 1f;

            private readonly VisualElement m_Panel;
            private readonly Label m_Prompt;
            /// <summary>
            /// Counts only while the panel is open and is reset on each Show.
            /// </summary>
            private float m_Age;

            public bool Open { get; private set; }
            public bool CanClose => Open && m_Age >= CloseDelay;

            internal ShrineHintPanel(VisualElement parent)
            {
                m_Panel = Panel(parent, "shrine-hint");
                Text(m_Panel, "shrine-hint-title", 32f).text = Loc.T("Храм");
                Text(m_Panel, "shrine-hint-text", 20f).text = Loc.T("Постой в круге храма, пока он не заполнится, и выбери награду: урон оружия, время или волну хаоса.");
                m_Prompt = Text(m_Panel, "shrine-hint-close", 16f);
                m_Prompt.text = Loc.T("Нажми любую клавишу");
            }

            public void Show()
            {
                Open = true;
                m_Age = 0f;
                // Tick(0) hides the prompt before the first frame, because age 0 is below
                // CloseDelay.
                Tick(0f);
                HudView.Show(m_Panel, true);
            }

            public void Close()
            {
                // Closing does not check CanClose; callers are expected to check it first.
                Open = false;
                HudView.Show(m_Panel, false);
            }

            internal void Tick(float unscaledDt)
            {
                if (!Open) { return; }
                m_Age += unscaledDt;
                // The prompt appears only once the panel can close.
                HudView.Show(m_Prompt, CanClose);
            }
        }
    }
}

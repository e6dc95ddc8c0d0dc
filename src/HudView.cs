using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Teeth
{
    // The run's HUD: bars, currencies, boss name, toasts, pause and the small panels below.
    public class HudView
    {
        public ControlsTutorial Controls { get; private set; }
        public DamageNumbers Numbers { get; private set; }
        public ShrineHintPanel ShrineHint { get; private set; }
        public bool SettingsOpen { get; private set; }
        public float FinalPhraseDuration { get; private set; }

        public HudView(VisualElement root, RunController run)
        {
            throw new NotImplementedException();
        }

        public void Tick(float unscaledDt) => throw new NotImplementedException();
        public void SetVisible(bool visible) => throw new NotImplementedException();
        public void Toast(string text) => throw new NotImplementedException();
        public void Bump(Currency currency) => throw new NotImplementedException();
        public void SetChests(int count) => throw new NotImplementedException();
        public void OnHurt() => throw new NotImplementedException();
        public void ShowBoss(string name) => throw new NotImplementedException();
        public void HideBoss(string label) => throw new NotImplementedException();
        public void ShowFinalPhrase(string phrase) => throw new NotImplementedException();
        public void ShowPause(bool paused) => throw new NotImplementedException();
        public void CloseSettings() => throw new NotImplementedException();
        public void ShowShrineKeys(bool show) => throw new NotImplementedException();
        public void SetShrineKeysTimer(float fraction) => throw new NotImplementedException();

        // The first run's controls card; while it is held only the hero moves.
        public class ControlsTutorial
        {
            public bool Holding { get; private set; }

            public void Show() => throw new NotImplementedException();
        }

        // Damage numbers floating over the world.
        public class DamageNumbers
        {
            public void Show(Vector2 at, float size, float amount, bool crit, bool burn = false) => throw new NotImplementedException();
            public void Tick(float dt, Camera camera) => throw new NotImplementedException();
            public void Clear() => throw new NotImplementedException();
        }

        // The shrine explanation that freezes the game until it is closed.
        public class ShrineHintPanel
        {
            public bool Open { get; private set; }
            public bool CanClose => throw new NotImplementedException();

            public void Close() => throw new NotImplementedException();
        }
    }
}

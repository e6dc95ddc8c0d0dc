using System;
using UnityEngine.UIElements;

namespace Teeth
{
    // The F1 debug panel.
    public class DebugPanel
    {
        public bool Typing => throw new NotImplementedException();

        public DebugPanel(VisualElement root, IDebugHost host)
        {
            throw new NotImplementedException();
        }

        public void ToggleVisible() => throw new NotImplementedException();
        public void Tick() => throw new NotImplementedException();
    }

    public static class DebugFlags
    {
        public static float TimeScale = 1f;
    }
}

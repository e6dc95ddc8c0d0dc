using System;
using UnityEngine.UIElements;

namespace Teeth
{
    // The results screen at the end of a run.
    public class ResultsView
    {
        public ResultsView(VisualElement root, RunController run)
        {
            throw new NotImplementedException();
        }

        public void Show(RunResult result) => throw new NotImplementedException();
        public void Tick(float unscaledDt) => throw new NotImplementedException();
    }
}

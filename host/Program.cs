using System;
using System.Globalization;
using UnityEngine;

namespace Teeth.Host
{
    public static class Program
    {
        private const string Usage = "usage: Teeth.Host [--keys SCRIPT] [--time SECONDS (default 300)] [--data DIR] [--from-hub] [--showcase BUILD]\n"
            + "  SCRIPT: entries TIME:KEY (tap), TIME:+KEY (hold), TIME:-KEY (let go), e.g. \"0.5:+d 3:-d 3.2:space\"";

        public static int Main(string[] args)
        {
            string script = null;
            float limit = 300f;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--keys": script = args[++i]; break;
                    case "--time": limit = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--data": Environment.SetEnvironmentVariable("TEETH_DATA_DIR", args[++i]); break;
                    case "--from-hub": RunController.IntroFromHub = true; break;
                    case "--showcase":
                        RunController.PendingShowcase = new RunController.ShowcaseRequest { build = args[++i], radius = 6f };
                        break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            var session = new Session(script);
            // A script ends the run at its last entry, unless the time limit comes first.
            if (session.ScriptEnd > 0f) limit = Mathf.Min(limit, session.ScriptEnd + Session.Frame);
            RunPhase last = RunPhase.Playing;
            session.Play(limit, s =>
            {
                if (s.Run == null) return;
                var hud = Session.VisibleTexts(s.Hud.rootVisualElement);
                if (hud.Count > 0) Console.WriteLine("[{0,4:0}s] {1}", s.Clock, string.Join(" | ", hud));
                if (s.Run.Phase == RunPhase.Results && last != RunPhase.Results)
                {
                    Console.WriteLine("== Results ==");
                    foreach (string t in Session.VisibleTexts(s.Results.rootVisualElement)) Console.WriteLine("  " + t);
                }
                last = s.Run.Phase;
            });
            if (session.InHub) Console.WriteLine("The run asked for the hub scene, which is not part of this code: the program ends.");
            EngineLoop.Quit();
            return 0;
        }
    }
}

/*
 * Parses the command line, then plays the Run scene headless for a time limit and prints what a
 * player would see once per simulated second. Options take effect before the Session is built:
 * --data sets the TEETH_DATA_DIR environment variable, while --from-hub and --showcase set static
 * fields on RunController. Any bad option prints its message and the usage text and exits with
 * code 2. After play, the engine loop is told to quit and the program exits with 0.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Teeth.Host
{
    public static class Program
    {
        /// <summary>
        /// Printed after any argument error, below that error's message.
        /// </summary>
        private const string Usage = "usage: Teeth.Host [--keys SCRIPT] [--time SECONDS (default 300)] [--data DIR] [--from-hub] [--showcase BUILD]\n"
            + "  SCRIPT: entries TIME:KEY (tap), TIME:+KEY (hold), TIME:-KEY (let go), TIME:click:TEXT (a shown button by text or name),\n"
            + "  TIME:type:TEXT (into the shown text field); _ for spaces in TEXT,\n"
            + "  e.g. \"0.5:+d 3:-d 3.2:space 4:escape 5:click:Settings\"";

        public static int Main(string[] args)
        {
            string script = null;
            float limit = 300f;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        // The script is parsed here only so that a bad entry fails as an
                        // ArgumentException, with the usage text; the Session parses it again when
                        // it is built.
                        case "--keys": script = Value(args, ++i); Session.ParseScript(script); break;
                        case "--time":
                            // Invariant culture makes "1.5" mean the same under any locale.
                            if (!float.TryParse(Value(args, ++i), NumberStyles.Float, CultureInfo.InvariantCulture, out limit))
                                throw new ArgumentException("--time needs a number of seconds, not " + args[i]);
                            break;
                        // The environment variable is set before the Session below is constructed.
                        case "--data": Environment.SetEnvironmentVariable("TEETH_DATA_DIR", Value(args, ++i)); break;
                        case "--from-hub": RunController.IntroFromHub = true; break;
                        case "--showcase":
                            // A showcase always gets radius 6.
                            RunController.PendingShowcase = new RunController.ShowcaseRequest { build = Value(args, ++i), radius = 6f };
                            break;
                        default: throw new ArgumentException("Unknown option: " + args[i]);
                    }
                }
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                // Exit code 2 marks a usage error, apart from the 0 of a finished run.
                return 2;
            }
            var session = new Session(script);
            // A script ends the run at its last entry, unless the time limit comes first.
            if (session.ScriptEnd > 0f) limit = Mathf.Min(limit, session.ScriptEnd + Session.Frame);
            // Keeps the phase between callbacks, so the results print once, on the step into
            // Results.
            RunPhase last = RunPhase.Playing;
            // Play calls this each time the clock crosses a whole second.
            session.Play(limit, s =>
            {
                // Run is null once the scene has left for the hub.
                if (s.Run == null) return;
                var hud = Session.VisibleTexts(s.Hud.rootVisualElement);
                // {0,4:0} pads the clock to four characters and drops decimals.
                if (hud.Count > 0) Console.WriteLine("[{0,4:0}s] {1}", s.Clock, string.Join(" | ", hud));
                var debug = Session.VisibleTexts(s.Debug.rootVisualElement);
                // Newlines become separators, so each second stays on one line.
                if (debug.Count > 0) Console.WriteLine("[{0,4:0}s] F1: {1}", s.Clock, string.Join(" | ", debug).Replace("\n", " | "));
                if (s.Run.Showcase != null)
                {
                    Console.Write("[{0,4:0}s] showcase: enemies {1}", s.Clock, s.Run.Enemies.Count);
                    foreach (WeaponStat w in s.Run.Stats.All)
                        Console.Write(" | {0} {1}: damage {2:0}, kills {3}", w.name, ItemShapeElement.LevelText(w.level), w.damage, w.kills);
                    Console.WriteLine();
                }
                if (s.Run.Phase == RunPhase.Results && last != RunPhase.Results)
                {
                    Console.WriteLine("== Results ==");
                    foreach (string t in Session.VisibleTexts(s.Results.rootVisualElement)) Console.WriteLine("  " + t);
                }
                last = s.Run.Phase;
            });
            // InHub is set when a step asks for any scene other than "Run".
            if (session.InHub) Console.WriteLine("The run asked for the hub scene, which is not part of this code: the program ends.");
            EngineLoop.Quit();
            return 0;
        }

        /// <summary>
        /// i has already been moved past the option, so args[i - 1] names it; for example, a
        /// trailing "--time" gives "--time needs a value".
        /// </summary>
        private static string Value(string[] args, int i)
        {
            if (i >= args.Length) throw new ArgumentException(args[i - 1] + " needs a value");
            return args[i];
        }
    }
}

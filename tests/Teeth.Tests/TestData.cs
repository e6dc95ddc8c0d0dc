using System;
using System.IO;
using Teeth.Host;

namespace Teeth.Tests
{
    public static class TestData
    {
        /// <summary>Points the game at a new empty data folder and opens slot 1 as a new game.</summary>
        public static string Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "teeth-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("TEETH_DATA_DIR", dir);
            Profile.EndSandbox();
            Profile.OpenSlot(1);
            return dir;
        }

        /// <summary>A run past its first frame (Start) on a bare arena: RunController seeds the layout
        /// of obstacles and remains from the clock, so a test could not foresee it.</summary>
        public static Session Run(string script = null)
        {
            ArenaConfig arena = GameDatabase.I.arena;
            (int obstacles, int remains) = (arena.obstacles, arena.remains);
            arena.obstacles = arena.remains = 0;
            try
            {
                var s = new Session(script);
                s.Step();
                return s;
            }
            finally { (arena.obstacles, arena.remains) = (obstacles, remains); }
        }
    }
}

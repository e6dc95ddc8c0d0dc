using System;
using System.IO;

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
    }
}

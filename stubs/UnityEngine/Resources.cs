// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        // Only text assets exist here: Resources/<path>.<any extension> beside the program; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            if (files.Length == 0) return null;
            Array.Sort(files, StringComparer.Ordinal);
            return (T)(Object)new TextAsset(File.ReadAllText(files[0])) { name = Path.GetFileName(path) };
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindAll<T>(); }
    }
}

// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.TextCore.Text
{
    /// Renders nothing: holds its name and fallback list.
    public class FontAsset : ScriptableObject
    {
        public List<FontAsset> fallbackFontAssetTable { get; set; } = new List<FontAsset>();

        public static FontAsset CreateFontAsset(string familyName, string styleName, int pointSize = 90)
            => new FontAsset { name = familyName + " - " + styleName };
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}

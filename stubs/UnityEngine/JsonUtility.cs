// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    // Unity's rules: public fields and [SerializeField] fields of [Serializable] types, List<T> and
    // arrays of them, enums as numbers; no properties, no dictionaries. Missing fields keep defaults.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions k_Compact = new JsonSerializerOptions
            { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonSerializerOptions k_Pretty = new JsonSerializerOptions
            { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true, IndentSize = 4 };
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Write(obj, obj.GetType()).ToJsonString(prettyPrint ? k_Pretty : k_Compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            JsonNode node = JsonNode.Parse(json);
            if (node == null) return default;
            if (!(node is JsonObject)) throw new ArgumentException("JSON must represent an object type.");
            // Unity refuses types derived from MonoBehaviour or ScriptableObject here and asks for
            // FromJsonOverwrite instead, while this stub creates such types with Activator like
            // any other class.
            return (T)Read(node, typeof(T), null);
        }

        private static JsonNode Write(object value, Type type)
        {
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type == typeof(bool)) return JsonValue.Create((bool)value);
            if (type == typeof(float)) return JsonValue.Create((float)value);
            if (type == typeof(double)) return JsonValue.Create((double)value);
            if (type.IsPrimitive || type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            Type element = Element(type);
            if (element != null)
            {
                var array = new JsonArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) array.Add(Write(item, element));
                return array;
            }
            // Unity has no null for nested objects: it writes a default instance.
            if (value == null) value = Activator.CreateInstance(type, true);
            var obj = new JsonObject();
            foreach (FieldInfo f in Fields(type)) obj[f.Name] = Write(f.GetValue(value), f.FieldType);
            return obj;
        }

        private static object Read(JsonNode node, Type type, object into)
        {
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(node.GetValue<double>(), type);
            if (type.IsPrimitive || type.IsEnum)
            {
                long n = node.AsValue().TryGetValue(out long whole) ? whole : (long)node.GetValue<double>();
                return type.IsEnum ? Enum.ToObject(type, n) : Convert.ChangeType(n, type);
            }
            Type element = Element(type);
            if (element != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonNode item in node.AsArray())
                    list.Add(item == null ? Default(element) : Read(item, element, null));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            object target = into ?? Activator.CreateInstance(type, true);
            JsonObject obj = node.AsObject();
            foreach (FieldInfo f in Fields(type))
                if (obj.TryGetPropertyValue(f.Name, out JsonNode child) && child != null)
                    f.SetValue(target, Read(child, f.FieldType, f.GetValue(target)));
            return target;
        }

        private static object Default(Type type)
        {
            return type == typeof(string) ? "" : Activator.CreateInstance(type, true);
        }

        private static Type Element(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        // A type Unity serializes as a single value or a nested object.
        private static bool Plain(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            // Fields that hold UnityEngine.Object references are dropped here, while Unity writes
            // them as an instanceID entry.
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract
                && !typeof(Object).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType)
                && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
                chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    Type element = Element(f.FieldType);
                    if (element != null ? Plain(element) && Element(element) == null : Plain(f.FieldType)) fields.Add(f);
                }
            return s_Fields[type] = fields.ToArray();
        }
    }
}

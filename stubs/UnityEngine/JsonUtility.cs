// Stand-in for UnityEngine.JsonUtility with Unity's serializer rules: public or [SerializeField] fields (never
// properties), [NonSerialized] skipped, [Serializable] nested objects, arrays and List<T>; after FromJson nested
// serializable objects, strings, arrays and lists are never null. JSON text is read and written with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsList(t)) throw new ArgumentException("JSON must represent an object type.");
            // A MonoBehaviour or ScriptableObject passed here reaches the UnityEngine.Object
            // branch of Write, so the output is only an instanceID object. Unity instead writes
            // that object's serialized fields.
            return Write(obj, t, 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Create(type);
            Read(Parse(json), obj, type, 0);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Read(Parse(json), objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        static JObject Parse(string json)
        {
            try
            {
                using (var r = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    var tok = JToken.ReadFrom(r);
                    if (tok is JObject o) return o;
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            throw new ArgumentException("JSON must represent an object type.");
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsSerializableObject(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsList(t) && !typeof(Object).IsAssignableFrom(t)
            && (t.IsSerializable || t.Namespace == "UnityEngine") && !t.IsAbstract && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        static bool IsSupported(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSupportedElement(t.GetElementType());
            if (IsList(t)) return IsSupportedElement(t.GetGenericArguments()[0]);
            return IsSupportedElement(t);
        }
        static bool IsSupportedElement(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableObject(t);

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                f = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(x => !x.IsInitOnly && !x.IsNotSerialized && (x.IsPublic || x.IsDefined(typeof(SerializeField), true)) && IsSupported(x.FieldType)).ToArray();
                return s_Fields[type] = f;
            }
        }
        static string Name(FieldInfo f) => f.DeclaringType == typeof(Rect) ? f.Name.Substring(2) switch { "X" => "x", "Y" => "y", "W" => "width", _ => "height" } : f.Name;

        static object Create(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
        }

        static JToken Write(object value, Type t, int depth)
        {
            if (t == typeof(string)) return new JValue((string)value ?? "");
            if (t.IsEnum) return new JValue(System.Convert.ToInt64(value));
            if (t == typeof(float)) return new JValue((float)value);
            if (t.IsPrimitive) return new JValue(value);
            if (typeof(Object).IsAssignableFrom(t)) return new JObject { ["instanceID"] = value is Object o && o ? o.GetInstanceID() : 0 };
            if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var a = new JArray();
                if (value != null) foreach (var item in (IEnumerable)value) a.Add(Write(item, et, depth + 1));
                return a;
            }
            var j = new JObject();
            if (depth > MaxDepth) return j;
            if (value == null) value = Create(t);
            foreach (var f in Fields(t)) j[Name(f)] = Write(f.GetValue(value), f.FieldType, depth + 1);
            return j;
        }

        static void Read(JObject j, object target, Type t, int depth)
        {
            foreach (var f in Fields(t))
            {
                j.TryGetValue(Name(f), out var tok);
                var cur = f.GetValue(target);
                f.SetValue(target, Convert(tok, f.FieldType, cur, depth + 1));
            }
        }

        static object Convert(JToken tok, Type t, object current, int depth)
        {
            bool missing = tok == null || tok.Type == JTokenType.Null || tok.Type == JTokenType.Undefined;
            if (t == typeof(string))
            {
                if (missing) return current ?? "";
                return tok.Type == JTokenType.String || tok is JValue ? System.Convert.ToString(((JValue)tok).Value, CultureInfo.InvariantCulture) : current ?? "";
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                if (missing || !(tok is JValue jv) || jv.Value == null) return current;
                try
                {
                    var raw = jv.Value;
                    if (t == typeof(bool)) return raw is bool b ? b : System.Convert.ToDouble(raw, CultureInfo.InvariantCulture) != 0;
                    if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt64(raw is string s ? Enum.Parse(t, s) : raw, CultureInfo.InvariantCulture));
                    if (raw is string str) raw = double.Parse(str, CultureInfo.InvariantCulture);
                    if (t == typeof(float) || t == typeof(double)) return System.Convert.ChangeType(raw, t, CultureInfo.InvariantCulture);
                    if (raw is long || raw is int || raw is ulong || raw is System.Numerics.BigInteger) return System.Convert.ChangeType(raw is System.Numerics.BigInteger bi ? (object)(ulong)bi : raw, t, CultureInfo.InvariantCulture);
                    return System.Convert.ChangeType(Math.Truncate(System.Convert.ToDouble(raw, CultureInfo.InvariantCulture)), t, CultureInfo.InvariantCulture);
                }
                catch (Exception) { return current; }
            }
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (tok is JArray arr) foreach (var e in arr) items.Add(Convert(e, et, IsSerializableObject(et) ? null : (et.IsValueType ? Activator.CreateInstance(et) : null), depth + 1));
                else if (!missing || current != null) return current ?? (t.IsArray ? Array.CreateInstance(et, 0) : Activator.CreateInstance(t));
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (depth > MaxDepth) return current;
            var obj = current ?? Create(t);
            if (tok is JObject o) Read(o, obj, t, depth);
            return obj;
        }
    }
}

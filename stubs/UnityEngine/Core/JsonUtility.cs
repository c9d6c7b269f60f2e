// Stand-in for UnityEngine.JsonUtility: Unity's field-based JSON serializer (ToJson, FromJson, FromJsonOverwrite).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private enum Kind { None, Bool, Integer, Float, Double, Char, String, Enum, Object, UnityObject, Array, List }

        private sealed class Number
        {
            public string Text;
        }

        private const int MaxDepth = 10;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, Kind> KindCache = new ConcurrentDictionary<Type, Kind>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (!IsObjectRoot(obj.GetType())) return "{}";
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => FromJson(json, typeof(T)) is T result ? result : default(T);

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (!IsObjectRoot(type) || type.IsAbstract) throw new ArgumentException("JSON must represent an object type.");
            if (IsUnityObject(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            Dictionary<string, object> root = Parse(json);
            object target = Create(type);
            Fill(target, root);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            if (!IsObjectRoot(objectToOverwrite.GetType())) throw new ArgumentException("JSON must represent an object type.");
            if (string.IsNullOrEmpty(json)) return;
            Fill(objectToOverwrite, Parse(json));
        }

        private static bool IsObjectRoot(Type t) => !(t.IsPrimitive || t.IsEnum || t.IsArray || t.IsPointer || t.IsInterface || t == typeof(string) || t == typeof(decimal) || IsList(t));

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsUnityObject(Type t) => typeof(Object).IsAssignableFrom(t);

        private static bool InNamespace(Type t, string ns) => t.Namespace == ns || (t.Namespace ?? "").StartsWith(ns + ".", StringComparison.Ordinal);

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        private static Kind Classify(Type t, bool element)
        {
            Kind kind = KindCache.GetOrAdd(t, Classify);
            return element && (kind == Kind.Array || kind == Kind.List) ? Kind.None : kind;
        }

        private static Kind Classify(Type t)
        {
            if (t == typeof(bool)) return Kind.Bool;
            if (t == typeof(float)) return Kind.Float;
            if (t == typeof(double)) return Kind.Double;
            if (t == typeof(char)) return Kind.Char;
            if (t == typeof(string)) return Kind.String;
            if (t.IsEnum) return Kind.Enum;
            if (t.IsPrimitive) return t == typeof(IntPtr) || t == typeof(UIntPtr) ? Kind.None : Kind.Integer;
            if (IsUnityObject(t)) return Kind.UnityObject;
            if (t.IsArray || IsList(t))
            {
                bool ok = (!t.IsArray || t.GetArrayRank() == 1) && Classify(ElementType(t), true) != Kind.None;
                return ok ? (t.IsArray ? Kind.Array : Kind.List) : Kind.None;
            }
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters || InNamespace(t, "System") || typeof(Delegate).IsAssignableFrom(t)) return Kind.None;
            bool engineStruct = t.IsValueType && t.Namespace == "UnityEngine";
            return engineStruct || t.IsDefined(typeof(SerializableAttribute), false) ? Kind.Object : Kind.None;
        }

        private static FieldInfo[] GetFields(Type type)
        {
            return FieldCache.GetOrAdd(type, t =>
            {
                List<Type> chain = new List<Type>();
                for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                {
                    bool engineBase = IsUnityObject(c) && (c == typeof(Object) || InNamespace(c, "UnityEngine"));
                    if (!engineBase && !InNamespace(c, "System")) chain.Insert(0, c);
                }
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                return chain.SelectMany(c => c.GetFields(flags).OrderBy(f => f.MetadataToken))
                    .Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Classify(f.FieldType, false) != Kind.None)
                    .ToArray();
            });
        }

        private static object Create(Type type)
        {
            if (type == typeof(string)) return "";
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static string Line(bool pretty, int indent) => pretty ? "\n" + new string(' ', indent * 4) : "";

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in GetFields(type))
            {
                Kind kind = Classify(f.FieldType, false);
                Type inner = kind == Kind.Array || kind == Kind.List ? ElementType(f.FieldType) : f.FieldType;
                if (depth >= MaxDepth && !inner.IsValueType && Classify(inner, true) == Kind.Object) continue;
                sb.Append((first ? "" : ",") + Line(pretty, depth + 1));
                first = false;
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, kind, pretty, depth + 1);
            }
            sb.Append((first ? "" : Line(pretty, depth)) + "}");
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, Kind kind, bool pretty, int depth)
        {
            // A field holding a UnityEngine.Object is always written as {"instanceID":0}, whatever
            // it refers to. Unity writes the instance ID of the referenced object instead.
            if (kind == Kind.Bool) sb.Append((bool)value ? "true" : "false");
            else if (kind == Kind.Integer || kind == Kind.Enum) sb.Append(Convert.ToDecimal(value, Inv).ToString(Inv));
            else if (kind == Kind.Char) sb.Append(((int)(char)value).ToString(Inv));
            else if (kind == Kind.String) WriteString(sb, (string)value ?? "");
            else if (kind == Kind.UnityObject) sb.Append("{" + Line(pretty, depth + 1) + (pretty ? "\"instanceID\": 0" : "\"instanceID\":0") + Line(pretty, depth) + "}");
            else if (kind == Kind.Object) WriteObject(sb, value ?? Create(type), type, pretty, depth);
            else if (kind == Kind.Float || kind == Kind.Double)
            {
                string text = ((IFormattable)value).ToString(null, Inv);
                sb.Append(double.IsFinite(Convert.ToDouble(value, Inv)) ? text : "\"" + text + "\"");
            }
            else
            {
                Type elementType = ElementType(type);
                IList list = (IList)value ?? System.Array.Empty<object>();
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    sb.Append((i == 0 ? "" : ",") + Line(pretty, depth + 1));
                    WriteValue(sb, list[i], elementType, Classify(elementType, true), pretty, depth + 1);
                }
                sb.Append((list.Count > 0 ? Line(pretty, depth) : "") + "]");
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int esc = "\"\\\n\r\t\b\f".IndexOf(c);
                if (esc >= 0) sb.Append('\\').Append("\"\\nrtbf"[esc]);
                else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                else sb.Append(c);
            }
            sb.Append('"');
        }

        private static void Fill(object target, Dictionary<string, object> node)
        {
            foreach (FieldInfo f in GetFields(target.GetType()))
            {
                object raw;
                object value;
                if (node.TryGetValue(f.Name, out raw) && raw != null && TryConvert(raw, f.FieldType, out value)) f.SetValue(target, value);
            }
            NoNulls(target, 0);
        }

        // Comme le serialiseur de Unity : ni chaine, ni tableau, ni objet serialisable ne reste null.
        private static void NoNulls(object target, int depth)
        {
            foreach (FieldInfo f in GetFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Kind kind = Classify(f.FieldType);
                if (kind == Kind.String) f.SetValue(target, "");
                else if (kind == Kind.Array) f.SetValue(target, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (kind == Kind.List) f.SetValue(target, Create(f.FieldType));
                else if (kind == Kind.Object && depth < MaxDepth && !f.FieldType.IsValueType)
                {
                    object nested = Create(f.FieldType);
                    NoNulls(nested, depth + 1);
                    f.SetValue(target, nested);
                }
            }
        }

        private static bool TryConvert(object raw, Type type, out object result)
        {
            result = null;
            Kind kind = Classify(type, false);
            string text = raw is Number ? ((Number)raw).Text : raw is bool ? ((bool)raw ? "true" : "false") : raw as string;
            switch (kind)
            {
                case Kind.String:
                    result = text;
                    return text != null;
                case Kind.Bool:
                    string t = (text ?? "").Trim();
                    double n;
                    if (t.Equals("true", StringComparison.OrdinalIgnoreCase) || t.Equals("false", StringComparison.OrdinalIgnoreCase)) result = t.Length == 4;
                    else if (double.TryParse(t, NumberStyles.Float, Inv, out n)) result = n != 0;
                    return result != null;
                case Kind.Object:
                    Dictionary<string, object> obj = raw as Dictionary<string, object>;
                    if (obj == null) return false;
                    result = Create(type);
                    Fill(result, obj);
                    return true;
                case Kind.Array:
                case Kind.List:
                    List<object> items = raw as List<object>;
                    if (items == null) return false;
                    Type elementType = ElementType(type);
                    Kind elementKind = Classify(elementType, true);
                    IList list = kind == Kind.Array ? System.Array.CreateInstance(elementType, items.Count) : (IList)Create(type);
                    for (int i = 0; i < items.Count; i++)
                    {
                        object element;
                        if (items[i] == null || !TryConvert(items[i], elementType, out element))
                        {
                            element = elementType.IsValueType || elementKind == Kind.String || elementKind == Kind.Object ? Create(elementType) : null;
                        }
                        if (kind == Kind.Array) list[i] = element;
                        else list.Add(element);
                    }
                    result = list;
                    return true;
                case Kind.None:
                case Kind.UnityObject:
                    return false;
                default:
                    text = raw is bool ? ((bool)raw ? "1" : "0") : text;
                    return text != null && TryParseNumber(text.Trim(), type, kind, out result);
            }
        }

        private static bool TryParseNumber(string text, Type type, Kind kind, out object result)
        {
            result = null;
            float f;
            double d;
            decimal m;
            if (kind == Kind.Float) result = float.TryParse(text, NumberStyles.Float, Inv, out f) ? (object)f : null;
            else if (kind == Kind.Double) result = double.TryParse(text, NumberStyles.Float, Inv, out d) ? (object)d : null;
            else if (kind == Kind.Char && text.Length == 1 && !char.IsAsciiDigit(text[0])) result = text[0];
            else if (kind == Kind.Enum && text.Length > 0 && (char.IsLetter(text[0]) || text[0] == '_')) Enum.TryParse(type, text, true, out result);
            else
            {
                Type target = kind == Kind.Enum ? Enum.GetUnderlyingType(type) : kind == Kind.Char ? typeof(ushort) : type;
                try
                {
                    if (decimal.TryParse(text, NumberStyles.Float, Inv, out m)) result = Convert.ChangeType(decimal.Truncate(m), target, Inv);
                    else if (double.TryParse(text, NumberStyles.Float, Inv, out d) && double.IsFinite(d)) result = Convert.ChangeType(Math.Truncate(d), target, Inv);
                }
                catch (OverflowException)
                {
                    result = null;
                }
                if (result != null && kind == Kind.Enum) result = Enum.ToObject(type, result);
                if (result != null && kind == Kind.Char) result = (char)(ushort)result;
            }
            return result != null;
        }

        private static Dictionary<string, object> Parse(string json)
        {
            Reader reader = new Reader(json);
            Dictionary<string, object> root = reader.ReadRoot() as Dictionary<string, object>;
            if (root == null) throw new ArgumentException("JSON must represent an object type.");
            return root;
        }

        private sealed class Reader
        {
            private readonly string s;
            private int pos;

            public Reader(string text)
            {
                s = text;
                pos = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            }

            public object ReadRoot()
            {
                if (Peek() == '\0') throw Error("The document is empty.");
                return ReadValue(0);
            }

            private static ArgumentException Error(string message) => new ArgumentException("JSON parse error: " + message);

            private char Peek()
            {
                while (pos < s.Length && " \t\n\r".IndexOf(s[pos]) >= 0) pos++;
                return pos < s.Length ? s[pos] : '\0';
            }

            private char Next()
            {
                char c = Peek();
                if (pos < s.Length) pos++;
                return c;
            }

            private bool Match(string word)
            {
                if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
                pos += word.Length;
                return true;
            }

            private bool Digits()
            {
                int start = pos;
                while (pos < s.Length && char.IsAsciiDigit(s[pos])) pos++;
                return pos > start;
            }

            private object ReadValue(int depth)
            {
                if (depth > 512) throw Error("Nesting too deep.");
                char c = Peek();
                if (c == '{')
                {
                    Dictionary<string, object> obj = new Dictionary<string, object>(StringComparer.Ordinal);
                    pos++;
                    while (Peek() != '}' || obj.Count > 0)
                    {
                        if (Peek() != '"') throw Error("Missing a name for object member.");
                        string key = ReadString();
                        if (Next() != ':') throw Error("Missing a colon after a name of object member.");
                        obj[key] = ReadValue(depth + 1);
                        char next = Next();
                        if (next == '}') return obj;
                        if (next != ',') throw Error("Missing a comma or '}' after an object member.");
                    }
                    pos++;
                    return obj;
                }
                if (c == '[')
                {
                    List<object> list = new List<object>();
                    pos++;
                    while (Peek() != ']' || list.Count > 0)
                    {
                        list.Add(ReadValue(depth + 1));
                        char next = Next();
                        if (next == ']') return list;
                        if (next != ',') throw Error("Missing a comma or ']' after an array element.");
                    }
                    pos++;
                    return list;
                }
                if (c == '"') return ReadString();
                if (Match("true")) return true;
                if (Match("false")) return false;
                if (Match("null")) return null;
                int start = pos;
                if (!Match("NaN") && !Match("Infinity") && !Match("-Infinity"))
                {
                    if (c == '-') pos++;
                    if (pos >= s.Length || !char.IsAsciiDigit(s[pos])) throw Error("Invalid value.");
                    if (s[pos] == '0') pos++;
                    else Digits();
                    if (pos < s.Length && s[pos] == '.' && ++pos > 0 && !Digits()) throw Error("Missing fraction part in number.");
                    if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
                    {
                        pos += pos + 1 < s.Length && (s[pos + 1] == '+' || s[pos + 1] == '-') ? 2 : 1;
                        if (!Digits()) throw Error("Missing exponent in number.");
                    }
                }
                return new Number { Text = s.Substring(start, pos - start) };
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (pos >= s.Length) throw Error("Missing a closing quotation mark in string.");
                    char c = s[pos++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    int esc = pos < s.Length ? "\"\\/bfnrt".IndexOf(s[pos++]) : -1;
                    int code;
                    if (esc >= 0) sb.Append("\"\\/\b\f\n\r\t"[esc]);
                    else if (s[pos - 1] != 'u') throw Error("Invalid escape character in string.");
                    else if (pos + 4 <= s.Length && int.TryParse(s.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, Inv, out code))
                    {
                        sb.Append((char)code);
                        pos += 4;
                    }
                    else throw Error("Incorrect hex digit after \\u escape in string.");
                }
            }
        }
    }
}

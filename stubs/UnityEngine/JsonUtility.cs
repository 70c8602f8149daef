// Stand-in of the engine's JsonUtility: a working, reflection-based replacement that follows the engine's serialization rules.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // The engine stops serializing nested composites past this depth (it warns about it).
        private const int MaxDepth = 10;

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            Type type = obj.GetType();
            var sb = new StringBuilder();
            if (!IsTopLevelType(type))
            {
                return "{}";
            }
            WriteObject(sb, obj, type, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (!IsTopLevelType(type) || IsEngineObject(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object root = new Parser(json).ParseDocument();
            var members = root as Dictionary<string, object>;
            if (members == null)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            object instance = CreateInstance(type);
            FillObject(instance, type, members);
            return instance;
        }

        // ---------------------------------------------------------------- type rules

        private static bool IsTopLevelType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type.IsArray)
            {
                return false;
            }
            if (type.IsAbstract || type.IsInterface || type.IsPointer || type.IsByRef || type.ContainsGenericParameters)
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || IsList(type))
            {
                return false;
            }
            return true;
        }

        private static bool IsEngineObject(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type);
        }

        private static bool IsPrimitiveLike(Type type)
        {
            return type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong)
                || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte)
                || type == typeof(bool) || type == typeof(float) || type == typeof(double) || type == typeof(char)
                || type == typeof(string) || type.IsEnum;
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        // A nested class or struct needs [Serializable] on the type itself (the attribute is not inherited).
        private static bool IsSerializableComposite(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsArray || type.IsInterface
                || type.IsAbstract || type.IsPointer || type.IsByRef || type.ContainsGenericParameters)
            {
                return false;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || IsEngineObject(type))
            {
                return false;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false))
            {
                return false;
            }
            return type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal);
        }

        private static bool IsSupportedElementType(Type type)
        {
            return IsPrimitiveLike(type) || IsSerializableComposite(type);
        }

        private static bool IsSupportedFieldType(Type type)
        {
            if (IsSupportedElementType(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && type == type.GetElementType().MakeArrayType() && IsSupportedElementType(type.GetElementType());
            }
            if (IsList(type))
            {
                return IsSupportedElementType(type.GetGenericArguments()[0]);
            }
            return false;
        }

        private static Type ElementTypeOf(Type collectionType)
        {
            return collectionType.IsArray ? collectionType.GetElementType() : collectionType.GetGenericArguments()[0];
        }

        private static FieldInfo[] GetSerializedFields(Type type)
        {
            return FieldCache.GetOrAdd(type, ComputeSerializedFields);
        }

        private static FieldInfo[] ComputeSerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // The engine's own base classes of scripts (MonoBehaviour, ScriptableObject, ...) add no fields.
                if (IsEngineObject(t) && t.Namespace == "UnityEngine")
                {
                    break;
                }
                chain.Add(t);
            }
            chain.Reverse();

            var result = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsStatic)
                    {
                        continue;
                    }
                    if (field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (!IsSupportedFieldType(field.FieldType))
                    {
                        continue;
                    }
                    result.Add(field);
                }
            }
            return result.ToArray();
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try
                {
                    return Activator.CreateInstance(type, nonPublic: true);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---------------------------------------------------------------- writing

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            if (obj == null)
            {
                obj = CreateInstance(type);
            }
            if (obj is ISerializationCallbackReceiver receiver)
            {
                receiver.OnBeforeSerialize();
            }

            FieldInfo[] fields = GetSerializedFields(type);
            var written = new List<FieldInfo>(fields.Length);
            foreach (FieldInfo field in fields)
            {
                // Past the depth limit composites are left out, which also ends self-referencing types.
                if (depth >= MaxDepth && !IsPrimitiveLike(field.FieldType))
                {
                    continue;
                }
                written.Add(field);
            }

            if (written.Count == 0)
            {
                sb.Append("{}");
                return;
            }

            sb.Append('{');
            for (int i = 0; i < written.Count; i++)
            {
                FieldInfo field = written[i];
                if (i > 0)
                {
                    sb.Append(',');
                }
                if (pretty)
                {
                    NewLine(sb, depth + 1);
                }
                WriteString(sb, field.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, field.GetValue(obj), field.FieldType, pretty, depth + 1);
            }
            if (pretty)
            {
                NewLine(sb, depth);
            }
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? "");
            }
            else if (type.IsEnum)
            {
                Type underlying = Enum.GetUnderlyingType(type);
                object number = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                sb.Append(Convert.ToString(number, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type == typeof(float))
            {
                sb.Append(FormatReal(((float)value).ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (type == typeof(double))
            {
                sb.Append(FormatReal(((double)value).ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (type == typeof(char))
            {
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || IsList(type))
            {
                WriteCollection(sb, (IList)value, ElementTypeOf(type), pretty, depth);
            }
            else
            {
                WriteObject(sb, value, type, pretty, depth);
            }
        }

        private static void WriteCollection(StringBuilder sb, IList list, Type elementType, bool pretty, int depth)
        {
            if (list == null || list.Count == 0)
            {
                sb.Append("[]");
                return;
            }
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                if (pretty)
                {
                    NewLine(sb, depth + 1);
                }
                WriteValue(sb, list[i], elementType, pretty, depth + 1);
            }
            if (pretty)
            {
                NewLine(sb, depth);
            }
            sb.Append(']');
        }

        // Whole numbers keep a decimal point, as the engine writes them (1.0, not 1).
        private static string FormatReal(string text)
        {
            foreach (char c in text)
            {
                if (c == '.' || c == 'E' || c == 'e' || c == 'N' || c == 'I')
                {
                    return text;
                }
            }
            return text + ".0";
        }

        private static void NewLine(StringBuilder sb, int depth)
        {
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        // ---------------------------------------------------------------- reading

        private static void FillObject(object instance, Type type, Dictionary<string, object> members)
        {
            foreach (FieldInfo field in GetSerializedFields(type))
            {
                object json;
                if (!members.TryGetValue(field.Name, out json) || json == null)
                {
                    continue;
                }
                object current = field.GetValue(instance);
                bool ok;
                object value = ConvertValue(json, field.FieldType, current, out ok);
                if (ok)
                {
                    field.SetValue(instance, value);
                }
            }
            if (instance is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        // Turns a parsed JSON value into a value of the given type; ok is false when the JSON value
        // does not fit the type, and the field then keeps what it had.
        private static object ConvertValue(object json, Type type, object current, out bool ok)
        {
            ok = false;
            if (json == null)
            {
                return null;
            }
            if (type == typeof(string))
            {
                var s = json as string;
                if (s != null)
                {
                    ok = true;
                    return s;
                }
                return null;
            }
            if (type == typeof(bool))
            {
                if (json is bool b)
                {
                    ok = true;
                    return b;
                }
                if (json is JsonNumber n)
                {
                    ok = true;
                    return n.ToDouble() != 0;
                }
                return null;
            }
            if (type == typeof(char))
            {
                if (json is JsonNumber n)
                {
                    ok = true;
                    return unchecked((char)n.ToInteger());
                }
                var s = json as string;
                if (s != null && s.Length == 1)
                {
                    ok = true;
                    return s[0];
                }
                return null;
            }
            if (type.IsEnum || type.IsPrimitive)
            {
                var n = json as JsonNumber;
                if (n == null)
                {
                    if (json is bool jb)
                    {
                        n = new JsonNumber(jb ? "1" : "0");
                    }
                    else
                    {
                        return null;
                    }
                }
                ok = true;
                return ConvertNumber(n, type);
            }
            if (type.IsArray || IsList(type))
            {
                var items = json as List<object>;
                if (items == null)
                {
                    return null;
                }
                Type elementType = ElementTypeOf(type);
                IList result;
                if (type.IsArray)
                {
                    result = Array.CreateInstance(elementType, items.Count);
                }
                else
                {
                    result = (IList)Activator.CreateInstance(type, items.Count);
                }
                for (int i = 0; i < items.Count; i++)
                {
                    bool itemOk;
                    object item = ConvertValue(items[i], elementType, null, out itemOk);
                    if (!itemOk)
                    {
                        item = DefaultElement(elementType);
                    }
                    if (type.IsArray)
                    {
                        result[i] = item;
                    }
                    else
                    {
                        result.Add(item);
                    }
                }
                ok = true;
                return result;
            }

            var members = json as Dictionary<string, object>;
            if (members == null)
            {
                return null;
            }
            // Fill the instance the field already holds (as the engine does), or a new one.
            object instance = current != null && current.GetType() == type ? current : CreateInstance(type);
            FillObject(instance, type, members);
            ok = true;
            return instance;
        }

        private static object DefaultElement(Type elementType)
        {
            if (elementType == typeof(string))
            {
                return "";
            }
            if (elementType.IsValueType || IsSerializableComposite(elementType))
            {
                return CreateInstance(elementType);
            }
            return null;
        }

        private static object ConvertNumber(JsonNumber n, Type type)
        {
            Type target = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
            object value;
            if (target == typeof(float))
            {
                value = (float)n.ToDouble();
            }
            else if (target == typeof(double))
            {
                value = n.ToDouble();
            }
            else
            {
                long l = n.ToInteger();
                unchecked
                {
                    if (target == typeof(int)) value = (int)l;
                    else if (target == typeof(uint)) value = (uint)l;
                    else if (target == typeof(long)) value = l;
                    else if (target == typeof(ulong)) value = n.IsUnsignedBig ? n.ToUInt64() : (ulong)l;
                    else if (target == typeof(short)) value = (short)l;
                    else if (target == typeof(ushort)) value = (ushort)l;
                    else if (target == typeof(byte)) value = (byte)l;
                    else if (target == typeof(sbyte)) value = (sbyte)l;
                    else if (target == typeof(char)) value = (char)l;
                    else value = Convert.ChangeType(l, target, CultureInfo.InvariantCulture);
                }
            }
            return type.IsEnum ? Enum.ToObject(type, value) : value;
        }

        private sealed class JsonNumber
        {
            private readonly string text;

            public JsonNumber(string text)
            {
                this.text = text;
            }

            public bool IsUnsignedBig
            {
                get
                {
                    ulong u;
                    long l;
                    return !long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)
                        && ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out u);
                }
            }

            public double ToDouble()
            {
                switch (text)
                {
                    case "NaN": return double.NaN;
                    case "Infinity": return double.PositiveInfinity;
                    case "-Infinity": return double.NegativeInfinity;
                }
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            public ulong ToUInt64()
            {
                return ulong.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
            }

            // Integers are read exactly; anything else is truncated toward zero.
            public long ToInteger()
            {
                long l;
                if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                ulong u;
                if (ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out u))
                {
                    return unchecked((long)u);
                }
                double d = ToDouble();
                if (double.IsNaN(d))
                {
                    return 0;
                }
                d = Math.Truncate(d);
                if (d >= long.MaxValue)
                {
                    return long.MaxValue;
                }
                if (d <= long.MinValue)
                {
                    return long.MinValue;
                }
                return (long)d;
            }
        }

        // A small strict JSON parser. Objects become Dictionary<string, object>, arrays List<object>,
        // strings string, numbers JsonNumber, true/false bool, null null. The messages follow the
        // engine's parser.
        private sealed class Parser
        {
            private readonly string s;
            private int pos;

            public Parser(string s)
            {
                this.s = s;
            }

            public object ParseDocument()
            {
                SkipWhitespace();
                if (pos >= s.Length)
                {
                    throw Error("The document is empty.");
                }
                object value = ParseValue();
                SkipWhitespace();
                if (pos < s.Length)
                {
                    throw Error("The document root must not be followed by other values.");
                }
                return value;
            }

            private static ArgumentException Error(string message)
            {
                return new ArgumentException("JSON parse error: " + message);
            }

            private void SkipWhitespace()
            {
                while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r'))
                {
                    pos++;
                }
            }

            private object ParseValue()
            {
                if (pos >= s.Length)
                {
                    throw Error("Invalid value.");
                }
                char c = s[pos];
                switch (c)
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    case 't': ExpectLiteral("true"); return true;
                    case 'f': ExpectLiteral("false"); return false;
                    case 'n': ExpectLiteral("null"); return null;
                    case 'N': ExpectLiteral("NaN"); return new JsonNumber("NaN");
                    case 'I': ExpectLiteral("Infinity"); return new JsonNumber("Infinity");
                }
                if (c == '-' || (c >= '0' && c <= '9'))
                {
                    return ParseNumber();
                }
                throw Error("Invalid value.");
            }

            private void ExpectLiteral(string literal)
            {
                if (string.CompareOrdinal(s, pos, literal, 0, literal.Length) != 0)
                {
                    throw Error("Invalid value.");
                }
                pos += literal.Length;
            }

            private Dictionary<string, object> ParseObject()
            {
                var result = new Dictionary<string, object>(StringComparer.Ordinal);
                pos++;
                SkipWhitespace();
                if (pos < s.Length && s[pos] == '}')
                {
                    pos++;
                    return result;
                }
                while (true)
                {
                    if (pos >= s.Length || s[pos] != '"')
                    {
                        throw Error("Missing a name for object member.");
                    }
                    string name = ParseString();
                    SkipWhitespace();
                    if (pos >= s.Length || s[pos] != ':')
                    {
                        throw Error("Missing a colon after a name of object member.");
                    }
                    pos++;
                    SkipWhitespace();
                    result[name] = ParseValue();
                    SkipWhitespace();
                    if (pos < s.Length && s[pos] == ',')
                    {
                        pos++;
                        SkipWhitespace();
                        continue;
                    }
                    if (pos < s.Length && s[pos] == '}')
                    {
                        pos++;
                        return result;
                    }
                    throw Error("Missing a comma or '}' after an object member.");
                }
            }

            private List<object> ParseArray()
            {
                var result = new List<object>();
                pos++;
                SkipWhitespace();
                if (pos < s.Length && s[pos] == ']')
                {
                    pos++;
                    return result;
                }
                while (true)
                {
                    result.Add(ParseValue());
                    SkipWhitespace();
                    if (pos < s.Length && s[pos] == ',')
                    {
                        pos++;
                        SkipWhitespace();
                        continue;
                    }
                    if (pos < s.Length && s[pos] == ']')
                    {
                        pos++;
                        return result;
                    }
                    throw Error("Missing a comma or ']' after an array element.");
                }
            }

            private string ParseString()
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (pos >= s.Length)
                    {
                        throw Error("Missing a closing quotation mark in string.");
                    }
                    char c = s[pos++];
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c < 0x20)
                    {
                        throw Error("Invalid encoding in string.");
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (pos >= s.Length)
                    {
                        throw Error("Missing a closing quotation mark in string.");
                    }
                    char e = s[pos++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (pos + 4 > s.Length || !int.TryParse(s.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
                            {
                                throw Error("Incorrect hex digit after \\u escape in string.");
                            }
                            sb.Append((char)code);
                            pos += 4;
                            break;
                        default:
                            throw Error("Invalid escape character in string.");
                    }
                }
            }

            private JsonNumber ParseNumber()
            {
                int start = pos;
                if (s[pos] == '-')
                {
                    pos++;
                    if (pos < s.Length && s[pos] == 'I')
                    {
                        ExpectLiteral("Infinity");
                        return new JsonNumber("-Infinity");
                    }
                }
                if (pos >= s.Length || !IsDigit(s[pos]))
                {
                    throw Error("Invalid value.");
                }
                if (s[pos] == '0')
                {
                    pos++;
                }
                else
                {
                    while (pos < s.Length && IsDigit(s[pos]))
                    {
                        pos++;
                    }
                }
                if (pos < s.Length && s[pos] == '.')
                {
                    pos++;
                    if (pos >= s.Length || !IsDigit(s[pos]))
                    {
                        throw Error("Missing fraction part in number.");
                    }
                    while (pos < s.Length && IsDigit(s[pos]))
                    {
                        pos++;
                    }
                }
                if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
                {
                    pos++;
                    if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
                    {
                        pos++;
                    }
                    if (pos >= s.Length || !IsDigit(s[pos]))
                    {
                        throw Error("Missing exponent in number.");
                    }
                    while (pos < s.Length && IsDigit(s[pos]))
                    {
                        pos++;
                    }
                }
                return new JsonNumber(s.Substring(start, pos - start));
            }

            private static bool IsDigit(char c)
            {
                return c >= '0' && c <= '9';
            }
        }
    }
}

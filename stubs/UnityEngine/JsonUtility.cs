// Stand-in of the engine's JsonUtility (the engine is not available here): the engine's
// serialization rules (the fields Instantiate copies; Object references left out), objects only at
// the top, missing fields keep their defaults, ISerializationCallbackReceiver called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var json = new StringBuilder();
            WriteObject(json, obj);
            return json.ToString();
        }

        /// <summary>
        /// Text that is not a JSON object throws an ArgumentException; empty text gives the default.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                // Any T is built through Activator here, while Unity's FromJson throws an
                // ArgumentException for MonoBehaviour and ScriptableObject types and asks for
                // FromJsonOverwrite instead.
                return (T)Read(document.RootElement, typeof(T));
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Fields whose type derives from UnityEngine.Object are dropped on both writing and
            // reading here, whereas Unity's ToJson writes such a reference as an object holding an
            // instanceID.
            return SerializedCopy.SerializedFields(type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType));
        }

        static void WriteObject(StringBuilder json, object obj)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            json.Append('{');
            bool first = true;
            foreach (var field in Fields(obj.GetType()))
            {
                json.Append(first ? "\"" : ",\"").Append(field.Name).Append("\":");
                WriteValue(json, field.GetValue(obj), field.FieldType);
                first = false;
            }
            json.Append('}');
        }

        static void WriteValue(StringBuilder json, object value, Type type)
        {
            if (type == typeof(string))
            {
                json.Append(JsonSerializer.Serialize((string)value ?? ""));
            }
            else if (type == typeof(bool))
            {
                json.Append((bool)value ? "true" : "false");
            }
            else if (type.IsEnum || type.IsPrimitive)
            {
                json.Append(Convert.ToString(type.IsEnum ? Convert.ChangeType(value, Enum.GetUnderlyingType(type)) : value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                json.Append('[');
                int i = 0;
                foreach (var item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    json.Append(i++ == 0 ? "" : ",");
                    WriteValue(json, item, element);
                }
                json.Append(']');
            }
            else
            {
                WriteObject(json, value ?? Activator.CreateInstance(type, true));
            }
        }

        static object Read(JsonElement element, Type type)
        {
            if (type == typeof(string))
            {
                return element.ValueKind == JsonValueKind.String ? element.GetString() : null;
            }
            if (type == typeof(bool))
            {
                return element.ValueKind == JsonValueKind.True;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (long)element.GetDouble());
            }
            if (type.IsPrimitive)
            {
                double number = element.GetDouble();
                return Convert.ChangeType(type == typeof(float) || type == typeof(double) ? number : Math.Truncate(number), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = element.EnumerateArray().Select(e => Read(e, itemType)).ToArray();
                var list = type.IsArray ? Array.CreateInstance(itemType, items.Length) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Length; i++)
                {
                    if (type.IsArray)
                    {
                        list[i] = items[i];
                    }
                    else
                    {
                        list.Add(items[i]);
                    }
                }
                return list;
            }
            object instance = Activator.CreateInstance(type, true);
            foreach (var field in Fields(type))
            {
                if (element.TryGetProperty(field.Name, out var value) && value.ValueKind != JsonValueKind.Null)
                {
                    field.SetValue(instance, Read(value, field.FieldType));
                }
            }
            (instance as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return instance;
        }
    }
}

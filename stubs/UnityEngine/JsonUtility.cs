// Stand-in for Unity's UnityEngine.JsonUtility: public and [SerializeField] instance fields only (no properties), via System.Text.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerOptions options = CreateOptions(false);
        static JsonSerializerOptions prettyOptions = CreateOptions(true);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default(T);
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? prettyOptions : options);
        }

        static JsonSerializerOptions CreateOptions(bool pretty)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UnityFieldsOnly);
            JsonSerializerOptions o = new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = pretty,
                IndentSize = 4,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };
            o.Converters.Add(new ObjectReferenceConverterFactory());
            return o;
        }

        // Unity's rules: instance fields that are public or [SerializeField], not readonly/const/[NonSerialized];
        // no properties; base-class fields first. Types Unity cannot serialize (delegates, interfaces, dictionaries) are left out.
        static void UnityFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();

            List<Type> chain = new List<Type>();
            for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);

            HashSet<string> names = new HashSet<string>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), true))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        continue;
                    if (!Serializable(f.FieldType) || !names.Add(f.Name))
                        continue;
                    FieldInfo field = f;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = obj => field.GetValue(obj);
                    p.Set = (obj, value) => field.SetValue(obj, value);
                    info.Properties.Add(p);
                }
            }

            if (info.CreateObject == null && !info.Type.IsValueType && !info.Type.IsAbstract)
            {
                Type type = info.Type;
                info.CreateObject = () => Activator.CreateInstance(type, true);
            }
        }

        static bool Serializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
                return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return false;
            return true;
        }

        // Unity writes a reference to an engine object as {"instanceID":N} and does not rebuild it from text.
        class ObjectReferenceConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type typeToConvert)
            {
                return typeof(Object).IsAssignableFrom(typeToConvert);
            }

            public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            {
                return (JsonConverter)Activator.CreateInstance(typeof(ObjectReferenceConverter<>).MakeGenericType(typeToConvert));
            }
        }

        class ObjectReferenceConverter<T> : JsonConverter<T> where T : Object
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                reader.Skip();
                return null;
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", ReferenceEquals(value, null) ? 0 : value.GetInstanceID());
                writer.WriteEndObject();
            }
        }
    }
}

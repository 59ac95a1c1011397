// Stand-in for UnityEngine.JsonUtility (Unity engine, not available here): System.Text.Json over the fields that Unity
// serialises (public and [SerializeField], no properties); missing keys keep the field's default.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseSerializedFields } },
        };

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), s_options);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            // Malformed text throws System.Text.Json's JsonException here, whereas Unity's
            // FromJson throws an ArgumentException for a JSON parse error.
            return JsonSerializer.Deserialize<T>(json, s_options);
        }

        private static void UseSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            Type type = info.Type;
            info.Properties.Clear();
            if (!type.IsValueType && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                info.CreateObject = () => Activator.CreateInstance(type, true);
            }
            foreach (FieldInfo f in Cloner.SerializedFields(type))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                FieldInfo field = f;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }
    }
}

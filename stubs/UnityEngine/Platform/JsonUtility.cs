// Stand-in for UnityEngine.JsonUtility (Unity engine) over Newtonsoft.Json: the fields Unity serializes (public, or
// [SerializeField], not [NonSerialized], of a type Unity can serialize), no properties, no dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || type.IsArray || obj is System.Collections.IList) return "{}";
            // A null field of a serializable class type is written as null here. Unity writes an
            // object of default values in its place.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // Unity's rules for what is serialized.
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (!objectType.IsValueType)
                {
                    contract.DefaultCreator = ctor != null ? () => ctor.Invoke(null) : (Func<object>)(() => RuntimeHelpers.GetUninitializedObject(objectType));
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Unity serializes its own serializable classes field by field, whatever interfaces they have.
                if (IsSerializableClass(objectType) && !objectType.IsArray && !IsList(objectType)) return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Base classes first, each in declaration order; the engine's own classes add nothing.
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly) break;
                    chain.Insert(0, t);
                }
                var fields = new List<MemberInfo>();
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!CanSerialize(f.FieldType)) continue;
                        fields.Add(f);
                    }
                }
                return fields;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                foreach (var member in GetSerializableMembers(type))
                {
                    var property = CreateProperty(member, memberSerialization);
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    properties.Add(property);
                }
                return properties;
            }

            static bool IsList(Type t)
            {
                return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            }

            static bool IsSerializableClass(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return false;
                if (t.IsArray || IsList(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
                return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
            }

            static bool CanSerialize(Type t)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && CanSerializeElement(t.GetElementType());
                if (IsList(t)) return CanSerializeElement(t.GetGenericArguments()[0]);
                return CanSerializeElement(t);
            }

            // Object references are written by instance id in Unity; here they are left out.
            static bool CanSerializeElement(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t)) return false;
                return IsSerializableClass(t);
            }
        }
    }
}

// Stand-in for the Unity engine: JsonUtility, with Unity's serializer rules (public and [SerializeField] fields of serializable types, no properties, no dictionaries, enums as numbers), written with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, settings);
		public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

		sealed class FieldResolver : DefaultContractResolver
		{
			// Every other type is an object of fields, made as the engine makes it: by its parameterless constructor, else blank.
			protected override JsonContract CreateContract(Type t)
			{
				if (t.IsArray || t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return base.CreateContract(t);
				JsonObjectContract c = CreateObjectContract(t);
				if (!t.IsAbstract)
				{
					c.DefaultCreator = () => Prefabs.New(t);
					c.DefaultCreatorNonPublic = false;
				}
				return c;
			}

			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
				foreach (Type t in chain)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Prefabs.Serialized(f) && Prefabs.Serializable(f.FieldType, false)) members.Add(f);
				// The engine's own structs with properties (Rect, Vector2Int) are written by their settable properties.
				if (type.IsValueType && type.Assembly == typeof(Object).Assembly && members.Count == 0)
					foreach (PropertyInfo p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
						if (p.CanWrite && p.GetIndexParameters().Length == 0) members.Add(p);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				p.ValueProvider = new Defaults(p.ValueProvider, p.PropertyType);
				return p;
			}
		}

		// Unity writes no nulls: a null string is "", a null array or list is empty, a null object has its defaults.
		sealed class Defaults : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;
			public Defaults(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
			public void SetValue(object target, object value) => inner.SetValue(target, value);
			public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Prefabs.New(type));
		}
	}
}

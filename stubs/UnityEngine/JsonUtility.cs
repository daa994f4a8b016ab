// Stand-in for UnityEngine.JsonUtility, through Newtonsoft.Json: public and [SerializeField] fields of
// [Serializable] classes (and of engine objects), nothing else.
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
		private class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var members = new List<MemberInfo>();
				if (!type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)) return members;
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))));
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var contract = base.CreateObjectContract(objectType);
				if (objectType.GetConstructor(Type.EmptyTypes) == null)
				{
					// Read without calling a constructor, as the engine does.
					contract.OverrideCreator = null;
					contract.CreatorParameters.Clear();
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				}
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
				{
					contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return contract;
			}
		}

		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

		public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
	}
}

// Stand-in for JsonFx.NET (JsonFx.Json), the JSON reader and writer: hands on to Newtonsoft.Json.
// As JsonFx does, the reader fills properties whose setters are private, and members marked
// [JsonIgnore] are neither written nor read.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Settings);
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonFxSettings.Settings);
		}
	}

	internal static class JsonFxSettings
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};

		private sealed class JsonFxContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
				{
					property.Ignored = true;
				}
				var info = member as PropertyInfo;
				if (info != null && !property.Writable && info.GetSetMethod(true) != null)
				{
					property.Writable = true;
				}
				return property;
			}
		}
	}
}

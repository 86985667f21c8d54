// Stand-in for JsonFx's attributes (namespace JsonFx): [JsonName] renames a member in JSON, [JsonIgnore]
// leaves it out. JsonReader and JsonWriter (JsonReader.cs) honour both.
using System;
using System.Reflection;

namespace JsonFx
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public JsonNameAttribute()
		{
		}

		public JsonNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		/// <summary>The JSON name given by [JsonName] on a member (or an enum value), or null.</summary>
		public static string GetJsonName(object value)
		{
			var attribute = Find<JsonNameAttribute>(value);
			return attribute == null ? null : attribute.Name;
		}

		internal static T Find<T>(object value) where T : Attribute
		{
			var member = value as MemberInfo;
			if (member == null && value is Enum)
			{
				member = value.GetType().GetField(value.ToString());
			}
			return member == null ? null : member.GetCustomAttribute<T>(true);
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class JsonIgnoreAttribute : Attribute
	{
		/// <summary>True when the member (or enum value) carries [JsonIgnore].</summary>
		public static bool IsJsonIgnore(object value)
		{
			return JsonNameAttribute.Find<JsonIgnoreAttribute>(value) != null;
		}
	}
}

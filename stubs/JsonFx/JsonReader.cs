// Stand-in for JsonFx's JsonReader, JsonWriter and JsonWriterSettings (namespace JsonFx). Parsing and
// writing hand on to Newtonsoft.Json, with JsonFx's rules: public fields and properties, names from
// [JsonName], [JsonIgnore] skipped, unknown keys ignored, enums written by name and read by name or
// number, DateTime read from the server's strings. A value asked for as object (or Hashtable) comes back
// as plain data: objects as Dictionary<string, object>, arrays as object[], whole numbers as int (long
// when too big), others as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}

		public static object Deserialize(string value, Type type)
		{
			using (var reader = new JsonTextReader(new StringReader(value)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				return JsonFxContract.Serializer(false).Deserialize(reader, type ?? typeof(object));
			}
		}
	}

	public class JsonWriterSettings
	{
		/// <summary>Writes indented JSON, for reading by a person.</summary>
		public bool DebugMode { get; set; }
	}

	public class JsonWriter
	{
		readonly StringBuilder output;
		readonly JsonWriterSettings settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			this.output = output;
			this.settings = settings ?? new JsonWriterSettings();
		}

		public void Write(object value)
		{
			using (var writer = new StringWriter(output, CultureInfo.InvariantCulture))
			{
				JsonFxContract.Serializer(settings.DebugMode).Serialize(writer, value);
			}
		}

		public static string Serialize(object value)
		{
			var sb = new StringBuilder();
			new JsonWriter(sb, null).Write(value);
			return sb.ToString();
		}
	}

	/// <summary>The Newtonsoft settings that give JsonFx's rules.</summary>
	class JsonFxContract : DefaultContractResolver
	{
		static readonly JsonFxContract resolver = new JsonFxContract();

		internal static Newtonsoft.Json.JsonSerializer Serializer(bool indented)
		{
			var serializer = Newtonsoft.Json.JsonSerializer.Create(new JsonSerializerSettings {
				ContractResolver = resolver,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				DateParseHandling = DateParseHandling.None,
				DateFormatString = "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
				Culture = CultureInfo.InvariantCulture,
				Formatting = indented ? Formatting.Indented : Formatting.None,
			});
			serializer.Converters.Add(new StringEnumConverter());
			serializer.Converters.Add(new PlainValueConverter());
			return serializer;
		}

		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			// A name met twice (a member hidden by a derived one, or a [JsonName] equal to another
			// member's name) keeps the first that is not ignored.
			var properties = new List<JsonProperty>();
			foreach (var member in GetSerializableMembers(type))
			{
				var property = CreateProperty(member, memberSerialization);
				int index = properties.FindIndex(p => p.PropertyName == property.PropertyName);
				if (index < 0)
				{
					properties.Add(property);
				}
				else if (properties[index].Ignored && !property.Ignored)
				{
					properties[index] = property;
				}
			}
			return properties;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			property.PropertyName = JsonNameAttribute.GetJsonName(member) ?? member.Name;
			// The engine's math types (Vector3, Color ...) are their fields; normalized and the like are not data.
			property.Ignored = JsonIgnoreAttribute.IsJsonIgnore(member) || member is PropertyInfo && member.DeclaringType.IsValueType && member.DeclaringType.Namespace == "UnityEngine";
			if (!property.Writable)
			{
				// A get-only property is neither written nor read (as JsonFx writes only what it can read back); a
				// read-only field is written out but never read into.
				property.Ignored |= member is PropertyInfo;
				property.ShouldDeserialize = target => false;
			}
			if (property.PropertyType != null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
			{
				// A null (or empty string) for a number, flag, enum or date leaves the member as it was.
				property.NullValueHandling = NullValueHandling.Ignore;
			}
			return property;
		}
	}

	/// <summary>Reads values asked for as object, Hashtable or ArrayList as plain data.</summary>
	class PlainValueConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object) || objectType == typeof(Hashtable) || objectType == typeof(ArrayList);
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			var value = Plain(JToken.ReadFrom(reader));
			if (objectType == typeof(Hashtable))
			{
				return value == null ? null : new Hashtable((IDictionary)value);
			}
			if (objectType == typeof(ArrayList))
			{
				return value == null ? null : new ArrayList((ICollection)value);
			}
			return value;
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dictionary[property.Name] = Plain(property.Value);
					}
					return dictionary;
				case JTokenType.Array:
					return token.Select(Plain).ToArray();
				case JTokenType.Integer:
					var number = ((JValue)token).Value;
					if (number is long && (long)number >= int.MinValue && (long)number <= int.MaxValue)
					{
						return (int)(long)number;
					}
					return number;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}

/*
 * Stand-in for JsonFx.Json.JsonWriter (JsonFx is not served by NuGet). Newtonsoft.Json writes the
 * text; a contract resolver keeps the JsonFx rules the code relies on: the members of JsonMembers
 * (so get-only properties and JsonIgnore members are not written) under their JsonName, a member
 * with a DefaultValue attribute left out while it holds that value (members without one are
 * written even when null), enums as the JsonName or name of their member, and whole numbers held
 * in a double written without a fraction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new JsonFxContractResolver(),
            Converters = { new EnumNameConverter(), new DoubleConverter() },
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Error
        };

        private readonly StringBuilder output;

        /// <summary>
        /// A writer that appends the JSON text of each written value to <paramref name="output"/>.
        /// </summary>
        public JsonWriter(StringBuilder output)
        {
            this.output = output;
        }

        /// <summary>
        /// Appends the JSON text of a value.
        /// </summary>
        public void Write(object value)
        {
            output.Append(Serialize(value));
        }

        /// <summary>
        /// Returns the JSON text of a value.
        /// </summary>
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None, settings);
        }

        private sealed class JsonFxContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                foreach (MemberInfo member in JsonMembers.Get(type))
                {
                    JsonProperty property = CreateProperty(member, memberSerialization);
                    property.PropertyName = JsonMembers.NameOf(member);
                    property.Ignored = false;
                    property.Readable = true;
                    property.Writable = true;
                    DefaultValueAttribute defaultValue = JsonMembers.DefaultOf(member);
                    if (defaultValue != null)
                    {
                        IValueProvider provider = property.ValueProvider;
                        object value = defaultValue.Value;
                        property.ShouldSerialize = instance => !JsonMembers.EqualsDefault(provider.GetValue(instance), value);
                    }
                    properties.Add(property);
                }
                return properties;
            }
        }

        private sealed class EnumNameConverter : JsonConverter
        {
            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(JsonMembers.EnumName((Enum)value));
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        private sealed class DoubleConverter : JsonConverter
        {
            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(double) || objectType == typeof(double?);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                double number = (double)value;
                if (Math.Floor(number) == number && Math.Abs(number) < 1e15)
                    writer.WriteRawValue(((long)number).ToString(CultureInfo.InvariantCulture));
                else
                    writer.WriteValue(number);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}

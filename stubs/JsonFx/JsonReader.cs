/*
 * Stand-in for JsonFx.Json.JsonReader (JsonFx is not served by NuGet). Newtonsoft.Json parses the
 * text; the values are then put into the target type by the JsonFx rules the code relies on:
 * members by JsonName or name (see JsonMembers), unknown keys skipped, enums from their JsonName,
 * name or number, numbers and booleans into string members as their JSON text. Where the target
 * is untyped (object), an object becomes Dictionary<string, object>, an array whose items all
 * have one type becomes an array of that type (string[], Dictionary<string, object>[]...) and
 * else object[], an integer becomes int when it fits, else long, else decimal, and a fraction a
 * double.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        /// <summary>
        /// Reads JSON text into an instance of <typeparamref name="T"/>.
        /// </summary>
        public static T Deserialize<T>(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return default(T);

            JToken token;
            using (var reader = new JsonTextReader(new StringReader(value)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                token = JToken.ReadFrom(reader);
            }
            object result = ConvertTo(token, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        private static object ConvertTo(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return null;
            if (type == typeof(object) || type == typeof(Array))
                return Untyped(token);

            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            switch (token.Type)
            {
                case JTokenType.Object:
                    if (underlying == typeof(string))
                        return token.ToString(Formatting.None);
                    return ToObject((JObject)token, underlying);
                case JTokenType.Array:
                    if (underlying == typeof(string))
                        return token.ToString(Formatting.None);
                    return ToList((JArray)token, underlying);
                default:
                    return ToScalar((JValue)token, underlying);
            }
        }

        private static object ToObject(JObject json, Type type)
        {
            Type valueType = DictionaryValueType(type);
            if (valueType != null)
            {
                IDictionary dictionary = type.IsInterface
                    ? (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType))
                    : (IDictionary)Activator.CreateInstance(type);
                foreach (JProperty property in json.Properties())
                    dictionary[property.Name] = ConvertTo(property.Value, valueType);
                return dictionary;
            }

            object instance = Activator.CreateInstance(type, true);
            Dictionary<string, System.Reflection.MemberInfo> members = JsonMembers.ByName(type);
            foreach (JProperty property in json.Properties())
            {
                System.Reflection.MemberInfo member;
                if (!members.TryGetValue(property.Name, out member))
                    continue;
                Type memberType = JsonMembers.TypeOf(member);
                object value = ConvertTo(property.Value, memberType);
                if (value == null && memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null)
                    continue;
                JsonMembers.SetValue(member, instance, value);
            }
            return instance;
        }

        private static Type DictionaryValueType(Type type)
        {
            if (type == typeof(Hashtable) || type == typeof(IDictionary))
                return typeof(object);
            foreach (Type candidate in new[] { type }.Concat(type.GetInterfaces()))
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IDictionary<,>) && candidate.GetGenericArguments()[0] == typeof(string))
                    return candidate.GetGenericArguments()[1];
            }
            return null;
        }

        private static object ToList(JArray json, Type type)
        {
            Type itemType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object));
            Array items = Array.CreateInstance(itemType, json.Count);
            for (int i = 0; i < json.Count; i++)
                items.SetValue(ConvertTo(json[i], itemType), i);
            if (type.IsAssignableFrom(items.GetType()))
                return items;

            IList list = (IList)Activator.CreateInstance(type);
            foreach (object item in items)
                list.Add(item);
            return list;
        }

        private static object ToScalar(JValue json, Type type)
        {
            object raw = json.Value;
            if (type == typeof(string))
            {
                if (json.Type == JTokenType.String)
                    return raw;
                return json.ToString(Formatting.None).Trim('"');
            }
            if (type.IsEnum)
            {
                if (json.Type == JTokenType.String)
                    return JsonMembers.ParseEnum(type, (string)raw);
                return Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            }
            if (raw is BigInteger)
                raw = (decimal)(BigInteger)raw;
            if (type.IsInstanceOfType(raw))
                return raw;
            return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        private static object Untyped(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dictionary[property.Name] = Untyped(property.Value);
                    return dictionary;
                case JTokenType.Array:
                    var array = (JArray)token;
                    var items = new object[array.Count];
                    Type common = null;
                    bool uniform = array.Count > 0;
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = Untyped(array[i]);
                        Type itemType = items[i] == null ? null : items[i].GetType();
                        if (itemType == null || (common != null && common != itemType))
                            uniform = false;
                        common = common ?? itemType;
                    }
                    if (!uniform)
                        return items;
                    Array typed = Array.CreateInstance(common, items.Length);
                    Array.Copy(items, typed, items.Length);
                    return typed;
                case JTokenType.Integer:
                    object raw = ((JValue)token).Value;
                    if (raw is BigInteger)
                        return (decimal)(BigInteger)raw;
                    long number = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                    if (number >= Int32.MinValue && number <= Int32.MaxValue)
                        return (int)number;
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

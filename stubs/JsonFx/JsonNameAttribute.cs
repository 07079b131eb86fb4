/*
 * Stand-in for JsonFx.Json.JsonNameAttribute (JsonFx is not served by NuGet): the JSON name of a
 * property, field or enum member, used by JsonReader and JsonWriter instead of the member's name.
 */
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public JsonNameAttribute(string jsonName)
        {
            Name = jsonName;
        }

        /// <summary>
        /// The name the member has in JSON text.
        /// </summary>
        public string Name { get; private set; }
    }
}

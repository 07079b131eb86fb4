/*
 * Stand-in for JsonFx.Json.JsonIgnoreAttribute (JsonFx is not served by NuGet): a property or
 * field that JsonReader never fills and JsonWriter never writes.
 */
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute
    {
    }
}

/*
 * Part of the stand-in for the JsonFx.Json library: the member rules shared by JsonReader and
 * JsonWriter. A type's JSON members are its public instance properties with a public getter and
 * setter and its public instance fields that are not read-only, named by JsonName or else by
 * their own name; JsonIgnore leaves a member out, and a member hidden by one of the same name in
 * a derived class gives way to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace JsonFx.Json
{
    internal static class JsonMembers
    {
        private static readonly Dictionary<Type, List<MemberInfo>> cache = new Dictionary<Type, List<MemberInfo>>();

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> byNameCache = new Dictionary<Type, Dictionary<string, MemberInfo>>();

        /// <summary>
        /// Returns the JSON members of a type, the most derived declaration first.
        /// </summary>
        public static List<MemberInfo> Get(Type type)
        {
            lock (cache)
            {
                List<MemberInfo> members;
                if (cache.TryGetValue(type, out members))
                    return members;

                members = new List<MemberInfo>();
                var csharpNames = new HashSet<string>();
                var jsonNames = new HashSet<string>();
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (PropertyInfo property in t.GetProperties(flags))
                    {
                        if (property.GetIndexParameters().Length > 0 || !csharpNames.Add(property.Name))
                            continue;
                        if (property.GetGetMethod() == null || property.GetSetMethod() == null)
                            continue;
                        Add(members, jsonNames, property);
                    }
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (field.IsLiteral || field.IsInitOnly || !csharpNames.Add(field.Name))
                            continue;
                        Add(members, jsonNames, field);
                    }
                }
                cache[type] = members;
                return members;
            }
        }

        /// <summary>
        /// Returns the JSON members of a type by their JSON name.
        /// </summary>
        public static Dictionary<string, MemberInfo> ByName(Type type)
        {
            lock (byNameCache)
            {
                Dictionary<string, MemberInfo> byName;
                if (!byNameCache.TryGetValue(type, out byName))
                {
                    byName = new Dictionary<string, MemberInfo>();
                    foreach (MemberInfo member in Get(type))
                        byName[NameOf(member)] = member;
                    byNameCache[type] = byName;
                }
                return byName;
            }
        }

        private static void Add(List<MemberInfo> members, HashSet<string> jsonNames, MemberInfo member)
        {
            if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
                return;
            if (jsonNames.Add(NameOf(member)))
                members.Add(member);
        }

        public static string NameOf(MemberInfo member)
        {
            var attribute = (JsonNameAttribute)Attribute.GetCustomAttribute(member, typeof(JsonNameAttribute), true);
            return attribute != null && !String.IsNullOrEmpty(attribute.Name) ? attribute.Name : member.Name;
        }

        public static Type TypeOf(MemberInfo member)
        {
            var property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        public static void SetValue(MemberInfo member, object target, object value)
        {
            var property = member as PropertyInfo;
            if (property != null)
                property.SetValue(target, value, null);
            else
                ((FieldInfo)member).SetValue(target, value);
        }

        /// <summary>
        /// The DefaultValue attribute of a member, or null when it has none.
        /// </summary>
        public static DefaultValueAttribute DefaultOf(MemberInfo member)
        {
            return (DefaultValueAttribute)Attribute.GetCustomAttribute(member, typeof(DefaultValueAttribute), true);
        }

        /// <summary>
        /// True when a value equals the value given by a DefaultValue attribute; numbers of
        /// different types are compared by value (DefaultValue(int.MinValue) on a long).
        /// </summary>
        public static bool EqualsDefault(object value, object defaultValue)
        {
            if (Equals(value, defaultValue))
                return true;
            if (value == null || defaultValue == null || value is string || defaultValue is string)
                return false;
            if (IsNumber(value) && IsNumber(defaultValue))
            {
                try
                {
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture) == Convert.ToDecimal(defaultValue, CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture) == Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture);
                }
            }
            return false;
        }

        private static bool IsNumber(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !value.GetType().IsEnum;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The JSON text of an enum value: the JsonName of its member, else its name.
        /// </summary>
        public static string EnumName(Enum value)
        {
            string name = Enum.GetName(value.GetType(), value);
            if (name == null)
                return value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            return NameOf(field);
        }

        /// <summary>
        /// The enum value written as the given JSON text (JsonName or member name).
        /// </summary>
        public static object ParseEnum(Type enumType, string text)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (NameOf(field) == text || field.Name == text)
                    return field.GetValue(null);
            }
            return Enum.Parse(enumType, text, true);
        }
    }
}

/*
 * The base of every server object (contacts, mails, folders, documents...): the members common to
 * all of them, each carrying its JSON name and server column id, and the mapping of a row of
 * values, as list requests return them for a comma separated column list, onto a new object.
 * FromCSV puts the i-th value into the property whose OXColumnID is the i-th id, converting it
 * by the same rules the JSON reader uses; ids no property carries are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using JsonFx.Json;

namespace ZenneNor.Public
{
	/// <summary>
	/// Base class of the server's objects.
	/// </summary>
	/// <typeparam name="T">The derived type.</typeparam>
	public abstract class OXCommonObject<T> : ChangeTracker<T> where T : class, new()
	{
		#region Private fields

		[JsonIgnore]
		private string id;

		[JsonIgnore]
		private string folderId;

		[JsonIgnore]
		private string modifiedBy;

		[JsonIgnore]
		private double jsonLastModified = double.MinValue;

		#endregion

		#region Public properties

		/// <summary>
		/// The object's id.
		/// </summary>
		[JsonName("id")]
		[DefaultValue(null)]
		[OXColumnID(1)]
		public string Id
		{
			get { return id; }
			set { Set(ref id, value, nameof(Id)); }
		}

		/// <summary>
		/// The id of the user who last changed the object.
		/// </summary>
		[JsonName("modified_by")]
		[DefaultValue(null)]
		[OXColumnID(3)]
		public string ModifiedBy
		{
			get { return modifiedBy; }
			set { Set(ref modifiedBy, value, nameof(ModifiedBy)); }
		}

		/// <summary>
		/// The time of the last change, as JSON date value.
		/// </summary>
		[JsonName("last_modified")]
		[DefaultValue(double.MinValue)]
		[OXColumnID(5)]
		public double JsonLastModified
		{
			get { return jsonLastModified; }
			set { Set(ref jsonLastModified, value, nameof(JsonLastModified)); }
		}

		/// <summary>
		/// The time of the last change. <see cref="DateTime.MinValue"/> when the server sent none.
		/// </summary>
		[JsonIgnore]
		public DateTime LastModified
		{
			get { return double.MinValue == JsonLastModified ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonLastModified); }
			set { JsonLastModified = DateTime.MinValue == value ? double.MinValue : Tools.DateTimeToJsonDate(value); }
		}

		/// <summary>
		/// The id of the folder holding the object.
		/// </summary>
		[JsonName("folder_id")]
		[DefaultValue(null)]
		[OXColumnID(20)]
		public string FolderId
		{
			get { return folderId; }
			set { Set(ref folderId, value, nameof(FolderId)); }
		}

		/// <summary>
		/// All column ids of <typeparamref name="T"/>, comma separated.
		/// </summary>
		public static string AllColumnIDs
		{
			get { return string.Join(",", ColumnProperties().Keys.OrderBy(columnId => columnId)); }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Creates an object from one row of a column list answer.
		/// </summary>
		/// <param name="columns">The comma separated column ids the row was requested with.</param>
		/// <param name="row">The row's values, in the order of <paramref name="columns"/>.</param>
		public static T FromCSV(string columns, object[] row)
		{
			T result = new T();
			Dictionary<int, PropertyInfo> properties = ColumnProperties();
			string[] columnIds = columns.Split(',');
			for (int i = 0; i < columnIds.Length && i < row.Length; i++)
			{
				PropertyInfo property;
				if (!int.TryParse(columnIds[i].Trim(), out int columnId) || !properties.TryGetValue(columnId, out property))
					continue;

				object value = ToPropertyType(row[i], property.PropertyType);
				if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
					continue;
				property.SetValue(result, value, null);
			}
			return result;
		}

		#endregion

		#region Private helpers

		/// <summary>
		/// The writable properties of <typeparamref name="T"/> by column id; a property of a derived
		/// class wins over one it hides.
		/// </summary>
		private static Dictionary<int, PropertyInfo> ColumnProperties()
		{
			var properties = new Dictionary<int, PropertyInfo>();
			for (Type type = typeof(T); type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					var column = (OXColumnIDAttribute)Attribute.GetCustomAttribute(property, typeof(OXColumnIDAttribute), true);
					if (column != null && property.CanWrite && !properties.ContainsKey(column.ID))
						properties.Add(column.ID, property);
				}
			}
			return properties;
		}

		/// <summary>
		/// Converts a row value (as the JSON reader gives it for untyped data) to a property's type,
		/// by the JSON reader's own rules.
		/// </summary>
		private static object ToPropertyType(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;

			MethodInfo deserialize = typeof(JsonReader).GetMethod("Deserialize").MakeGenericMethod(type);
			return deserialize.Invoke(null, new object[] { JsonWriter.Serialize(value) });
		}

		#endregion
	}
}

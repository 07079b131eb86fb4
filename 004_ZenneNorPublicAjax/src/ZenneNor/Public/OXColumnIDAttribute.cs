/*
 * Marks a property with the numeric column id the server uses for it in column lists (the
 * "columns" URL parameter), so that rows of values can be mapped back onto properties.
 */
using System;

namespace ZenneNor.Public
{
	/// <summary>
	/// The server's column id of a property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class OXColumnIDAttribute : Attribute
	{
		/// <summary>
		/// Marks a property with the server's column id.
		/// </summary>
		/// <param name="id">The column id.</param>
		public OXColumnIDAttribute(int id)
		{
			ID = id;
		}

		/// <summary>
		/// Gets the column id.
		/// </summary>
		public int ID { get; private set; }
	}
}

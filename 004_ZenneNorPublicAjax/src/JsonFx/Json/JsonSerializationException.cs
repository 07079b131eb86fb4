using System;
using System.Runtime.Serialization;



namespace JsonFx.Json
{
	/// <summary>
	/// Exception raised duing serialization for cases that cannot be represented in the output format.
	/// </summary>
	public class JsonSerializationException : InvalidOperationException
	{
		#region Constructors
		/// <summary>
		/// Ctor
		/// </summary>
		public JsonSerializationException()
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="message"></param>
		public JsonSerializationException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public JsonSerializationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public JsonSerializationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion Constructors
	}
}

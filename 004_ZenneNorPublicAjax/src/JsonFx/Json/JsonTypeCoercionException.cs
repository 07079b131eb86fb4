using System;
using System.Runtime.Serialization;



namespace JsonFx.Json
{
	/// <summary>
	/// Exception raised during deserialization when type coercion fails.
	/// </summary>
	public class JsonTypeCoercionException : ArgumentException
	{
		#region Constructors

		/// <summary>
		/// Ctor
		/// </summary>
		public JsonTypeCoercionException()
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="message"></param>
		public JsonTypeCoercionException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public JsonTypeCoercionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public JsonTypeCoercionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion Constructors
	}
}

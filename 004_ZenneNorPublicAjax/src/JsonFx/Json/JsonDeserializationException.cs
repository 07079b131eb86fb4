/*
 * Defines the error raised when JSON input does not match the grammar, and keeps the character
 * offset where reading failed. GetLineAndColumn turns that offset into a 1-based line and column
 * by scanning the given source text backward from it.
 */
using System;
using System.Runtime.Serialization;



namespace JsonFx.Json
{
	/// <summary>
	/// Exception raised duing deserialization for input fails to match the grammar.
	/// </summary>
	public class JsonDeserializationException : JsonSerializationException
	{
		private int index = -1;

		#region Constructors

		/// <summary>
		/// Ctor
		/// </summary>
		public JsonDeserializationException(string message, int index)
			: base(message)
		{
			this.index = index;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		/// <param name="index"></param>
		public JsonDeserializationException(string message, Exception innerException, int index)
			: base(message, innerException)
		{
			this.index = index;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public JsonDeserializationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// The relative position in the input where the exception occured
		/// </summary>
		public int Index
		{
			get { return this.index; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Gets the line and column of where the error occurred
		/// </summary>
		/// <param name="line"></param>
		/// <param name="col"></param>
		public void GetLineAndColumn(string source, out int line, out int col)
		{
			if (source == null)
			{
				throw new ArgumentNullException();
			}

			col = 1;
			line = 1;
			bool crlf = false;
			// Clamping to the source length keeps source[i-1] in range. Scanning backward, col
			// grows by one per character up to and including the nearest preceding newline, while
			// line grows for every newline before the index.
			for (int i = Math.Min(this.index, source.Length); i > 0; i--)
			{
				if (!crlf)
				{
					col++;
				}

				if (source[i-1] == '\n')
				{
					line++;
					crlf = true;
				}
			}
		}

		#endregion Methods
	}
}

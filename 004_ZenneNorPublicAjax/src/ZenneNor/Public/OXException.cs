/*
 * Raised by BaseRequest.GetResponse(Async) when the server answer is missing or carries an error.
 * The message holds the error code and the readable error text, so callers can test for a code
 * (e.g. "SES-0203") in it; the answer itself stays reachable through Response.
 */
using System;
using System.Globalization;
using ZenneNor.Public.Ajax;

namespace ZenneNor.Public
{
	/// <summary>
	/// A failed request to the server.
	/// </summary>
	public class OXException : Exception
	{
		/// <summary>
		/// Creates the exception for a failed answer.
		/// </summary>
		/// <param name="response">The answer, null when none could be read.</param>
		public OXException(BaseResponse response) : base(BuildMessage(response))
		{
			Response = response;
		}

		/// <summary>
		/// The failed answer, null when none could be read.
		/// </summary>
		public BaseResponse Response { get; private set; }

		/// <summary>
		/// Writes the error to the log.
		/// </summary>
		public void LogError()
		{
			Logger.Error(Message);
		}

		private static string BuildMessage(BaseResponse response)
		{
			if (response == null)
				return "No response from the server.";
			if (String.IsNullOrEmpty(response.Error) && String.IsNullOrEmpty(response.Code))
				return String.Format(CultureInfo.InvariantCulture, "The server answered with HTTP status {0} ({1}).", (int)response.Status, response.Status);
			return String.Format(CultureInfo.InvariantCulture, "{0}: {1}", response.Code, response.GetErrorMessage());
		}
	}
}

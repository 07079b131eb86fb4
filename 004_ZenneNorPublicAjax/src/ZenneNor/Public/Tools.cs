/*
 * Helpers shared by the library: the conversion between DateTime and the server's JSON dates
 * (milliseconds since 1970-01-01 UTC; every request asks for timezone=UTC), exception logging, the
 * MIME type of a file for uploads, and forgetting the session and the cookies of the HTTP client.
 */
using System;
using System.Web;
using ZenneNor.Public.Ajax;

namespace ZenneNor.Public
{
	/// <summary>
	/// Helpers shared by the library.
	/// </summary>
	public static class Tools
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Converts a JSON date (milliseconds since 1970-01-01 UTC) to a UTC DateTime.
		/// </summary>
		public static DateTime JsonDateToDateTime(double jsonDate)
		{
			return Epoch.AddMilliseconds(jsonDate);
		}

		/// <summary>
		/// Converts a DateTime to a JSON date (milliseconds since 1970-01-01 UTC); a local time is
		/// converted to UTC first.
		/// </summary>
		public static double DateTimeToJsonDate(DateTime dateTime)
		{
			DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			return Math.Floor((utc - Epoch).TotalMilliseconds);
		}

		/// <summary>
		/// Writes an exception with a message to the log.
		/// </summary>
		public static void LogException(Exception ex, string message)
		{
			Logger.Error(message + ": " + ex);
		}

		/// <summary>
		/// Returns the MIME type of a file by its extension, "application/octet-stream" when unknown.
		/// </summary>
		public static string GetMimeType(string fileName)
		{
			return MimeMapping.GetMimeMapping(fileName);
		}

		/// <summary>
		/// Forgets all cookies the HTTP client has received.
		/// </summary>
		public static void RemoveCookies()
		{
			HttpClient.ClearCookies();
		}

		/// <summary>
		/// Forgets the session of the account in <see cref="Settings"/>.
		/// </summary>
		public static void RemoveAccountSession()
		{
			Settings.SessionId = null;
		}

		/// <summary>
		/// Forgets the session and the cookies a login for an account left behind (e.g. while the
		/// account was being set up), so the next request logs in anew.
		/// </summary>
		/// <param name="accountId">The account's id.</param>
		public static void RemoveTempSessionAndCookies(string accountId)
		{
			Logger.Verbose("Removing the temporary session and cookies of account {0}", accountId);
			RemoveCookies();
			RemoveAccountSession();
		}
	}
}

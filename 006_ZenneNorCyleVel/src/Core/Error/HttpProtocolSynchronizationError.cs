/*
 * Wraps a WebException as a synchronization error for a folder mapping, so that error rules can
 * match it by HTTP status code. The second constructor builds the error data itself from the
 * folder mapping and the given location, using the local time and the exception message.
 */
using System.Net;
using ZenneNor.CyleVel.Core.Error;

namespace ZenneNor.CyleVel.Core.Error
{
	using FileSystem;
	using System;

	public class HttpProtocolSynchronizationError : AbstractSynchronizationError
	{
		#region Public Fields

		public WebException webException;

		#endregion Public Fields

		#region Public Constructors

		public HttpProtocolSynchronizationError(FolderMapping rootFolder, WebException webException, CyleVelSynchronizationErrorData errorData) : base(rootFolder, errorData)
		{
			this.webException = webException;
		}

		public HttpProtocolSynchronizationError(FolderMapping rootFolder, WebException webException, string directory, string filename, string createdBy = "client") : base(rootFolder, new CyleVelSynchronizationErrorData
		{
			CreatedBy = createdBy,
			CreatedOn = DateTime.Now,
			Message = webException.Message,
			Directory = directory,
			FileName = filename,
			AccountId = rootFolder.Account.Id,
			FolderMappingId = rootFolder.Id
		})
		{
			this.webException = webException;
		}

		#endregion Public Constructors

		#region Public Methods

		public override bool MatchValue(object matchValue)
		{
			if (matchValue == null) { return false; }

			// A status code exists only on an HTTP response, so a WebException with no response,
			// or with a non-HTTP one, never matches.
			if (webException.Response is HttpWebResponse response)
			{
				// Both sides are compared as text, so for a NotFound response the code 404 becomes
				// "404", and a matchValue of 404 or "404" both match.
				return matchValue.ToString() == ((int)response.StatusCode).ToString();
			}
			return false;
		}

		#endregion Public Methods
	}
}

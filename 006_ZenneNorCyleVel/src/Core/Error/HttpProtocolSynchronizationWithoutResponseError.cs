/*
 * Wraps a WebException that came without a usable HTTP response, so error rules match it by the
 * WebException status rather than a status code. The constructor builds the error data from the
 * exception message, the folder mapping and the given location.
 */
using System;
using System.Net;

namespace ZenneNor.CyleVel.Core.Error
{
	using FileSystem;

	public class HttpProtocolSynchronizationWithoutResponseError : AbstractSynchronizationError
	{
		#region Public Fields

		public WebException webException;

		#endregion Public Fields

		#region Public Constructors

		public HttpProtocolSynchronizationWithoutResponseError(FolderMapping rootFolder, WebException webException, string directory, string filename, string createdBy = "client") : base(rootFolder, new CyleVelSynchronizationErrorData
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

			// An enum's ToString gives its member name, so "Timeout" matches a timed-out request
			// but the numeric value of that status does not.
			return matchValue.ToString() == webException.Status.ToString();
		}

		#endregion Public Methods
	}
}

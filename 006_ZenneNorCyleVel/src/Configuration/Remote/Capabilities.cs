/*
 * Asks the backend whether a named capability is enabled by sending a CapabilitiesGetRequest
 * through the account's executor; a non-null Data in the response counts as available. Both the
 * blocking and the awaitable variant turn every failure into false. For HTTP errors they also
 * record a synchronization error against the account's first folder mapping, if one exists.
 */
namespace ZenneNor.CyleVel.Configuration.Remote
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Threading.Tasks;
	using Core;
	using Core.Authentication;
	using Core.Error;
	using Core.FileSystem;
	using IoC;

    internal static class Capabilities
	{
		public static bool IsAvailable(Account account, string capability)
		{
			try
			{
				var connectionManager = IocContainer.Get<IConnectionManager>();

				Logger.Info("Checking if capability {0} is available on the backend...", capability);
				var request = new Public.Ajax.Config.CapabilitiesGetRequest(capability);
				// Without an existing executor the check returns false before any request is sent;
				// the async variant has no such check.
				if (!IocContainer.Get<IConnectionManager>().ExecutorExists(account))
				{
					return false;
				}
					
				var response = request.GetResponse(connectionManager.GetExecutor(account, true));
				var result = response.Data;

				if (result is not null)
				{
					Logger.Info("Capability {0} is available on the backend.", capability);
					return true;
				}
				
				Logger.Info("Capability {0} is not available on the backend.", capability);
				return false;
			}
			catch (Public.OXException ex)
			{
				// OX errors are recorded as a long-polling synchronization error on the first
				// folder mapping; with no mappings nothing is recorded.
				var rootFolder = account.FolderMappings?.FirstOrDefault();
				if (rootFolder != null)
				{
					var error = new LongPollingErrorSynchronizationError(rootFolder, ex, "\\", string.Empty, "client");
					IocContainer.Get<IErrorManager>().AddError(error, false, true);
				}
				return false;
			}
			catch (WebException ex)
			{
				// Only WebExceptions that carry an HTTP response are recorded; a failure with no
				// response, such as a timeout, is simply returned as false.
				if (ex.Response is HttpWebResponse && account.FolderMappings?.FirstOrDefault() != null)
				{
					var directoryError = new HttpProtocolSynchronizationError(account.FolderMappings?.FirstOrDefault(), ex, "\\", string.Empty, "client");
					IocContainer.Get<IErrorManager>().AddError(directoryError, true, true);
				}

				return false;
			}
			catch (Exception ex)
			{
				Logger.Error("Error checking if drive is available on backend: " + ex.Message);
				Logger.Verbose(ex.StackTrace);
				return false;
			}
		}

		public static async Task<bool> IsAvailableAsync(Account account, string capability)
		{
			try
			{
				var connectionManager = IocContainer.Get<IConnectionManager>();

				Logger.Info("Checking if capability {0} is available on the backend...", capability);
				var request = new Public.Ajax.Config.CapabilitiesGetRequest(capability);
				// Uses the shared Globals.ct token. A cancellation, or any exception other than a
				// WebException (including an OX error), lands in the general catch and yields
				// false.
				var response = await request.GetResponseAsync(connectionManager.GetExecutor(account, true), Globals.ct);
				var result = response.Data;

				if (result is not null)
				{
					Logger.Info("Capability {0} is available on the backend.", capability);
					return true;
				}

				Logger.Info("Capability {0} is not available on the backend.", capability);
				return false;
			}
			catch (WebException ex)
			{
				if (ex.Response is HttpWebResponse && account.FolderMappings?.FirstOrDefault() != null)
				{
					var directoryError = new HttpProtocolSynchronizationError(account.FolderMappings?.FirstOrDefault(), ex, "\\", string.Empty, "client");
					IocContainer.Get<IErrorManager>().AddError(directoryError, true, true);
				}

				return false;
			}
			catch (Exception ex)
			{
				Logger.Error("Error checking if drive is available on backend: " + ex.Message);
				Logger.Verbose(ex.StackTrace);
				return false;
			}
		}
	}
}

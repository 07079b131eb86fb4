namespace ZenneNor.CyleVel.Core
{
	#region using
	using System;
	#endregion

	#region sync state

	/// <summary>
	/// Defines the different states in which the client can be during the monitoring of the sync process
	/// </summary>
	public enum SyncState
	{
		/// <summary>
		/// Indicates that CyleVel is not available on backend
		/// </summary>
		NotAvailableOnBackend,

		/// <summary>
		/// Indicates that CyleVel is not configured and not started where necessary username and
		/// password have not yet been specified
		/// </summary>
		NotConfigured,

		/// <summary>
		/// Indicates that CyleVel is configured, but not connected to the backend
		/// </summary>
		NotConnected,

		/// <summary>
		/// Indicates that the local data has been synchronized, i.e.
		/// * there are no more dirty items
		/// * the client is not currently progressing or polling
		/// </summary> 
		Synchronized,

		/// <summary>
		/// Indicates that CyleVel currently synchronizes data which means:
		/// * either there is at least one dirty item
		/// * or the client is currently progressing or polling
		/// * or the client is currently monitoring local changes
		/// </summary>
		Synchronizing,

		/// <summary>
		/// Indicates that CyleVel is currently stopped
		/// </summary>
		Stopped,

		/// <summary>
		/// Indicates that CyleVel is currently updating client
		/// </summary>
		UpdatingClient,

		/// <summary>
		/// Indicates that CyleVel is an error where synchronizing is not possible anymore
		/// </summary>
		Error,

		/// <summary>
		/// Indicates that a local synchronized folder cannot be accessed, so the settings cannot be edited
		/// </summary>
		FolderNotAccessible

	}
	#endregion

	#region delegates
	public delegate void StateManagerEventHandler(object sender, StateManagerEventArgs e);
	#endregion

	#region ISyncStateMonitor
	public interface IStateMonitor
	{
		SyncState State { get; }

		string TextForState { get; }

		string ShortTextForState { get; }

		void RefreshState();

		#region events

		event StateManagerEventHandler StateChanged;

		event StateManagerEventHandler SyncError;

		#endregion events
	}
	#endregion

	#region IAPIVersion

	public static class CyleVelAPIVersion
	{
		public const int Version = 7;
	}

	#endregion
}

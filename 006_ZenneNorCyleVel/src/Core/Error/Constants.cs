/*
 * Declares the handler signature for error manager events that carry SyncErrorEventArgs.
 */
namespace ZenneNor.CyleVel.Core.Error
{
	#region delegates
	public delegate void ErrorManagerEventHandler(object sender, SyncErrorEventArgs e);
	#endregion
}

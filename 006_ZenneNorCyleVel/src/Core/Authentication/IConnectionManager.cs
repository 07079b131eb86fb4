/*
 * Contract for the Executor connections tied to accounts. It can look one up (GetExecutor's
 * throwException defaults to true), test for, create or remove one, and list the connected
 * executors or all of them.
 */
namespace ZenneNor.CyleVel.Core.Authentication
{
	#region using

    using FileSystem;
    using Public.Ajax;

    #endregion

    /// <summary>
	/// Holds and manages all OX6 Connections (Executor).
	/// </summary>
	public interface IConnectionManager
	{
        Executor GetExecutor(Account account, bool throwException = true);

        bool ExecutorExists(Account account);

        Executor CreateConnectionForAccount(Account account);

        bool RemoveExecutor(Executor executor);

        Executor[] GetConnectedExecutors();
        Executor[] GetAllExecutors();
	}
}

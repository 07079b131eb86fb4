/*
 * Contract to add an account's folder path to Explorer favorites and to remove it by name.
 */
namespace ZenneNor.CyleVel.Configuration.Favorites
{
	using ZenneNor.CyleVel.Core.FileSystem;

	public interface IFavorites
	{
		void AddToWindowsExplorerFavorites(string name, string fullPath, Account account);

		void RemoveFromWindowsExplorerFavorites(string name);
	}
}

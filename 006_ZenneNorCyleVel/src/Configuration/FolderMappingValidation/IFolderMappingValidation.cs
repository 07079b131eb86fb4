namespace ZenneNor.CyleVel.Configuration.FolderMappingValidation
{
	using System;
	using ZenneNor.CyleVel.Core.FileSystem;

	public interface IFolderMappingValidation
	{
		// return true if the validation succeeds
		// return false for a warning if the validation didn't fail
		// throw UIException for errors
		bool ValidateFolderMapping(FolderMapping folderMapping, out String message);
	}
}

/*
 * Exposes the group of folder mapping validations as one array.
 */
namespace ZenneNor.CyleVel.Configuration.FolderMappingValidation
{
	using ZenneNor.CyleVel.IoC;

	public interface IFolderMappingValidationSet
	{
		IFolderMappingValidation[] Validations { get; }
	}
}

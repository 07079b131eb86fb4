/*
 * Contract with a single parameterless method that returns a string.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    public interface ILocalDefaultDirectory
    {
        string GetLocalDefaultDirectory();
    }
}

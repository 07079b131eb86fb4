/*
 * Wraps a PathTooLongException with the local directory, file and remote directory; the original
 * is kept in a property, not as InnerException, and Message keeps the base default.
 */
using System.IO;

namespace ZenneNor.CyleVel.Core.Error.Exceptions
{
    public class OxPathTooLongException : PathTooLongException
    {
        public OxPathTooLongException(string directory, string file, string remoteDirectory, PathTooLongException originalException)
        {
            Directory = directory;
            File = file;
            RemoteDirectory = remoteDirectory;
            OriginaLongException = originalException;
        }

        public string Directory { get; set; }
        public string File { get; set; }
        public string RemoteDirectory { get; set; }
        public PathTooLongException OriginaLongException { get; set; }
    }
}

/*
 * Event-handler delegate that pairs a sender object with ChecksumCreatorEventArgs.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public delegate void ChecksumCreatorEventHandler(object sender, ChecksumCreatorEventArgs e);
}

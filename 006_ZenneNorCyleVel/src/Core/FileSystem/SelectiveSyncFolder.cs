namespace ZenneNor.CyleVel.Core.FileSystem
{
    /// <summary>
    /// One folder chosen for selective sync of a <see cref="FolderMapping"/> (its SelectiveSync list; an empty list syncs all).
    /// </summary>
    public class SelectiveSyncFolder
    {
    }
}

/*
 * Stand-in for FontAwesome.WPF's FontAwesomeIcon (not served by NuGet): only the icons the client
 * uses.
 */
namespace FontAwesome.WPF
{
    /// <summary>
    /// The icons ImageAwesome can draw.
    /// </summary>
    public enum FontAwesomeIcon
    {
        Folder,
        FolderOpen,
        Group,
        Link,
        User,
        Users
    }
}

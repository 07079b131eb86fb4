using ZenneNor.Public.Ajax;

namespace ZenneNor.Public.Ajax.MailFilter
{
    /// <summary>
    /// This class holds information about which tests and global actions a
    /// specific server supports. The server might not support all of them. See
    /// in the documentation for a current list of the supported features.
    /// 
    /// Dovecot 1:
    /// keep, discard, redirect, move, stop
    /// 
    /// Do not support comparison is: size
    /// 
    /// ZenneNor 6.19
    /// keep, discard, redirect, move, reject, stop, vacation, addflags
    /// </summary>
    public class MailFilterConfig
    {
        [JsonFx.Json.JsonName("tests")]
        public MailFilterTestCapability[] Tests { get; set; }

        [JsonFx.Json.JsonName("actioncommands")]
        public string[] ActionCommands { get; set; }
    }
}

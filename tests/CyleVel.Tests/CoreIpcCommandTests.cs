using Xunit;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IPC.Commands;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Commands the shell extension sends through the pipe, called the way the pipe server calls them
    /// (Execute with the parameters split out of the message).
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class CoreIpcCommandTests
    {
        [Fact]
        public void TranslateStringTranslatesEachPipeSeparatedKey()
        {
            CoreRestIocCollection.RegisterTranslation();

            var result = new TranslateStringCommand().Execute(new[] { "Tray_Quit|Tray_Open" });

            Assert.Equal("Tray_Quit: {0} {1}|Tray_Open: {0} {1}|", result);
        }

        [Theory]
        [InlineData(@"c:\sync\Docs", "True")]
        [InlineData(@"C:\Other\a.txt", "False")]
        public void IsSynchronizedItemAnswersWhetherThePathLiesInAMapping(string path, string expected)
        {
            var folders = CoreErrorHandlingTests.SeededDirectoryManager().Folders;
            lock (folders)
            {
                if (!folders.Exists(f => f.Id == "root-ipc"))
                {
                    folders.Add(new FolderMapping("root-ipc", "remote-1", "Drive", @"C:\Sync", "account-ipc"));
                }
            }

            Assert.Equal(expected, new IsSynchronizedItemCommand().Execute(new[] { path }));
        }
    }
}

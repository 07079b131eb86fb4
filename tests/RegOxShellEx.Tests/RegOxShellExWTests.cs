using System;
using System.IO;
using RegOxShellExW;
using Xunit;
using Mode = RegOxShellExW.RegOxShellEx.Mode;

namespace RegOxShellEx.Tests
{
    /// <summary>
    /// 003's InstallUninstall, the logic its App runs, in this process with the regsvr32
    /// stand-in on PATH; verbose is off, so no message box is shown.
    /// </summary>
    public class RegOxShellExWTests : IDisposable
    {
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "regoxw-" + Guid.NewGuid().ToString("N"));
        private readonly string registry;
        private readonly RegOxShellExW.RegOxShellEx installer = new RegOxShellExW.RegOxShellEx();

        public RegOxShellExWTests()
        {
            Directory.CreateDirectory(workDir);
            registry = Path.Combine(workDir, "registry.txt");
            Environment.SetEnvironmentVariable("PATH", RegOxShellExTests.BinDir + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("REGSVR32_REGISTRY", registry);
            RegOxShellExTests.KillExplorers();
        }

        public void Dispose()
        {
            Directory.Delete(workDir, true);
        }

        private string WriteFile(string name, string content)
        {
            var path = Path.Combine(workDir, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void RegisterThenDeregister()
        {
            var dll = WriteFile("ext.dll", "MZ shell extension");

            Assert.Equal(0, installer.InstallUninstall(Mode.Register, dll, false, false));
            Assert.Contains(dll, File.ReadAllLines(registry));

            Assert.Equal(0, installer.InstallUninstall(Mode.Deregister, dll, false, false));
            Assert.DoesNotContain(dll, File.ReadAllLines(registry));
        }

        [Theory]
        [InlineData(Mode.Unknown, "ext.dll", -2)]
        [InlineData(Mode.Register, "", -3)]
        [InlineData(Mode.Register, "missing.dll", -1)]
        [InlineData(Mode.Register, "text.dll", 3)]
        public void FailuresGiveTheirCodes(Mode mode, string name, int expected)
        {
            WriteFile("text.dll", "not a PE image");
            var path = name.Length == 0 ? name : Path.Combine(workDir, name);
            Assert.Equal(expected, installer.InstallUninstall(mode, path, false, false));
        }

        [Fact]
        public void RestartWithoutExplorerIsLoggedNotThrown()
        {
            var dll = WriteFile("ext.dll", "MZ");
            Assert.Equal(0, installer.InstallUninstall(Mode.Register, dll, true, false));
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegOxShellEx.Tests
{
    /// <summary>
    /// Runs RegOxShellEx.exe under Mono as a user would, with the stand-ins for regsvr32, the
    /// Restart Manager, GetProcessTimes and Explorer (stubs/Win32) found next to the tests.
    /// </summary>
    public class RegOxShellExTests : IDisposable
    {
        internal static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "regox-" + Guid.NewGuid().ToString("N"));

        public RegOxShellExTests()
        {
            Directory.CreateDirectory(workDir);
            KillExplorers();
        }

        public void Dispose()
        {
            KillExplorers();
            Directory.Delete(workDir, true);
        }

        internal static void KillExplorers()
        {
            foreach (var p in Process.GetProcessesByName("explorer"))
            {
                p.Kill();
            }
            // an ended process that was restarted detached stays listed until init reaps it
            for (int i = 0; i < 100 && Process.GetProcessesByName("explorer").Length > 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        internal string Registry => Path.Combine(workDir, "registry.txt");

        internal static void SetStubEnvironment(ProcessStartInfo info, string registry)
        {
            info.EnvironmentVariables["PATH"] = BinDir + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = BinDir;
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(BinDir, "libkernel32.so");
            info.EnvironmentVariables["REGSVR32_REGISTRY"] = registry;
        }

        private int Run(out string output, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "RegOxShellEx.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            SetStubEnvironment(info, Registry);
            using (var p = Process.Start(info))
            {
                var stderr = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd() + stderr.Result;
                p.WaitForExit();
                return (sbyte)p.ExitCode;
            }
        }

        private string WriteFile(string name, string content)
        {
            var path = Path.Combine(workDir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private string[] Registered => File.Exists(Registry) ? File.ReadAllLines(Registry) : new string[0];

        [Fact]
        public void RegisterThenDeregisterChangesTheRegistry()
        {
            var dll = WriteFile("ext.dll", "MZ shell extension");

            Assert.Equal(0, Run(out var output, "--mode", "register", "--verbose", "--path", dll));
            Assert.Contains("regsvr32 /s \"" + dll + "\"", output);
            Assert.Contains(dll, Registered);

            Assert.Equal(0, Run(out output, "--mode", "deregister", "--path", dll));
            Assert.DoesNotContain("regsvr32", output);
            Assert.DoesNotContain(dll, Registered);

            // deregistering again fails in regsvr32, whose code becomes the exit code
            Assert.Equal(5, Run(out output, "--mode", "deregister", "--path", dll));
        }

        [Theory]
        [InlineData(new[] { "--path", "x.dll" }, -2)]
        [InlineData(new[] { "--mode", "unknown", "--path", "x.dll" }, -2)]
        [InlineData(new[] { "--mode", "register" }, -3)]
        [InlineData(new[] { "--mode", "register", "--path", "missing.dll" }, -1)]
        public void ArgumentErrorsGiveTheirExitCodes(string[] args, int expected)
        {
            Assert.Equal(expected, Run(out _, args));
        }

        [Fact]
        public void NonPeFileGivesRegsvr32Code()
        {
            var dll = WriteFile("text.dll", "not a PE image");
            Assert.Equal(3, Run(out var output, "--mode", "register", "--path", dll));
            Assert.Contains("Regsvr32 error code: 3", output);
        }

        [Fact]
        public void RestartExplorerReplacesTheRunningExplorers()
        {
            var dll = WriteFile("ext.dll", "MZ");
            var explorers = new[] { 0, 1 }.Select(i => Process.Start(new ProcessStartInfo(Path.Combine(BinDir, "explorer")) { UseShellExecute = false })).ToArray();

            Assert.Equal(0, Run(out _, "--mode", "register", "--path", dll, "--restartExplorer"));

            Assert.All(explorers, explorer => Assert.True(explorer.WaitForExit(5000)));
            var restarted = Process.GetProcessesByName("explorer");
            Assert.Equal(2, restarted.Length);
            Assert.DoesNotContain(restarted, p => explorers.Any(explorer => explorer.Id == p.Id));
        }

        [Fact]
        public void RestartExplorerWithoutExplorerFails()
        {
            var dll = WriteFile("ext.dll", "MZ");
            Assert.Equal(-1, Run(out var output, "--mode", "register", "--path", dll, "--restartExplorer"));
            Assert.Contains("Process explorer not found", output);
        }
    }
}

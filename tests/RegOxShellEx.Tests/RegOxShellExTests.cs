using System.Reflection;
using Xunit;

namespace RegOxShellEx.Tests
{
    public class RegOxShellExTests
    {
        private static int RunMain(params string[] args)
        {
            var entry = Assembly.Load("RegOxShellEx").EntryPoint;
            return (int)entry.Invoke(null, new object[] { args });
        }

        [Fact]
        public void MissingModeExitsWithMinusTwo()
        {
            Assert.Equal(-2, RunMain("--path", "some.dll"));
        }

        [Fact]
        public void MissingPathExitsWithMinusThree()
        {
            Assert.Equal(-3, RunMain("--mode", "register"));
        }
    }
}

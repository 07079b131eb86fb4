using Xunit;
using ZenneNor.CyleVel.Core.SimulateDefinitions;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Simulate definitions: which local items are kept but not transferred.
    /// </summary>
    [Collection(CoreRestIocCollection.Name)]
    public class CoreSimulateDefinitionTests
    {
        public CoreSimulateDefinitionTests()
        {
            // The definitions translate their message through the IoC container's ITranslationManager (the client's texts).
            ConfigurationCollection.StartClean();
        }

        [Theory]
        [InlineData(@"C:\Sync\report.tmp", true)]
        [InlineData(@"C:\Sync\report.docx", false)]
        public void RegexDefinitionSimulatesMatchingItems(string item, bool expectedSimulated)
        {
            var definition = new MatchRegexSimulateDefinition(@"\.tmp$");

            var fileResult = definition.IsFileSimulated(item);
            var directoryResult = definition.IsDirectorySimulated(item);

            Assert.Equal(expectedSimulated, fileResult.IsSimulated);
            Assert.Equal(expectedSimulated, directoryResult.IsSimulated);
            Assert.True(fileResult.RaiseError);
            Assert.Equal(item + @" matches the pattern \.tmp$ and is not synchronized.", fileResult.Message);
        }
    }
}

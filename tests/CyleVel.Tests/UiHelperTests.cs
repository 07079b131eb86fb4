/*
 * Checks the wizard's input rules on sample texts, and the folder naming in a fresh temporary
 * directory that is deleted afterwards.
 */
using System;
using System.IO;
using Xunit;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace CyleVel.Tests
{
    /// <summary>
    /// The input rules of the setup wizard and the proxy settings (Validator), and the naming of a
    /// new local folder next to existing ones (DragAndDrop.MakeDirectoryNameUnique).
    /// </summary>
    public class UiHelperTests
    {
        /// <summary>
        /// The padded address is expected to pass, so surrounding spaces are accepted; a domain
        /// without a dot fails, and null gives false rather than an exception.
        /// </summary>
        [Theory]
        [InlineData(" first.last+tag@mail.example.org ", true)]
        [InlineData("user@example", false)]
        [InlineData(null, false)]
        public void EmailIsValidAcceptsOnlyNameAtDomain(string text, bool expected)
        {
            Assert.Equal(expected, Validator.EmailIsValid(text));
        }

        /// <summary>
        /// Only the https address passes: another scheme and a text without a scheme both fail.
        /// </summary>
        [Theory]
        [InlineData("https://drive.example.com", true)]
        [InlineData("ftp://example.com", false)]
        [InlineData("example.com", false)]
        [InlineData(null, false)]
        public void UrlIsValidAcceptsOnlyAbsoluteWebAddresses(string text, bool expected)
        {
            Assert.Equal(expected, Validator.UrlIsValid(text));
        }

        [Fact]
        public void MakeDirectoryNameUniqueSkipsTakenDirectoryAndFileNames()
        {
            // A new GUID per run keeps runs from sharing the directory.
            var root = Path.Combine(Path.GetTempPath(), "UiHelperTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                var wanted = Path.Combine(root, "CyleVel");
                // Nothing there is named CyleVel yet, so the wanted path comes back unchanged.
                Assert.Equal(wanted, DragAndDrop.MakeDirectoryNameUnique(wanted));

                Directory.CreateDirectory(wanted);
                // Taken names count as files too: with "CyleVel" a folder and "CyleVel (1)" a
                // file, the next free name is "CyleVel (2)".
                File.WriteAllText(wanted + " (1)", string.Empty);
                Assert.Equal(wanted + " (2)", DragAndDrop.MakeDirectoryNameUnique(wanted));
            }
            finally
            {
                // Deleting recursively clears the created folder and file even when an assert
                // failed.
                Directory.Delete(root, true);
            }
        }
    }
}

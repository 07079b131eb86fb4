using System.Collections.Generic;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax.Mail;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// Rows of column list answers mapped onto objects by column id (OXCommonObject.FromCSV).
    /// </summary>
    public class ColumnMappingTests
    {
        [Theory]
        [InlineData("600,603,604,605,606,607")]
        [InlineData("600,999,603,604,605,606,607")]
        public void FromCSV_PutsEachValueIntoThePropertyOfItsColumnId(string columns)
        {
            var values = new List<object> { "7", new[] { new[] { "Ann", "a@x" } }, new[] { new[] { "Bob", "b@x" } },
                new[] { new[] { "Cy", "c@x" } }, new[] { new[] { "Di", "d@x" } }, "Hello" };
            if (columns.Contains("999"))
                values.Insert(1, 42);

            Mail mail = OXCommonObject<Mail>.FromCSV(columns, values.ToArray());

            Assert.Equal("7", mail.Id);
            Assert.Equal("a@x", mail.From[0][1]);
            Assert.Equal("b@x", mail.To[0][1]);
            Assert.Equal("c@x", mail.Cc[0][1]);
            Assert.Equal("d@x", mail.Bcc[0][1]);
            Assert.Equal("Hello", mail.Subject);
        }
    }
}

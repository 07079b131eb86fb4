using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax.Mail;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// Rows of column list answers mapped onto objects by column id (OXCommonObject.FromCSV), where
    /// the answer holds a column the object does not know.
    /// </summary>
    public class ColumnMappingTests
    {
        [Fact]
        public void FromCSV_SkipsColumnIdsNoPropertyCarries()
        {
            var values = new object[] { "7", 42, new[] { new[] { "Ann", "a@x" } }, new[] { new[] { "Bob", "b@x" } },
                new[] { new[] { "Cy", "c@x" } }, new[] { new[] { "Di", "d@x" } }, "Hello" };

            Mail mail = OXCommonObject<Mail>.FromCSV("600,999,603,604,605,606,607", values);

            Assert.Equal("7", mail.Id);
            Assert.Equal("a@x", mail.From[0][1]);
            Assert.Equal("b@x", mail.To[0][1]);
            Assert.Equal("c@x", mail.Cc[0][1]);
            Assert.Equal("d@x", mail.Bcc[0][1]);
            Assert.Equal("Hello", mail.Subject);
        }
    }
}

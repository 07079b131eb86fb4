/*
 * Feeds storage `Quota` values through `QuotaPrettyPrinterFactory` and checks the four display
 * strings it prints. Further tests check the factory's argument checks and
 * `QuotaCheckDailyStrategy`, which reports whether a root folder's quota still needs asking for
 * today.
 */
using System;
using Xunit;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.Public.Ajax.Drive;
using Quota = ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The quota shown in the preferences (pretty printers) and how often the quota is asked for.
    /// </summary>
    public class CoreQuotaTests
    {
        private const long GiB = 1024L * 1024 * 1024;
        private const long MiB = 1024L * 1024;

        /// <summary>
        /// Worked cases: 2 GiB used of 10 GiB gives 20% and 8 GB left. 1 of 8 bytes is 12.5%, shown
        /// as 13%. Using more than the limit prints 200% with "-" available, and a zero limit
        /// prints "-" everywhere.
        /// </summary>
        [Theory]
        [InlineData(10 * GiB, 2 * GiB, "10 GB", "2 GB", "20%", "8 GB")]
        [InlineData(8L, 1L, "8 b", "1 b", "13%", "7 b")]
        [InlineData(1 * MiB, 2 * MiB, "1 MB", "2 MB", "200%", "-")]
        [InlineData(0L, 0L, "-", "-", "-", "-")]
        public void StorageQuotaIsPrintedInFittingUnits(long limit, long used, string expectedLimit, string expectedUsed, string expectedPercent, string expectedAvailable)
        {
            var quota = new Quota(QuotaType.Storage) { Limit = limit, Used = used };

            var printer = QuotaPrettyPrinterFactory.CreatePrettyPrinter(quota);

            Assert.IsType<StorageQuotaPrettyPrinter>(printer);
            Assert.Equal(expectedLimit, printer.LimitPretty);
            Assert.Equal(expectedUsed, printer.UsedPretty);
            Assert.Equal(expectedPercent, printer.UsedPercentPretty);
            Assert.Equal(expectedAvailable, printer.AvailablePretty);
        }

        [Fact]
        public void PrettyPrinterFactoryRejectsUnknownQuotaTypes()
        {
            Assert.Throws<ArgumentNullException>(() => QuotaPrettyPrinterFactory.CreatePrettyPrinter(null));
            // 42 is a cast value that the factory has no printer for.
            Assert.Throws<ArgumentException>(() => QuotaPrettyPrinterFactory.CreatePrettyPrinter(new Quota((QuotaType)42)));
        }

        [Fact]
        public void DailyStrategyAsksOncePerDayAndRootFolder()
        {
            var strategy = new QuotaCheckDailyStrategy();
            var first = new FolderMapping("root-1", "remote-1", "Drive", "C:\\Sync", "account-1");
            // Same id as `first` but a different local path. The strategy is expected to treat it
            // as already checked, so it keys on the id.
            var sameId = new FolderMapping("root-1", "remote-1", "Drive", "D:\\Other", "account-1");
            var second = new FolderMapping("root-2", "remote-2", "Shared", "C:\\Shared", "account-1");

            // Only the first call for a given id returns true; the second call for the same folder
            // returns false.
            Assert.True(strategy.CheckRequired(first));
            Assert.False(strategy.CheckRequired(first));
            Assert.False(strategy.CheckRequired(sameId));
            Assert.True(strategy.CheckRequired(second));
        }
    }
}

namespace ZenneNor.CyleVel.DAL.EF
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Registers the SQLite provider for Entity Framework in code (the client has no App.config).
    /// <see cref="EfContext"/> names it (so Entity Framework need not scan the assembly, whose WPF types do not load under Mono).
    /// </summary>
    public class SqLiteDbConfiguration : DbConfiguration
    {
        /// <summary>
        /// Registers the ADO.NET factories and the provider services of System.Data.SQLite.
        /// </summary>
        public SqLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}

/*
 * Supplies Entity Framework with SQLite connections built from the injected connection string;
 * CreateConnection ignores the name or connection string it receives, so every connection targets
 * the same database.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;


namespace ZenneNor.CyleVel.DAL.SqLite
{
    public class SqLiteConnectionFactory : IDbConnectionFactory
    {
        private readonly IConnectionString connectionString;
        
        public SqLiteConnectionFactory(IConnectionString connectionString)
        {
            this.connectionString = connectionString;
        }
        
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(connectionString.ConnectionString);
        }
    }
}

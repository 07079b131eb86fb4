/*
 * Builds the database path and the SQLite connection string when constructed, from the application
 * directory and the configured database file name; the parameterless constructor leaves both
 * properties null for a caller to set.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using System;
using System.Data.SQLite;


namespace ZenneNor.CyleVel.DAL.SqLite
{
    internal class SqLiteConnectionString : IConnectionString
    {
        private readonly IApplicationDirectory applicationDirectory;
        private readonly IConfiguration configuration;

        public SqLiteConnectionString(IApplicationDirectory applicationDirectory, IConfiguration configuration)
        {
            try
            {
                this.applicationDirectory = applicationDirectory;
                this.configuration = configuration;
                
                string databaseName = configuration.DatabaseFileName;
                // The two parts are joined without adding a separator, so "C:\App\" plus "data.db"
                // gives "C:\App\data.db".
                string fullDatabasePath = applicationDirectory.ApplicationDirectory + databaseName;

                // With FailIfMissing set to false, SQLite creates the database file if it does not
                // exist yet.
                var sqlLiteConnectionStringBuilder = new SQLiteConnectionStringBuilder
                {
                    DataSource = fullDatabasePath,
                    Version = 3,
                    FailIfMissing = false
                };

                DatabaseName = fullDatabasePath;
                ConnectionString = sqlLiteConnectionStringBuilder.ConnectionString;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        public SqLiteConnectionString()
        {
        }

        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
    }
}

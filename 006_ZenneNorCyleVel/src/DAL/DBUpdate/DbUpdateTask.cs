namespace ZenneNor.CyleVel.DAL.DBUpdate
{
    using System.Collections.Generic;

    /// <summary>
    /// The SQL commands that bring the database up to a version.
    /// </summary>
    public class DbUpdateTask
    {
        /// <summary>
        /// Creates an update task.
        /// </summary>
        /// <param name="version">The version the database has after the commands ran</param>
        /// <param name="updateCommands">The commands to run</param>
        public DbUpdateTask(DbVersion version, List<string> updateCommands)
        {
            Version = version;
            UpdateCommands = updateCommands;
        }

        /// <summary>
        /// Gets the version the database has after the commands ran.
        /// </summary>
        public DbVersion Version { get; private set; }

        /// <summary>
        /// Gets the commands to run.
        /// </summary>
        public IEnumerable<string> UpdateCommands { get; private set; }
    }
}

/*
 * Builds, versions, upgrades, copies and deletes a SQLite database file whose path comes from the
 * injected connection string. The constructor fixes two ordered script lists. The first is the
 * full schema for a brand-new file, and its TABLEVERSION row holds the version parsed from the
 * assembly. The second is a chain of update tasks keyed by version, each ending by rewriting row 1
 * of TABLEVERSION. CreateDatabaseIfNotExists runs the full script in one transaction, but only
 * when the file is missing. UpdateDatabase reads the stored version and runs every later task
 * inside one shared transaction. Every query opens its own connection through the factory and
 * disposes it before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.DAL.DBUpdate;
using ZenneNor.CyleVel.DAL.SqLite;
using ZenneNor.Public;
using Action = System.Action;
using SQLiteException = System.Data.SQLite.SQLiteException;

namespace ZenneNor.CyleVel.DAL.SQLite
{
    /// <summary>
    /// Helper class for creating and updating the cylevel data base.
    /// </summary>
    class SqLiteDbCreator : IDbCreator
    {
        #region Members

        /// <summary>
        /// Holds the factory to create connections to the data base.
        /// </summary>
        private readonly IDbConnectionFactory connectionFactory;

        /// <summary>
        /// Holds provided connection information.
        /// </summary>
        private readonly IConnectionString connectionString;

        /// <summary>
        /// Holds all needed data base creation commands.
        /// </summary>
        private readonly List<string> creationCommands;

        /// <summary>
        /// Holds the current version of the data base.
        /// </summary>
        private static readonly DbVersion latestVersion = GetVersion();

        /// <summary>
        /// Holds all known data base update tasks.
        /// </summary>
        private readonly List<DbUpdateTask> updateTasks;
        #endregion Members

        /// <summary>
        /// Creates an instance of this class that utilizes the models data base context.
        /// </summary>
        public SqLiteDbCreator(IConnectionString connectionString, IDbConnectionFactory connectionFactory)
        {
            //Create the creation commands for the latest version of the data base
            creationCommands = new List<string>
                                 {
                                     @"CREATE TABLE IF NOT EXISTS TABLEVERSION (MAJOR NOT NULL, MINOR NOT NULL, REVISION NOT NULL,DB_CREATEAD_ON TEXT)",
                                     string.Format(@"INSERT INTO TABLEVERSION VALUES({0},{1},{2},'{3}')", latestVersion.Major, latestVersion.Minor, latestVersion.Revision, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                     @"CREATE TABLE IF NOT EXISTS FILEINFOS
                         (FILENAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                         CHECKSUM VARCHAR(32) NOT NULL, 
                         CHECKSUM_CREATED_ON TEXT, 
                         ACKNOWLEDGED_CHECKSUM VARCHAR(32), 
                         VIRTUAL INTEGER NOT NULL DEFAULT 0, 
                         DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                         PRIMARY KEY (FILENAME, DIRECTORY_NAME))",
                                     @"CREATE TABLE IF NOT EXISTS SYNCDIRECTORIES 
                         (DIRECTORY_NAME VARCHAR(65535) NOT NULL COLLATE NOCASE PRIMARY KEY, 
                         REMOTE_DIRECTORY_NAME VARCHAR(260),
                         CHECKSUM VARCHAR(32),
                         CHECKSUM_CREATED_ON TEXT, 
                         VIRTUAL INTEGER NOT NULL DEFAULT 0,
                         ACKNOWLEDGED_CHECKSUM VARCHAR(32))",
                                     @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA
                         (DIRECTORY_NAME VARCHAR(65535) NOT NULL COLLATE NOCASE PRIMARY KEY,
                          DIRECTORY_ID VARCHAR(260),
                          REMOTE_DIRECTORY_NAME VARCHAR(260),
                          CREATED_BY INTEGER,
                          CREATED_ON TEXT,
                          MODIFIED_ON TEXT,
                          SHARED INTEGER,
                          DEFAULT_FOLDER INTEGER,
                          EXTENDED_PERMISSION_JSON VARCHAR(65535))",
                                     @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA_JUMPACTIONS
                         (NAME TEXT,
                         DIRECTORY_NAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                         PRIMARY KEY (NAME, DIRECTORY_NAME))",
                                     @"CREATE TABLE IF NOT EXISTS FILE_METADATA
                         (FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                         CREATED_ON TEXT,
                         CREATED_BY INTEGER,
                         CREATED_BY_EMAIL TEXT,
                         MODIFIED_ON TEXT,
                         MODIFIED_BY INTEGER,
                         PREVIEW_URL TEXT,
                         THUMBNAIL_URL TEXT,
                         SHARED INTEGER,
                         LOCKED INTEGER,
                         DIRECTORY_NAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                         EXTENDED_OBJECT_PERMISSION_JSON VARCHAR(65535),
                         VERSION VARCHAR(65535),
                         PRIMARY KEY (FILENAME, DIRECTORY_NAME))",
                                     @"CREATE TABLE IF NOT EXISTS FILE_METADATA_JUMPACTIONS
                         (NAME TEXT NOT NULL,
                         FILENAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                         DIRECTORY_NAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                         PRIMARY KEY (NAME, FILENAME, DIRECTORY_NAME))",
                                     @"CREATE TABLE IF NOT EXISTS DELETEDITEMS 
                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                        DELETED_ON TEXT NOT NULL, 
                        FULLNAME VARCHAR(65535) NOT NULL COLLATE NOCASE, 
                        ORIGINAL_FULLNAME VARCHAR(65535) NOT NULL COLLATE NOCASE,
                        CHECKSUM VARCHAR(32) NOT NULL)",
                                     @"CREATE TABLE IF NOT EXISTS FILEFILTERS 
                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                        PATTERN VARCHAR(300) NOT NULL,
                        GLOBPATTERN VARCHAR(300),
                        CREATED_ON TEXT NOT NULL, 
                        CREATED_BY TEXT NOT NULL, 
                        DESCRIPTION TEXT NOT NULL)",
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(0,'\\Thumbs\.db$','\Thumbs.db','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the windows thumbnail cache files"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(1,'\\desktop\.ini$','\desktop.ini','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the windows desktop files"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(2,'\\\.DS_Store$','\.DS_Store','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the OS X DB_Store files/foders"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(3,'\\icon\\r$','\icon\\r','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring OX X icon\\r files"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(4,'\.drivepart$','.drivepart','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring .drivepart files"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(5,'\.lock$','.lock','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the default lock file"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(6,'~\$.*$','~$*','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring Microsoft Office temporary files"),
                                     string.Format(@"INSERT INTO FILEFILTERS VALUES(7,'\.~.*#$','.~*#','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring LibreOffice temporary files"),
                                     @"CREATE TABLE IF NOT EXISTS QUARANTINEITEMS 
                    (DIRECTORY VARCHAR(65535) NOT NULL, 
                    FILENAME VARCHAR(65535), 
                    CREATED_ON TEXT NOT NULL, 
                    CREATED_BY TEXT NOT NULL,
                    DESCRIPTION TEXT NOT NULL,
                    PRIMARY KEY (DIRECTORY, FILENAME))",
                                     @"CREATE TABLE IF NOT EXISTS SYNCERRORS 
                    (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                    DIRECTORY VARCHAR(65535) NOT NULL,  
                    FILENAME VARCHAR(65535), 
                    CREATED_ON TEXT NOT NULL, 
                    CREATED_BY TEXT NOT NULL, 
                    SEVERITY INTEGER NOT NULL,
                    MESSAGE TEXT NOT NULL,
                    ACCOUNT_ID VARCHAR(260),
                    FOLDERMAPPING_ID VARCHAR(260),
                    IS_READ INTEGER NOT NULL,
                    AFFECT_SYNC_STATE INTEGER NOT NULL,
                    ERROR_CLASS VARCHAR(260),
                    ERROR_VALUE VARCHAR(260))",
                                     @"CREATE TABLE IF NOT EXISTS ACTIVITYLOG
                    (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    CREATED_ON TEXT NOT NULL,
                    DIRECTORY VARCHAR(65535) NOT NULL,
                    DIRECTORY_ID VARCHAR(255) NOT NULL,
                    FILENAME VARCHAR(65535),
                    OLD_FILENAME VARCHAR(65535),
                    ACTIVITY_TYPE INTEGER NOT NULL,
                    ORIGIN_DESTINATION VARCHAR(65535),
                    CREATED_BY INTEGER,
                    MODIFIED_BY INTEGER,
                    DISPLAYNAME VARCHAR(255),
                    IS_DIRECTORY INTEGER NOT NULL,
                    STACK_COUNT INTEGER,
                    ADDED_PARTICIPANTS_JSON VARCHAR(65535),
                    REMOVED_PARTICIPANTS_JSON VARCHAR(65535),
                    HAS_LINK INTEGER)",
                                     @"CREATE UNIQUE INDEX IDX_FILEINFOS ON 'FILEINFOS'('FILENAME','DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_SYNCDIRECTORIES ON 'SYNCDIRECTORIES'('DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_DIRECTORY_METADATA ON 'DIRECTORY_METADATA'('DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_FILE_METADATA ON 'FILE_METADATA'('FILENAME','DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_DIRECTORY_METADATA_JUMPACTIONS ON 'DIRECTORY_METADATA_JUMPACTIONS'('NAME','DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_FILE_METADATA_JUMPACTIONS ON 'FILE_METADATA_JUMPACTIONS'(NAME,'FILENAME','DIRECTORY_NAME')",
                                     @"CREATE UNIQUE INDEX IDX_FULLNAME ON 'DELETEDITEMS'('ID','FULLNAME')",
                                     @"CREATE UNIQUE INDEX IDX_FILEFILTERS ON 'FILEFILTERS'('ID','PATTERN')",
                                     @"CREATE UNIQUE INDEX IDX_FILEQUARANTINE ON 'QUARANTINEITEMS'('DIRECTORY','FILENAME')",
                                     @"CREATE UNIQUE INDEX IDX_SYNCERROS ON 'SYNCERRORS'('ID','DIRECTORY','FILENAME')",
                                     @"CREATE UNIQUE INDEX IDX_ACTIVITYLOG ON 'ACTIVITYLOG'('ID')",
                                 };

            //Create the update tasks to bring older data bases up to the latest version
            updateTasks = new List<DbUpdateTask>
                            {
                                new DbUpdateTask(new DbVersion(0, 5, 0), new List<string>
                                                                           {
                                                                               @"CREATE TABLE IF NOT EXISTS TABLEVERSION (MAJOR NOT NULL, MINOR NOT NULL, REVISION NOT NULL,DB_CREATEAD_ON TEXT)",
                                                                               string.Format(@"INSERT INTO TABLEVERSION VALUES({0},{1},{2},'{3}')", 0, 5, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                               @"CREATE TABLE IF NOT EXISTS FILEFILTERS (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                    PATTERN VARCHAR(300) NOT NULL, CREATED_ON TEXT NOT NULL, CREATED_BY TEXT NOT NULL, DESCRIPTION TEXT NOT NULL)",
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(0,'Thumbs.db$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the windows thumbnail cache files"),
                                                                               @"CREATE TABLE IF NOT EXISTS FILEQUARANTINE (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                          DIRECTORY VARCHAR(260) NOT NULL, FILENAME VARCHAR(260) NOT NULL, CREATED_ON TEXT NOT NULL, CREATED_BY TEXT NOT NULL,
                          DESCRIPTION TEXT NOT NULL)",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEFILTERS ON 'FILEFILTERS'('ID','PATTERN')",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEQUARANTINE ON 'FILEQUARANTINE'('ID','DIRECTORY','FILENAME')",
                                                                               "DROP TABLE IGNOREDDIRECTORIES"
                                                                           }),

                                new DbUpdateTask(new DbVersion(0, 5, 3), new List<string>
                                                                           {
                                                                               "ALTER TABLE FILEINFOS ADD COLUMN VIRTUAL INTEGER NOT NULL DEFAULT 0",
                                                                               "ALTER TABLE SYNCDIRECTORIES ADD COLUMN VIRTUAL INTEGER NOT NULL DEFAULT 0",
                                                                               @"CREATE TABLE IF NOT EXISTS SYNCERRORS (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                                               DIRECTORY VARCHAR(260) NOT NULL, FILENAME VARCHAR(260), CREATED_ON TEXT NOT NULL, CREATED_BY TEXT NOT NULL, MESSAGE TEXT NOT NULL)",
                                                                               @"CREATE UNIQUE INDEX IDX_SYNCERROS ON 'SYNCERRORS'('ID','DIRECTORY','FILENAME')",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 0, 5, 3, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(0, 9, 8), new List<string>
                                                                           {
                                                                               "DROP TABLE FILEQUARANTINE",
                                                                               @"CREATE TABLE IF NOT EXISTS QUARANTINEITEMS (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                                               DIRECTORY VARCHAR(260) NOT NULL, FILENAME VARCHAR(260), CREATED_ON TEXT NOT NULL, CREATED_BY TEXT NOT NULL,
                                                               DESCRIPTION TEXT NOT NULL)",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEQUARANTINE ON 'QUARANTINEITEMS'('ID','DIRECTORY','FILENAME')",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 0, 9, 8, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(0, 9, 19), new List<string>
                                                                           {
                                                                               @"DROP INDEX IDX_FILEINFOS",
                                                                               @"delete from fileinfos where EXISTS(
                                        select * from fileinfos dup where 
	                                    fileinfos.filename=dup.filename and 
	                                    fileinfos.directory_id=dup.directory_id 
	                                    and fileinfos.id <> dup.id
                                  )",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEINFOS ON 'FILEINFOS'('FILENAME','DIRECTORY_ID')",
                                                                               @"DROP INDEX IDX_SYNCDIRECTORIES",
                                                                               @"CREATE UNIQUE INDEX IDX_SYNCDIRECTORIES ON 'SYNCDIRECTORIES'('DIRECTORY_NAME')",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 0, 9, 19, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(0, 9, 20), new List<string>
                                                                           {
                                                                               @"delete from FILEFILTERS",
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(0,'\\Thumbs\.db$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the windows thumbnail cache files"),
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(1,'\\desktop\.ini$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the windows desktop files"),
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(2,'\\\.DS_Store$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the OS X DB_Store files/foders"),
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(3,'\\icon\\r$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring OX X icon\\r files"),
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(4,'\.drivepart$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring .drivepart files"),
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 0, 9, 20, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1, 0, 1), new List<string>
                                                                           {

                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(5,'\\.lock$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the default lock file"),
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 0, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1,4,0), new List<string>
                                                                           {
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(6,'\\~\$.*$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring Microsoft Office temporary files"),
                                                                               string.Format(@"INSERT INTO FILEFILTERS VALUES(7,'\\\.~.*#$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring LibreOffice temporary files"),
                                                                               @"CREATE TABLE IF NOT EXISTS FILEINFOS_TMP
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                        FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                        CHECKSUM VARCHAR(32) NOT NULL, 
                                        CHECKSUM_CREATED_ON TEXT, 
                                        ACKNOWLEDGED_CHECKSUM VARCHAR(32), 
                                        VIRTUAL INTEGER NOT NULL DEFAULT 0, 
                                        DIRECTORY_ID INTEGER NOT NULL)",
                                                                               @"INSERT INTO FILEINFOS_TMP SELECT * FROM FILEINFOS",
                                                                               @"DROP TABLE FILEINFOS",
                                                                               @"CREATE TABLE IF NOT EXISTS FILEINFOS
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                        FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                        CHECKSUM VARCHAR(32) NOT NULL, 
                                        CHECKSUM_CREATED_ON TEXT, 
                                        ACKNOWLEDGED_CHECKSUM VARCHAR(32), 
                                        VIRTUAL INTEGER NOT NULL DEFAULT 0, 
                                        DIRECTORY_ID INTEGER NOT NULL)",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEINFOS ON 'FILEINFOS'('FILENAME','DIRECTORY_ID')",
                                                                               @"INSERT INTO FILEINFOS SELECT * FROM FILEINFOS_TMP",
                                                                               @"DROP TABLE FILEINFOS_TMP",
                                                                               @"CREATE TABLE IF NOT EXISTS SYNCDIRECTORIES_TMP
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                        DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, 
                                        REMOTE_DIRECTORY_NAME VARCHAR(260),
                                        CHECKSUM VARCHAR(32),
                                        CHECKSUM_CREATED_ON TEXT, 
                                        VIRTUAL INTEGER NOT NULL DEFAULT 0,
                                        ACKNOWLEDGED_CHECKSUM VARCHAR(32))",
                                                                               @"INSERT INTO SYNCDIRECTORIES_TMP SELECT * FROM SYNCDIRECTORIES",
                                                                               @"DROP TABLE SYNCDIRECTORIES",
                                                                               @"CREATE TABLE IF NOT EXISTS SYNCDIRECTORIES
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                        DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, 
                                        REMOTE_DIRECTORY_NAME VARCHAR(260),
                                        CHECKSUM VARCHAR(32),
                                        CHECKSUM_CREATED_ON TEXT, 
                                        VIRTUAL INTEGER NOT NULL DEFAULT 0,
                                        ACKNOWLEDGED_CHECKSUM VARCHAR(32))",
                                                                               @"CREATE UNIQUE INDEX IDX_SYNCDIRECTORIES ON 'SYNCDIRECTORIES'('DIRECTORY_NAME')",
                                                                               @"INSERT INTO SYNCDIRECTORIES SELECT * FROM SYNCDIRECTORIES_TMP",
                                                                               @"DROP TABLE SYNCDIRECTORIES_TMP",
                                                                               @"CREATE TABLE IF NOT EXISTS DELETEDITEMS_TMP 
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                        DELETED_ON TEXT NOT NULL, 
                                        FULLNAME VARCHAR(260) NOT NULL COLLATE NOCASE, 
                                        ORIGINAL_FULLNAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                        CHECKSUM VARCHAR(32) NOT NULL)",
                                                                               @"INSERT INTO DELETEDITEMS_TMP SELECT * FROM DELETEDITEMS",
                                                                               @"DROP TABLE DELETEDITEMS",
                                                                               @"CREATE TABLE IF NOT EXISTS DELETEDITEMS
                                        (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                        DELETED_ON TEXT NOT NULL, 
                                        FULLNAME VARCHAR(260) NOT NULL COLLATE NOCASE, 
                                        ORIGINAL_FULLNAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                        CHECKSUM VARCHAR(32) NOT NULL)",
                                                                               @"CREATE UNIQUE INDEX IDX_FULLNAME ON 'DELETEDITEMS'('ID','FULLNAME')",
                                                                               @"INSERT INTO DELETEDITEMS SELECT * FROM DELETEDITEMS_TMP",
                                                                               @"DROP TABLE DELETEDITEMS_TMP",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 4, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1,4,1), new List<string>
                                                                           {
                                                                               @"UPDATE filefilters SET pattern='~\$.*$' WHERE id=6",
                                                                               @"UPDATE filefilters SET pattern='\.~.*#$' WHERE id=7",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 4, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1,4,6), new List<string>
                                                                           {
                                                                               @"UPDATE filefilters SET pattern='\.lock$' WHERE id=5",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 4, 6, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1,4,7), new List<string>
                                                                           {
                                                                               @"UPDATE filefilters SET pattern='\.~.*#$' WHERE id=7",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 4, 7, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(1,6,0), new List<string>
                                                                           {
                                                                               @"DROP TABLE SYNCERRORS",
                                                                               @"CREATE TABLE IF NOT EXISTS SYNCERRORS 
                                                                          (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                                                           DIRECTORY VARCHAR(260) NOT NULL,  
                                                                           FILENAME VARCHAR(260), 
                                                                           CREATED_ON TEXT NOT NULL, 
                                                                           CREATED_BY TEXT NOT NULL, 
                                                                           SEVERITY INTEGER NOT NULL,
                                                                           MESSAGE TEXT NOT NULL)",
                                                                               @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA
                                                                           (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                                            DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                                                            REMOTE_DIRECTORY_NAME VARCHAR(260),
                                                                            CREATED_ON TEXT,
                                                                            MODIFIED_ON TEXT,
                                                                            SHARED INTEGER,
                                                                            DEFAULT_FOLDER INTEGER)",
                                                                               @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA_JUMPACTIONS
                                                                           (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                                            NAME TEXT,
                                                                            METADATA_ID INTEGER)",
                                                                               @"CREATE TABLE IF NOT EXISTS FILE_METADATA
                                                                           (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                                            FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE,
                                                                            CREATED_ON TEXT,
                                                                            CREATED_BY TEXT,
                                                                            CREATED_BY_EMAIL TEXT,
                                                                            MODIFIED_ON TEXT,
                                                                            MODIFIED_BY TEXT,
                                                                            PREVIEW_URL TEXT,
                                                                            THUMBNAIL_URL TEXT,
                                                                            SHARED INTEGER,
                                                                            LOCKED INTEGER,
                                                                            DIRECTORY_METADATA_ID INTEGER NOT NULL)",
                                                                               @"CREATE TABLE IF NOT EXISTS FILE_METADATA_JUMPACTIONS
                                                                            (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                                            NAME TEXT,
                                                                            METADATA_ID INTEGER)",
                                                                               @"CREATE UNIQUE INDEX IDX_DIRECTORY_METADATA ON 'DIRECTORY_METADATA'('DIRECTORY_NAME')",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 1, 6, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                 new DbUpdateTask(new DbVersion(2,0,0), new List<string>
                                                                           {
                                                                               @"DELETE FROM DIRECTORY_METADATA",
                                                                               @"DELETE FROM DIRECTORY_METADATA_JUMPACTIONS",
                                                                               @"DELETE FROM FILEINFOS",
                                                                               @"DELETE FROM FILE_METADATA",
                                                                               @"DELETE FROM FILE_METADATA_JUMPACTIONS",
                                                                               @"DELETE FROM SYNCDIRECTORIES",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 0, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                new DbUpdateTask(new DbVersion(2, 4, 0), new List<string>
                                                                           {
                                                                               @"CREATE TABLE IF NOT EXISTS FILEINFOS_TMP (FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE, CHECKSUM VARCHAR(32) NOT NULL, CHECKSUM_CREATED_ON TEXT, ACKNOWLEDGED_CHECKSUM VARCHAR(32), VIRTUAL INTEGER NOT NULL DEFAULT 0, DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, PRIMARY KEY (FILENAME, DIRECTORY_NAME))",
                                                                               @"CREATE TABLE IF NOT EXISTS SYNCDIRECTORIES_TMP (DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE PRIMARY KEY, REMOTE_DIRECTORY_NAME VARCHAR(260), CHECKSUM VARCHAR(32), CHECKSUM_CREATED_ON TEXT, VIRTUAL INTEGER NOT NULL DEFAULT 0, ACKNOWLEDGED_CHECKSUM VARCHAR(32))",
                                                                               @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA_TMP (DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE PRIMARY KEY, REMOTE_DIRECTORY_NAME VARCHAR(260), CREATED_ON TEXT, MODIFIED_ON TEXT, SHARED INTEGER, DEFAULT_FOLDER INTEGER)",
                                                                               @"CREATE TABLE IF NOT EXISTS DIRECTORY_METADATA_JUMPACTIONS_TMP (NAME TEXT, DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, PRIMARY KEY (NAME, DIRECTORY_NAME))",
                                                                               @"CREATE TABLE IF NOT EXISTS FILE_METADATA_TMP (FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE, CREATED_ON TEXT, CREATED_BY TEXT, CREATED_BY_EMAIL TEXT, MODIFIED_ON TEXT, MODIFIED_BY TEXT, PREVIEW_URL TEXT, THUMBNAIL_URL TEXT, SHARED INTEGER, LOCKED INTEGER, DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, PRIMARY KEY (FILENAME, DIRECTORY_NAME))",
                                                                               @"CREATE TABLE IF NOT EXISTS FILE_METADATA_JUMPACTIONS_TMP (NAME TEXT NOT NULL, FILENAME VARCHAR(260) NOT NULL COLLATE NOCASE, DIRECTORY_NAME VARCHAR(260) NOT NULL COLLATE NOCASE, PRIMARY KEY (NAME, FILENAME, DIRECTORY_NAME))",
                                                                               @"CREATE TABLE IF NOT EXISTS QUARANTINEITEMS_TMP (DIRECTORY VARCHAR(260) NOT NULL, FILENAME VARCHAR(260), CREATED_ON TEXT NOT NULL, CREATED_BY TEXT NOT NULL, DESCRIPTION TEXT NOT NULL, PRIMARY KEY (DIRECTORY, FILENAME))",
                                                                               @"INSERT INTO FILEINFOS_TMP (FILENAME, CHECKSUM, CHECKSUM_CREATED_ON, ACKNOWLEDGED_CHECKSUM, VIRTUAL, DIRECTORY_NAME) SELECT FILEINFOS.FILENAME, FILEINFOS.CHECKSUM, FILEINFOS.CHECKSUM_CREATED_ON, FILEINFOS.ACKNOWLEDGED_CHECKSUM, FILEINFOS.VIRTUAL, SYNCDIRECTORIES.DIRECTORY_NAME FROM FILEINFOS LEFT JOIN SYNCDIRECTORIES ON FILEINFOS.DIRECTORY_ID=SYNCDIRECTORIES.ID",
                                                                               @"INSERT INTO SYNCDIRECTORIES_TMP (DIRECTORY_NAME, REMOTE_DIRECTORY_NAME, CHECKSUM, CHECKSUM_CREATED_ON, VIRTUAL, ACKNOWLEDGED_CHECKSUM) SELECT DIRECTORY_NAME, REMOTE_DIRECTORY_NAME, CHECKSUM, CHECKSUM_CREATED_ON, VIRTUAL, ACKNOWLEDGED_CHECKSUM FROM SYNCDIRECTORIES",
                                                                               @"INSERT INTO DIRECTORY_METADATA_TMP (DIRECTORY_NAME, REMOTE_DIRECTORY_NAME, CREATED_ON, MODIFIED_ON, SHARED, DEFAULT_FOLDER) SELECT DIRECTORY_NAME, REMOTE_DIRECTORY_NAME, CREATED_ON, MODIFIED_ON, SHARED, DEFAULT_FOLDER FROM DIRECTORY_METADATA",
                                                                               @"INSERT INTO DIRECTORY_METADATA_JUMPACTIONS_TMP (NAME, DIRECTORY_NAME) SELECT DIRECTORY_METADATA_JUMPACTIONS.NAME, DIRECTORY_METADATA.DIRECTORY_NAME FROM DIRECTORY_METADATA_JUMPACTIONS LEFT JOIN DIRECTORY_METADATA ON DIRECTORY_METADATA_JUMPACTIONS.METADATA_ID=DIRECTORY_METADATA.ID",
                                                                               @"INSERT INTO FILE_METADATA_TMP (FILENAME, CREATED_ON, CREATED_BY, CREATED_BY_EMAIL, MODIFIED_ON, MODIFIED_BY, PREVIEW_URL, THUMBNAIL_URL, SHARED, LOCKED, DIRECTORY_NAME) SELECT FILE_METADATA.FILENAME, FILE_METADATA.CREATED_ON, FILE_METADATA.CREATED_BY, FILE_METADATA.CREATED_BY_EMAIL, FILE_METADATA.MODIFIED_ON, FILE_METADATA.MODIFIED_BY, FILE_METADATA.PREVIEW_URL, FILE_METADATA.THUMBNAIL_URL, FILE_METADATA.SHARED, FILE_METADATA.LOCKED, DIRECTORY_METADATA.DIRECTORY_NAME FROM FILE_METADATA LEFT JOIN DIRECTORY_METADATA ON FILE_METADATA.DIRECTORY_METADATA_ID=DIRECTORY_METADATA.ID",
                                                                               @"INSERT INTO FILE_METADATA_JUMPACTIONS_TMP(NAME, FILENAME, DIRECTORY_NAME) SELECT FILE_METADATA_JUMPACTIONS.NAME, FILE_METADATA.FILENAME, DIRECTORY_METADATA.DIRECTORY_NAME FROM FILE_METADATA_JUMPACTIONS LEFT JOIN FILE_METADATA ON FILE_METADATA_JUMPACTIONS.METADATA_ID=FILE_METADATA.ID LEFT JOIN DIRECTORY_METADATA ON FILE_METADATA.DIRECTORY_METADATA_ID=DIRECTORY_METADATA.ID",
                                                                               @"INSERT INTO QUARANTINEITEMS_TMP (DIRECTORY, FILENAME, CREATED_ON, CREATED_BY, DESCRIPTION) SELECT DIRECTORY, FILENAME, CREATED_ON, CREATED_BY, DESCRIPTION FROM QUARANTINEITEMS",
                                                                               @"DROP TABLE FILEINFOS",
                                                                               @"DROP TABLE SYNCDIRECTORIES",
                                                                               @"DROP TABLE DIRECTORY_METADATA",
                                                                               @"DROP TABLE DIRECTORY_METADATA_JUMPACTIONS",
                                                                               @"DROP TABLE FILE_METADATA",
                                                                               @"DROP TABLE FILE_METADATA_JUMPACTIONS",
                                                                               @"DROP TABLE QUARANTINEITEMS",
                                                                               @"ALTER TABLE FILEINFOS_TMP RENAME TO FILEINFOS",
                                                                               @"ALTER TABLE SYNCDIRECTORIES_TMP RENAME TO SYNCDIRECTORIES",
                                                                               @"ALTER TABLE DIRECTORY_METADATA_TMP RENAME TO DIRECTORY_METADATA",
                                                                               @"ALTER TABLE DIRECTORY_METADATA_JUMPACTIONS_TMP RENAME TO DIRECTORY_METADATA_JUMPACTIONS",
                                                                               @"ALTER TABLE FILE_METADATA_TMP RENAME TO FILE_METADATA",
                                                                               @"ALTER TABLE FILE_METADATA_JUMPACTIONS_TMP RENAME TO FILE_METADATA_JUMPACTIONS",
                                                                               @"ALTER TABLE QUARANTINEITEMS_TMP RENAME TO QUARANTINEITEMS",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEINFOS ON 'FILEINFOS'('FILENAME','DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_SYNCDIRECTORIES ON 'SYNCDIRECTORIES'('DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_DIRECTORY_METADATA ON 'DIRECTORY_METADATA'('DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_FILE_METADATA ON 'FILE_METADATA'('FILENAME','DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_DIRECTORY_METADATA_JUMPACTIONS ON 'DIRECTORY_METADATA_JUMPACTIONS'('NAME','DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_FILE_METADATA_JUMPACTIONS ON 'FILE_METADATA_JUMPACTIONS'(NAME,'FILENAME','DIRECTORY_NAME')",
                                                                               @"CREATE UNIQUE INDEX IDX_FILEQUARANTINE ON 'QUARANTINEITEMS'('DIRECTORY','FILENAME')",
                                                                               string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 4, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                           }),

                                 new DbUpdateTask(new DbVersion(2, 6, 0), new List<string>
                                                                             {
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN ACCOUNT_ID VARCHAR(260)",
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN FOLDERMAPPING_ID VARCHAR(260)",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 6, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                                 new DbUpdateTask(new DbVersion(2, 12, 0), new List<string>
                                                                             {
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN IS_READ INTEGER",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 12, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                                 new DbUpdateTask(new DbVersion(2, 13, 0), new List<string>
                                                                             {
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN AFFECT_SYNC_STATE INTEGER",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 13, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                                 new DbUpdateTask(new DbVersion(2, 13, 1), new List<string>
                                                                             {
                                                                                 string.Format(@"INSERT INTO FILEFILTERS VALUES(8,'\.drive$','{0}','{1}','{2}')", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"), "default settings", "Ignoring the .drive folder"),
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 13, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                                 new DbUpdateTask(new DbVersion(2, 14, 0), new List<string>
                                                                             {
                                                                                 @"DROP TABLE SYNCERRORS",
                                                                                 @"CREATE TABLE IF NOT EXISTS SYNCERRORS 
                    (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                    DIRECTORY VARCHAR(65535) NOT NULL,  
                    FILENAME VARCHAR(65535), 
                    CREATED_ON TEXT NOT NULL, 
                    CREATED_BY TEXT NOT NULL, 
                    SEVERITY INTEGER NOT NULL,
                    MESSAGE TEXT NOT NULL,
                    ACCOUNT_ID VARCHAR(260),
                    FOLDERMAPPING_ID VARCHAR(260),
                    IS_READ INTEGER NOT NULL,
                    AFFECT_SYNC_STATE INTEGER NOT NULL)",
                                                                                 @"CREATE UNIQUE INDEX IDX_SYNCERROS ON 'SYNCERRORS'('ID','DIRECTORY','FILENAME')",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 14, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                                 new DbUpdateTask(new DbVersion(2, 16, 0), new List<string>
                                                                             {
                                                                                 "ALTER TABLE DIRECTORY_METADATA ADD COLUMN DIRECTORY_ID VARCHAR(260)",
                                                                                 "ALTER TABLE DIRECTORY_METADATA ADD COLUMN CREATED_BY INTEGER",
                                                                                 "ALTER TABLE DIRECTORY_METADATA ADD COLUMN EXTENDED_PERMISSION_JSON VARCHAR(65535)",
                                                                                 "ALTER TABLE FILE_METADATA DROP COLUMN CREATED_BY",
                                                                                 "ALTER TABLE FILE_METADATA ADD COLUMN CREATED_BY INTEGER",
                                                                                 "ALTER TABLE FILE_METADATA DROP COLUMN MODIFIED_BY",
                                                                                 "ALTER TABLE FILE_METADATA ADD COLUMN MODIFIED_BY INTEGER",
                                                                                 "ALTER TABLE FILE_METADATA ADD COLUMN EXTENDED_OBJECT_PERMISSION_JSON VARCHAR(65535)",
                                                                                 @"ALTER TABLE FILE_METADATA ADD COLUMN VERSION VARCHAR(65535)",
                                                                                 "DELETE FROM SYNCDIRECTORIES",
                                                                                 "DELETE FROM FILEINFOS",
                                                                                 "DELETE FROM DIRECTORY_METADATA",
                                                                                 "DELETE FROM FILE_METADATA",
                                                                                 "DELETE FROM DIRECTORY_METADATA_JUMPACTIONS",
                                                                                 "DELETE FROM FILE_METADATA_JUMPACTIONS",
                                                                                 @"CREATE TABLE IF NOT EXISTS ACTIVITYLOG
                    (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    CREATED_ON TEXT NOT NULL,
                    DIRECTORY VARCHAR(65535) NOT NULL,
                    DIRECTORY_ID VARCHAR(255) NOT NULL,
                    FILENAME VARCHAR(65535),
                    OLD_FILENAME VARCHAR(65535),
                    ACTIVITY_TYPE INTEGER NOT NULL,
                    ORIGIN_DESTINATION VARCHAR(65535),
                    CREATED_BY INTEGER,
                    MODIFIED_BY INTEGER,
                    DISPLAYNAME VARCHAR(255),
                    IS_DIRECTORY INTEGER NOT NULL,
                    STACK_COUNT INTEGER,
                    ADDED_PARTICIPANTS_JSON VARCHAR(65535),
                    REMOVED_PARTICIPANTS_JSON VARCHAR(65535),
                    HAS_LINK INTEGER)",
                                                                                 @"CREATE UNIQUE INDEX IDX_ACTIVITYLOG ON 'ACTIVITYLOG'('ID')",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 16, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                               new DbUpdateTask(new DbVersion(2, 17, 0), new List<string>
                                                                             {
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN ERROR_CLASS VARCHAR(260)",
                                                                                 "ALTER TABLE SYNCERRORS ADD COLUMN ERROR_VALUE VARCHAR(260)",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 17, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             }),

                              new DbUpdateTask(new DbVersion(2, 17, 1), new List<string>
                                                                             {
                                                                                 "ALTER TABLE FILEFILTERS ADD COLUMN GLOBPATTERN VARCHAR(300)",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '\Thumbs.db' WHERE ID = 0",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '\desktop.ini' WHERE ID = 1",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '\.DS_Store' WHERE ID = 2",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '\icon\\r' WHERE ID = 3",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '.drivepart' WHERE ID = 4",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '.lock' WHERE ID = 5",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '~$*' WHERE ID = 6",
                                                                                 @"UPDATE FILEFILTERS SET GLOBPATTERN = '.~*#' WHERE ID = 7",
                                                                                 string.Format(@"UPDATE TABLEVERSION Set MAJOR='{0}',MINOR='{1}',REVISION={2}, DB_CREATEAD_ON='{3}' where rowid='1'", 2, 17, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff")),
                                                                             })
                            };

            // Both script lists are built before these assignments, and every DateTime.Now inside
            // them is evaluated here in the constructor. The timestamps written into TABLEVERSION
            // and FILEFILTERS therefore record when this instance was constructed, not when the
            // scripts later run. latestVersion is already set at this point, because the static
            // field initializer runs before any instance can be created.
            this.connectionString = connectionString;
            // The factory is the only source of connections in this class. Every call site passes
            // string.Empty and casts the result to SQLiteConnection, so a factory that returns
            // another connection type makes those casts throw InvalidCastException.
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Gets the assembly version of CyleVel.exe
        /// </summary>
        /// <returns>DbVersion instance.</returns>
        private static DbVersion GetVersion()
        {
            //set the assembly
            AssemblyInfo.Assembly = System.Reflection.Assembly.GetCallingAssembly();
            var version = AssemblyInfo.AssemblyVersion.Split('.');

            // The try covers only the conversion and indexing. A part that is not a number gives
            // FormatException, and a string with fewer than three parts gives
            // IndexOutOfRangeException; both are logged and rethrown.
            try
            {
                return new DbVersion(Convert.ToInt32(version[0]), Convert.ToInt32(version[1]), Convert.ToInt32(version[2]));
            }
            catch (Exception exception)
            {
                //log error message.
                Logger.Error(exception.Message);
                // As in the other catch blocks of this class, the message goes to the error log
                // and the stack trace goes only to verbose output.
                Logger.Verbose(exception.StackTrace);
                // Because this runs inside a static field initializer, the rethrown exception
                // reaches callers wrapped in a TypeInitializationException on first use of the
                // class. The type then cannot be used for the rest of the process.
                throw;
            }
        }

        /// <summary>
        /// Checks if the given table exists in the data base.
        /// </summary>
        /// <param name="tableName">Name of table to check.</param>
        private bool TableExits(string tableName)
        {
            // sqlite_master lists every schema object. Filtering on type 'table' means an index or
            // view that happens to have the given name is not counted. The table name is bound
            // through the @tableName parameter rather than formatted into the SQL text.
            const string CHECK_IF_TABLEEXISTS = @"SELECT * FROM sqlite_master where type='table' and tbl_name=@tableName";
            // Starts as false, so the method reports false when the query returns no rows.
            var tableExists = false;

            // A separate, short-lived connection is opened just for this check and closed when the
            // using block ends. That happens before UpdateDatabase opens the connection it runs
            // the update tasks on.
            using (var connection = (SQLiteConnection)connectionFactory.CreateConnection(string.Empty))
            {
                // The connection must be open before the command executes; it is closed again by
                // the surrounding using block.
                connection.Open();
                // The using declaration disposes the command when the enclosing using block ends,
                // after the reader has been disposed.
                using var command = new SQLiteCommand(connection) { CommandText = CHECK_IF_TABLEEXISTS };
                // The size argument is read from tableName.Length, so a null name throws
                // NullReferenceException here before any query runs. Setting ParameterName to
                // @tableName in the initializer is what binds this value to the placeholder in the
                // SQL.
                command.Parameters.Add(new SQLiteParameter(System.Data.DbType.AnsiString, tableName.Length, "type") { Value = tableName, ParameterName = "@tableName" });

                // The reader is disposed before the command and the connection, in reverse order
                // of creation.
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Any row at all means the table exists, and the row contents are never read.
                    // The comparison on tbl_name uses SQLite's default binary collation, so the
                    // name must match the case used when the table was created. UpdateDatabase
                    // passes TABLEVERSION, the spelling used by the create statements.
                    if (reader.HasRows)
                    {
                        // Set only inside the reader block; every other path leaves the initial
                        // false.
                        tableExists = true;
                    }
                }
            }

            // Returned after the reader, command and connection have all been disposed.
            return tableExists;
        }

        /// <summary>
        /// Get the DB version for the database.
        /// </summary>
        private DbVersion GetDbVersion()
        {
            // Called by UpdateDatabase only after TableExits has reported TABLEVERSION as present,
            // because selecting from a missing table would throw. Like the table check, it uses
            // its own connection, closed before the update connection opens.
            using (var connection = (SQLiteConnection)connectionFactory.CreateConnection(string.Empty))
            {
                // Opened explicitly, because the factory's connection is used here without being
                // opened elsewhere first.
                connection.Open();
                // Disposed together with the connection at the end of the outer using block.
                using var command = new SQLiteCommand(connection);
                // Every column is selected, but only MAJOR, MINOR and REVISION are read below, by
                // name; DB_CREATEAD_ON is ignored.
                command.CommandText = "SELECT * FROM TABLEVERSION";

                // The reader is positioned before the first row until Read is called.
                using (var reader = command.ExecuteReader())
                {
                    // The result of Read is not checked, so this relies on TABLEVERSION holding at
                    // least one row. Only the first row returned is used. The creation script and
                    // the 0.5.0 task each insert one row, and every later task updates only rowid
                    // 1.
                    reader.Read();
                    // Convert.ToInt32 accepts both stored forms. The creation script inserts the
                    // numbers unquoted, while update tasks write MAJOR and MINOR as quoted
                    // strings; because these columns have no declared type, SQLite keeps the
                    // quoted values as text. For example, stored values '2', '17' and 1 all become
                    // DbVersion(2, 17, 1).
                    return new DbVersion(Convert.ToInt32(reader["MAJOR"]), Convert.ToInt32(reader["MINOR"]), Convert.ToInt32(reader["REVISION"]));
                }
            }
        }

        /// <summary>
        /// Executes all commands provided within the data base.
        /// </summary>
        /// <param name="connection">Data base to connect to run commands.</param>
        /// <param name="commands">Commands to run.</param>
        /// <param name="transaction">Transaction to pick up.</param>
        private void ExecuteCommands(SQLiteConnection connection, IEnumerable<string> commands, SQLiteTransaction transaction = null)
        {
            // Commands run one at a time in list order, and the scripts depend on that order. A
            // table must exist before its index is created, and a copy into a _TMP table must
            // finish before the source table is dropped. The first command that fails throws out
            // of the loop, and none of the commands after it run.
            foreach (var command in commands)
            {
                // Without a transaction, each statement runs in SQLite's autocommit mode and is
                // kept as soon as it finishes. With a transaction, every statement joins it and
                // nothing is kept until the caller commits. The affected-row count returned by
                // ExecuteNonQuery is discarded, so a DELETE or UPDATE that matches no rows is not
                // treated as an error.
                using (var cmd = transaction != null ? new SQLiteCommand(command, connection, transaction) : new SQLiteCommand(command, connection))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes all commands provided within the data base transactional.
        /// </summary>
        /// <param name="connection">Data base to connect to run commands.</param>
        /// <param name="commands">Commands to run.</param>
        private void ExecuteCommandsTransactional(SQLiteConnection connection, IEnumerable<string> commands)
        {
            // One transaction wraps the whole list, so a failing command leaves none of the
            // earlier statements applied to the file.
            using (var transaction = connection.BeginTransaction())
            {
                // The try surrounds both execution and commit, so a failure during the commit is
                // also rolled back and rethrown.
                try
                {
                    // Passing the transaction makes every command enlist in it instead of
                    // autocommitting.
                    ExecuteCommands(connection, commands, transaction);
                    // Commit is reached only when every command in the list has succeeded.
                    transaction.Commit();
                }
                catch (Exception exception)
                {
                    // This is logged once here. CreateDatabaseIfNotExists logs the message again
                    // when the exception reaches its own catch block.
                    Logger.Error(exception.Message);
                    // The stack trace is written only at verbose level.
                    Logger.Verbose(exception.StackTrace);
                    // The explicit rollback undoes every statement already run in the list before
                    // the exception leaves this method.
                    transaction.Rollback();
                    // throw; keeps the original stack trace for the callers' catch blocks.
                    throw;
                }
            }
        }
        #region IDbCreator Implementation

        /// <summary>
        /// Verifies databases existence, and creates if not exist.
        /// </summary>
        public bool CreateDatabaseIfNotExists(IList<string> commands = null)
        {
            // A null argument selects the full creation script built in the constructor. A caller
            // may pass any other list, which then runs under the same all-or-nothing transaction.
            // An empty list commits an empty transaction and the method still returns true.
            commands = commands ?? creationCommands;

            // Logs the full name of the loaded SQLite assembly, including its version, at verbose
            // level before any database work.
            Logger.Verbose(typeof(SQLiteConnection).Assembly.FullName);
            // The collation setup runs before the existence check, so it happens on every call,
            // including calls that return false because the file already exists. It receives the
            // current thread's culture as it is at the moment of the call.
            SqLiteCaseInsensitiveCollation.Initialize(System.Threading.Thread.CurrentThread.CurrentCulture);

            // Existence is judged only by whether the file named by DatabaseName is on disk. An
            // existing file is left untouched even if it is empty or missing tables; bringing its
            // schema forward is the job of UpdateDatabase.
            if (File.Exists(connectionString.DatabaseName))
            {
                // Logged at info level so the log shows which path was taken.
                Logger.Info(string.Format("Database {0} already exists", connectionString.DatabaseName));
                // false means nothing was built, not that the call failed; failures are reported
                // by throwing.
                return false;
            }

            // Logged before any connection is opened.
            Logger.Info(string.Format("Building database {0}", connectionString.DatabaseName));

            // The try covers opening the connection and running the script, so a failure in either
            // step reaches the cleanup below.
            try
            {
                // Every creation step uses this one connection.
                using (var connection = (SQLiteConnection)connectionFactory.CreateConnection(string.Empty))
                {
                    // Opening the connection is the first step that touches the file on disk, so a
                    // failure from here on may leave a file behind. The catch below checks for
                    // such a file.
                    connection.Open();
                    // All creation statements run in one transaction in list order: TABLEVERSION
                    // and its row, then the tables, the default FILEFILTERS rows with IDs 0 to 7,
                    // and finally the unique indexes. The CREATE UNIQUE INDEX statements have no
                    // IF NOT EXISTS clause, so this script only succeeds on a file that does not
                    // already hold those indexes. That is the situation the existence check above
                    // selects.
                    ExecuteCommandsTransactional(connection, commands);
                    // true is returned only after the commit. The connection is disposed as the
                    // return leaves the using block.
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Only the message is logged here. If the failure came from the transactional run,
                // its stack trace was already written to verbose output there.
                Logger.Error(exception.Message);
                // The partly built file is removed because the existence check above would
                // otherwise make every later call return false and never rebuild it.
                if (File.Exists(connectionString.DatabaseName))
                {
                    // If this delete itself fails, its exception replaces the original one.
                    File.Delete(connectionString.DatabaseName);
                }
                // Rethrown so callers see the original failure; true is never returned on this
                // path.
                throw;
            }
        }

        /// <summary>
        /// Gets all update tasks.
        /// </summary>
        public IReadOnlyCollection<DbUpdateTask> UpdateTasks { get { return updateTasks.AsReadOnly(); } }

        /// <summary>
        /// Removes the entire database and all of its contents.
        /// </summary>
        public void RemoveDatabase()
        {
            // Does nothing when the file is absent, so a second call has no effect.
            if (File.Exists(connectionString.DatabaseName))
            {
                // A full collection lets undisposed connection and command objects that are no
                // longer referenced become eligible for finalization. Connections that are still
                // referenced elsewhere are not affected by this.
                GC.Collect();
                // Waiting for pending finalizers ensures those objects have released whatever they
                // held on the file before the delete runs.
                GC.WaitForPendingFinalizers();
                // Nothing here catches exceptions, so any failure of the delete reaches the
                // caller.
                File.Delete(connectionString.DatabaseName);
            }
        }

        /// <summary>
        /// Backups the database
        /// </summary>
        /// <param name="id"></param>
        /// <returns>true if backup got exist or false</returns>
        public bool BackupDatabase(string id)
        {
            // Returns false without copying anything when the database file does not exist.
            if (File.Exists(connectionString.DatabaseName))
            {
                // The id is appended directly to the full file name with no separator. A database
                // named data.db and an id of _1 give data.db_1 in the same folder, so distinct ids
                // give distinct backup files.
                var dbBackupFileName = connectionString.DatabaseName + id;
                // The file is copied as it is on disk; no connection is opened here. Exceptions
                // from the copy are not caught and reach the caller.
                File.Copy(connectionString.DatabaseName, dbBackupFileName);

                // Success is confirmed by checking that the target file now exists, rather than by
                // relying on the copy call alone.
                if (File.Exists(dbBackupFileName))
                    return true;
            }

            // Reached when the source is missing or the copy left no target file.
            return false;
        }

        /// <summary>
        /// If there is an update needed it will execute it.
        /// </summary>
        public DbVersion UpdateDatabase()
        {
            // Stays null unless at least one task runs, so a null return means no task was
            // executed. Otherwise it ends as the version of the last task that ran.
            DbVersion version = null;
            // The info lines below trace each decision about which tasks ran and which were
            // skipped.
            Logger.Info("Checking if a database update is required:");

            try
            {
                // 0.0.0 represents a database with no version table, and it compares below every
                // task version, so all tasks run from 0.5.0 onward. That first task is the one
                // that creates TABLEVERSION and inserts its row, which the later tasks update.
                var currentDbVersion = new DbVersion(0, 0, 0);

                // The table check and the version read each use their own short-lived connection,
                // finished before the update connection below is opened.
                if (TableExits("TABLEVERSION"))
                {
                    // For a file built by the creation script, this is the version parsed from the
                    // assembly, so only tasks whose version is above it can run.
                    currentDbVersion = GetDbVersion();
                    Logger.Info("Current DB Version is: " + currentDbVersion);
                }

                // Records whether any task ran, because the commit below is skipped when none did.
                bool updateExecuted = false;
                // This single connection carries the transaction that all pending tasks share.
                using (var connection = (SQLiteConnection)connectionFactory.CreateConnection(string.Empty))
                {
                    // The connection must be open before a transaction can begin on it.
                    connection.Open();

                    // One transaction spans every pending task, not one per task. If any command
                    // of any task throws, control leaves this using block without a commit.
                    // Disposing the uncommitted transaction then rolls back every task already run
                    // in it, including their TABLEVERSION updates, so the stored version and the
                    // schema stay as they were before the call.
                    using (var transaction = connection.BeginTransaction())
                    {
                        // Logs the total number of known tasks, not the number that will run.
                        Logger.Info(string.Format("Number of DB UpdateTasks: {0}", updateTasks.Count));
                        // Tasks are visited in list order and are not sorted, so the list must
                        // stay in ascending version order. Each script assumes the schema left by
                        // the ones before it, and the returned version is simply the last task
                        // executed.
                        foreach (var dbUpdateTask in updateTasks)
                        {
                            // Compares with DbVersion's > operator against the stored version. For
                            // example, a database at 2.13.0 skips every task up to and including
                            // 2.13.0, then runs 2.13.1, 2.14.0, 2.16.0, 2.17.0 and 2.17.1 in that
                            // order, and the method returns 2.17.1. A task equal to the stored
                            // version is skipped.
                            if (dbUpdateTask.Version > currentDbVersion)
                            {
                                // Logged before the task's commands run, so the last such line in
                                // the log names the task that was running when a failure occurred.
                                Logger.Info(string.Format("Executing update task {0}", dbUpdateTask.Version));
                                // The task's commands join the shared transaction. Each task's
                                // last command rewrites rowid 1 of TABLEVERSION with that task's
                                // version, so the stored version advances inside the same
                                // transaction as the schema changes.
                                ExecuteCommands(connection, dbUpdateTask.UpdateCommands, transaction);
                                // Set on the first executed task and never cleared.
                                updateExecuted = true;
                                // Overwritten by each executed task, so it ends as the version of
                                // the last one.
                                version = dbUpdateTask.Version;
                            }
                            else
                            {
                                // Skipped tasks are only logged; their commands are never run.
                                Logger.Info(string.Format("Skipping update task {0} for running version {1}",
                                    dbUpdateTask.Version, currentDbVersion));
                            }
                        }

                        // With no executed task there is nothing to commit, and the transaction is
                        // simply disposed.
                        if (updateExecuted)
                        {
                            // The commit makes all executed tasks durable together.
                            transaction.Commit();
                            // Logged only after the commit has returned.
                            Logger.Info("Database update committed successfully.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors from the table check, the version read, opening the connection or any
                // task command all arrive here.
                Logger.Error(exception.Message);
                // The stack trace goes to verbose output, as in the other catch blocks.
                Logger.Verbose(exception.StackTrace);
                // Rethrown, so no version is returned when the update fails.
                throw;
            }

            // null when the database was already at or above every task version; otherwise the
            // version of the last task committed.
            return version;
        }
        #endregion IDbCreator Implementation
    }
}

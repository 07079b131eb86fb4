/*
 * Writes DotDrive log messages through a dedicated log4net logger whose rolling file sits in the
 * local application directory. The static constructor builds that logger and its appender once,
 * before any member is used. Init then sets the level on both the repository root and this logger
 * and stores it in traceLevel, which LogLevel maps back to a TraceLevel. Every logging method
 * checks the public DisableLogging flag first, so setting it silences output without changing
 * log4net levels.
 */
using System;
using System.Diagnostics;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Logging.DotDriveLogging
{
    using System.Globalization;
    using System.Reflection;
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;

    public static class DotDriveLogger
    {
        static readonly ILog log;
        /// <summary>
        /// Last log4net level chosen by Init; LogLevel reads it.
        /// </summary>
        private static Level traceLevel;
        public static System.Diagnostics.TraceLevel LogLevel
        {
            get
            {
                // Off, Info, Warn and Error map back one to one, and Debug maps to Verbose.
                if (traceLevel == Level.Off)
                {
                    return System.Diagnostics.TraceLevel.Off;
                }

                if (traceLevel == Level.Info)
                {
                    return System.Diagnostics.TraceLevel.Info;
                }

                if (traceLevel == Level.Warn)
                {
                    return System.Diagnostics.TraceLevel.Warning;
                }

                if (traceLevel == Level.Error)
                {
                    return System.Diagnostics.TraceLevel.Error;
                }

                if (traceLevel == Level.Debug)
                {
                    return System.Diagnostics.TraceLevel.Verbose;
                }

                // Any other level, including the log4net Verbose level that Init stores for
                // TraceLevel.Verbose, also reports Verbose.
                return System.Diagnostics.TraceLevel.Verbose;
            }
        }

        /// <summary>
        /// Disables logging, this can be used by the configuration context menu, which changes the value in the corresponding registry key
        /// </summary>
        public static bool DisableLogging = false;

        static DotDriveLogger()
        {
            log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            DisableLogging = false;
            RegistryConfiguration registryConfiguration = new RegistryConfiguration(new DPCrypt());
            // The internal name is appended by plain concatenation, so the directory string must
            // already end with a separator: a directory ending in a separator plus the name X
            // gives that directory followed by X-DotDrive.log.
            string fullPath = new LocalApplicationDirectory(registryConfiguration).ApplicationDirectory + registryConfiguration.ApplicationNameInternal + "-DotDrive.log";
            Hierarchy hier = (Hierarchy)LogManager.GetRepository();
            var logger = hier.LoggerFactory.CreateLogger(hier, "DotDriveLogger");
            logger.Hierarchy = hier;
            // One backup file, rolling at 50,000,000 bytes, flushing after every message.
            logger.AddAppender(CreateFileAppender("DotDrive", fullPath, 1, true, 50000000));
            logger.Repository.Configured = true;
            logger.Level = log4net.Core.Level.Debug;
            // Replaces the logger fetched above with a wrapper around the logger that owns the
            // DotDrive appender, so the logging methods write through it.
            log = new LogImpl(logger);
        }
        public static void Init(TraceLevel logLevel)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            // The same level goes to the repository root and to this logger; TraceLevel.Verbose
            // and any unlisted value both select log4net Verbose, which sits below Debug.
            switch (logLevel)
            {
                case TraceLevel.Off:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Off;
                    break;
                case TraceLevel.Info:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Info;
                    break;
                case TraceLevel.Warning:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Warn;
                    break;
                case TraceLevel.Error:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Error;
                    break;
                case TraceLevel.Verbose:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Verbose;
                    break;
                default:
                    hierarchy.Root.Level = traceLevel = log4net.Core.Level.Verbose;
                    break;
            }

            ((Logger)log.Logger).Level = traceLevel;
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Builds an activated size-based rolling file appender whose layout writes a millisecond
        /// timestamp, the level padded to seven characters, the thread and the message.
        /// </summary>
        private static log4net.Appender.IAppender CreateFileAppender(string name, string fileName, int numFiles, bool autoFlush, long thresholdSize)
        {
            var patternLayout = new PatternLayout()
            {
                ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss.fff} %-7level [%thread] %message%newline"
            };

            patternLayout.ActivateOptions();

            // AppendToFile false starts a fresh file on each run; StaticLogFileName keeps writing
            // to the same name while older content rolls to numbered backups, at most numFiles of
            // them.
            var appender = new RollingFileAppender()
            {
                Name = name,
                AppendToFile = false,
                File = fileName,
                Layout = patternLayout,
                MaxSizeRollBackups = numFiles,
                MaxFileSize = thresholdSize,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                ImmediateFlush = autoFlush
            };

            // Settings take effect only after ActivateOptions, for the layout above as well as for
            // the appender.
            appender.ActivateOptions();
            return appender;
        }

        #region Logging Functions
        /// <summary>
        /// The format overloads use the invariant culture and check DisableLogging before
        /// formatting, so disabled logging skips that work; a call with only a message string binds
        /// to the plain overload, so braces in it are not parsed.
        /// </summary>
        public static void Info(string format, params object[] args) { if (!DisableLogging) Info(String.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void Info(string message) { if (!DisableLogging) log.Info(message); }
        public static void Warning(string format, params object[] args) { if (!DisableLogging) Warning(String.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void Warning(string message) { if (!DisableLogging) log.Warn(message); }
        public static void Error(string format, params object[] args) { if (!DisableLogging) Error(String.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void Error(string message) { if (!DisableLogging) log.Error(message); }
        public static void Verbose(string format, params object[] args) { if (!DisableLogging) Verbose(String.Format(CultureInfo.InvariantCulture, format, args)); }
        /// <summary>
        /// Verbose messages are written at log4net Debug, so they appear only while the level is
        /// Debug or lower.
        /// </summary>
        public static void Verbose(string message) { if (!DisableLogging) log.Debug(message); }
        #endregion
    }
}

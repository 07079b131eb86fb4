/*
 * Configures log4net on the root of the default repository and wraps one logger in static,
 * level-specific methods. An Init overload must run first. It adds a file appender that rolls by
 * size, and writes asynchronously when asked. It can also add console and trace appenders, and it
 * sets the root threshold, keeping that threshold in traceLevel for the LogLevel property. Every
 * message method checks DisableLogging. The format overloads format with the invariant culture and
 * then call the plain overload, which checks the flag again.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using ZenneNor.Public;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace ZenneNor
{
	/// <summary>
	/// Logg class that uses log4net as a framework. See http://logging.apache.org/log4net/
	/// This adds the possiblity for rolling log files and/or async file logging as well as
	/// outputting to the Visual Studio trace.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// The log4net
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The trace level indicator.
		/// </summary>
		private static Level traceLevel;


		/// <summary>
		/// Disables all logging when true.
		/// </summary>
		public static bool DisableLogging = false;

		/// <summary>
		/// Returns the current log level as TraceLevel enum.
		/// </summary>
		public static TraceLevel LogLevel
		{
			get
			{
				// Maps the stored log4net threshold back to a TraceLevel. Init only ever stores
				// Off, Info, Warn, Error or Verbose.
				if (traceLevel == Level.Off)
					return TraceLevel.Off;

				if (traceLevel == Level.Info)
					return TraceLevel.Info;

				if (traceLevel == Level.Warn)
					return TraceLevel.Warning;

				if (traceLevel == Level.Error)
					return TraceLevel.Error;

				if (traceLevel == Level.Debug)
					return TraceLevel.Verbose;

				// Reached for Level.Verbose, which Init stores for Verbose and for any unlisted
				// level, and for a null traceLevel before Init has run.
				return TraceLevel.Verbose;
			}
		}

		/// <summary>
		/// Initializes logging for this application.
		/// </summary>
		/// <param name="logLevel">Log level</param>
		/// <param name="autoFlush">Flushes the buffer after each message</param>
		/// <param name="logTextFile">File to write log messages to.</param>
		/// <param name="logConsole">If true will also log to Console.</param>
		public static void Init(TraceLevel logLevel, bool autoFlush, string logTextFile, bool logConsole)
		{
			// Defaults: roll at 1,000,000 bytes, keep 3 backups, write synchronously and send
			// nothing to trace.
			Init(logLevel, autoFlush, logTextFile, logConsole, 1000000, 3, false, false);
		}

		/// <summary>
		/// Initializes logging for this application.
		/// </summary>
		/// <param name="logLevel">Log level</param>
		/// <param name="autoFlush">Flushes the buffer after each message</param>
		/// <param name="logTextFile">File to write log messages to.</param>
		/// <param name="logConsole">If true will also log to Console.</param>
		/// <param name="asyncLogging">Async logging to file.</param>
		/// <param name="logTrace">Log to Visual Studio Output window.</param>
		public static void Init(TraceLevel logLevel, bool autoFlush, string logTextFile, bool logConsole, bool asyncLogging, bool logTrace)
		{
			Init(logLevel, autoFlush, logTextFile, logConsole, 1000000, 3, asyncLogging, logTrace);
		}

		/// <summary>
		/// Initializes logging for this application.
		/// </summary>
		/// <param name="logLevel">Log level</param>
		/// <param name="autoFlush">Flushes the buffer after each message</param>
		/// <param name="logTextFile">File to write log messages to.</param>
		/// <param name="logConsole">If true will also log to Console.</param>
		/// <param name="thresholdSize"></param>
		/// <param name="numFiles"></param>
		/// <param name="asyncLogging"></param>
		/// <param name="logTrace"></param>
		public static void Init(TraceLevel logLevel, bool autoFlush, string logTextFile, bool logConsole, long thresholdSize, int numFiles, bool asyncLogging, bool logTrace)
		{
			// Each call adds another set of appenders to the root logger, so after a second call
			// every message is written by both sets.
			var hierarchy = (Hierarchy)LogManager.GetRepository();

			// Set layout
			PatternLayout patternLayout = new PatternLayout();
			// Each line holds the timestamp to milliseconds, the level padded to seven characters,
			// the thread in brackets, then the message.
			patternLayout.ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss.fff} %-7level [%thread] %message%newline";
			patternLayout.ActivateOptions();

			// Create a rolling file appender
			RollingFileAppender roller = asyncLogging ? new AsynchronousFileAppender() : new RollingFileAppender();
			// An existing log file is overwritten when the appender starts, not appended to.
			roller.AppendToFile = false;
			roller.File = logTextFile;
			roller.Layout = patternLayout;
			// With size rolling and a static file name, the active file always keeps logTextFile's
			// name; when it reaches thresholdSize bytes it is moved to a numbered backup, and at
			// most numFiles backups are kept.
			roller.MaxSizeRollBackups = numFiles;
			roller.MaxFileSize = thresholdSize;
			roller.RollingStyle = RollingFileAppender.RollingMode.Size;
			roller.StaticLogFileName = true;
			roller.ImmediateFlush = autoFlush;
			// ActivateOptions has to come after the property assignments, because it applies them
			// and opens the file.
			roller.ActivateOptions();
			hierarchy.Root.AddAppender(roller);

			if (logConsole)
			{
				ConsoleAppender appender = new ConsoleAppender();
				appender.Layout = patternLayout;
				hierarchy.Root.AddAppender(appender);
			}

			if (logTrace)
			{
				TraceAppender traceAppender = new TraceAppender(patternLayout);
				hierarchy.Root.AddAppender(traceAppender);
			}

			// TraceLevel.Off gets the Off threshold, so nothing is logged. Any other unlisted value
			// falls to the default branch and gets the Verbose threshold, so everything is logged.
			switch (logLevel)
			{
				case TraceLevel.Off:
					hierarchy.Root.Level = traceLevel = Level.Off;
					break;
				case TraceLevel.Info:
					hierarchy.Root.Level = traceLevel = Level.Info;
					break;
				case TraceLevel.Warning:
					hierarchy.Root.Level = traceLevel = Level.Warn;
					break;
				case TraceLevel.Error:
					hierarchy.Root.Level = traceLevel = Level.Error;
					break;
				case TraceLevel.Verbose:
					hierarchy.Root.Level = traceLevel = Level.Verbose;
					break;
				default:
					hierarchy.Root.Level = traceLevel = Level.Verbose;
					break;
			}
			// Marks the repository as configured, so log4net uses the appenders added in code.
			hierarchy.Configured = true;
		}

		public static void Info(string format, params object[] args)
		{
			// Checking the flag before formatting skips the formatting work when logging is off;
			// the invariant culture keeps numbers and dates the same on every machine.
			if (!DisableLogging)
				Info(String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Info(string message)
		{
			if (!DisableLogging)
				log.Info(message);
		}

		public static void Warning(string format, params object[] args)
		{
			if (!DisableLogging)
				Warning(String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Warning(string message)
		{
			if (!DisableLogging)
				log.Warn(message);
		}

		public static void Error(string format, params object[] args)
		{
			if (!DisableLogging)
				Error(String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Error(string message)
		{
			if (!DisableLogging)
				log.Error(message);
		}

		public static void Verbose(string format, params object[] args)
		{
			if (!DisableLogging)
				Verbose(String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Verbose(string message)
		{
			// Verbose messages go out at log4net's Debug level. The Verbose threshold lets them
			// through; the Info, Warning and Error thresholds filter them out.
			if (!DisableLogging)
				log.Debug(message);
		}
	}
}

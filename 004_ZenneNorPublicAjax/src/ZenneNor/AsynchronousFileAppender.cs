/*
 * The rolling file appender of Logger.Init's asynchronous mode: the logging thread only fixes the
 * event's data and queues it, and one background thread writes the queued events in order
 * through the ordinary RollingFileAppender. Closing the appender writes what is still queued.
 */
using System.Collections.Concurrent;
using System.Threading;
using log4net.Appender;
using log4net.Core;

namespace ZenneNor
{
	/// <summary>
	/// A rolling file appender that writes on a background thread.
	/// </summary>
	public class AsynchronousFileAppender : RollingFileAppender
	{
		private readonly BlockingCollection<LoggingEvent> queue = new BlockingCollection<LoggingEvent>();

		private Thread writer;

		/// <summary>
		/// Applies the options and starts the writing thread.
		/// </summary>
		public override void ActivateOptions()
		{
			base.ActivateOptions();
			if (writer == null)
			{
				writer = new Thread(WriteQueued) { IsBackground = true, Name = "AsynchronousFileAppender" };
				writer.Start();
			}
		}

		protected override void Append(LoggingEvent loggingEvent)
		{
			// The thread and context values must be taken now, not when the event is written.
			loggingEvent.Fix = FixFlags.All;
			if (!queue.IsAddingCompleted)
				queue.Add(loggingEvent);
		}

		protected override void Append(LoggingEvent[] loggingEvents)
		{
			foreach (LoggingEvent loggingEvent in loggingEvents)
				Append(loggingEvent);
		}

		protected override void OnClose()
		{
			queue.CompleteAdding();
			if (writer != null)
				writer.Join(5000);
			base.OnClose();
		}

		private void WriteQueued()
		{
			foreach (LoggingEvent loggingEvent in queue.GetConsumingEnumerable())
				base.Append(loggingEvent);
		}
	}
}

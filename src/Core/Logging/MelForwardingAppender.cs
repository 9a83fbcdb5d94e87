using System;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Logging;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace MiteRix.Core.Logging
{
	/// <summary>
	/// Forwards log4net events to <see cref="ILoggerFactory"/> (e.g. <see cref="SentryLoggerFactory"/>) so MEL consumers and breadcrumbs work.
	/// </summary>
	public sealed class MelForwardingAppender : AppenderSkeleton
	{
		/// <summary>
		/// A static flag under a lock ensures only one forwarding appender is added per process,
		/// even with concurrent callers.
		/// </summary>
		private static readonly object AttachGate = new object();
		private static bool _attached;

		/// <summary>
		/// Set while an event crosses between log4net and MEL on this thread, so neither side sends
		/// it back: the MEL log4net provider would write it to the file appenders a second time.
		/// </summary>
		[ThreadStatic]
		internal static bool Forwarding;

		private readonly ILoggerFactory _loggerFactory;

		public MelForwardingAppender(ILoggerFactory loggerFactory)
		{
			_loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
		}

		public static void AttachToEntryAssembly(ILoggerFactory loggerFactory)
		{
			if (loggerFactory is null)
				return;

			lock (AttachGate)
			{
				if (_attached)
					return;

				var repository = log4net.LogManager.GetRepository(System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly());
				// Only a Hierarchy repository exposes a root logger; for any other kind nothing is
				// attached and a later call may retry.
				if (repository is not Hierarchy hierarchy)
					return;

				var appender = new MelForwardingAppender(loggerFactory);
				// ActivateOptions is required by log4net before an appender may receive events.
				appender.ActivateOptions();
				hierarchy.Root.AddAppender(appender);
				_attached = true;
			}
		}

		protected override void Append(log4net.Core.LoggingEvent loggingEvent)
		{
			if (loggingEvent?.Level is null || _loggerFactory == null || Forwarding)
				return;

			try
			{
				var category = loggingEvent.LoggerName ?? "log4net";
				var logger = _loggerFactory.CreateLogger(category);
				var message = loggingEvent.RenderedMessage;
				if (string.IsNullOrEmpty(message))
					message = loggingEvent.MessageObject?.ToString() ?? string.Empty;

				var exception = loggingEvent.ExceptionObject;
				var logLevel = MapLevel(loggingEvent.Level);
				// Non-standard levels fall into the nearest lower band; anything below Info
				// becomes Debug.
				Forwarding = true;
				logger.Log(logLevel, exception, message);
			}
			catch
			{
				// Never fail application logging from forwarding path.
			}
			finally
			{
				Forwarding = false;
			}
		}

		private static LogLevel MapLevel(log4net.Core.Level level)
		{
			if (level.Value >= log4net.Core.Level.Fatal.Value)
				return LogLevel.Critical;
			if (level.Value >= log4net.Core.Level.Error.Value)
				return LogLevel.Error;
			if (level.Value >= log4net.Core.Level.Warn.Value)
				return LogLevel.Warning;
			if (level.Value >= log4net.Core.Level.Info.Value)
				return LogLevel.Information;
			return LogLevel.Debug;
		}
	}
}

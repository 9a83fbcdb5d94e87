using System;
using Microsoft.Extensions.Logging;
using Sentry;

namespace MiteRix.Core.Logging
{
	/// <summary>
	/// Custom ILoggingFactory that automatically creates loggers. Automatic logs to Sentry are only sent for Warn and above.
	/// </summary>
	public class SentryLoggerFactory : ILoggerFactory
	{
		private readonly ILoggerFactory _innerFactory;

		public SentryLoggerFactory()
		{
			// Log4NetMelLoggerProvider keeps rolling files fed; entries below Information are
			// discarded before any provider sees them.
			_innerFactory = LoggerFactory.Create(builder =>
			{
				builder.AddConsole();
				builder.AddDebug();
				builder.AddProvider(new Log4NetMelLoggerProvider());
				builder.SetMinimumLevel(LogLevel.Information);
			});
		}

		public void AddProvider(ILoggerProvider provider)
		{
			_innerFactory.AddProvider(provider);
		}

		public ILogger CreateLogger(string categoryName)
		{
			var innerLogger = _innerFactory.CreateLogger(categoryName);
			// Every logger is wrapped so Warning and above also become Sentry breadcrumbs.
			return new SentryLoggerWrapperNonGeneric(innerLogger);
		}

		public void Dispose()
		{
			_innerFactory?.Dispose();
		}
	}

	public class SentryLoggerWrapperNonGeneric : ILogger
	{
		private readonly ILogger _innerLogger;

		public SentryLoggerWrapperNonGeneric(ILogger innerLogger)
		{
			_innerLogger = innerLogger;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			return _innerLogger.BeginScope(state);
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			return _innerLogger.IsEnabled(logLevel);
		}

		/// <summary>
		/// The inner loggers are written first, so a Sentry failure cannot stop file or console
		/// output.
		/// </summary>
		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			// Log to the inner logger first
			_innerLogger.Log(logLevel, eventId, state, exception, formatter);

			// Ship Warning and above automatically to Sentry as breadcrumbs
			if (logLevel < LogLevel.Warning)
				return;

			try
			{
				// Format the message
				var message = formatter != null ? formatter(state, exception) : state?.ToString();

				if (!string.IsNullOrEmpty(message))
				{
					// Create a breadcrumb for the log message
					var level = MapBreadcrumbLevel(logLevel);
					var data = exception != null
						? new System.Collections.Generic.Dictionary<string, string?>
						  {
							  ["exception"] = exception.GetType().Name
						  }
						: null;

					SentrySdk.AddBreadcrumb(
						message: message!,
						category: "log",
						data: data,
						level: level);
				}

				// For Error and Critical levels, also capture as exceptions if present
				if (exception != null && (logLevel == LogLevel.Error || logLevel == LogLevel.Critical))
				{
					// Only Error and Critical with an exception are captured as Sentry events;
					// other warnings stay as breadcrumbs.
					SentrySdk.CaptureException(exception);
				}
			}
			catch
			{
				// Silently fail to prevent logging errors from crashing the application
			}
		}

		private static global::Sentry.BreadcrumbLevel MapBreadcrumbLevel(LogLevel logLevel)
		{
			if (logLevel >= LogLevel.Critical)
				return global::Sentry.BreadcrumbLevel.Fatal;
			if (logLevel >= LogLevel.Error)
				return global::Sentry.BreadcrumbLevel.Error;
			return global::Sentry.BreadcrumbLevel.Warning;
		}
	}
}

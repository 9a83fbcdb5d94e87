using log4net.Appender;
using log4net.Core;
using Sentry;

namespace MiteRix.Core.Logging
{
	/// <summary>
	/// A log4net appender that sends breadcrumbs to Sentry instead of sending events.
	/// Breadcrumbs are low-severity events that help provide context for errors when they occur.
	/// </summary>
	public sealed class SentryBreadcrumbAppender : AppenderSkeleton
	{
		protected override void Append(LoggingEvent loggingEvent)
		{
			// Events below Warn are dropped, so Info and Debug never become breadcrumbs.
			if (loggingEvent is null || loggingEvent.Level is null)
				return;

			// Only send breadcrumbs for Warn level and above to avoid flooding Sentry
			if (loggingEvent.Level.Value < Level.Warn.Value)
				return;

			try
			{
				var message = loggingEvent.RenderedMessage;
				// When rendering yields nothing the raw message object is tried, and an entry with
				// no text at all is skipped.
				if (string.IsNullOrEmpty(message))
					message = loggingEvent.MessageObject?.ToString();

				if (string.IsNullOrEmpty(message))
					return;

				var level = MapLevel(loggingEvent.Level);
				// Only the exception type name is attached, keeping messages and stack text out of
				// breadcrumb data.
				var data = loggingEvent.ExceptionObject != null
					? new System.Collections.Generic.Dictionary<string, string?>
					  {
						  ["exception"] = loggingEvent.ExceptionObject.GetType().Name
					  }
					: null;

				SentrySdk.AddBreadcrumb(
					message: message,
					category: "log",
					data: data,
					level: level);
			}
			catch
			{
				// Silently fail - don't let logging errors crash the application
			}
		}

		private static BreadcrumbLevel MapLevel(Level level)
		{
			if (level.Value >= Level.Error.Value)
				return BreadcrumbLevel.Error;
			if (level.Value >= Level.Warn.Value)
				return BreadcrumbLevel.Warning;
			return BreadcrumbLevel.Info;
		}
	}
}

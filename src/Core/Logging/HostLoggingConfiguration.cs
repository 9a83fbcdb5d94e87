using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Logging;

/// <summary>
/// Host logging for the add-ins: everything goes to the log4net files.
/// </summary>
public static class HostLoggingConfiguration
{
    public static void ConfigureAddIn(HostBuilderContext context, ILoggingBuilder logging)
    {
        logging.ClearProviders();
        logging.AddProvider(new Log4NetMelLoggerProvider());
        logging.SetMinimumLevel(LogLevel.Information);
    }
}

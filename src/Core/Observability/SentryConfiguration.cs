/*
 * Chooses the Sentry traces sample rate. An explicit sentryTracesSampleRate value in [0, 1] wins.
 * Otherwise the rate comes from the trimmed, lower-cased environment value, and null configuration
 * or unknown environments fall back to 0.1.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Configuration;

namespace MiteRix.Core.Observability
{
    /// <summary>
    /// Resolves Sentry performance tracing options (sample rate varies by environment).
    /// </summary>
    public static class SentryConfiguration
    {
        public static double GetTracesSampleRate(IConfiguration configuration)
        {
            if (configuration == null)
                return 0.1;

            // For example, "0.5" returns 0.5, while "1.5" or "abc" falls through to the
            // environment mapping.
            if (TryParseSampleRate(configuration["sentryTracesSampleRate"], out var explicitRate))
                return explicitRate;

            // A missing environment counts as production; " Dev " becomes "dev" and maps to 1.0.
            var environment = (configuration["environment"] ?? "production").Trim().ToLowerInvariant();
            return environment switch
            {
                "production" or "prod" => 0.1,
                "staging" or "stage" or "qa" or "uat" => 0.25,
                "local" or "dev" or "development" => 1.0,
                _ => 0.1
            };
        }

        private static bool TryParseSampleRate(string value, out double rate)
        {
            rate = 0;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                return false;

            // Out-of-range values are rejected and the out value is reset to 0.
            if (rate < 0 || rate > 1)
            {
                rate = 0;
                return false;
            }

            return true;
        }
    }
}

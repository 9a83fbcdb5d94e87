/*
 * Strips secret values before they are logged. SerializeForLog turns an object into a JSON tree
 * and replaces the value of any property whose name is in the sensitive list, at any depth.
 * RedactUrlForLog applies the same list to query-string keys. Both methods return a fallback
 * string instead of throwing when parsing or serialization fails.
 */
using System;
using System.Net.Http;
using MiteRix.Core.Observability;
using Newtonsoft.Json;

namespace MiteRix.Core.Logging
{
    /// <summary>
    /// Redacts sensitive fields (tokens, session IDs) from log messages and URLs.
    /// </summary>
    public static class LoggingRedaction
    {
        /// <summary>
        /// Compared by IsSensitiveKey ordinally and case-insensitively against both JSON property
        /// names and query keys, so "Token" and "TOKEN" also match.
        /// </summary>
        private static readonly string[] SensitivePropertyNames =
        {
            "token",
            "sessionId",
            "session_id",
            "accessToken",
            "refreshToken",
            "authorization",
            "code",
            "sytarexToolsSessionId"
        };

        /// <summary>
        /// Serializes a value to JSON with sensitive fields redacted.
        /// </summary>
        public static string SerializeForLog(object value)
        {
            if (value == null)
                return "null";

            try
            {
                var json = Newtonsoft.Json.Linq.JToken.FromObject(value);
                RedactSensitiveProperties(json);
                return json.ToString(Formatting.None);
            }
            catch
            {
                // If the value cannot be serialized, only its type name is returned, so none of
                // its contents reach the log.
                return value.GetType().Name;
            }
        }

        /// <summary>
        /// Redacts token query parameters from URLs before logging or breadcrumb capture.
        /// </summary>
        public static string RedactUrlForLog(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;

            try
            {
                var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                // A relative URL keeps its path; only the part after the first "?" is scanned, so
                // "a?token=x&b=1" becomes "a?token=<redacted>&b=1".
                if (!uri.IsAbsoluteUri)
                {
                    var queryStart = url.IndexOf('?');
                    // With no "?", the whole string is treated as a query; for example, "token=x"
                    // becomes "token=<redacted>".
                    return queryStart < 0 ? RedactQueryString(url) : url.Substring(0, queryStart + 1) + RedactQueryString(url.Substring(queryStart + 1));
                }

                // For absolute URLs, only the query is rewritten; the scheme, host and path come
                // back from UriBuilder.
                var builder = new UriBuilder(uri)
                {
                    Query = RedactQueryString(uri.Query.TrimStart('?'))
                };
                return builder.Uri.ToString();
            }
            catch
            {
                // If the Uri constructor throws, the entire input is scanned as a query string.
                return RedactQueryString(url);
            }
        }

        private static string RedactQueryString(string query)
        {
            if (string.IsNullOrEmpty(query))
                return query;

            var parts = query.TrimStart('?').Split('&');
            for (var i = 0; i < parts.Length; i++)
            {
                var separatorIndex = parts[i].IndexOf('=');
                // Parts without "=" or with an empty key, such as "flag" or "=x", are left
                // unchanged.
                if (separatorIndex <= 0)
                    continue;

                var key = parts[i].Substring(0, separatorIndex);
                if (IsSensitiveKey(key))
                    parts[i] = $"{key}=<redacted>";
            }

            return string.Join("&", parts);
        }

        private static void RedactSensitiveProperties(Newtonsoft.Json.Linq.JToken token)
        {
            if (token is Newtonsoft.Json.Linq.JObject obj)
            {
                foreach (var prop in obj.Properties())
                {
                    // A matching property is replaced whole, so nested objects or arrays under it
                    // are dropped rather than searched.
                    if (IsSensitiveKey(prop.Name))
                        prop.Value = "<redacted>";
                    else
                        RedactSensitiveProperties(prop.Value);
                }

                return;
            }

            // Array items are walked one by one; primitive values are neither objects nor arrays
            // and are left as they are.
            if (token is Newtonsoft.Json.Linq.JArray array)
            {
                foreach (var item in array)
                    RedactSensitiveProperties(item);
            }
        }

        private static bool IsSensitiveKey(string key)
        {
            foreach (var sensitive in SensitivePropertyNames)
            {
                if (string.Equals(key, sensitive, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}

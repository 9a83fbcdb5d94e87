/*
 * Turns product actions into named events through IObservabilityService.TrackEvent, passing a
 * fixed event name, an optional property dictionary and the caller's source. Each helper uses a
 * null-conditional call, so a null service silently skips the event and callers need no checks.
 * The two schedule-sync helpers share BuildSyncScheduleProperties, and the failure variant adds a
 * reason to its result. TrackAuthCompleted updates the observability context from the active user
 * before sending its event.
 */
using System.Collections.Generic;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Services.Contracts;

namespace MiteRix.Core.Observability
{
    /// <summary>Reusable product usage tracking helpers (ribbon commands, etc.).</summary>
    public static class ObservabilityTelemetry
    {
        /// <summary>Tracks a successful ribbon command invocation.</summary>
        public static void TrackRibbonCommand(
            IObservabilityService observabilityService,
            string eventName,
            string source = null)
        {
            // The caller's event name is passed through unchanged, with no properties.
            observabilityService?.TrackEvent(eventName, null, source);
        }

        /// <summary>Tracks sign-in initiation.</summary>
        public static void TrackAuthStarted(
            IObservabilityService observabilityService,
            string source = null)
        {
            observabilityService?.TrackEvent("auth_started", null, source);
        }

        /// <summary>Tracks successful sign-in and refreshes observability tags from the active user.</summary>
        public static void TrackAuthCompleted(
            IObservabilityService observabilityService,
            IObservabilityContext observabilityContext,
            IActiveUser activeUser,
            string source = null)
        {
            // The refresh runs before the event is tracked; a null context skips it, but the event
            // is still sent.
            observabilityContext?.RefreshFromActiveUser(activeUser);
            observabilityService?.TrackEvent("auth_completed", null, source);
        }

        /// <summary>Tracks a failed sign-in attempt (no PII).</summary>
        public static void TrackAuthFailed(
            IObservabilityService observabilityService,
            string reason,
            string source = null)
        {
            // A null reason is recorded as "unknown", so the reason property is always present.
            observabilityService?.TrackEvent(
                "auth_failed",
                new Dictionary<string, object> { ["reason"] = reason ?? "unknown" },
                source);
        }

        /// <summary>Tracks sign-out.</summary>
        public static void TrackAuthLogout(
            IObservabilityService observabilityService,
            string source = null)
        {
            observabilityService?.TrackEvent("auth_logout", null, source);
        }

        /// <summary>Tracks a successful schedule sync.</summary>
        public static void TrackSyncScheduleCompleted(
            IObservabilityService observabilityService,
            string host,
            string fileId = null,
            string projectId = null,
            string source = null)
        {
            // The property set always has "host"; fileId and projectId are added only when they
            // are non-empty.
            observabilityService?.TrackEvent(
                "sync_schedule_completed",
                BuildSyncScheduleProperties(host, fileId, projectId),
                source);
        }

        /// <summary>Tracks a failed schedule sync (no PII, no tokens).</summary>
        public static void TrackSyncScheduleFailed(
            IObservabilityService observabilityService,
            string reason,
            string host,
            string fileId = null,
            string projectId = null,
            string source = null)
        {
            var properties = BuildSyncScheduleProperties(host, fileId, projectId);
            // The builder never sets "reason", so this adds a key without overwriting one; a null
            // reason becomes "unknown".
            properties["reason"] = reason ?? "unknown";

            observabilityService?.TrackEvent(
                "sync_schedule_failed",
                properties,
                source);
        }

        /// <summary>Tracks loading the project-selector dropdown list.</summary>
        public static void TrackProjectSelectorListLoaded(
            IObservabilityService observabilityService,
            int projectCount,
            string source = null)
        {
            // The count is stored as a boxed int, so a value of 0 is still sent.
            observabilityService?.TrackEvent(
                "project_selector_list_loaded",
                new Dictionary<string, object> { ["projectCount"] = projectCount },
                source);
        }

        /// <summary>Tracks linking a project to the active model from the dropdown.</summary>
        public static void TrackProjectSelectorSelected(
            IObservabilityService observabilityService,
            string projectId,
            string fileId = null,
            string source = null)
        {
            // projectId is always present, with null sent as an empty string; fileId is added only
            // when it is non-empty.
            var properties = new Dictionary<string, object>
            {
                ["projectId"] = projectId ?? string.Empty
            };

            if (!string.IsNullOrEmpty(fileId))
                properties["fileId"] = fileId!;

            observabilityService?.TrackEvent(
                "project_selector_selected",
                properties,
                source);
        }

        /// <summary>Tracks unlinking the active model from a project.</summary>
        public static void TrackProjectSelectorUnlinked(
            IObservabilityService observabilityService,
            string fileId = null,
            string source = null)
        {
            var properties = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(fileId))
                properties["fileId"] = fileId!;

            // An empty dictionary is replaced with null, so an unlink without a fileId sends no
            // properties at all.
            observabilityService?.TrackEvent(
                "project_selector_unlinked",
                properties.Count > 0 ? properties : null,
                source);
        }

        /// <summary>Tracks opening the create project flow from the selector.</summary>
        public static void TrackProjectSelectorCreateOpened(
            IObservabilityService observabilityService,
            string source = null)
        {
            observabilityService?.TrackEvent("project_selector_create_opened", null, source);
        }

        /// <summary>
        /// For example, host "h", fileId null and projectId "p" yield {host: "h", projectId: "p"};
        /// a null host becomes "".
        /// </summary>
        private static Dictionary<string, object> BuildSyncScheduleProperties(
            string host,
            string fileId,
            string projectId)
        {
            var properties = new Dictionary<string, object>
            {
                ["host"] = host ?? string.Empty
            };

            if (!string.IsNullOrEmpty(fileId))
                properties["fileId"] = fileId!;
            if (!string.IsNullOrEmpty(projectId))
                properties["projectId"] = projectId!;

            return properties;
        }
    }
}

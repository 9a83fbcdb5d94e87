/*
 * Holds the event-name constants used when recording telemetry, grouped by feature; the ribbon
 * commands pass them to ObservabilityTelemetry.TrackRibbonCommand. Each value is a lower
 * snake_case string, and that string is the name recorded for the event, so changing a value
 * changes what gets recorded while renaming only the constant does not.
 */
namespace MiteRix.Core.Observability;

public static class TelemetryEvents
{
    /// <summary>
    /// Stands outside the groups below, since it names a startup event and not a user action.
    /// </summary>
    public const string ApplicationStarted = "application_started";

    // ── Ribbon command invocation ──────────────────────────────────────────
    public const string PlanReviewCommand = "plan_review_command";
    /// <summary>
    /// Every ribbon entry follows the same pattern: the feature name plus a _command suffix in the
    /// string.
    /// </summary>
    public const string CodesLibraryCommand = "codes_library_command";
    public const string CommunityCommand = "community_command";
    public const string ConsultationCommand = "consultation_command";
    public const string AiNavigatorCommand = "ai_navigator_command";
    public const string CodeElementExplorerCommand = "code_element_explorer_command";
    public const string SupportCommand = "support_command";
    public const string ProjectInfoCommand = "project_info_command";
    public const string SyncScheduleCommand = "sync_schedule_command";
    /// <summary>
    /// These two record the outcome of a schedule sync; together with SyncScheduleCommand they use
    /// _command for the press and _completed or _failed for the result.
    /// </summary>
    public const string SyncScheduleCompleted = "sync_schedule_completed";
    public const string SyncScheduleFailed = "sync_schedule_failed";

    // ── Project selector ──────────────────────────────────────────────────
    public const string ProjectSelectorCommand = "project_selector_command";
    /// <summary>
    /// The project selector events cover the picker's steps after it opens: the list loading, a
    /// project being chosen or unlinked, and the create view opening.
    /// </summary>
    public const string ProjectSelectorListLoaded = "project_selector_list_loaded";
    public const string ProjectSelectorSelected = "project_selector_selected";
    public const string ProjectSelectorUnlinked = "project_selector_unlinked";
    public const string ProjectSelectorCreateOpened = "project_selector_create_opened";

    // ── Code element insertion ────────────────────────────────────────────
    public const string CodeElementInserted = "code_element_inserted";

    // ── Notification window ────────────────────────────────────────────────
    public const string NotificationSent = "notification_sent";

    // ── Auth ───────────────────────────────────────────────────────────────
    public const string AuthStarted = "auth_started";
    /// <summary>
    /// The auth outcomes pair with AuthStarted, and AuthLogout covers signing out.
    /// </summary>
    public const string AuthCompleted = "auth_completed";
    public const string AuthFailed = "auth_failed";
    public const string AuthLogout = "auth_logout";

    // ── HTTP failures ──────────────────────────────────────────────────────
    public const string ApiRequestFailed = "api_request_failed";
}

namespace MiteRix.Core.Observability
{
    /// <summary>High-level tool event names for PostHog and ToolsPlatform Engagement (unless using explicit Code* kinds).</summary>
    public static class TelemetryEvents
    {
        /// <summary>
        /// Event names are sent as they are. Renaming a value breaks continuity with events already
        /// recorded under the old name.
        /// </summary>
        public const string ApplicationStarted = "application_started";

        /// <summary>Opens plan review (Revit / WPF host).</summary>
        public const string PlanReviewCommand = "plan_review_command";

        public const string CodesLibraryCommand = "codes_library_command";
        public const string CommunityCommand = "community_command";
        public const string ConsultationCommand = "consultation_command";
        public const string AiNavigatorCommand = "ai_navigator_command";
        public const string CodeElementExplorerCommand = "code_element_explorer_command";
        public const string SupportCommand = "support_command";
        public const string ProjectInfoCommand = "project_info_command";
        public const string SyncScheduleCommand = "sync_schedule_command";
        /// <summary>
        /// Completed and Failed record the outcome of a sync schedule run, while
        /// SyncScheduleCommand records only that it was started.
        /// </summary>
        public const string SyncScheduleCompleted = "sync_schedule_completed";
        public const string SyncScheduleFailed = "sync_schedule_failed";
        public const string ProjectSelectorCommand = "project_selector_command";
        public const string ProjectSelectorListLoaded = "project_selector_list_loaded";
        public const string ProjectSelectorSelected = "project_selector_selected";
        public const string ProjectSelectorUnlinked = "project_selector_unlinked";
        public const string ProjectSelectorCreateOpened = "project_selector_create_opened";
        public const string CodeElementInserted = "code_element_inserted";

        public const string NotificationSent = "notification_sent";

        public const string AuthStarted = "auth_started";
        public const string AuthCompleted = "auth_completed";
        public const string AuthFailed = "auth_failed";
        public const string AuthLogout = "auth_logout";

        /// <summary>
        /// Recorded when an API request fails.
        /// </summary>
        public const string ApiRequestFailed = "api_request_failed";
    }
}

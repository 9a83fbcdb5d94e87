namespace MiteRix.Core.Domain
{
    /// <summary>
    /// All sits first as the no-filter choice, so it is the default value of this enum.
    /// </summary>
    public enum CodeDiscipline
    {
        All,
        Architectural,
        Structural,
        Mechanical,        
        Building,
        Electrical,
        Plumbing,
        Fire,
        Energy,
        Accessibility,
        Other
    }

    public enum NotificationMessageType
    {
        ProjectSaved,
        ProjectDeleted,
        PlaceAnnotation
    }

    public enum NotificationPartyType
    {
        Revit,
        App
    }

    public enum NotificationStatus
    {
        Queued,
        Working,
        Succeeded,
        Failed,
    }

    /// <summary>
    /// Represents the type of content a code element contains.
    /// Used to determine how the content should be placed in the document.
    /// </summary>
    /// <remarks>New types should be added for new content behavior</remarks>
    public enum CodeElementContentType
    {

        // Text snippet that can be placed as text
        TEXT_SNIPPET,

        // Geometry/graphics that need to be inserted
        GEOMETRY,

        // Building schedule data
        BUILDING_SCHEDULE,

        // Regulation text from local or state code
        REGULATION_TEXT,

        // Search result from ToolsPlatform content API (code_search response)
        CODE_SEARCH_RESULT,

        // Custom content type (for extensibility)
        CUSTOM
    }

    /// <summary>
    /// Commit states; PENDING is first and so is the default value.
    /// </summary>
    public enum AttachmentCommitStatus
    {
        PENDING
        ,ACCEPTED
        ,REJECTED
    }
}

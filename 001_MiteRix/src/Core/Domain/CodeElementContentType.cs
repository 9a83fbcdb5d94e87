namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Defines the different types of content an CodeElement can contain.
    /// </summary>
    public enum CodeElementContentType
    {
        /// <summary>
        /// Plain text content.
        /// </summary>
        TEXT_SNIPPET,

        /// <summary>
        /// Geometry-based content.
        /// </summary>
        GEOMETRY,

        /// <summary>
        /// Content related to schedules in an Revit model.
        /// </summary>
        BUILDING_SCHEDULE,

        /// <summary>
        /// Content related to regulatory text or codes.
        /// </summary>
        REGULATION_TEXT,

        /// <summary>
        /// Content as a result of a code search.
        /// </summary>
        CODE_SEARCH_RESULT,

        /// <summary>
        /// Custom or user-defined content type.
        /// </summary>
        CUSTOM
    }
}

namespace MiteRix.Core.Domain;

/// <summary>
/// Content type of a code element.
/// </summary>
public enum CodeElementContentType
{
    /// <summary>
    /// Member names are in upper case, matching the wire form used elsewhere in the contracts.
    /// </summary>
    TEXT_SNIPPET,
    GEOMETRY,
    BUILDING_SCHEDULE,
    REGULATION_TEXT,
    CODE_SEARCH_RESULT,
    CUSTOM
}

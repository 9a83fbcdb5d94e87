namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Ordinal values follow declaration order; All comes first, at 0.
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
}

/*
 * Names the building-code disciplines; ListCodeElementsAsync and the browser controller take one
 * as an optional filter.
 */
namespace MiteRix.Core.Domain;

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

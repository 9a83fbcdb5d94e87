namespace MiteRix.Core.Domain
{
    /// <summary>
    /// The two notification sides: the Revit plugin and this app.
    /// </summary>
    public enum NotificationPartyType
    {
        Revit,
        App
    }
}

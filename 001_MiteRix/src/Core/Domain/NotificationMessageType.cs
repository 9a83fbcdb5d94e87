namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Kinds of notification message; ordinals follow declaration order.
    /// </summary>
    public enum NotificationMessageType
    {
        ProjectSaved,
        ProjectDeleted,
        PlaceAnnotation
    }
}

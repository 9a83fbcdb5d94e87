namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Notification lifecycle states; ordinals follow declaration order.
    /// </summary>
    public enum NotificationStatus
    {
        Queued,
        Working,
        Succeeded,
        Failed
    }
}

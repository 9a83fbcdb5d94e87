/*
 * Status values a notification can carry; the repository and service filter and update
 * notifications by them.
 */
namespace MiteRix.Core.Domain;

public enum NotificationStatus
{
    Queued,
    Working,
    Succeeded,
    Failed
}

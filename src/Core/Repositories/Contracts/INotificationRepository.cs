/*
 * Adds to the base repository a lookup by recipient, which can be narrowed by status, and a status
 * update by id.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Repositories.Contracts;

public interface INotificationRepository : IBaseRepository<Domain.Notification>
{
    IList<Domain.Notification> GetNotificationsByRecipient(NotificationPartyType recipient, NotificationStatus? status = null);
    void UpdateStatus(string id, NotificationStatus status);
}

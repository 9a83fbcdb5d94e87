using MiteRix.Core.Domain;
using System.Collections.Generic;

namespace MiteRix.Core.Repositories.Contracts
{
    public interface INotificationRepository : IBaseRepository<Notification>
    {
        /// <summary>
        /// A null status returns notifications for the recipient in every status.
        /// </summary>
        IList<Notification> GetNotificationsByRecipient(NotificationPartyType recipient, NotificationStatus? status = null);
        void UpdateStatus(string id, NotificationStatus status);
    }
}

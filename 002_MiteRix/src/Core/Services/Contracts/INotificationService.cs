using System;
using System.Collections.Generic;
using MiteRix.Core.Domain;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Sends notifications between the app and Revit and tracks their progress status.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Sender and recipient are party types, not user ids; the user id is passed separately.
        /// </summary>
        Notification SendNotification(NotificationMessageType messageType, NotificationPartyType recipientType, NotificationPartyType senderType, string body, string userId);
        void UpdateNotificationStatus(String id, NotificationStatus notificationStatus);

        IList<Notification> GetNotificationsByRecipient(NotificationPartyType recipient, NotificationStatus? status = null);


    }
}

/*
 * Sends notifications between the Revit host and the app, updates a notification's status by id,
 * and lists notifications by recipient with an optional status filter. SendNotification returns
 * the Notification it produces.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Services.Contracts;

public interface INotificationService
{
    Domain.Notification SendNotification(NotificationMessageType messageType, NotificationPartyType recipientType,
        NotificationPartyType senderType,
        string body, string userId);

    void UpdateNotificationStatus(string id, NotificationStatus notificationStatus);
    IList<Domain.Notification> GetNotificationsByRecipient(NotificationPartyType recipient, NotificationStatus? status = null);
}

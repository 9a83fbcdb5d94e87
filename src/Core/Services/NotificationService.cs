/*
 * Stores notifications through the repository and reports each send as an observability event.
 * SendNotification builds a queued notification with a new id and local timestamps, saves it, then
 * tracks "notification_sent". Reads and status changes pass straight to the repository.
 */
namespace MiteRix.Core.Services;

using Microsoft.Extensions.Configuration;
using Domain;
using Contracts;
using Repositories.Contracts;
using Microsoft.Extensions.Logging;

public class NotificationService : INotificationService
{
    private INotificationRepository _notificationRepository;
    private ILogger _logger;
    private IObservabilityService _observabilityService;
    private IConfiguration _configuration;

    public NotificationService(INotificationRepository notificationRepository,
        IObservabilityService observabilityService,
        IConfiguration config,
        ILogger<NotificationService> logger)
    {
        _notificationRepository = notificationRepository;
        _observabilityService = observabilityService;
        _configuration = config;

        _logger = logger;
    }

    public IList<Notification> GetNotificationsByRecipient(NotificationPartyType recipientType,
        NotificationStatus? status = null)
    {
        return _notificationRepository.GetNotificationsByRecipient(recipientType, status);
    }

    public Notification SendNotification(NotificationMessageType messageType, NotificationPartyType recipientType,
        NotificationPartyType senderType, string body, string userId)
    {
        // Both dates come from separate DateTime.Now reads in local time, so they may differ by a
        // few ticks.
        var notification = new Notification
        {
            Id = Guid.NewGuid().ToString(),
            UserId = userId,
            MessageType = messageType,
            Recipient = recipientType,
            Sender = senderType,
            Body = body,
            CreatedDate = DateTime.Now,
            LastModifiedDate = DateTime.Now,
            Status = NotificationStatus.Queued
        };
        _logger.LogInformation("Queued notification {NotificationId} type {MessageType} for {Recipient}",
            notification.Id,
            messageType,
            recipientType);
        // Saved before the event is tracked, so if Save throws, no event is sent and the exception
        // reaches the caller.
        _notificationRepository.Save(notification);

        // If the version key is missing, the source becomes "MiteRix.App:" with an empty version.
        var version = _configuration.GetValue<string>(Constants.ConfigValueNames.Version);

        // Only the sender type goes into the event properties; the body and user id are not
        // included.
        _observabilityService.TrackEvent(
            eventName: "notification_sent",
            properties: new Dictionary<string, object> { ["sender"] = senderType.ToString() },
            source: $"MiteRix.App:{version}");

        // Returns the same instance that was saved, still marked Queued.
        return notification;
    }

    public void UpdateNotificationStatus(string id, NotificationStatus notificationStatus)
    {
        _logger.LogDebug("Updating notification {NotificationId} to {Status}", id, notificationStatus);
        _notificationRepository.UpdateStatus(id, notificationStatus);
    }
}

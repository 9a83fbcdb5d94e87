using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;

namespace MiteRix.Core.NotificationHandlers;

/// <summary>
/// Base for the handlers of queued notifications: Handle() moves the notification to Working,
/// runs HandleNotification, and then marks it Succeeded or, when that throws, Failed.
/// </summary>
public abstract class BaseNotificationHandler
{
    protected readonly Notification _notification;
    protected readonly INotificationService _notificationService;
    protected readonly ILogger _logger;

    protected BaseNotificationHandler(Notification notification, INotificationService notificationService, ILogger logger)
    {
        _notification = notification;
        _notificationService = notificationService;
        _logger = logger;
    }

    public abstract void HandleNotification();

    public void Handle()
    {
        _notificationService.UpdateNotificationStatus(_notification.Id, NotificationStatus.Working);
        try
        {
            HandleNotification();
            _notificationService.UpdateNotificationStatus(_notification.Id, NotificationStatus.Succeeded);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Handling notification {NotificationId} failed", _notification.Id);
            _notificationService.UpdateNotificationStatus(_notification.Id, NotificationStatus.Failed);
        }
    }
}

/*
 * Copies a saved project's name and location into the model's project information and rebuilds the
 * code-summary key schedule from it. The notification body is deserialized into a Project when the
 * handler is built. HandleNotification marks the notification as working, applies every change in
 * one transaction and shows a message on success. Success and failure are both reported to the
 * observability service, and a failure is rethrown.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.NotificationHandlers;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MiteRix.Revit.Services;
using System.Windows;
using Autodesk.Revit.DB;

namespace MiteRix.Revit.NotificationHandlers
{
    public class ProjectSavedNotificationHandler : BaseNotificationHandler
    {
        private readonly Project? _project;
        private readonly Document _doc;

        public ProjectSavedNotificationHandler(
            Document doc,
            Notification notification,
            INotificationService notificationService,
            ILogger logger
        )
            : base(notification, notificationService, logger)
        {
            _project = JsonConvert.DeserializeObject<Project>(notification.Body);
            _doc = doc;
        }

        public override void HandleNotification()
        {
            // schedule_completed tracked on the success path, schedule_failed in catch.
            var observability = AppHostProvider.GetService<IObservabilityService>();
            // Captured before the try so that both the success telemetry and the failure telemetry
            // report the same file path.
            var currentSessionFilePath = _doc?.PathName;

            try
            {
                _notificationService.UpdateNotificationStatus(_notification.Id, NotificationStatus.Working);

                // If anything before Commit throws, disposing the still-started transaction rolls
                // back the name, address and schedule changes together.
                using var t = new Transaction(_doc);
                t.Start("Saving Project Info");
                _doc.ProjectInformation.Name = _project.Name;
                _doc.ProjectInformation.Address = _project.Location;

                // ScheduleService opens a SubTransaction, which Revit accepts only inside an open
                // Transaction, so this call must stay between Start and Commit.
                ScheduleService.WriteCodeSummaryAsSchedule(_doc, _project, "Building Code Summary");

                t.Commit();

                ObservabilityTelemetry.TrackSyncScheduleCompleted(
                    observability,
                    "revit",
                    currentSessionFilePath,
                    _project?.Id,
                    State.VersionInfo);

                MessageBox.Show("An updated Building Code Summary table is now available in the Schedules/Quantities section of the Revit Project Browser.");
            }
            catch (Exception ex)
            {
                ObservabilityTelemetry.TrackSyncScheduleFailed(
                    observability,
                    ex.GetType().Name,
                    "revit",
                    currentSessionFilePath,
                    _project?.Id,
                    State.VersionInfo);
                // Rethrows with the original stack trace once the failure has been tracked.
                throw;
            }
        }
    }
}

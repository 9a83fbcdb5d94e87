/*
 * Handles a notification that a project was deleted. It marks the notification as working, then
 * blanks the open model's project name and address, and tells the user that the information was
 * erased.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.NotificationHandlers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MiteRix.Revit.Services;
using System.Windows;
using Autodesk.Revit.DB;

namespace MiteRix.Revit.NotificationHandlers
{
    public class ProjectDeletedNotificationHandler : BaseNotificationHandler
    {
        private readonly Project? _project;
        private readonly Document _doc;

        public ProjectDeletedNotificationHandler(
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
            _notificationService.UpdateNotificationStatus(_notification.Id, NotificationStatus.Working);

            // Both fields are cleared in one transaction because Revit allows model changes only
            // inside an open transaction. The name given to Start labels this change in the undo
            // list.
            using var t = new Transaction(_doc);
            t.Start("Deleting Project Info");
            _doc.ProjectInformation.Name = "";
            _doc.ProjectInformation.Address = "";
            t.Commit();

            MessageBox.Show("Project information has been erased from this Revit file.");
        }
    }
}

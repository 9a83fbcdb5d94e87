using MiteRix.Core.Domain;
using MiteRix.Core.NotificationHandlers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MiteRix.Core.Shared.Domain;
using MiteRix.Revit.Services;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace MiteRix.Revit.NotificationHandlers
{
    /// <summary>
    /// Asks the user for a point and places the notification's formatted content there as an
    /// annotation in the active view.
    /// </summary>
    public class PlaceAnnotationNotificationHandler : BaseNotificationHandler
    {
        private readonly UIDocument _uiDoc;
        private readonly ContentBase? _content;

        public PlaceAnnotationNotificationHandler(
            Document doc,
            Notification notification,
            INotificationService notificationService,
            ILogger logger
        )
            : base(notification, notificationService, logger)
        {
            _uiDoc = new UIDocument(doc);
            // The body is parsed once, at construction, and the result can be null.
            _content = JsonConvert.DeserializeObject<ContentBase>(notification.Body);
        }

        public override void HandleNotification()
        {
            // Prompt user to pick a point for the text
            XYZ? point;
            try
            {
                point = _uiDoc.Selection.PickPoint("Pick a point for text insertion.");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return; // User cancelled selection (Esc)
            }
            if (point == null) return; // User cancelled selection

            // InsertAnnotation opens its own transaction after the pick, so a cancelled pick never
            // changes the model; Revit can't start it inside another open transaction.
            AnnotationService.InsertAnnotation(_uiDoc.Document, _uiDoc.ActiveView.Id, point, _content.FormattedContent);
        }
    }
}

/*
 * Identifies which side sends or receives a notification: the Revit host or the app.
 */
namespace MiteRix.Core.Domain;

public enum NotificationPartyType
{
    Revit,
    App
}

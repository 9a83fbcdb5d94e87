/*
 * Kinds of notification message: a project saved, a project deleted, or an annotation to place.
 */
namespace MiteRix.Core.Domain;

public enum NotificationMessageType
{
    ProjectSaved,
    ProjectDeleted,
    PlaceAnnotation
}

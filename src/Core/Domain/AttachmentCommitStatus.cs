/*
 * Lists the three states an attachment commit can be in: pending, accepted or rejected.
 */
namespace MiteRix.Core.Domain;

public enum AttachmentCommitStatus
{
    PENDING,
    ACCEPTED,
    REJECTED
}

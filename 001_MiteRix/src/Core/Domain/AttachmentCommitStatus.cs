namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Enum representing the status of a commit rel.
    /// </summary>
    public enum AttachmentCommitStatus
    {
        /// <summary>
        /// Ordinal values follow declaration order, starting at 0.
        /// </summary>
        PENDING,
        ACCEPTED,
        REJECTED
    }
}

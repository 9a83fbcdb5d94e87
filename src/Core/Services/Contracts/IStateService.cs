using MiteRix.Core.Domain;

namespace MiteRix.Core.Services.Contracts;

/// <summary>
/// Central state store for the current plugin session.
/// </summary>
public interface IStateService
{
    /// <summary>Auth gate and user identity for the current session.</summary>
    IActiveUser ActiveUser { get; }

    /// <summary>Active project for the current open document.</summary>
    Project? ActiveProject { get; set; }

    /// <summary>File ID of the current open document.</summary>
    string? ActiveFileId { get; set; }
}

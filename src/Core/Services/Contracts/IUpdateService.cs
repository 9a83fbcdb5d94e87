/*
 * Answers asynchronously whether a newer version is available.
 */
namespace MiteRix.Core.Services.Contracts;

public interface IUpdateService
{
    Task<bool> IsNewerAvailable();
}

/*
 * Asynchronously fetches the installer AppManifest from the update API.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Services.Contracts;

public interface IUpdateAPIClient
{
    Task<AppManifest> GetInstallerManifest();
}

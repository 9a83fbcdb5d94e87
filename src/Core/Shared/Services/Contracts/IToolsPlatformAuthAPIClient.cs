/*
 * Asynchronously trades a sign-in code for an AuthTokenResponse, or gets a refreshed one using a
 * session id.
 */
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Shared.Services.Contracts;

public interface IToolsPlatformAuthAPIClient
{
    Task<AuthTokenResponse> SendCodeForTokenAsync(string code);
    Task<AuthTokenResponse> RefreshTokenAsync(string sessionId);
}

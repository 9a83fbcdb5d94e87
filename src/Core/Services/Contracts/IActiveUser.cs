/*
 * The current user: id and auth state, plus a settable session id, token, Sytarex user id and
 * expiry, and logout.
 */
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Services.Contracts;

public interface IActiveUser
{
    string Id { get; }
    string SytarexToolsSessionId { get; set; }
    void LogUserOut();
    AuthState AuthState { get; }
    string Token { get; set; }
    string SytarexUserId { get; set; }
    long ExpiresAt { get; set; }
}

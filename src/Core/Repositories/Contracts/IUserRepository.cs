/*
 * Extends the user repository with updates that each change one field, keyed by user id: session
 * id, token, expiry or Sytarex id.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Repositories.Contracts;
public interface IUserRepository : IBaseRepository<User>
{
    void UpdateUserSessionId(string userId, string sessionId);
    void UpdateUserToken(string userId, string token);
    void UpdateUserExpiresAt(string userId, long expiresAt);
    void UpdateUserSytarexId(string userId, string sytarexId);
}

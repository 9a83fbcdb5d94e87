using MiteRix.Core.Domain;

namespace MiteRix.Core.Repositories.Contracts
{
    /// <summary>
    /// Each update method changes one field of the user stored under the given id.
    /// </summary>
    public interface IUserRepository : IBaseRepository<User>
    {
        void UpdateUserSessionId(string userId, string sessionId);
        void UpdateUserToken(string userId, string token);
        void UpdateUserExpiresAt(string userId, long expiresAt);
        void UpdateUserSytarexId(string userId, string sytarexId);
    }
}

using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Signed-in user. Commands treat any AuthState other than AUTHORIZED as not logged in.
    /// </summary>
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
}

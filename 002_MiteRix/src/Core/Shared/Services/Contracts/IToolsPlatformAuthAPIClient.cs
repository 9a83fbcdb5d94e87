using System.Threading.Tasks;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Shared.Services.Contracts
{
    /// <summary>
    /// Interface for authentication-related API operations with ToolsPlatform
    /// </summary>
    public interface IToolsPlatformAuthAPIClient
    {
        /// <summary>
        /// Exchanges a sign-in code for tokens.
        /// </summary>
        Task<AuthTokenResponse> SendCodeForTokenAsync(string code);
        /// <summary>
        /// Renews tokens using the session id, not a refresh token.
        /// </summary>
        Task<AuthTokenResponse> RefreshTokenAsync(string sessionId);
    }
}

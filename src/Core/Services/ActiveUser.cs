/*
 * Presents the one local user as a thin layer over the user repository. The constructor makes sure
 * a row with the fixed default id exists. After that, each property get or set goes straight to
 * that row through the repository with no caching, so every read is a query. AuthState is worked
 * out from the stored token and expiry.
 */
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Services;


using Domain;
using Contracts;
using Repositories.Contracts;
using Shared.Domain;

public class ActiveUser : IActiveUser
{
    private ILogger _logger;
    private IUserRepository _userRepository;

    public ActiveUser(IUserRepository userRepository, ILogger<ActiveUser> logger)
    {
        _logger = logger;

        _logger.LogInformation("Creating ActiveUser");
        _userRepository = userRepository;

        var user = _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER);

        // A new row starts with an empty token and ExpiresAt of -1, so AuthState reports
        // UNAUTHORIZED until a login stores a token.
        if (user == null)
        {
            _logger.LogInformation("Creating default user");
            _userRepository.Save(new User
            {
                Id = Constants.DEFAULT_ACTIVE_USER,
                SessionId = string.Empty,
                Token = string.Empty,
                ExpiresAt = -1,
                SytarexUserId = string.Empty
            });
        }
    }

    /// <summary>
    /// Loads the whole row only to return its id, which equals DEFAULT_ACTIVE_USER.
    /// </summary>
    public string Id => _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER).Id;

    public string Token
    {
        get => _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER).Token;
        set => _userRepository.UpdateUserToken(Constants.DEFAULT_ACTIVE_USER, value);
    }

    public string SytarexToolsSessionId
    {
        get => _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER).SessionId;
        set => _userRepository.UpdateUserSessionId(Constants.DEFAULT_ACTIVE_USER, value);
    }

    public string SytarexUserId
    {
        get => _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER).SytarexUserId;
        set => _userRepository.UpdateUserSytarexId(Constants.DEFAULT_ACTIVE_USER, value);
    }

    public long ExpiresAt
    {
        get => _userRepository.GetById(Constants.DEFAULT_ACTIVE_USER).ExpiresAt;
        set => _userRepository.UpdateUserExpiresAt(Constants.DEFAULT_ACTIVE_USER, value);
    }

    public void LogUserOut()
    {
        _logger.LogInformation("Logging User Out");
        // Clears token and session id but leaves ExpiresAt and SytarexUserId as they were.
        Token = null;
        SytarexToolsSessionId = null;
    }
    /// <summary>
    /// Checks are ordered, and Token and ExpiresAt are each a separate query. An empty token gives
    /// UNAUTHORIZED whatever the expiry. Otherwise an ExpiresAt of 1000 when the time is 999 Unix
    /// seconds gives AUTHORIZED, and at 1000 or later gives NEEDS_REFRESH.
    /// </summary>
    public AuthState AuthState
    {
        get
        {
            if (string.IsNullOrEmpty(Token))
            {
                return AuthState.UNAUTHORIZED;
            }

            if (ExpiresAt > DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return AuthState.AUTHORIZED;
            }

            return AuthState.NEEDS_REFRESH;
        }
    }

}

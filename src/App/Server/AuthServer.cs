/*
 * Runs the desktop side of an OAuth authorization-code sign-in. It opens the system browser at the
 * configured authorize URL with a random state value, waits on a local HTTP listener for the
 * redirect, and exchanges the returned code through the auth API client. The IsRunning flag,
 * guarded by _lockObject, allows one attempt at a time, and cleanUp stops the listener and clears
 * the state after success, timeout or error. ProcessResponse checks the callback state before the
 * exchange and writes the token fields onto the shared state service's active user.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using MiteRix.Core.Observability;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MiteRix.App.Server
{
    public class AuthServer
    {
        /// <summary>
        /// Holds the listener only during one attempt, so cleanUp can reach it, including when
        /// cleanUp runs from process events. It is null otherwise.
        /// </summary>
        private HttpListener _listener;
        private readonly IToolsPlatformAuthAPIClient _apiClient;
        private readonly ILogger _logger;
        private readonly IStateService _stateService;
        private readonly IObservabilityService _observabilityService;
        private readonly IObservabilityContext _observabilityContext;
        /// <summary>
        /// Built once in the constructor without a state parameter; each attempt appends its own
        /// state.
        /// </summary>
        private string _fullAuthUrl;
        /// <summary>
        /// A fresh random value for each attempt, and null between attempts, so IsExpectedState
        /// rejects any callback that arrives outside an attempt.
        /// </summary>
        private string? _oauthState;
        /// <summary>
        /// Read and written under _lockObject, so only one caller at a time can move it from false
        /// to true.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// The prefix is built from this field inside SignInAsync, so a change takes effect on the
        /// next attempt.
        /// </summary>
        public int Port = 10000;
        private readonly object _lockObject = new();
        /// <summary>
        /// After one minute without a callback, the attempt stops and reports a timeout.
        /// </summary>
        private static readonly TimeSpan OAuthCallbackTimeout = TimeSpan.FromMinutes(1);

        public AuthServer(
            ILogger<AuthServer> logger,
            IStateService stateService,
            IToolsPlatformAuthAPIClient apiClient,
            IObservabilityService observabilityService,
            IObservabilityContext observabilityContext)
        {
            IsRunning = false;
            _logger = logger;
            _stateService = stateService;
            _apiClient = apiClient;
            _observabilityService = observabilityService;
            _observabilityContext = observabilityContext;

            // Throws InvalidOperationException if authURL, clientId or redirectURI is missing, so
            // construction fails before any sign-in.
            _fullAuthUrl = getFullAuthUrl();
            // cleanUp accepts a null listener, so running it after an attempt has finished only
            // resets the flags and logs.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => cleanUp();
            AppDomain.CurrentDomain.UnhandledException += (s, e) => cleanUp();
        }

        /// <summary>
        /// Awaits the OAuth HTTP callback (or times out), performs the code exchange, and persists user state.
        /// Side effects: sets <see cref="IStateService.ActiveUser"/> via persistence updates.
        /// </summary>
        /// <returns>Access token string when code exchange succeeds; otherwise <c>null</c>.</returns>
        public async Task<string?> SignInAsync()
        {
            // The check and the set happen in one locked block, so two concurrent callers cannot
            // both start. The second gets null and never touches the listener.
            lock (_lockObject)
            {
                if (IsRunning)
                {
                    _logger.LogWarning("[SERVER]>>Already running");
                    return null;
                }
                IsRunning = true;
            }

            _logger.LogInformation("[SERVER]>>SignIn starting");
            ObservabilityTelemetry.TrackAuthStarted(_observabilityService);
            try
            {
                // _listener aliases this local so cleanUp can stop it; the using statement
                // disposes it when the method exits.
                using var listener = new HttpListener();
                _listener = listener;
                listener.Prefixes.Add($"http://localhost:{Port}/");
                listener.Start();
                _logger.LogInformation("[SERVER]>>Listener started on http://localhost:{Port}/", Port);
                // 32 random bytes become 64 uppercase hex characters, and the callback must echo
                // this exact string.
                _oauthState = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                _logger.LogInformation("Starting browser process with URL: " + _fullAuthUrl);
                // The built URL already has a query string, so the state is appended with an
                // ampersand.
                LaunchBrowser($"{_fullAuthUrl}&state={_oauthState}");

                // Only the first request the listener receives is handled, and ProcessResponse
                // decides from its query whether it is the callback.
                var contextTask = listener.GetContextAsync();
                // Races the callback against the timeout; WhenAny returns whichever task finishes
                // first.
                var timeoutTask = Task.Delay(OAuthCallbackTimeout);
                var completed = await Task.WhenAny(contextTask, timeoutTask).ConfigureAwait(false);
                if (completed == timeoutTask)
                {
                    _logger.LogWarning(
                        "[SERVER]>>No OAuth callback to http://localhost:{Port}/ within {Timeout}; stopping listener so the app can exit.",
                        Port,
                        OAuthCallbackTimeout);
                    // Stopping the listener makes the pending GetContextAsync fault. Awaiting it
                    // inside try observes and logs that failure instead of leaving the task
                    // unobserved.
                    try
                    {
                        listener.Stop();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, "[SERVER]>>Listener.Stop during OAuth timeout");
                    }

                    try
                    {
                        await contextTask.ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, "[SERVER]>>GetContextAsync after Stop (expected)");
                    }

                    ObservabilityTelemetry.TrackAuthFailed(_observabilityService, "oauth_timeout");
                    return null;
                }

                // contextTask has already completed on this path, so this await returns at once.
                var context = await contextTask.ConfigureAwait(false);
                return await ProcessResponse(context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "[SERVER]>>Error in SignInAsync");
                // Rethrows after logging; the finally block still runs cleanUp.
                throw;
            }
            finally
            {
                cleanUp();
            }
        }

        /// <summary>
        /// Each teardown step sits in its own try, so a failing Stop does not skip Close or the
        /// flag reset. IsRunning is cleared last, under the lock, so a new attempt can start.
        /// </summary>
        private void cleanUp()
        {
            try
            {
                if (_listener != null && _listener.IsListening)
                {
                    _listener.Stop();
                    _logger.LogInformation("[SERVER]>>Listener stopped");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[SERVER]>>Exception calling _listener.Stop() during cleanup");
            }

            try
            {
                _listener?.Close();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[SERVER]>>Error closing listener during cleanup");
            }

            _listener = null;
            // Clearing the state here means a late callback for a finished attempt cannot pass
            // IsExpectedState.
            _oauthState = null;
            lock (_lockObject)
            {
                IsRunning = false;
            }

            _logger.LogInformation("[SERVER]>>SignIn finished, listener stopped");
        }

        private string getFullAuthUrl()
        {
            // Reads its configuration through AppHostProvider rather than an injected instance,
            // once per key.
            var authUrl = AppHostProvider.GetService<IConfiguration>().GetValue<string>("authURL");
            var clientId = AppHostProvider.GetService<IConfiguration>().GetValue<string>("clientId");
            var redirectURI = AppHostProvider.GetService<IConfiguration>().GetValue<string>("redirectURI");
            
            // Add detailed logging for environment configuration
            _logger.LogInformation("Auth URL: " + authUrl);
            _logger.LogInformation("Client ID: " + clientId);
            _logger.LogInformation("Redirect URI: " + redirectURI);

            if (string.IsNullOrEmpty(authUrl) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectURI))
            {
                _logger.LogError("Missing required configuration values for authentication");
                throw new InvalidOperationException("Missing required configuration values for authentication");
            }

            // Only redirectURI is URL-encoded, so a ':' in it becomes %3a, while clientId is
            // inserted as it is. response_type=code selects the authorization-code flow.
            return $"{authUrl}?redirect_uri={HttpUtility.UrlEncode(redirectURI)}&client_id={clientId}&response_type=code";
        }
        private async Task<string?> ProcessResponse(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            string? resultToken = null;
            string responseString;

            // A request without a code query parameter gets a 404 and the attempt returns null.
            // This includes a redirect that carries only error parameters.
            if (request.QueryString.HasKeys() && request.QueryString.Get("code") != null)
            {
                var code = request.QueryString.Get("code");
                _logger.LogInformation("[SERVER]>>Got authorization code");

                bool isAuthorized = false;

                // The state is checked before any exchange. On a mismatch no token is requested
                // and the browser gets the error page.
                if (!IsExpectedState(request.QueryString.Get("state")))
                {
                    _logger.LogWarning("[SERVER]>>Callback state does not match the sign-in request");
                    ObservabilityTelemetry.TrackAuthFailed(_observabilityService, "state_mismatch");
                }
                else
                {
                    try
                    {
                        // Exchange the authorization code for an access token
                        var tokenResponse = await _apiClient.SendCodeForTokenAsync(code).ConfigureAwait(false);

                        _logger.LogInformation("[SERVER]>>Token received - saving");
                        // Save the token and user information
                        _stateService.ActiveUser.Token = tokenResponse.AuthInfo.AccessToken;
                        _stateService.ActiveUser.SytarexUserId = tokenResponse.AuthInfo.UserId;
                        _stateService.ActiveUser.ExpiresAt = tokenResponse.AuthInfo.ExpiresAt;
                        _stateService.ActiveUser.SytarexToolsSessionId = tokenResponse.AuthInfo.SytarexToolsSessionId;

                        _logger.LogInformation("[SERVER]>>Token saved successfully");
                        isAuthorized = true;
                        resultToken = tokenResponse.AuthInfo.AccessToken;
                        // Runs only after all four ActiveUser fields are set, so the telemetry
                        // sees the signed-in user.
                        ObservabilityTelemetry.TrackAuthCompleted(_observabilityService, _observabilityContext, _stateService.ActiveUser);
                    }
                    catch (Exception ex)
                    {
                        // Any exchange failure ends here, whether it is a network error, an API
                        // error or a missing AuthInfo. The browser then gets the error page and
                        // the method returns null.
                        _logger.LogError(ex, "[SERVER]>>Error getting token");
                        ObservabilityTelemetry.TrackAuthFailed(_observabilityService, "token_exchange_failed");
                    }
                }

                // Configure the response
                response.ContentType = "text/html";
                
                // On success the browser gets a 302 to the dashboard URL, and the HTML body goes
                // with the redirect.
                if (isAuthorized)
                {
                    var dashboardUrl = AppHostProvider.GetService<IConfiguration>().GetValue<string>("toolsDashboardURL");
                    response.StatusCode = (int)HttpStatusCode.Redirect;
                    response.RedirectLocation = dashboardUrl;
                    responseString = "<HTML><BODY>You are logged in! Please close this window and return to Revit!</BODY></HTML>";
                }
                else
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    responseString = "<HTML><BODY><B>Sorry there was an error logging in!</B></BODY></HTML>";
                }
                
                // Send the response
                var buffer = Encoding.UTF8.GetBytes(responseString);
                // Content length must be set before the first write, because HttpListener sends
                // the headers with it.
                response.ContentLength64 = buffer.Length;
                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                await response.OutputStream.FlushAsync();
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                responseString = "<HTML><BODY>Not Found</BODY></HTML>";
                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                await response.OutputStream.FlushAsync();
            }

            // Close sends the response and releases the context. resultToken stays null unless the
            // exchange succeeded.
            response.Close();
            return resultToken;
        }
        /// <summary>
        /// FixedTimeEquals compares the UTF-8 bytes case-sensitively and returns false for
        /// different lengths. An empty or missing value on either side is rejected first.
        /// </summary>
        private bool IsExpectedState(string? state)
        {
            var expected = _oauthState;
            if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(state))
            {
                return false;
            }
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(state));
        }
        /// <summary>
        /// First tries shell-execute, which opens the URL with the default handler. If that throws,
        /// it falls back to cmd's start command, where quotes become %22 so the URL cannot close
        /// the quoted argument. If both fail, the exception propagates out of SignInAsync after
        /// cleanUp.
        /// </summary>
        private void LaunchBrowser(string url)
        {
            try
            {
                var psi = new ProcessStartInfo(url)
                {
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Normal
                };
                Process.Start(psi);
                _logger.LogInformation("Browser process started (primary).");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Primary browser start failed, trying fallback using cmd.exe");
                try
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = $"/c start \"\" \"{url.Replace("\"", "%22")}\"",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    Process.Start(psi);
                    _logger.LogInformation("Browser started with fallback.");
                }
                catch (Exception ex2)
                {
                    _logger.LogError(ex2, "Failed to start browser with fallback.");
                    throw;
                }
            }
        }
    }


}

namespace MiteRix.Core.Shared.Domain
{
    /// <summary>
    /// NEEDS_REFRESH is separate from AUTHORIZED, so commands that check for AUTHORIZED also turn
    /// it away.
    /// </summary>
    public enum AuthState
    {
       AUTHORIZED
            , UNAUTHORIZED
            , NEEDS_REFRESH
    }
}

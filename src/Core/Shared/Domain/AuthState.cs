/*
 * Session auth states; ShowProjectInfoCommand goes ahead only when the state is AUTHORIZED.
 */
namespace MiteRix.Core.Shared.Domain;

public enum AuthState
{
    AUTHORIZED,
    UNAUTHORIZED,
    NEEDS_REFRESH
}

/*
 * Signals that the user must sign in again; raised on 401 or 403 failures.
 */
namespace MiteRix.Core.Shared.Exceptions
{
	public class NeedsAuthException : Exception
	{
		public NeedsAuthException(string message) : base(message) { }

		public NeedsAuthException(string message, Exception innerException) : base(message, innerException) { }
	}
}

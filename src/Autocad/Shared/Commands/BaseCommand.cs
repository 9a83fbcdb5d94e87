using MiteRix.Core.Logging;

namespace MiteRix.Autocad.Shared.Commands
{
    /// <summary>
    /// Base for commands that start host logging before running their work.
    /// </summary>
    public abstract class BaseCommand : HostCommandBase
    {
        /// <summary>
        /// Work of the command, run after host logging has started.
        /// </summary>
        protected abstract void DoCommand();

        /// <summary>
        /// Host logging begins first so anything DoCommand logs goes to the host logger.
        /// </summary>
        protected void RunHostedCommand()
        {
            BeginHostLogging();
            DoCommand();
        }
    }
}

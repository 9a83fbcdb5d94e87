using System.Windows.Input;

namespace MiteRix.UIComponents.Utils.MVVM;

/// <summary>
/// ICommand over an action and a can-execute function; the command parameter is ignored.
/// </summary>
public class CommandHandler : ICommand
{
    private readonly Action _action;
    private readonly Func<bool> _canExecute;

    public CommandHandler(Action action, Func<bool> canExecute)
    {
        _action = action;
        _canExecute = canExecute;
    }

    // The can-execute functions the view models pass never change their answer, so nothing is raised.
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => _canExecute();

    public void Execute(object? parameter) => _action();
}

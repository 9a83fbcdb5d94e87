using System.ComponentModel;

namespace MiteRix.UIComponents.Utils.MVVM;

/// <summary>
/// Wraps a running task for binding: the flags and Result raise PropertyChanged when the task
/// ends, or at once to the first listener when it has already ended.
/// </summary>
public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
{
    private readonly object _gate = new();
    private PropertyChangedEventHandler? _propertyChanged;
    private bool _watch = true;

    /// <summary>
    /// Watching starts with the first listener, so a task that ends before anyone listens still
    /// reports its end to that listener. A removed listener is not called once its removal has
    /// returned, so a replaced load that ends late can't reach a view model that moved on.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add
        {
            bool start;
            lock (_gate)
            {
                _propertyChanged += value;
                start = _watch;
                _watch = false;
            }
            if (start)
            {
                _ = WatchTaskAsync(Task);
            }
        }
        remove
        {
            lock (_gate)
            {
                _propertyChanged -= value;
            }
        }
    }

    public NotifyTaskCompletion(Task<TResult> task)
    {
        Task = task;
    }

    private async Task WatchTaskAsync(Task task)
    {
        try
        {
            await task;
        }
        catch
        {
            // The failure is read through IsFaulted and ErrorMessage.
        }
        Raise(nameof(IsNotCompleted));
        if (task.IsFaulted)
        {
            Raise(nameof(ErrorMessage));
            Raise(nameof(IsFaulted));
        }
        else
        {
            Raise(nameof(Result));
            Raise(nameof(IsSuccessfullyCompleted));
        }
    }

    private void Raise(string name)
    {
        lock (_gate)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public Task<TResult> Task { get; }
    public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default;
    public bool IsNotCompleted => !Task.IsCompleted;
    public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
    public bool IsFaulted => Task.IsFaulted;
    public string? ErrorMessage => Task.Exception?.InnerException?.Message;
}

using System.ComponentModel;

namespace MiteRix.UIComponents.Utils.MVVM;

/// <summary>
/// Wraps a running task for binding: the flags and Result raise PropertyChanged when the task
/// ends. A task already finished at construction raises nothing; its values read at once.
/// </summary>
public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public NotifyTaskCompletion(Task<TResult> task)
    {
        Task = task;
        if (!task.IsCompleted)
        {
            _ = WatchTaskAsync(task);
        }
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

    private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public Task<TResult> Task { get; }
    public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default;
    public bool IsNotCompleted => !Task.IsCompleted;
    public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
    public bool IsFaulted => Task.IsFaulted;
    public string? ErrorMessage => Task.Exception?.InnerException?.Message;
}

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MiteRix.UIComponents.Utils.MVVM;

/// <summary>
/// Base of the view models. SetProperty stores the value and always raises PropertyChanged, even
/// for an unchanged value (some setters assign the field before calling it).
/// </summary>
public class BaseMVVM : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        field = value;
        OnPropertyChanged(propertyName);
    }

    protected void OnPropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

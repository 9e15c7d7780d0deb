// Stand-in for the MessageBox.Avalonia package, which is not served here: a command that runs an action.
using System;
using System.Windows.Input;

namespace MsBox.Avalonia.ViewModels.Commands;

public class RelayCommand : ICommand
{
    private readonly Action<object?> execute;

    public RelayCommand(Action<object?> execute)
    {
        this.execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute(parameter);
}

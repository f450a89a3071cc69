/*
 * Runs an async delegate as a WPF command and refuses to start it again while an earlier run is
 * still in progress.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class AsyncRelayCommand : ICommand
{
    private readonly Func<object?, Task> _execute;
    private readonly Func<object?, bool>? _canExecute;
    private bool _isExecuting;

    public Action<Exception>? OnError { get; set; }

    public AsyncRelayCommand(Func<object?, Task> execute, Func<object?, bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

    /// <summary>
    /// async void because ICommand.Execute returns void; exceptions are caught and handed to
    /// OnError, and dropped when none is set.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (_isExecuting) return;
        _isExecuting = true;
        // Makes bound controls re-query CanExecute, which now returns false while _isExecuting is
        // set.
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await _execute(parameter);
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex);
        }
        finally
        {
            // Reset in finally so the command becomes usable again even after a failure.
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}

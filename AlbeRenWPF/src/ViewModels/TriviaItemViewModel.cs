/*
 * An editable trivia line with a remove command supplied by its owner; Text raises a change notice
 * only when its value changes.
 */
using System.Windows.Input;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class TriviaItemViewModel : ViewModelBase
{
    private string _text;

    public TriviaItemViewModel(string text, ICommand removeCommand)
    {
        _text = text;
        RemoveCommand = removeCommand;
    }

    public string Text
    {
        get => _text;
        set => SetField(ref _text, value);
    }

    public ICommand RemoveCommand { get; }
}

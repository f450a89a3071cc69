/*
 * One cast list row holding an actor name and character name, with a remove command passed in by
 * its owner.
 */
using System.Windows.Input;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class CastEntryViewModel : ViewModelBase
{
    private string _actorName;
    private string _characterName;

    public CastEntryViewModel(string actorName, string? characterName, ICommand removeCommand)
    {
        _actorName = actorName;
        // A null character becomes "", which DisplayText treats as no character.
        _characterName = characterName ?? "";
        RemoveCommand = removeCommand;
    }

    public string ActorName
    {
        get => _actorName;
        set { if (SetField(ref _actorName, value)) OnPropertyChanged(nameof(DisplayText)); }
    }

    public string CharacterName
    {
        get => _characterName;
        set { if (SetField(ref _characterName, value)) OnPropertyChanged(nameof(DisplayText)); }
    }

    /// <summary>
    /// For example "A" and "B" give "A as B", and a blank character gives just "A"; it has no
    /// field, so the two setters above raise its change notice.
    /// </summary>
    public string DisplayText => string.IsNullOrWhiteSpace(CharacterName)
        ? ActorName
        : $"{ActorName} as {CharacterName}";

    public ICommand RemoveCommand { get; }
}

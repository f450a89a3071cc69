/*
 * One named shelf row: an observable list of game view models, a view over that list, and a theme
 * palette that raises change notices.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels;

/// <summary>
/// Represents a single horizontal strip of game covers that users can slide through.
/// </summary>
public class ShelfRowViewModel : ViewModelBase
{
    /// <summary>
    /// Null until a palette is assigned, so readers before that get null.
    /// </summary>
    private PlatformThemePalette _theme = null!;

    public string CollectionName { get; set; } = "Shelf";
    public ObservableCollection<ShelfGameViewModel> Games { get; } = new();
    /// <summary>
    /// GetDefaultView returns the default view WPF keeps for Games, so sorting or filtering applied
    /// through it also affects bindings to Games itself.
    /// </summary>
    public ICollectionView GamesView => CollectionViewSource.GetDefaultView(Games);
    public PlatformThemePalette Theme
    {
        get => _theme;
        set => SetField(ref _theme, value);
    }

    public ShelfRowViewModel(string collectionName)
    {
        CollectionName = collectionName;
    }

    public ShelfRowViewModel() { }
}

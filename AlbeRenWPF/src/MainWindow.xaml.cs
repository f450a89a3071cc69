using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using AlbeRen.AlbeRenWPF.ViewModels;
using AlbeRen.AlbeRenWPF.Views;

namespace AlbeRen.AlbeRenWPF;

/// <summary>
/// The main window; everything it shows and does is bound to MainViewModel. The code here only
/// does what a binding cannot: the grouping picker's index, grid cover clicks, list header
/// sorting, links, screenshots and the inspect overlay's animations.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;

    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // ShelfGroupingOptions is in ShelfGrouping's order, so the picker's index is the enum value.
        GroupingBox.SelectedIndex = (int)viewModel.ShelfGrouping;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
        InspectOverlay.FlyBackCompleted += (_, _) => viewModel.DismissInspectCommand.Execute(null);
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.IsInspecting) && _viewModel.IsInspecting && _viewModel.InspectedGame != null)
            InspectOverlay.AnimateFlyOut(_viewModel.InspectedGame, _viewModel.InspectedGameSourceRect);
    }

    private void GroupingBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (GroupingBox.SelectedIndex >= 0)
            _viewModel.ShelfGrouping = (ShelfGrouping)GroupingBox.SelectedIndex;
    }

    private void GridCover_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ShelfGameViewModel game })
            _viewModel.ViewDetailsCommand.Execute(game);
    }

    private void ListHeader_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is GridViewColumnHeader { Column.Header: string header })
            _viewModel.SortByColumn(header);
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    /// <summary>A screenshot thumbnail opens the viewer at that screenshot.</summary>
    private void Screenshot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: string url } element) return;
        var (ids, urls) = element.Tag switch
        {
            ShelfGameViewModel game => (game.ScreenshotImageIds, game.ScreenshotUrls),
            SearchResultViewModel result => (result.ScreenshotImageIds, result.ScreenshotUrls),
            _ => (null, null)
        };
        if (ids == null || urls == null) return;
        new ScreenshotViewerDialog(ids, urls.IndexOf(url)) { Owner = this }.ShowDialog();
    }
}

using System.Windows;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

/// <summary>
/// Adds a game that IGDB does not know. Closes with true once the view model has saved it.
/// </summary>
public partial class AddCustomGameDialog : Window
{
    public AddCustomGameDialog(AddCustomGameViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.Saved += () => DialogResult = true;
        Loaded += async (_, _) => await viewModel.LoadPlatformOptionsAsync();
    }
}

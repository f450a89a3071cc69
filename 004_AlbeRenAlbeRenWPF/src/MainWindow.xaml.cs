using System.Windows;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF;

/// <summary>
/// The main window; everything it shows and does is bound to MainViewModel.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}

/*
 * Hosts the shelf style manager view model and opens the Windows Forms colour dialog for the
 * background and foreground colours of platform spines and edition badges. Each button passes the
 * current hex value in and writes the result back only when the user confirms the dialog.
 */
using System.Windows;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class ShelfStyleManagerDialog : Window
{
    public ShelfStyleManagerDialog(ShelfStyleManagerViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
    }

    public ShelfStyleManagerViewModel ViewModel { get; }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

    private void PickPlatformBackgroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.PlatformSpinesTab.BackgroundHex, out string result))
            ViewModel.PlatformSpinesTab.BackgroundHex = result;
    }

    private void PickPlatformForegroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.PlatformSpinesTab.ForegroundHex, out string result))
            ViewModel.PlatformSpinesTab.ForegroundHex = result;
    }

    private void PickEditionBackgroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.EditionBadgesTab.BackgroundHex, out string result))
            ViewModel.EditionBadgesTab.BackgroundHex = result;
    }

    private void PickEditionForegroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.EditionBadgesTab.ForegroundHex, out string result))
            ViewModel.EditionBadgesTab.ForegroundHex = result;
    }

    /// <summary>
    /// Converts the current value to a starting colour, shows the dialog, and returns the choice as
    /// an #AARRGGBB string. On cancel it returns false and hands back currentHex unchanged.
    /// </summary>
    private static bool TryPickColor(string currentHex, out string resultHex)
    {
        using var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true, AnyColor = true };
        try
        {
            // WPF's colour parser accepts the hex forms it knows and named colours, then the ARGB
            // channels are copied into the Forms colour.
            var current = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(currentHex);
            dialog.Color = System.Drawing.Color.FromArgb(current.A, current.R, current.G, current.B);
        }
        catch (FormatException)
        {
            // Existing value isn't usable as-is — dialog still opens, with its default.
        }

        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            var picked = dialog.Color;
            // Each channel is written as two uppercase hex digits; for example, opaque red (255,
            // 255, 0, 0) becomes #FFFF0000.
            resultHex = $"#{picked.A:X2}{picked.R:X2}{picked.G:X2}{picked.B:X2}";
            return true;
        }
        resultHex = currentHex;
        return false;
    }
}

/*
 * Shows PlatformSpineStyleManagerViewModel and adds colour picking through the Windows Forms
 * ColorDialog. The picker opens on the current hex value, and a confirmed choice is written back
 * through the view model's hex property, which updates its validation.
 */
using System.Windows;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class PlatformSpineStyleManagerDialog : Window
{
    public PlatformSpineStyleManagerViewModel ViewModel { get; }

    public PlatformSpineStyleManagerDialog(PlatformSpineStyleManagerViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

    private void PickBackgroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.BackgroundHex, out var hex)) ViewModel.BackgroundHex = hex;
    }

    private void PickForegroundColor_Click(object sender, RoutedEventArgs e)
    {
        if (TryPickColor(ViewModel.ForegroundHex, out var hex)) ViewModel.ForegroundHex = hex;
    }

    /// <summary>Shows the Windows standard color picker, pre-seeded with currentHex. Returns the chosen color as #AARRGGBB.</summary>
    private static bool TryPickColor(string currentHex, out string resultHex)
    {
        // The using declaration disposes the dialog when the method returns.
        using var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true, AnyColor = true };

        try
        {
            var current = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(currentHex);
            // The WPF colour is copied channel by channel into the System.Drawing colour that
            // ColorDialog uses.
            dialog.Color = System.Drawing.Color.FromArgb(current.A, current.R, current.G, current.B);
        }
        catch (FormatException) { /* leave ColorDialog's default seed when current value is unparseable */ }

        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            // A cancelled dialog returns false, so the caller leaves the field unchanged.
            resultHex = currentHex;
            return false;
        }

        var c = dialog.Color;
        // Each channel is written as two uppercase hex digits; for example, A=255, R=16, G=32,
        // B=48 gives "#FF102030".
        resultHex = $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";
        return true;
    }
}

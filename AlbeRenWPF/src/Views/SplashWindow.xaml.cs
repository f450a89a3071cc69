/*
 * Splash window that shows the current application version, accepts status text from its caller,
 * and can be dragged with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
        VersionText.Text = $"Version {AlbeRen.AlbeRenWPF.ViewModels.MainViewModel.GetCurrentVersion()}";
        MouseLeftButtonDown += (_, e) =>
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        };
    }

    public void SetStatus(string status) => StatusText.Text = status;
}

/*
 * Opens the settings editor over SettingsViewModel and closes with the view model's success flag.
 * The client secret is copied between the PasswordBox and the view model by hand in both
 * directions.
 */
using System.Windows;
using System.Windows.Controls;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class SettingsDialog : Window
{
    public SettingsDialog(string appsettingsPath)
    {
        InitializeComponent();
        var vm = new SettingsViewModel(appsettingsPath, this);
        vm.DialogClosed += (success) => { DialogResult = success; Close(); };
        DataContext = vm;
        // The initial secret is pushed into the box by hand.
        ClientSecretBox.Password = vm.ClientSecret;
    }

    private void ClientSecretBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel vm)
            vm.ClientSecret = ((PasswordBox)sender).Password;
    }
}

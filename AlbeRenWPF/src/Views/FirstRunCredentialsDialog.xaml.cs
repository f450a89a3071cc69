/*
 * Collects a client ID and secret on first run and checks them with a credential validation
 * service before accepting them. Save trims the ID, rejects blank input, awaits validation, and
 * closes with a true result only when validation succeeds. Skip clears both values and closes with
 * a false result, so the caller reads ClientId and ClientSecret only after a true result.
 */
using System.Windows;
using AlbeRen.AlbeRenServices.Auth;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class FirstRunCredentialsDialog : Window
{
    private readonly ICredentialValidationService _credentialValidator;

    public string ClientId { get; private set; } = "";
    public string ClientSecret { get; private set; } = "";

    public FirstRunCredentialsDialog(ICredentialValidationService? credentialValidator = null)
    {
        InitializeComponent();
        // When no validator is passed in, the dialog builds its own CredentialValidationService.
        _credentialValidator = credentialValidator ?? new CredentialValidationService();
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Only the ID is trimmed; the secret is kept exactly as typed.
        ClientId = ClientIdBox.Text.Trim();
        ClientSecret = ClientSecretBox.Password;

        if (string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(ClientSecret))
        {
            MessageBox.Show(
                "Please enter both a Client ID and Client Secret, or click Skip to continue without them.",
                "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The button stays disabled during the await so a second click cannot start another
        // validation at the same time.
        SaveButtonElement.IsEnabled = false;
        StatusText.Text = "Validating...";
        var result = await _credentialValidator.ValidateAsync(ClientId, ClientSecret);
        SaveButtonElement.IsEnabled = true;

        if (!result.Success)
        {
            StatusText.Text = $"✗ Credentials are invalid: {result.Error}";
            return;
        }
        DialogResult = true;
        Close();
    }

    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
        // Clearing both values means a skipped dialog never hands back half-typed input.
        ClientId = "";
        ClientSecret = "";
        DialogResult = false;
        Close();
    }
}

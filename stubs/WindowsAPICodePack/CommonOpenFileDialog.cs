// STAND-IN for the Windows API Code Pack's CommonOpenFileDialog (package
// Microsoft-WindowsAPICodePack-Shell), which is not served here. Only the members that
// SettingsViewModel calls are present; the folder picker hands on to the framework's
// Microsoft.Win32.OpenFolderDialog. Compiled into the WPF project (AlbeRenWPF.csproj).
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs;

public enum CommonFileDialogResult
{
    None,
    Ok,
    Cancel
}

public class CommonOpenFileDialog
{
    public string? Title { get; set; }
    public bool IsFolderPicker { get; set; }
    public string? InitialDirectory { get; set; }
    public bool AllowNonFileSystemItems { get; set; }
    public string FileName { get; private set; } = string.Empty;

    public CommonFileDialogResult ShowDialog() => Show(owner: null);

    public CommonFileDialogResult ShowDialog(Window owner) => Show(owner);

    private CommonFileDialogResult Show(Window? owner)
    {
        // Only folder picking is called for; the framework dialog covers it.
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = Title ?? string.Empty, InitialDirectory = InitialDirectory ?? string.Empty };
        var picked = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        if (picked != true) return CommonFileDialogResult.Cancel;
        FileName = dialog.FolderName;
        return CommonFileDialogResult.Ok;
    }
}

using AlbeRen.AlbeRenServices.Updates;

namespace AlbeRen.AlbeRenWPF.ViewModels;

/// <summary>
/// The Find-updates dialog's bridge to the shell: opening the release page in the browser
/// and showing the release-notes window. Handed to the view model through its constructor.
/// </summary>
public interface IAboutDialogHost
{
	/// <summary>Opens a URL in the default browser.</summary>
	void OpenUrl(string url);

	/// <summary>
	/// Shows the release notes for the given manifest, with a download button that opens
	/// the release page.
	/// </summary>
	void ShowReleaseNotes(UpdateManifest manifest, string downloadPageUrl);

	/// <summary>Puts text onto the system clipboard, for the log box's Copy button.</summary>
	void CopyText(string text);

	/// <summary>Opens the log folder in Explorer, for the log box's "Looking for more?" link.</summary>
	void OpenLogFolder();
}

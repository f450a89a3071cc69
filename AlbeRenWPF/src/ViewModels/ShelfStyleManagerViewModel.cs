/*
 * Holds the two shelf style tabs and the selected tab index, and fails construction if either tab
 * is null.
 */
using System;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class ShelfStyleManagerViewModel : ViewModelBase
{
    private int _selectedTabIndex;

    public PlatformSpinesTabViewModel PlatformSpinesTab { get; }
    public EditionBadgesTabViewModel EditionBadgesTab { get; }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetField(ref _selectedTabIndex, value);
    }

    public ShelfStyleManagerViewModel(
        PlatformSpinesTabViewModel platformSpinesTab,
        EditionBadgesTabViewModel editionBadgesTab,
        int initialTabIndex = 0)
    {
        PlatformSpinesTab = platformSpinesTab ?? throw new ArgumentNullException(nameof(platformSpinesTab));
        EditionBadgesTab = editionBadgesTab ?? throw new ArgumentNullException(nameof(editionBadgesTab));
        // Goes through the setter like later changes do; any integer is accepted, with no check
        // against the number of tabs.
        SelectedTabIndex = initialTabIndex;
    }
}

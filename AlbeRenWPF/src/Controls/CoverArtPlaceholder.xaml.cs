/*
 * A user control whose code-behind adds only ShowsCaption, a bool dependency property that
 * defaults to true, for the control's markup to bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlbeRen.AlbeRenWPF.Controls;

public partial class CoverArtPlaceholder : UserControl
{
    public static readonly DependencyProperty ShowsCaptionProperty =
        DependencyProperty.Register(
            nameof(ShowsCaption),
            typeof(bool),
            typeof(CoverArtPlaceholder),
            new PropertyMetadata(true));

    public bool ShowsCaption
    {
        get => (bool)GetValue(ShowsCaptionProperty);
        set => SetValue(ShowsCaptionProperty, value);
    }

    public CoverArtPlaceholder()
    {
        // Loads the control's markup; it must run before any named element is used.
        InitializeComponent();
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.Controls;

/// <summary>
/// Gradient backdrop that sits behind an entire games shelf region (a whole collection grid,
/// or the home page's stacked platform shelves). The fill itself depends on the collection's
/// platform theme: a base color, an edge color and a center color. Colors come from XAML
/// defaults, so a collection without a theme still renders with the default look.
/// </summary>
public partial class ShelfBackgroundPanel : UserControl
{
    /// <summary>
    /// Defaults to true, so the border shows until a binding turns it off; false collapses it and
    /// frees its layout space.
    /// </summary>
    public static readonly DependencyProperty ShowBackgroundProperty =
        DependencyProperty.Register(
            nameof(ShowBackground),
            typeof(bool),
            typeof(ShelfBackgroundPanel),
            new PropertyMetadata(true, OnShowBackgroundChanged));

    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.Register(
            nameof(Theme),
            typeof(PlatformThemePalette),
            typeof(ShelfBackgroundPanel),
            new PropertyMetadata(null, OnThemeChanged));

    public ShelfBackgroundPanel()
    {
        InitializeComponent();
    }

    public bool ShowBackground
    {
        get => (bool)GetValue(ShowBackgroundProperty);
        set => SetValue(ShowBackgroundProperty, value);
    }

    private static void OnShowBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ShelfBackgroundPanel panel && e.NewValue is bool show)
        {
            panel.BackgroundBorder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public PlatformThemePalette? Theme
    {
        get => (PlatformThemePalette?)GetValue(ThemeProperty);
        set => SetValue(ThemeProperty, value);
    }

    private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ShelfBackgroundPanel panel)
        {
            // A null or non-palette value goes through as null, so clearing the theme restores the
            // fallback colors.
            panel.ApplyTheme(e.NewValue as PlatformThemePalette);
        }
    }

    private void ApplyTheme(PlatformThemePalette? theme)
    {
        // Each role falls back on its own, so a theme that sets only some colors still gets the
        // fallback for the rest.
        var baseColor   = ParseColorOrDefault(theme?.PrimaryColor,   Color.FromRgb(0xF5, 0xF1, 0xEB));
        var edgeColor   = ParseColorOrDefault(theme?.SecondaryColor, Color.FromRgb(0x8B, 0x6F, 0x47));
        var centerColor = ParseColorOrDefault(theme?.AccentColor,    Color.FromRgb(0xFE, 0xF9, 0xD6));

        BackgroundBorder.Background = new SolidColorBrush(baseColor);
        // Both edge stops get the same color so the overlay stays even from edge to edge with only
        // the center differing.
        OverlayEdgeStop1.Color  = edgeColor;
        OverlayEdgeStop2.Color  = edgeColor;
        OverlayCenterStop.Color = centerColor;
    }

    private static Color ParseColorOrDefault(string? hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return fallback;
        }

        // Only FormatException is caught; other exceptions from the converter still reach the
        // caller.
        try
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }
        catch (FormatException)
        {
            return fallback;
        }
    }
}

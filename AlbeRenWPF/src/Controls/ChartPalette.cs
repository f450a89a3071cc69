using System.Windows.Media;

namespace AlbeRen.AlbeRenWPF.Controls;

/// <summary>
/// Shared, cycled colour palette for chart bars.
/// </summary>
public static class ChartPalette
{
    private static readonly Color[] Colors =
    [
        (Color)ColorConverter.ConvertFromString("#FF0078D7"),
        (Color)ColorConverter.ConvertFromString("#FF00B4C0"),
        (Color)ColorConverter.ConvertFromString("#FFE8A33D"),
        (Color)ColorConverter.ConvertFromString("#FF7F5AC7"),
        (Color)ColorConverter.ConvertFromString("#FF3FAE6A"),
        (Color)ColorConverter.ConvertFromString("#FFD8555A"),
        (Color)ColorConverter.ConvertFromString("#FF4A6FA5"),
        (Color)ColorConverter.ConvertFromString("#FFC77DBB"),
    ];

    /// <summary>Returns a frozen brush for the given 0-based index, cycling through the palette.</summary>
    public static Brush BrushFor(int index)
    {
        // The modulo cycles the colours, so index 9 of 8 colours gives the second colour. The
        // index must not be negative, because a negative remainder falls outside the array.
        var brush = new SolidColorBrush(Colors[index % Colors.Length]);
        // A frozen brush is read-only and can be shared across threads.
        brush.Freeze();
        return brush;
    }
}

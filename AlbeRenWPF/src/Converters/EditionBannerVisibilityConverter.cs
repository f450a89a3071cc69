/*
 * Turns two bound booleans into the banner's visibility: Visible only when both the first and the
 * second value are true, Collapsed otherwise.
 */
using System.Globalization;
using System.Windows.Data;

namespace AlbeRen.AlbeRenWPF.Converters;

/// <summary>
/// Visibility for the detail view's edition-mismatch banner.
/// </summary>
public class EditionBannerVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // A missing, null or non-bool value counts as false, so a short values array or an unset
        // binding collapses the banner.
        var visible = values.Length > 0 && values[0] is bool b && b;
        var hasEdition = values.Length > 1 && values[1] is bool e && e;

        if (!visible)
        {
            return System.Windows.Visibility.Collapsed;
        }
        return hasEdition ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlbeRen.AlbeRenWPF.Converters;

/// <summary>
/// Shows the element only when the bound enum value equals the member named by the parameter.
/// A leading <c>!</c> inverts the match (e.g. <c>ConverterParameter="!Other"</c>).
/// </summary>
public class EnumToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
    {
        if (value == null || parameter is not string raw)
        {
            return Visibility.Collapsed;
        }

        // With "!Other", a value of Other gives Collapsed and any other member gives Visible.
        var negate = raw.StartsWith('!');
        var name = negate ? raw[1..] : raw;
        // An unknown member name collapses even when the parameter is negated.
        if (!System.Enum.TryParse(value.GetType(), name, out var parsed))
        {
            return Visibility.Collapsed;
        }

        // Comparing the match result with negate works as an exclusive or, which flips the result
        // only for a "!" parameter.
        return value.Equals(parsed) != negate ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo) =>
        throw new NotSupportedException();
}

/*
 * Binds an enum value to a bool, such as a radio button, by matching it against the member named
 * in the parameter, and returns that member when true comes back.
 */
using System.Globalization;
using System.Windows.Data;

namespace AlbeRen.AlbeRenWPF.Converters;

public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
    {
        if (value == null || parameter == null)
        {
            return false;
        }

        return System.Enum.TryParse(value.GetType(), parameter as string, out var parsed)
            && value.Equals(parsed);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
    {
        // Unchecking (false) does nothing, so only the checked control writes back.
        if (value is not bool b || !b || parameter == null)
        {
            return Binding.DoNothing;
        }

        return System.Enum.TryParse(targetType, parameter as string, out var parsed)
            ? parsed
            : Binding.DoNothing;
    }
}

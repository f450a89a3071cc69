/*
 * Attached properties that compute IsMatching on an element from two attached inputs, CompareValue
 * and ToValue. Both inputs share one change callback, so a change to either input rereads both and
 * sets IsMatching to whether CompareValue equals ToValue.
 */
using System.Windows;

namespace AlbeRen.AlbeRenWPF.Converters;

/// <summary>
/// Attached properties used by styles to see whether two bindings compare equal.
/// </summary>
public static class SelectionComparison
{
    public static readonly DependencyProperty CompareValueProperty =
        DependencyProperty.RegisterAttached(
            "CompareValue",
            typeof(object),
            typeof(SelectionComparison),
            new PropertyMetadata(null, OnCompareValueChanged));

    public static readonly DependencyProperty ToValueProperty =
        DependencyProperty.RegisterAttached(
            "ToValue",
            typeof(object),
            typeof(SelectionComparison),
            new PropertyMetadata(null, OnCompareValueChanged));

    /// <summary>
    /// Has no callback: it is an output written by OnCompareValueChanged and replaced on the next
    /// change to either input.
    /// </summary>
    public static readonly DependencyProperty IsMatchingProperty =
        DependencyProperty.RegisterAttached(
            "IsMatching",
            typeof(bool),
            typeof(SelectionComparison),
            new PropertyMetadata(false));

    public static object? GetCompareValue(DependencyObject obj) => obj.GetValue(CompareValueProperty);

    public static void SetCompareValue(DependencyObject obj, object? value) =>
        obj.SetValue(CompareValueProperty, value);

    public static object? GetToValue(DependencyObject obj) => obj.GetValue(ToValueProperty);

    public static void SetToValue(DependencyObject obj, object? value) =>
        obj.SetValue(ToValueProperty, value);

    public static bool GetIsMatching(DependencyObject obj) => (bool)obj.GetValue(IsMatchingProperty);

    public static void SetIsMatching(DependencyObject obj, bool value) =>
        obj.SetValue(IsMatchingProperty, value);

    private static void OnCompareValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var compareValue = GetCompareValue(d);
        var toValue = GetToValue(d);
        // Equals is called on CompareValue, so a null CompareValue never matches, even when
        // ToValue is also null. With CompareValue 3 and ToValue 3, both boxed ints, the result is
        // true, because a boxed int's Equals compares values.
        var isMatching = compareValue != null && compareValue.Equals(toValue);
        SetIsMatching(d, isMatching);
    }
}

/*
 * Keeps an attached IsSelected flag in step with two attached inputs on the same element. Whenever
 * SelectedItem or CurrentItem changes, both are read back and IsSelected is set to whether they
 * are equal. IsSelected has no change callback, so a value set on it directly is replaced by the
 * next change to either input.
 */
using System.Windows;

namespace AlbeRen.AlbeRenWPF.Controls;

/// <summary>
/// Attached properties used by styles/templates to highlight the selected item in a list.
/// </summary>
public static class SelectionBehavior
{
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.RegisterAttached(
            "SelectedItem",
            typeof(object),
            typeof(SelectionBehavior),
            new PropertyMetadata(null, OnSelectedItemChanged));

    /// <summary>
    /// Its callback has a different name from SelectedItem's but runs the same recomputation.
    /// </summary>
    public static readonly DependencyProperty CurrentItemProperty =
        DependencyProperty.RegisterAttached(
            "CurrentItem",
            typeof(object),
            typeof(SelectionBehavior),
            new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.RegisterAttached(
            "IsSelected",
            typeof(bool),
            typeof(SelectionBehavior),
            new PropertyMetadata(false));

    public static object? GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);

    public static void SetSelectedItem(DependencyObject obj, object? value) =>
        obj.SetValue(SelectedItemProperty, value);

    public static object? GetCurrentItem(DependencyObject obj) => obj.GetValue(CurrentItemProperty);

    public static void SetCurrentItem(DependencyObject obj, object? value) =>
        obj.SetValue(CurrentItemProperty, value);

    public static bool GetIsSelected(DependencyObject obj) => (bool)obj.GetValue(IsSelectedProperty);

    public static void SetIsSelected(DependencyObject obj, bool value) =>
        obj.SetValue(IsSelectedProperty, value);

    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        UpdateIsSelected(d);
    }

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        UpdateIsSelected(d);
    }

    private static void UpdateIsSelected(DependencyObject d)
    {
        var selectedItem = GetSelectedItem(d);
        var currentItem = GetCurrentItem(d);
        // Equals is called on the selected item, so a null selection is never selected, even when
        // CurrentItem is also null. For example, two nulls give false, and two references to the
        // same item give true.
        var isSelected = selectedItem != null && selectedItem.Equals(currentItem);
        // Written as a local value on the same element that holds the two inputs.
        SetIsSelected(d, isSelected);
    }
}

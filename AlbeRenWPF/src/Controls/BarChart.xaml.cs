using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Controls;

/// <summary>
/// A horizontal bar chart with one row per slice. Bars are sized against the largest
/// slice so all bars share one scale.
/// </summary>
public partial class BarChart : UserControl
{
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ItemsSource),
            typeof(System.Collections.IEnumerable),
            typeof(BarChart),
            new PropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ItemCommandProperty =
        DependencyProperty.Register(
            nameof(ItemCommand),
            typeof(ICommand),
            typeof(BarChart),
            new PropertyMetadata(null));

    /// <summary>
    /// Default of 1 matches the floor in RecomputeMaxCount, so a chart with no source still sizes
    /// bars against a nonzero value.
    /// </summary>
    private static readonly DependencyPropertyKey MaxCountPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(MaxCount),
            typeof(int),
            typeof(BarChart),
            new PropertyMetadata(1));

    public static readonly DependencyProperty MaxCountProperty = MaxCountPropertyKey.DependencyProperty;

    public BarChart()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Slices to plot, one row per slice; no sorting or limiting here.
    /// </summary>
    public System.Collections.IEnumerable? ItemsSource
    {
        get => (System.Collections.IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>Command invoked with a row's label when the row is clicked.</summary>
    public ICommand? ItemCommand
    {
        get => (ICommand?)GetValue(ItemCommandProperty);
        set => SetValue(ItemCommandProperty, value);
    }

    /// <summary>
    /// The largest <see cref="ChartSliceViewModel.Count"/> in the current source (floored
    /// at 1 to avoid division by zero in bar sizing).
    /// </summary>
    public int MaxCount => (int)GetValue(MaxCountProperty);

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not BarChart chart)
        {
            return;
        }

        // Unhooks the old collection so it no longer calls back into this chart and no longer
        // holds a reference to it once the source is replaced.
        if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= chart.OnSlicesChanged;
        }

        if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += chart.OnSlicesChanged;
        }

        // Runs on every source change, including a change to null, which resets MaxCount to 1.
        chart.RecomputeMaxCount();
    }

    /// <summary>
    /// Any add, remove, move or reset causes a full rescan. Only the collection's own events are
    /// handled here, so a change to a slice's Count alone is not seen.
    /// </summary>
    private void OnSlicesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RecomputeMaxCount();
    }

    private void RecomputeMaxCount()
    {
        // The floor of 1 also covers an empty source and sources where every count is zero or
        // negative. With counts 3, 7 and 2 the result is 7.
        var max = 1;
        if (ItemsSource is not null)
        {
            foreach (var item in ItemsSource)
            {
                // Items that are not ChartSliceViewModel are skipped rather than rejected.
                if (item is ChartSliceViewModel slice && slice.Count > max)
                {
                    max = slice.Count;
                }
            }
        }

        SetValue(MaxCountPropertyKey, max);
    }

    private void InvokeItemCommand(string label)
    {
        // With no command set, or when CanExecute returns false, a click does nothing.
        if (ItemCommand?.CanExecute(label) == true)
        {
            ItemCommand.Execute(label);
        }
    }

    private void Row_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Only rows whose DataContext is a slice react. Clicks on anything else are ignored.
        if (sender is FrameworkElement element
            && element.DataContext is ChartSliceViewModel slice)
        {
            InvokeItemCommand(slice.Label);
        }
    }

    /// <summary>
    /// Lights up the bar for whichever row the pointer is over, so hovering visually
    /// confirms a click will act on that row.
    /// </summary>
    private void Row_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is FrameworkElement element
            && element.DataContext is ChartSliceViewModel slice)
        {
            slice.IsHighlighted = true;
        }
    }

    private void Row_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is FrameworkElement element
            && element.DataContext is ChartSliceViewModel slice)
        {
            slice.IsHighlighted = false;
        }
    }
}

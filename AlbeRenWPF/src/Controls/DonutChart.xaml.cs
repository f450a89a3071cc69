/*
 * Draws a donut chart from a collection of ChartSliceViewModel items and rebuilds every wedge
 * whenever the source is replaced, or changes if it raises collection notifications. Each wedge is
 * stored with its transforms and pop-out offset, so hovering a wedge or its legend row goes
 * through SetSliceHovered. That method flags the view model and animates the wedge outward.
 * Clicking either one passes the slice label to ItemCommand. A non-interactive gloss ring is drawn
 * over all wedges last.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Controls;

public partial class DonutChart : UserControl
{
    /// <summary>
    /// Geometry is laid out around (100,100), with a ring 40 units thick (90 − 50).
    /// </summary>
    private const double CenterX = 100;
    private const double CenterY = 100;
    private const double OuterRadius = 90;
    private const double InnerRadius = 50;
    private const double HoverPopDistance = 6;
    private const double HoverScale = 1.08;

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(DonutChart),
        new PropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ItemCommandProperty = DependencyProperty.Register(
        nameof(ItemCommand), typeof(ICommand), typeof(DonutChart),
        new PropertyMetadata(null));

    /// <summary>
    /// Cleared and refilled on every redraw; if one view-model instance appears twice, the later
    /// wedge replaces the earlier entry.
    /// </summary>
    private readonly Dictionary<ChartSliceViewModel, SliceVisual> _sliceVisuals = new();

    public DonutChart()
    {
        InitializeComponent();
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>Invoked with the clicked slice or legend row label.</summary>
    public ICommand? ItemCommand
    {
        get => (ICommand?)GetValue(ItemCommandProperty);
        set => SetValue(ItemCommandProperty, value);
    }

    private void InvokeItemCommand(string? label)
    {
        // Runs only when a command is set and CanExecute accepts the label, which may be null.
        if (ItemCommand is { } command && command.CanExecute(label))
            command.Execute(label);
    }

    private void LegendRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ChartSliceViewModel slice })
            InvokeItemCommand(slice.Label);
    }

    /// <summary>Pops the wedge on legend hover and, with the paired row style, the
    /// row on chart hover — highlight works both ways.</summary>
    private void LegendRow_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ChartSliceViewModel slice })
            SetSliceHovered(slice, true);
    }

    private void LegendRow_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ChartSliceViewModel slice })
            SetSliceHovered(slice, false);
    }

    private void SetSliceHovered(ChartSliceViewModel slice, bool hovered)
    {
        // The flag is set even when no wedge is mapped for the slice; only the animation depends
        // on the lookup.
        slice.IsHighlighted = hovered;
        if (_sliceVisuals.TryGetValue(slice, out var visual))
            AnimateHover(visual.Wedge, visual.Scale, visual.Translate,
                hovered ? HoverScale : 1.0,
                hovered ? visual.PopX : 0,
                hovered ? visual.PopY : 0);
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DonutChart chart)
            return;

        // Unhooking the old collection stops a replaced source from still redrawing this chart.
        if (e.OldValue is INotifyCollectionChanged oldCollection)
            oldCollection.CollectionChanged -= chart.OnSlicesChanged;
        if (e.NewValue is INotifyCollectionChanged newCollection)
            newCollection.CollectionChanged += chart.OnSlicesChanged;

        // Redraws for every new value, including null or a non-notifying collection.
        chart.Redraw();
    }

    /// <summary>
    /// Every change kind (add, remove, reset) triggers a full rebuild rather than an incremental
    /// update.
    /// </summary>
    private void OnSlicesChanged(object? sender, NotifyCollectionChangedEventArgs e) => Redraw();

    /// <summary>Rebuild the wedges for the current slice source.</summary>
    private void Redraw()
    {
        SliceCanvas.Children.Clear();
        _sliceVisuals.Clear();

        List<ChartSliceViewModel> slices = new();
        if (ItemsSource is not null)
        {
            foreach (var item in ItemsSource)
            {
                // Items that are not ChartSliceViewModel are skipped without error.
                if (item is ChartSliceViewModel slice)
                    slices.Add(slice);
            }
        }

        // The total of Count is only displayed and checked for zero; wedge sizes come from
        // Percentage.
        var total = 0;
        foreach (var slice in slices)
            total += slice.Count;

        EmptyText.Visibility = total == 0 ? Visibility.Visible : Visibility.Collapsed;
        TotalText.Text = total.ToString();

        // With no slices or all counts zero, only the empty text is shown and no wedges or gloss
        // are drawn.
        if (total == 0)
            return;

        var startAngle = 0.0;
        foreach (var slice in slices)
        {
            // Percentage is taken as a fraction, so 0.25 gives 90°. The cap stops a full-circle
            // arc, whose start and end points coincide.
            var sweepAngle = slice.Percentage * 360.0;
            if (sweepAngle > 359.9)
                sweepAngle = 359.9;

            // The pop direction points through the wedge's middle. For a 0–90° wedge, the middle
            // is 45°, so popX = sin 45°·6 ≈ 4.24 and popY ≈ −4.24, which is up and to the right.
            var midAngleRad = (startAngle + sweepAngle / 2) * Math.PI / 180.0;
            var popX = Math.Sin(midAngleRad) * HoverPopDistance;
            var popY = -Math.Cos(midAngleRad) * HoverPopDistance;

            // Scaling about the chart centre makes the wedge grow radially instead of from the
            // canvas origin.
            var scaleTransform = new ScaleTransform(1, 1, CenterX, CenterY);
            var translateTransform = new TranslateTransform(0, 0);

            var wedge = new Path
            {
                Data = BuildWedgeGeometry(startAngle, sweepAngle),
                Fill = slice.Brush,
                Stroke = Brushes.White,
                StrokeThickness = 2,
                Cursor = Cursors.Hand,
                RenderTransform = new TransformGroup
                {
                    Children = { scaleTransform, translateTransform }
                }
            };

            _sliceVisuals[slice] = new SliceVisual(wedge, scaleTransform, translateTransform, popX, popY);

            // Each lambda captures that iteration's slice, so every wedge reports its own slice.
            wedge.MouseEnter += (_, _) => SetSliceHovered(slice, true);
            wedge.MouseLeave += (_, _) => SetSliceHovered(slice, false);
            wedge.MouseLeftButtonUp += (_, _) => InvokeItemCommand(slice.Label);

            SliceCanvas.Children.Add(wedge);
            // The next wedge starts where this one ends, going clockwise from the top.
            startAngle += sweepAngle;
        }

        // Added after the wedges so it draws on top; disabling hit testing lets the mouse reach
        // the wedges beneath it.
        var gloss = new Path
        {
            Data = BuildWedgeGeometry(0, 359.9),
            Fill = (Brush)FindResource("DonutGlossBrush"),
            IsHitTestVisible = false
        };
        SliceCanvas.Children.Add(gloss);
    }

    private static void AnimateHover(
        Path wedge,
        ScaleTransform scale,
        TranslateTransform translate,
        double targetScale,
        double targetX,
        double targetY)
    {
        // The hovered wedge is raised so its enlarged edges draw over its neighbours, and it drops
        // back to 0 on leave.
        Panel.SetZIndex(wedge, targetScale > 1 ? 1 : 0);

        var duration = new Duration(TimeSpan.FromMilliseconds(150));
        var easing = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 };
        // These animations set only To, so each starts from the current animated value and a quick
        // enter-then-leave reverses smoothly.
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(targetScale, duration) { EasingFunction = easing });
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(targetScale, duration) { EasingFunction = easing });
        translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(targetX, duration) { EasingFunction = easing });
        translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(targetY, duration) { EasingFunction = easing });
    }

    private static Geometry BuildWedgeGeometry(double startAngleDeg, double sweepAngleDeg)
    {
        var endAngleDeg = startAngleDeg + sweepAngleDeg;
        // The large-arc flag is needed above 180°; otherwise WPF would take the shorter arc
        // between the same two points.
        var isLargeArc = sweepAngleDeg > 180.0;

        var outerStart = PointOnCircle(OuterRadius, startAngleDeg);
        var outerEnd = PointOnCircle(OuterRadius, endAngleDeg);
        var innerEnd = PointOnCircle(InnerRadius, endAngleDeg);
        var innerStart = PointOnCircle(InnerRadius, startAngleDeg);

        // The outline runs along the outer arc clockwise, then inward, then back along the inner
        // arc counterclockwise, and closes to the outer start.
        var figure = new PathFigure { StartPoint = outerStart, IsClosed = true };
        figure.Segments.Add(new ArcSegment(
            outerEnd,
            new Size(OuterRadius, OuterRadius),
            0,
            isLargeArc,
            SweepDirection.Clockwise,
            isStroked: true));
        figure.Segments.Add(new LineSegment(innerEnd, isStroked: true));
        figure.Segments.Add(new ArcSegment(
            innerStart,
            new Size(InnerRadius, InnerRadius),
            0,
            isLargeArc,
            SweepDirection.Counterclockwise,
            isStroked: true));

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return geometry;
    }

    private static Point PointOnCircle(double radius, double angleDeg)
    {
        // Angle 0 is at the top and grows clockwise because screen y points down; for example,
        // radius 90 at 90° gives (190, 100).
        var angleRad = angleDeg * Math.PI / 180.0;
        var x = CenterX + radius * Math.Sin(angleRad);
        var y = CenterY - radius * Math.Cos(angleRad);
        return new Point(x, y);
    }

    /// <summary>
    /// Keeps everything SetSliceHovered needs to animate one wedge without rebuilding it.
    /// </summary>
    private readonly record struct SliceVisual(Path Wedge, ScaleTransform Scale, TranslateTransform Translate, double PopX, double PopY);
}

/*
 * Enlarges a Border's cover thumbnail slightly while the mouse is over it. Setting the attached
 * boolean to true hooks mouse enter and leave handlers on the border, and setting it to false
 * unhooks them. On enter, the first ScaleTransform in the border's TransformGroup render transform
 * is animated to 1.08 on both axes. On leave, it is animated back to 1.0. The border must already
 * carry such a group and transform, or the handlers return without doing anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlbeRen.AlbeRenWPF.Controls;

/// <summary>Subtle scale-up on hover for cover thumbnails.</summary>
public static class CoverHoverBehavior
{
    public static readonly DependencyProperty EnableHoverAnimationProperty =
        DependencyProperty.RegisterAttached(
            "EnableHoverAnimation",
            typeof(bool),
            typeof(CoverHoverBehavior),
            new PropertyMetadata(false, OnEnableHoverAnimationChanged));

    public static bool GetEnableHoverAnimation(DependencyObject obj) => (bool)obj.GetValue(EnableHoverAnimationProperty);
    public static void SetEnableHoverAnimation(DependencyObject obj, bool value) => obj.SetValue(EnableHoverAnimationProperty, value);

    private static void OnEnableHoverAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only Border targets are wired; any other element accepts the property but gets no
        // handlers.
        if (d is not Border border)
            return;

        if ((bool)e.NewValue)
        {
            border.MouseEnter += Border_MouseEnter;
            border.MouseLeave += Border_MouseLeave;
        }
        else
        {
            // The callback fires only when the value actually changes, so handlers are added at
            // most once per false-to-true transition.
            border.MouseEnter -= Border_MouseEnter;
            border.MouseLeave -= Border_MouseLeave;
        }
    }

    private static void Border_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not Border border)
            return;

        if (border.RenderTransform is not TransformGroup tg)
            return;

        // Only the first ScaleTransform in the group is animated; other transforms in the group
        // are left alone.
        var scale = tg.Children.OfType<ScaleTransform>().FirstOrDefault();
        if (scale is null)
            return;

        // Starting from the current ScaleX lets a half-finished shrink turn into a grow without a
        // jump.
        AnimateScale(scale, scale.ScaleX, 1.08, border);
    }

    private static void Border_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not Border border)
            return;

        if (border.RenderTransform is not TransformGroup tg)
            return;

        var scale = tg.Children.OfType<ScaleTransform>().FirstOrDefault();
        if (scale is null)
            return;

        AnimateScale(scale, scale.ScaleX, 1.0, border);
    }

    private static void AnimateScale(ScaleTransform transform, double fromScale, double toScale, FrameworkElement container)
    {
        // Both axes use one storyboard with the same 150 ms ease-out, so width and height grow
        // together.
        var storyboard = new Storyboard();

        var scaleXAnimation = new DoubleAnimation
        {
            From = fromScale,
            To = toScale,
            Duration = new Duration(TimeSpan.FromMilliseconds(150)),
            EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
        };

        var scaleYAnimation = new DoubleAnimation
        {
            From = fromScale,
            To = toScale,
            Duration = new Duration(TimeSpan.FromMilliseconds(150)),
            EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
        };

        Storyboard.SetTarget(scaleXAnimation, transform);
        Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath(ScaleTransform.ScaleXProperty));

        Storyboard.SetTarget(scaleYAnimation, transform);
        Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath(ScaleTransform.ScaleYProperty));

        storyboard.Children.Add(scaleXAnimation);
        storyboard.Children.Add(scaleYAnimation);
        // With the default handoff, beginning a new storyboard replaces any animation still
        // running on these properties, which is why From is read from the current value.
        storyboard.Begin(container);
    }
}

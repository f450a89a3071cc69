/*
 * Shows one shelf game's cover, title, metadata and summary in an overlay, animating the cover out
 * from its shelf position to the middle and back again. AnimateFlyOut fills the content, puts the
 * cover transforms at the shelf rectangle so the first frame matches the shelf item, then animates
 * them back to identity. AnimateFlyBack animates them again to the same rectangle, kept in
 * _sourceRect between the two calls. _isAnimating and _isShowing gate the entry points, so input
 * during an animation and a fly-back with nothing showing are ignored. One-shot timers raise
 * events so the host can fade the shelf item out and back in behind the overlay, and
 * FlyBackCompleted fires after the overlay collapses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Controls;

public partial class GameInspectOverlay : UserControl
{
    /// <summary>
    /// Shelf bounds from AnimateFlyOut, reused by AnimateFlyBack so the cover lands back on the
    /// same spot. The centre math compares them with this control's ActualWidth and ActualHeight,
    /// so they are taken as coordinates in this control's space.
    /// </summary>
    private Rect _sourceRect;
    /// <summary>
    /// Set when either storyboard begins and cleared only in its Completed handler; while set, new
    /// animations, clicks, Escape and resize recentering are all ignored.
    /// </summary>
    private bool _isAnimating;
    /// <summary>
    /// Set at fly-out start and cleared at fly-back start, not at its end, so IsShowing already
    /// reads false while the cover is flying back.
    /// </summary>
    private bool _isShowing;

    /// <summary>Raised when the fly-back animation has finished and the overlay is hidden.</summary>
    public event EventHandler? FlyBackCompleted;

    /// <summary>Raised shortly (~100ms) after the fly-out starts — the shelf game should fade out behind the overlay.</summary>
    public event EventHandler? ShelfGameFadeOutRequested;

    /// <summary>Raised partway (~250ms) into the fly-back animation — shelf game should fade back in.</summary>
    public event EventHandler? ShelfGameFadeInRequested;

    public GameInspectOverlay()
    {
        InitializeComponent();
        // Stays collapsed until AnimateFlyOut makes it visible.
        Visibility = Visibility.Collapsed;
        SizeChanged += GameInspectOverlay_SizeChanged;
    }

    private void GameInspectOverlay_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // While a storyboard runs it owns the cover transforms, so resizes are acted on only when
        // the overlay is showing and idle.
        if (!_isShowing || _isAnimating || e.NewSize == e.PreviousSize) return;
        RecenterOverlay();
    }

    /// <summary>Re-runs layout when the control is resized while an inspect view is already showing.</summary>
    private void RecenterOverlay()
    {
        // Any exception from the layout pass is swallowed, so it does not escape the SizeChanged
        // handler.
        try
        {
            UpdateLayout();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Ignored while an animation runs. Timeline: a 150ms pop, then move, scale and unskew from 150
    /// to 450ms, with the background dimming from 0 to 350ms and the text fading in from 350 to
    /// 550ms.
    /// </summary>
    public void AnimateFlyOut(ShelfGameViewModel game, Rect sourceRect)
    {
        if (_isAnimating) return;
        _sourceRect = sourceRect;
        _isAnimating = true;
        _isShowing = true;

        CoverImage.Source = game.CoverImage;
        CoverPlaceholder.Visibility = game.CoverImage == null ? Visibility.Visible : Visibility.Collapsed;
        GameTitle.Text = game.Name;
        var metadata = new List<string>();
        if (!string.IsNullOrEmpty(game.Genre)) metadata.Add(game.Genre);
        if (!string.IsNullOrEmpty(game.OwnedPlatformName)) metadata.Add(game.OwnedPlatformName);
        // Missing parts and an "Unknown" date are left out; e.g. genre "RPG", no platform, date
        // "2004" gives "RPG  |  2004".
        if (!string.IsNullOrEmpty(game.ReleaseDateDisplay) && game.ReleaseDateDisplay != "Unknown") metadata.Add(game.ReleaseDateDisplay);
        GameMetadata.Text = string.Join("  |  ", metadata);
        GameSummary.Text = game.Summary;
        // Resets the scroll position so a previous game's summary offset does not carry over.
        SummaryScrollViewer.ScrollToHome();

        Visibility = Visibility.Visible;
        Focus();

        // A collapsed control has zero size, so layout is forced here to make ActualWidth,
        // ActualHeight and ContentPanel.DesiredSize valid before the position math.
        UpdateLayout();
        double w = ActualWidth;
        double h = ActualHeight;

        // The cover's size at scale 1; the start scale is the shelf size divided by these.
        const double baseW = 240;
        const double baseH = 320;

        // If the panel has no measured height yet, 320 + 120 = 440 is assumed.
        double contentHeight = ContentPanel.DesiredSize.Height > 0 ? ContentPanel.DesiredSize.Height : baseH + 120;
        // Vertical centre of the cover when the content panel is centred with the cover at its
        // top. E.g. h=800, contentHeight=440: 400 - (220 - 160) = 340.
        double contentTop = (h / 2) - ((contentHeight / 2) - (baseH / 2));

        double windowCenterX = w / 2;
        double windowCenterY = contentTop;
        double sourceCenterX = _sourceRect.X + (_sourceRect.Width / 2);
        double sourceCenterY = _sourceRect.Y + (_sourceRect.Height / 2);

        // Offsets that move the cover's centre onto the shelf item's centre. E.g. source
        // (100,500,120,160) with w=1200, h=800 gives deltaX 160-600 = -440, deltaY 580-340 = 240
        // and scales 0.5 by 0.5.
        double deltaX = sourceCenterX - windowCenterX;
        double deltaY = sourceCenterY - windowCenterY;
        double scaleX = _sourceRect.Width / baseW;
        double scaleY = _sourceRect.Height / baseH;

        // Set directly so the cover already sits over the shelf item on the first frame, before
        // the storyboard takes over.
        CoverTranslate.X = deltaX;
        CoverTranslate.Y = deltaY;
        CoverScale.ScaleX = scaleX;
        CoverScale.ScaleY = scaleY;
        CoverSkew.AngleX = -2.5;
        TextLabelPanel.Opacity = 0;

        var storyboard = new Storyboard();
        var easeInOut = new PowerEase { EasingMode = EasingMode.EaseInOut, Power = 2 };

        // First 150ms: the cover grows to 108% of its shelf size in place.
        var scalePop = new DoubleAnimation
        {
            From = scaleX,
            To = scaleX * 1.08,
            Duration = TimeSpan.FromMilliseconds(150),
            EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
        };
        Storyboard.SetTarget(scalePop, CoverBorder);
        // These paths need CoverBorder.RenderTransform to be a group with translate at index 0,
        // scale at 1 and skew at 2, matching CoverTranslate, CoverScale and CoverSkew; a different
        // order animates the wrong transform.
        Storyboard.SetTargetProperty(scalePop, new PropertyPath("RenderTransform.Children[1].ScaleX"));
        storyboard.Children.Add(scalePop);

        var scalePopY = new DoubleAnimation
        {
            From = scaleY,
            To = scaleY * 1.08,
            Duration = TimeSpan.FromMilliseconds(150),
            EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
        };
        Storyboard.SetTarget(scalePopY, CoverBorder);
        Storyboard.SetTargetProperty(scalePopY, new PropertyPath("RenderTransform.Children[1].ScaleY"));
        storyboard.Children.Add(scalePopY);

        // Starts when the pop ends; the scale animations below begin from the popped value, so
        // there is no jump at 150ms.
        var transX = new DoubleAnimation { From = deltaX, To = 0, Duration = TimeSpan.FromMilliseconds(300), BeginTime = TimeSpan.FromMilliseconds(150), EasingFunction = easeInOut };
        Storyboard.SetTarget(transX, CoverBorder);
        Storyboard.SetTargetProperty(transX, new PropertyPath("RenderTransform.Children[0].X"));
        storyboard.Children.Add(transX);

        var transY = new DoubleAnimation { From = deltaY, To = 0, Duration = TimeSpan.FromMilliseconds(300), BeginTime = TimeSpan.FromMilliseconds(150), EasingFunction = easeInOut };
        Storyboard.SetTarget(transY, CoverBorder);
        Storyboard.SetTargetProperty(transY, new PropertyPath("RenderTransform.Children[0].Y"));
        storyboard.Children.Add(transY);

        var scaleUp = new DoubleAnimation { From = scaleX * 1.08, To = 1, Duration = TimeSpan.FromMilliseconds(300), BeginTime = TimeSpan.FromMilliseconds(150), EasingFunction = easeInOut };
        Storyboard.SetTarget(scaleUp, CoverBorder);
        Storyboard.SetTargetProperty(scaleUp, new PropertyPath("RenderTransform.Children[1].ScaleX"));
        storyboard.Children.Add(scaleUp);

        var scaleUpY = new DoubleAnimation { From = scaleY * 1.08, To = 1, Duration = TimeSpan.FromMilliseconds(300), BeginTime = TimeSpan.FromMilliseconds(150), EasingFunction = easeInOut };
        Storyboard.SetTarget(scaleUpY, CoverBorder);
        Storyboard.SetTargetProperty(scaleUpY, new PropertyPath("RenderTransform.Children[1].ScaleY"));
        storyboard.Children.Add(scaleUpY);

        var skewReset = new DoubleAnimation { From = -2.5, To = 0, Duration = TimeSpan.FromMilliseconds(300), BeginTime = TimeSpan.FromMilliseconds(150), EasingFunction = easeInOut };
        Storyboard.SetTarget(skewReset, CoverBorder);
        Storyboard.SetTargetProperty(skewReset, new PropertyPath("RenderTransform.Children[2].AngleX"));
        storyboard.Children.Add(skewReset);

        // Runs from the start, alongside the pop and the move.
        var bgFade = new DoubleAnimation { From = 0, To = 0.75, Duration = TimeSpan.FromMilliseconds(350), EasingFunction = easeInOut };
        Storyboard.SetTarget(bgFade, OverlayBackgroundBrush);
        Storyboard.SetTargetProperty(bgFade, new PropertyPath(Brush.OpacityProperty));
        storyboard.Children.Add(bgFade);

        // Ends at 550ms, the longest child, so Completed and the clearing of _isAnimating come
        // then.
        var textFade = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(200), BeginTime = TimeSpan.FromMilliseconds(350), EasingFunction = easeInOut };
        Storyboard.SetTarget(textFade, TextLabelPanel);
        Storyboard.SetTargetProperty(textFade, new PropertyPath(OpacityProperty));
        storyboard.Children.Add(textFade);

        var shadow = new DropShadowEffect
        {
            BlurRadius = 30,
            ShadowDepth = 8,
            Opacity = 0.6,
            Color = Colors.Black
        };
        // The shadow stays for the whole inspect view and is removed when the fly-back completes.
        CoverBorder.Effect = shadow;

        storyboard.Completed += (_, _) =>
        {
            _isAnimating = false;
        };

        // One-shot: the tick stops the timer, so ShelfGameFadeOutRequested is raised once, about
        // 100ms in.
        var fadeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        fadeTimer.Tick += (_, _) =>
        {
            fadeTimer.Stop();
            ShelfGameFadeOutRequested?.Invoke(this, EventArgs.Empty);
        };
        fadeTimer.Start();

        storyboard.Begin(this);
    }

    /// <summary>
    /// Runs only while showing and idle. Targets are recomputed from the current size, so after a
    /// resize the cover still returns to the stored shelf rectangle.
    /// </summary>
    public void AnimateFlyBack()
    {
        if (_isAnimating || !_isShowing) return;
        _isAnimating = true;
        _isShowing = false;

        double w = ActualWidth;
        double h = ActualHeight;

        const double baseW = 240;
        const double baseH = 320;

        double windowCenterX = w / 2;
        double contentHeight = ContentPanel.DesiredSize.Height > 0 ? ContentPanel.DesiredSize.Height : baseH + 120;
        double contentTop = (h / 2) - ((contentHeight / 2) - (baseH / 2));
        double windowCenterY = contentTop;
        double sourceCenterX = _sourceRect.X + (_sourceRect.Width / 2);
        double sourceCenterY = _sourceRect.Y + (_sourceRect.Height / 2);

        double deltaX = sourceCenterX - windowCenterX;
        double deltaY = sourceCenterY - windowCenterY;
        double scaleX = _sourceRect.Width / baseW;
        double scaleY = _sourceRect.Height / baseH;

        var storyboard = new Storyboard();
        var easeInOut = new PowerEase { EasingMode = EasingMode.EaseInOut, Power = 2 };

        // These animations set no From, so each starts from the value the fly-out left in place
        // and continues smoothly from there.
        var textFadeOut = new DoubleAnimation { To = 0, Duration = TimeSpan.FromMilliseconds(100), EasingFunction = easeInOut };
        Storyboard.SetTarget(textFadeOut, TextLabelPanel);
        Storyboard.SetTargetProperty(textFadeOut, new PropertyPath(OpacityProperty));
        storyboard.Children.Add(textFadeOut);

        // The cover moves from 50 to 400ms while the text fades out over the first 100ms and the
        // background over the full 400ms, so Completed fires at 400ms.
        var transX = new DoubleAnimation { To = deltaX, Duration = TimeSpan.FromMilliseconds(350), BeginTime = TimeSpan.FromMilliseconds(50), EasingFunction = easeInOut };
        Storyboard.SetTarget(transX, CoverBorder);
        Storyboard.SetTargetProperty(transX, new PropertyPath("RenderTransform.Children[0].X"));
        storyboard.Children.Add(transX);

        var transY = new DoubleAnimation { To = deltaY, Duration = TimeSpan.FromMilliseconds(350), BeginTime = TimeSpan.FromMilliseconds(50), EasingFunction = easeInOut };
        Storyboard.SetTarget(transY, CoverBorder);
        Storyboard.SetTargetProperty(transY, new PropertyPath("RenderTransform.Children[0].Y"));
        storyboard.Children.Add(transY);

        var scX = new DoubleAnimation { To = scaleX, Duration = TimeSpan.FromMilliseconds(350), BeginTime = TimeSpan.FromMilliseconds(50), EasingFunction = easeInOut };
        Storyboard.SetTarget(scX, CoverBorder);
        Storyboard.SetTargetProperty(scX, new PropertyPath("RenderTransform.Children[1].ScaleX"));
        storyboard.Children.Add(scX);

        var scY = new DoubleAnimation { To = scaleY, Duration = TimeSpan.FromMilliseconds(350), BeginTime = TimeSpan.FromMilliseconds(50), EasingFunction = easeInOut };
        Storyboard.SetTarget(scY, CoverBorder);
        Storyboard.SetTargetProperty(scY, new PropertyPath("RenderTransform.Children[1].ScaleY"));
        storyboard.Children.Add(scY);

        var skew = new DoubleAnimation { To = -2.5, Duration = TimeSpan.FromMilliseconds(350), BeginTime = TimeSpan.FromMilliseconds(50), EasingFunction = easeInOut };
        Storyboard.SetTarget(skew, CoverBorder);
        Storyboard.SetTargetProperty(skew, new PropertyPath("RenderTransform.Children[2].AngleX"));
        storyboard.Children.Add(skew);

        var bgFadeOut = new DoubleAnimation { To = 0, Duration = TimeSpan.FromMilliseconds(400), EasingFunction = easeInOut };
        Storyboard.SetTarget(bgFadeOut, OverlayBackgroundBrush);
        Storyboard.SetTargetProperty(bgFadeOut, new PropertyPath(Brush.OpacityProperty));
        storyboard.Children.Add(bgFadeOut);

        // One-shot timer raising ShelfGameFadeInRequested at about 250ms, while the cover is still
        // in flight.
        var bringBehindTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        bringBehindTimer.Tick += (_, _) =>
        {
            bringBehindTimer.Stop();
            ShelfGameFadeInRequested?.Invoke(this, EventArgs.Empty);
        };
        bringBehindTimer.Start();

        // The overlay is collapsed and the shadow dropped before FlyBackCompleted is raised, so
        // handlers see it hidden.
        storyboard.Completed += (_, _) =>
        {
            _isAnimating = false;
            Visibility = Visibility.Collapsed;
            CoverBorder.Effect = null;
            FlyBackCompleted?.Invoke(this, EventArgs.Empty);
        };

        storyboard.Begin(this);
    }

    /// <summary>
    /// False already during the fly-back, not only after it finishes.
    /// </summary>
    public bool IsShowing => _isShowing;

    /// <summary>
    /// A press anywhere but on a scroll bar closes the overlay, so dragging the summary's scroll
    /// bar does not close it.
    /// </summary>
    private void Overlay_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_isAnimating) return;
        if (IsWithinScrollBar(e.OriginalSource as DependencyObject)) return;

        AnimateFlyBack();
        e.Handled = true;
    }

    private void Overlay_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (_isAnimating) return;
        if (IsWithinScrollBar(e.OriginalSource as DependencyObject)) return;
        AnimateFlyBack();
        e.Handled = true;
    }

    /// <summary>
    /// Walks from the pressed element up the visual tree and returns true at the first ScrollBar,
    /// including the element itself; null or no ScrollBar ancestor gives false.
    /// </summary>
    private static bool IsWithinScrollBar(DependencyObject? source)
    {
        while (source != null)
        {
            if (source is System.Windows.Controls.Primitives.ScrollBar) return true;
            source = VisualTreeHelper.GetParent(source);
        }
        return false;
    }

    private void Overlay_KeyDown(object sender, KeyEventArgs e)
    {
        // Escape closes only while showing and idle; other keys are not marked handled.
        if (e.Key == Key.Escape && _isShowing && !_isAnimating)
        {
            AnimateFlyBack();
            e.Handled = true;
        }
    }
}

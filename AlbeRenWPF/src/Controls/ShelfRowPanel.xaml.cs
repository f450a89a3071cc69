using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Controls
{
    /// <summary>
    /// Reusable shelf row panel control that displays a single collection's games
    /// as clickable covers with optional pop-out details on the selected item.
    /// </summary>
    public partial class ShelfRowPanel : UserControl
    {
        public static readonly DependencyProperty ShelfRowProperty =
            DependencyProperty.Register(
                nameof(ShelfRow),
                typeof(ShelfRowViewModel),
                typeof(ShelfRowPanel),
                new PropertyMetadata(null, OnShelfRowChanged));

        public static readonly DependencyProperty SelectedGameProperty =
            DependencyProperty.Register(
                nameof(SelectedGame),
                typeof(ShelfGameViewModel),
                typeof(ShelfRowPanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedGameChanged));

        public ShelfRowPanel()
        {
            InitializeComponent();
            ShelfListBox.PreviewMouseWheel += ShelfListBox_PreviewMouseWheel;
            ShelfListBox.SelectionChanged += ShelfListBox_SelectionChanged;
        }

        /// <summary>
        /// Animates the cover scale when selection changes. Scales the removed item down to 1.0
        /// and scales the newly-selected item up to 1.15 with an ease-out animation so we avoid
        /// the flat, jerky pop-in when the touch action menu appears.
        /// </summary>
        private void ShelfListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Failures in the animation code are swallowed so a selection change never throws out
            // of the handler.
            // A click in this row selects its game for the whole shelf; other rows then drop theirs.
            if (e.AddedItems.Count > 0)
                SelectedGame = ShelfListBox.SelectedItem as ShelfGameViewModel;

            try
            {
                // Shrink removed items
                foreach (var removed in e.RemovedItems)
                {
                    try
                    {
                        // ContainerFromItem returns null for items whose containers are not
                        // generated, such as virtualized covers off screen; those get no shrink
                        // animation.
                        var container = ShelfListBox.ItemContainerGenerator.ContainerFromItem(removed) as FrameworkElement;
                        if (container != null)
                        {
                            var gridRemoved = FindChildByName<Grid>(container, "CoverWrapper");
                            if (gridRemoved != null)
                            {
                                AnimateSelection(gridRemoved, 1.0);
                            }
                        }
                    }
                    catch { }
                }

                // Expand newly selected item
                try
                {
                    // The current SelectedItem is used rather than e.AddedItems, so only the one
                    // selected cover grows even if several items were added.
                    if (ShelfListBox.SelectedItem != null)
                    {
                        var container = ShelfListBox.ItemContainerGenerator.ContainerFromItem(ShelfListBox.SelectedItem) as FrameworkElement;
                        if (container != null)
                        {
                            var gridNew = FindChildByName<Grid>(container, "CoverWrapper");
                            if (gridNew != null)
                            {
                                // 1.15 must match the scale restored in CoverWrapper_MouseLeave,
                                // or the selected cover jumps size on mouse leave.
                                AnimateSelection(gridNew, 1.15);
                            }
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Animates the ScaleX and ScaleY properties of the CoverScale transform on the given grid.
        /// Uses an ease-out easing function over 200ms to provide a smooth 60fps feel.
        /// </summary>
        private void AnimateSelection(Grid grid, double targetScale)
        {
            try
            {
                var storyboard = new Storyboard();
                var scaleXAnimation = new DoubleAnimation
                {
                    To = targetScale,
                    Duration = new Duration(TimeSpan.FromMilliseconds(200)),
                    EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
                };
                var scaleYAnimation = new DoubleAnimation
                {
                    To = targetScale,
                    Duration = new Duration(TimeSpan.FromMilliseconds(200)),
                    EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
                };

                // The targets are named, not direct objects, so each cover template must hold a
                // ScaleTransform named CoverScale in the grid's namescope.
                Storyboard.SetTargetName(scaleXAnimation, "CoverScale");
                Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath(ScaleTransform.ScaleXProperty));
                Storyboard.SetTargetName(scaleYAnimation, "CoverScale");
                Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath(ScaleTransform.ScaleYProperty));

                storyboard.Children.Add(scaleXAnimation);
                storyboard.Children.Add(scaleYAnimation);

                // Begin on the grid so names like CoverScale are resolved in the grid's namescope
                storyboard.Begin(grid);
            }
            catch { }
        }

        /// <summary>
        /// Recursively locate a child element by name within the visual tree.
        /// </summary>
        private T? FindChildByName<T>(DependencyObject? parent, string name) where T : FrameworkElement
        {
            // Depth-first search returns the first match, so only the first element named
            // CoverWrapper in a container is found.
            if (parent == null) return null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child == null) continue;
                if (child is T tChild && child.Name == name) return tChild;
                var result = FindChildByName<T>(child, name);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Prevents mouse enter from reverting the cover scale to 1.0 while the item is selected.
        /// </summary>
        private void CoverWrapper_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid grid)
            {
                var viewModel = grid.DataContext as ShelfGameViewModel;
                // Comparison is by reference against the selected item, so a different instance
                // with equal data is not treated as selected.
                if (viewModel != null && viewModel == ShelfListBox.SelectedItem)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Restores the cover scale to 1.15 on mouse leave when the item is still selected.
        /// This prevents a brief shrink-then-grow flicker while the mouse pointer remains over
        /// the selected cover and to keep the expansion stable whether the cover is hovered or not.
        /// </summary>
        private void CoverWrapper_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Grid grid)
            {
                var viewModel = grid.DataContext as ShelfGameViewModel;
                if (viewModel != null && viewModel == ShelfListBox.SelectedItem)
                {
                    // Keep it expanded if the item is selected
                    var container = VisualParent(grid) as FrameworkElement;
                    if (container != null)
                    {
                        var gridNew = FindChildByName<Grid>(container, "CoverWrapper");
                        if (gridNew != null)
                        {
                            AnimateSelection(gridNew, 1.15);
                        }
                    }
                }
            }
        }

        private static DependencyObject? VisualParent(DependencyObject element)
        {
            return VisualTreeHelper.GetParent(element);
        }

        /// <summary>
        /// Opens the game detail sheet via a double-click on a shelf cover. A single click still
        /// just selects the game.
        /// </summary>
        private void CoverWrapper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click (ClickCount 1) is left unhandled so the ListBox still selects the
            // cover.
            if (e.ClickCount != 2) return;

            try
            {
                if (sender is FrameworkElement element)
                {
                    var viewModel = element.DataContext as ShelfGameViewModel;
                    if (viewModel == null) return;

                    var mainWindow = Application.Current.MainWindow;
                    if (mainWindow == null) return;
                    // TransformToAncestor throws if the cover is not under the main window; the
                    // catch below turns that into a no-op.
                    var mainWindowOrigin = element.TransformToAncestor(mainWindow)
                                                  .Transform(new Point(0, 0));
                    var elementSize = new Size(element.ActualWidth, element.ActualHeight);
                    var absoluteTileRect = new Rect(mainWindowOrigin, elementSize);

                    if (mainWindow.DataContext is MainViewModel mainViewModel)
                    {
                        // The tile rect is in main-window coordinates, e.g. a 100x150 cover at
                        // (40, 300) sends Rect(40, 300, 100, 150).
                        mainViewModel.InspectGameCommand.Execute((viewModel, absoluteTileRect));
                    }

                    // Only marked handled when a view model and main window were found; earlier
                    // returns leave the click unhandled.
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles mouse wheel events by bubbling up the visual tree to the parent ScrollViewer.
        /// This ensures the page scrolls even when hovering over shelf rows.
        /// </summary>
        private void ShelfListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled first so the ListBox's own ScrollViewer never consumes the wheel,
            // even when no outer ScrollViewer exists.
            e.Handled = true;
            
            // Walk up the visual tree to find a ScrollViewer and scroll manually
            FrameworkElement? current = VisualTreeHelper.GetParent(this) as FrameworkElement;
            while (current != null)
            {
                if (current is ScrollViewer scrollViewer)
                {
                    // Delta is positive when the wheel rolls away, so subtracting it scrolls up;
                    // one notch of 120 moves 120 pixels.
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                    break;
                }
                // The walk stops at any ancestor that is not a FrameworkElement, leaving the wheel
                // unscrolled.
                current = VisualTreeHelper.GetParent(current) as FrameworkElement;
            }
        }

        public ShelfRowViewModel? ShelfRow
        {
            get => (ShelfRowViewModel?)GetValue(ShelfRowProperty);
            set => SetValue(ShelfRowProperty, value);
        }

        public ShelfGameViewModel? SelectedGame
        {
            get => (ShelfGameViewModel?)GetValue(SelectedGameProperty);
            set => SetValue(SelectedGameProperty, value);
        }

        private static void OnSelectedGameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A row that does not hold the selected game clears its own selection.
            if (d is ShelfRowPanel panel && !panel.ShelfListBox.Items.Contains(e.NewValue))
                panel.ShelfListBox.UnselectAll();
        }

        private static void OnShelfRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShelfRowPanel panel)
            {
                // The row view model becomes this control's DataContext, replacing any inherited
                // one.
                panel.DataContext = e.NewValue;
                if (e.NewValue is ShelfRowViewModel viewModel)
                {
                    // The name is set once; later changes to CollectionName on the same view model
                    // are not shown, and a null value leaves the old text.
                    panel.CollectionNameTextBlock.Text = viewModel.CollectionName;
                }
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.Controls
{
    /// <summary>
    /// Custom WrapPanel that wraps items into rows with shelf lips drawn underneath each row.
    /// Each horizontal slab is drawn with a wood-grain gradient (tinted by the collection's
    /// platform theme, falling back to default lacquered-oak colors), a specular sheen,
    /// a shadow gradient on the bottom edge, and a blue drop-shadow. Bookends at the left and
    /// right edges give each row a defined, finished end.
    /// </summary>
    public class ShelfWrapPanel : Panel
    {
        public static readonly DependencyProperty ShowEditionBannersProperty =
            DependencyProperty.Register(
                nameof(ShowEditionBanners),
                typeof(bool),
                typeof(ShelfWrapPanel),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(
                nameof(Theme),
                typeof(PlatformThemePalette),
                typeof(ShelfWrapPanel),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnThemeChanged));

        private const double BaseRowHeight = 120;
        private const double ItemWidth = 114;
        private const double BookendWidth = 16;
        private const double LipHeight = 8;
        /// <summary>
        /// Extra height added to every row when edition banners are shown: 120 + 18 = 138.
        /// </summary>
        private const double BannerReservedHeight = 18;

        // Fallback wood grain colors used when no platform theme is set.
        private static readonly Color DefaultPlankTopColor       = Color.FromRgb(0xD9, 0xA8, 0x4C); // Light honeyed oak
        private static readonly Color DefaultPlankBottomColor    = Color.FromRgb(0x8A, 0x55, 0x10); // Deep amber-brown
        private static readonly Color DefaultPlankHighlightColor = Color.FromRgb(0xFF, 0xDF, 0x80); // Warm amber highlight

        // Resolved colors used while drawing; updated whenever Theme changes.
        private Color _plankTopColor = DefaultPlankTopColor;
        private Color _plankBottomColor = DefaultPlankBottomColor;
        private Color _plankHighlightColor = DefaultPlankHighlightColor;

        private struct RowInfo
        {
            public double Y;
            public int ItemCount;
        }

        private List<RowInfo> _rows = new();

        private double RowHeight => ShowEditionBanners ? BaseRowHeight + BannerReservedHeight : BaseRowHeight;

        public ShelfWrapPanel()
        {
        }

        public bool ShowEditionBanners
        {
            get => (bool)GetValue(ShowEditionBannersProperty);
            set => SetValue(ShowEditionBannersProperty, value);
        }

        public PlatformThemePalette? Theme
        {
            get => (PlatformThemePalette?)GetValue(ThemeProperty);
            set => SetValue(ThemeProperty, value);
        }

        private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShelfWrapPanel panel)
            {
                panel.ApplyTheme(e.NewValue as PlatformThemePalette);
            }
        }

        /// <summary>
        /// Applies the platform theme palette to the wood grain colors; null falls back to the
        /// default colors.
        /// </summary>
        private void ApplyTheme(PlatformThemePalette? theme)
        {
            _plankTopColor       = ParseColorOrDefault(theme?.ShelfPlankTopColor,       DefaultPlankTopColor);
            _plankBottomColor    = ParseColorOrDefault(theme?.ShelfPlankBottomColor,    DefaultPlankBottomColor);

            // The highlight keeps only its RGB channels and is always drawn fully opaque.
            var highlight        = ParseColorOrDefault(theme?.ShelfPlankHighlightColor, DefaultPlankHighlightColor);
            // Dropping the alpha means a theme value like #80FFFFFF draws as opaque white.
            _plankHighlightColor = Color.FromRgb(highlight.R, highlight.G, highlight.B);
        }

        private static Color ParseColorOrDefault(string? hex, Color fallback)
        {
            if (string.IsNullOrWhiteSpace(hex))
            {
                return fallback;
            }

            try
            {
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch (FormatException)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Returns a copy of the color with each channel multiplied by (1 - amount), so higher
        /// amounts produce darker shades regardless of the source color's hue.
        /// </summary>
        private static Color Darken(Color color, double amount)
        {
            // Casting truncates, e.g. 0xD9 (217) darkened by 0.30 gives 151.9, stored as 151.
            return Color.FromRgb(
                (byte)(color.R * (1.0 - amount)),
                (byte)(color.G * (1.0 - amount)),
                (byte)(color.B * (1.0 - amount)));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // At least one item per row even when the width is narrower than one item; the two
            // bookends take their width first, so 500 px fits (500 - 32)/114 = 4 items.
            var itemsPerRow = Math.Max(1, (int)((availableSize.Width - 2 * BookendWidth) / ItemWidth));
            // Shelves fit exactly their row height; the extra shelf lip never extends past the bottom,
            // so the ShelfBackgroundPanel's uninterrupted gradient is never disrupted mid-column.
            var totalHeight = 0.0;

            var itemsInCurrentRow = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(ItemWidth, RowHeight));
                itemsInCurrentRow++;
                if (itemsInCurrentRow >= itemsPerRow)
                {
                    // Height grows when a row fills, and once more below for a partly filled last
                    // row, so 8 items at 4 per row report two row heights.
                    totalHeight += RowHeight; // No trailing lip: the next row begins with its own leading lip
                    itemsInCurrentRow = 0;
                }
            }
            if (itemsInCurrentRow > 0) totalHeight += RowHeight;

            return new Size(availableSize.Width, totalHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _rows.Clear();
            var itemsPerRow = Math.Max(1, (int)((finalSize.Width - 2 * BookendWidth) / ItemWidth));
            double x = 0;
            double y = 0;
            int itemsInCurrentRow = 0;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var child = InternalChildren[i];

                // The > 0 check guards against closing an empty row; with itemsPerRow at least 1 a
                // new row starts once the previous one is full.
                if (itemsInCurrentRow >= itemsPerRow && itemsInCurrentRow > 0)
                {
                    _rows.Add(new RowInfo { Y = y, ItemCount = itemsInCurrentRow });
                    y += RowHeight;
                    x = 0;
                    itemsInCurrentRow = 0;
                }

                // Each shelf begins with a top lip of its own lacquered wood, so the shelf sits
                // below a deep shadow that reads as a thickness edge. No gap remains between rows
                // where the page background spanning the whole shelf block could show through.
                child.Arrange(new Rect(x + BookendWidth, y + LipHeight, ItemWidth, RowHeight - BookendWidth));
                x += ItemWidth;
                itemsInCurrentRow++;
            }

            if (itemsInCurrentRow > 0)
            {
                _rows.Add(new RowInfo { Y = y, ItemCount = itemsInCurrentRow });
            }

            // Row positions feed OnRender, so a rearrange must redraw the slabs.
            InvalidateVisual();
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // No rows are recorded until arrange runs, and an empty panel draws nothing.
            if (_rows.Count == 0) return;

            // Create vertical wood-grain gradient from the top plank color to the bottom plank color,
            // tinted by the collection's platform theme (shelf plank colors).
            var woodBrush = new LinearGradientBrush(_plankTopColor, _plankBottomColor, new Point(0, 0), new Point(0, 1));
            // Frozen brushes are immutable and cheaper to render; a new one is built each render
            // so theme changes take effect.
            woodBrush.Freeze();

            // Reference the app's existing glossy brush so the specular sheen matches the theme
            Brush? glossBrush = TryFindResource("CardGlossBrush") as Brush;
            if (glossBrush == null)
            {
                glossBrush = Brushes.White;
            }

            foreach (var row in _rows)
            {
                DrawShelfRow(drawingContext, row, woodBrush, glossBrush);
            }
        }

        private void DrawShelfRow(DrawingContext dc, RowInfo row, Brush woodBrush, Brush glossBrush)
        {
            var y = row.Y;
            var panelWidth = ActualWidth;

            // Main wood slab background
            dc.DrawRectangle(woodBrush, null, new Rect(0, y, panelWidth, RowHeight));

            // Horizontal grain highlight: narrow center gloss stroke running across the entire slab width
            var grainBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5)
            };
            var edgeColor = Darken(_plankTopColor, 0.30);
            grainBrush.GradientStops.Add(new GradientStop(edgeColor, 0.0));
            grainBrush.GradientStops.Add(new GradientStop(_plankHighlightColor, 0.5));
            grainBrush.GradientStops.Add(new GradientStop(edgeColor, 1.0));
            grainBrush.Freeze();

            dc.PushOpacity(0.30);
            dc.DrawRectangle(grainBrush, null, new Rect(0, y, panelWidth, RowHeight));
            dc.Pop();

            // Specular gloss sweep across upper 24px
            dc.PushOpacity(0.40);
            dc.DrawRectangle(glossBrush, null, new Rect(0, y, panelWidth, 24));
            dc.Pop();

            // Shadow gradient on bottom edge showing plank thickness depth
            var shadowBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            shadowBrush.GradientStops.Add(new GradientStop(Darken(_plankBottomColor, 0.35), 0.0));
            shadowBrush.GradientStops.Add(new GradientStop(Darken(_plankBottomColor, 0.62), 1.0));
            shadowBrush.Freeze();
            // The dark lip sits inside the row's bottom LipHeight (8) pixels, so it never extends
            // past the measured height.
            dc.DrawRectangle(shadowBrush, null, new Rect(0, y + RowHeight - LipHeight, panelWidth, LipHeight));

            // Contained drop-shadows under each row to give individual physical reality to each shelf
            var shadowBelowBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            shadowBelowBrush.GradientStops.Add(new GradientStop(Color.FromArgb(204, 0, 0, 0), 0.0));
            shadowBelowBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 1.0));
            shadowBelowBrush.Freeze();
            dc.DrawRectangle(shadowBelowBrush, null, new Rect(0, y + RowHeight - LipHeight - 4, panelWidth, 4));

            // Blue drop-shadow running 6px beneath the shelf bottom lip
            var blueShadowBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            blueShadowBrush.GradientStops.Add(new GradientStop(Color.FromArgb(58, 58, 123, 190), 0.0));
            blueShadowBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 58, 123, 190), 1.0));
            blueShadowBrush.Freeze();
            // This strip starts at the row's bottom edge, so on the last row it falls outside the
            // measured height.
            dc.DrawRectangle(blueShadowBrush, null, new Rect(0, y + RowHeight, panelWidth, 6));

            // Left and Right Bookends
            DrawBookend(dc, y, isLeft: true);
            DrawBookend(dc, y, isLeft: false);
        }

        private void DrawBookend(DrawingContext dc, double y, bool isLeft)
        {
            // The right bookend uses ActualWidth, which is the full width passed to arrange, not
            // the width the items fill.
            var x = isLeft ? 0 : ActualWidth - BookendWidth;
            var iy = y + LipHeight;
            // Height matches the arranged child height, e.g. 138 - 16 = 122 with banners.
            var h = RowHeight - BookendWidth;

            // Thick dark metallic cast-iron background
            var bookendBrush = new SolidColorBrush(Color.FromRgb(80, 80, 80));
            dc.DrawRectangle(bookendBrush, null, new Rect(x, iy, BookendWidth, h));

            // Inner inset strip for embossed look
            var insetBrush = new SolidColorBrush(Color.FromRgb(112, 112, 112));
            if (isLeft)
            {
                dc.DrawRectangle(insetBrush, null, new Rect(x + 2, iy + 2, 4, h - 4));
            }
            else
            {
                dc.DrawRectangle(insetBrush, null, new Rect(x + BookendWidth - 6, iy + 2, 4, h - 4));
            }
        }
    }
}

using System.Windows.Media;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// View model for one slice of a doughnut chart — display label, count, and
    /// painted brush.
    /// </summary>
    public class ChartSliceViewModel : ViewModelBase
    {
        /// <summary>
        /// Only state that changes after construction; the label, count, percentage and brush are
        /// fixed, so a changed count needs a new slice.
        /// </summary>
        private bool _isHighlighted;

        public string Label { get; }

        public int Count { get; }

        /// <summary>Percentage of the whole chart's sum, as a 0–1 fraction. Used by the doughnut tooltip.</summary>
        public double Percentage { get; }

        public Brush Brush { get; }

        public ChartSliceViewModel(string label, int count, double percentage, Brush brush)
        {
            Label = label;
            Count = count;
            Percentage = percentage;
            Brush = brush;
        }

        /// <summary>Legend display text — e.g. "PC (42)".</summary>
        public string DisplayText => $"{Label} ({Count})";

        /// <summary>Legend hover state, used to highlight the matching doughnut slice.</summary>
        public bool IsHighlighted
        {
            get => _isHighlighted;
            // Goes through SetField so the doughnut slice bound to this flag repaints when the
            // legend hover state changes.
            set => SetField(ref _isHighlighted, value);
        }
    }
}

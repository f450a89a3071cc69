using System.Collections.ObjectModel;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// One node in the help TreeView — wraps a <see cref="HelpTopic"/> with the
    /// per-tree-node UI bits (children, expanded, selected) that the TreeView
    /// needs at runtime. The underlying topic stays available via
    /// <see cref="Topic"/> for source-text reads during search filtering.
    /// </summary>
    public class HelpTopicNodeViewModel : ViewModelBase
    {
        /// <summary>
        /// Nodes start expanded so search results are shown without the user opening each category.
        /// </summary>
        private bool _isExpanded = true;
        private bool _isSelected;

        public HelpTopicNodeViewModel(HelpTopic topic)
        {
            // The topic is never null-checked; Title and HasContent read it directly and would
            // throw on null.
            Topic = topic;
        }

        public HelpTopic Topic { get; }

        public string Title => Topic.Title;

        /// <summary>True for leaf topics that have a <see cref="HelpTopic.SourceFileName"/>; false for category nodes.</summary>
        public bool HasContent => !string.IsNullOrEmpty(Topic.SourceFileName);

        /// <summary>
        /// Filled by the tree builder after construction; a node rebuilt by a new search gets new
        /// children and a fresh expanded or selected state.
        /// </summary>
        public ObservableCollection<HelpTopicNodeViewModel> Children { get; } = new ObservableCollection<HelpTopicNodeViewModel>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetField(ref _isExpanded, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }
}

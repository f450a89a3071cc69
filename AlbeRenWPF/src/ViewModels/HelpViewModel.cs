using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// Help window's view model — owns the topic tree (with search filtering),
    /// the home navigation command, and the signal that tells the hosting
    /// window to point its WebView2 at a new local help file URL.
    /// Requests content compilation through <see cref="IHelpContentService"/>.
    /// </summary>
    public class HelpViewModel : ViewModelBase
    {
        private readonly IHelpContentService _helpContentService;

        private IReadOnlyList<HelpTopic> _allTopics = Array.Empty<HelpTopic>();
        private HelpTopicNodeViewModel _selectedTopic;
        private string _searchQuery = string.Empty;

        public HelpViewModel(IHelpContentService helpContentService)
        {
            _helpContentService = helpContentService ?? throw new ArgumentNullException(nameof(helpContentService));

            HomeCommand = new RelayCommand(_ => NavigateHome());
        }

        /// <summary>The help content cache folder path.</summary>
        public string CacheFolder => _helpContentService.GetCacheFolder();

        /// <summary>Top-level nodes currently visible in the tree, after search filtering. Empty when no terms match anything.</summary>
        public ObservableCollection<HelpTopicNodeViewModel> Topics { get; } = new ObservableCollection<HelpTopicNodeViewModel>();

        /// <summary>Signals the hosting window that a topic was selected and should be loaded. Carries the cached HTML file URL.</summary>
        public event EventHandler<Uri> NavigationRequested;

        public HelpTopicNodeViewModel SelectedTopic
        {
            get => _selectedTopic;
            set
            {
                // Navigation fires only when the selection actually changed, so reselecting the
                // same node does not reload the page.
                if (ApplySelection(value))
                    NavigateToSelected();
            }
        }

        /// <summary>User-typed search terms; filters the tree by topic title and source-text content.</summary>
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                // Every change in the query rebuilds the whole tree, which can read each leaf's
                // source text.
                if (SetField(ref _searchQuery, value))
                    RebuildTopics();
            }
        }

        public RelayCommand HomeCommand { get; }

        /// <summary>
        /// Compiles the help content, builds the filtered tree and navigates to the
        /// home topic — opening the help window lands directly on content rather
        /// than an empty page waiting for the user to pick something.
        /// </summary>
        public void Initialize()
        {
            // Compilation must come first so that the topic tree and source texts read next are
            // available.
            _helpContentService.EnsureContentCompiled();
            _allTopics = _helpContentService.GetTopicTree();
            RebuildTopics();
            // Home is picked from the just-built visible tree, so it comes after RebuildTopics.
            NavigateHome();
        }

        /// <summary>
        /// Called when the browser navigates outside the TreeView — sync the
        /// TreeView's highlighted node to match the new WebView2 URL so the tree and
        /// browser stay in step. The selection is applied directly without calling
        /// NavigateToSelected, so there's no feedback loop.
        /// </summary>
        public void SyncSelectionToUrl(Uri url)
        {
            // Only visible nodes are searched; a page hidden by the current filter leaves the old
            // selection in place.
            var match = FindNodeByUrl(Topics, url);
            if (match != null)
                ApplySelection(match);
        }

        /// <summary>Selects the home topic — the first leaf topic in the visible tree.</summary>
        private void NavigateHome()
        {
            // Walk the visible tree and pick the first leaf — guaranteed-visible since
            // we're traversing the filtered TreeView itself, so setting SelectedTopic
            // to it mirrors what a click on that node would do.
            var first = FindFirstLeaf(Topics);
            if (first != null)
                SelectedTopic = first;
        }

        /// <summary>Depth-first walk that returns the first node with a content file (i.e., a leaf help topic, as opposed to a category).</summary>
        private static HelpTopicNodeViewModel FindFirstLeaf(IEnumerable<HelpTopicNodeViewModel> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.HasContent)
                    return node;
                var found = FindFirstLeaf(node.Children);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Depth-first walk over the visible (possibly filtered) tree to find the node whose content URL matches the given target. Returns null if not currently visible.</summary>
        private HelpTopicNodeViewModel FindNodeByUrl(IEnumerable<HelpTopicNodeViewModel> nodes, Uri url)
        {
            foreach (var node in nodes)
            {
                // Comparing Uri objects rather than strings lets equivalent forms of the same path
                // match.
                if (node.HasContent && new Uri(_helpContentService.GetTopicUrl(node.Topic)) == url)
                    return node;
                var found = FindNodeByUrl(node.Children, url);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Updates the selection state. Does not navigate; returns true when the selection changed.</summary>
        private bool ApplySelection(HelpTopicNodeViewModel value)
        {
            // Reference equality is used because each rebuild creates new node objects for the
            // same topics.
            if (ReferenceEquals(_selectedTopic, value))
                return false;

            // The old node is cleared first so that at most one node shows as selected.
            if (_selectedTopic != null)
                _selectedTopic.IsSelected = false;
            _selectedTopic = value;
            if (_selectedTopic != null)
                _selectedTopic.IsSelected = true;

            OnPropertyChanged(nameof(SelectedTopic));
            return true;
        }

        /// <summary>Fires <see cref="NavigationRequested"/> with the selected topic's cached file URL. Only fires for content topics, not categories.</summary>
        private void NavigateToSelected()
        {
            if (SelectedTopic?.HasContent == true)
                NavigationRequested?.Invoke(this, new Uri(_helpContentService.GetTopicUrl(SelectedTopic.Topic)));
        }

        /// <summary>Rebuilds <see cref="Topics"/> from <see cref="_allTopics"/> based on the current search query. Empty query shows full tree.</summary>
        private void RebuildTopics()
        {
            // The rebuilt nodes are new objects, so _selectedTopic may still point at a node that
            // is no longer in the tree.
            Topics.Clear();
            // Surrounding spaces are trimmed, so a query of only whitespace shows the full tree.
            var query = SearchQuery.Trim();
            foreach (var topic in _allTopics)
            {
                var node = BuildFilteredNode(topic, query);
                if (node != null)
                    Topics.Add(node);
            }
        }

        private HelpTopicNodeViewModel BuildFilteredNode(HelpTopic topic, string query)
        {
            // A node is kept when it matches itself or when any descendant matches.
            var filteredChildren = new List<HelpTopicNodeViewModel>();
            foreach (var child in topic.Children)
            {
                var filtered = BuildFilteredNode(child, query);
                if (filtered != null)
                    filteredChildren.Add(filtered);
            }

            // A non-matching category survives only through matching descendants, so empty
            // branches vanish.
            if (!TopicMatches(topic, query) && filteredChildren.Count == 0)
                return null;

            var node = new HelpTopicNodeViewModel(topic);
            foreach (var filtered in filteredChildren)
                node.Children.Add(filtered);
            return node;
        }

        private bool TopicMatches(HelpTopic topic, string query)
        {
            // An empty query matches everything, which is what makes an empty search show the full
            // tree.
            if (string.IsNullOrEmpty(query))
                return true;
            if (topic.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
                return true;
            // Category nodes have no source file, so they match only by title.
            if (!string.IsNullOrEmpty(topic.SourceFileName))
                return _helpContentService.GetTopicSourceText(topic).Contains(query, StringComparison.OrdinalIgnoreCase);
            return false;
        }
    }
}

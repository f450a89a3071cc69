namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Represents a trivia fact attached to a shelf game record.
    /// </summary>
    public class GameTrivia
    {
        /// <summary>
        /// Gets or sets the primary identifier for this trivia fact.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the shelf game this trivia fact belongs to.
        /// </summary>
        public long ShelfGameId { get; set; }

        /// <summary>
        /// Gets or sets the ordered rank of this entry presented in the UI list.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the trivia description string.
        /// </summary>
        public string Text { get; set; } = string.Empty;
    }
}

namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Represents a voice actor cast on an individual shelf game record.
    /// </summary>
    public class GameVoiceActor
    {
        /// <summary>
        /// Gets or sets the primary identifier for this voice actor.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the shelf game this voice actor belongs to.
        /// </summary>
        public long ShelfGameId { get; set; }

        /// <summary>
        /// Gets or sets the voice actor name.
        /// </summary>
        public string ActorName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the character name this actor voiced. Null if not specified.
        /// </summary>
        public string? CharacterName { get; set; }

        /// <summary>
        /// Gets or sets the ordered rank of this entry presented in the UI roster.
        /// </summary>
        public int SortOrder { get; set; }
    }
}

using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenServices.FieldEditing;
using IGDB.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Shelf operations over IShelfRepository. Adds validate and check for duplicates before
    /// writing, and storage failures come back as InvalidOperationException.
    /// </summary>
    public class ShelfService : IShelfService
    {
        private readonly IShelfRepository _repository;

        public ShelfService(IShelfRepository repository)
        {
            // A missing repository fails at construction rather than on first use.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public async Task InitializeAsync()
        {
            await _repository.EnsureCreatedAsync();
        }

        /// <summary>
        /// Adds a catalogue game. The duplicate key is catalogue id, owned platform id, media type
        /// name and edition. An existing match throws InvalidOperationException and nothing is
        /// written.
        /// </summary>
        public async Task AddGameToShelfAsync(
            Game game,
            long ownedPlatformId,
            string ownedPlatformName,
            MediaType mediaType = MediaType.Unknown,
            MediaFormat mediaFormat = MediaFormat.Unknown,
            string edition = "Standard",
            GameCompleteness completeness = GameCompleteness.Unknown,
            GameCondition condition = GameCondition.Unknown)
        {
            ArgumentNullException.ThrowIfNull(game);
            ArgumentNullException.ThrowIfNull(ownedPlatformName);

            // Blank or whitespace edition counts as "Standard", so "" and "Standard" are treated
            // as the same entry.
            var normalizedEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;

            // A game without an Id is checked under id 0. Media type is compared by its enum name,
            // e.g. "Unknown".
            if (await _repository.ExistsAsync(
                game.Id.GetValueOrDefault(),
                ownedPlatformId,
                mediaType.ToString(),
                normalizedEdition))
            {
                throw new InvalidOperationException(
                    $"This game is already on your shelf for the platform '{ownedPlatformName}' " +
                    $"with media type '{mediaType}' and edition '{normalizedEdition}'.");
            }

            var shelfGame = ShelfGameMapper.FromIgdbGame(
                game,
                ownedPlatformId,
                ownedPlatformName,
                mediaType,
                mediaFormat,
                normalizedEdition,
                completeness,
                condition);

            try
            {
                await _repository.AddAsync(shelfGame);
            }
            catch (DbUpdateException ex)
            {
                // Save failures are rethrown as the same exception type as the duplicate
                // rejection, with the original kept as the inner exception.
                throw new InvalidOperationException(
                    $"Failed to add game to shelf for platform '{ownedPlatformName}'.", ex);
            }
        }

        /// <summary>
        /// Order matters: validate, normalise, reject exact duplicates, then warn on likely ones,
        /// and only then sync and save. Returns the same instance it was given, carrying those
        /// changes.
        /// </summary>
        public async Task<ShelfGame> AddCustomGameToShelfAsync(ShelfGame game, bool skipCrossTypeWarning = false)
        {
            ArgumentNullException.ThrowIfNull(game);

            if (string.IsNullOrWhiteSpace(game.Name))
            {
                throw new InvalidOperationException("Name must not be blank.");
            }

            // Defensive normalisation: callers may construct a custom ShelfGame with
            // platform-only fields already set. Strip them before we persist, the same
            // way UpdateGameAsync does for edits.
            game.NormalizePhysicalOnlyFields();
            GameTriviaCastEditing.Normalize(game);

            // Custom games have no catalogue id, so they are matched by name, with a null platform
            // name looked up as "".
            var ownedPlatformName = game.OwnedPlatformName ?? "";
            var edition = string.IsNullOrWhiteSpace(game.Edition) ? "Standard" : game.Edition;

            if (await _repository.ExistsCustomAsync(game.Name, ownedPlatformName, game.MediaType, edition))
            {
                throw new InvalidOperationException(
                    $"A custom game named '{game.Name}' is already on your shelf for the platform '{ownedPlatformName}' " +
                    $"with media type '{game.MediaType}' and edition '{edition}'.");
            }

            // Same name can legitimately exist on Digital and Physical at once (most games
            // share a name across both shelves), so we only surface the cross-type warning
            // when the caller has not already confirmed. Same platform + same edition is
            // the strongest signal of "you may have accidentally entered this twice".
            if (!skipCrossTypeWarning)
            {
                var crossType = await _repository.FindPossibleCrossTypeDuplicateAsync(
                    game.Name, ownedPlatformName, game.MediaType, edition);
                if (crossType != null)
                {
                    // Carries the matching entry so the caller can show it and retry with
                    // skipCrossTypeWarning set to true.
                    throw new PossibleDuplicateException(
                        crossType,
                        $"You already have a game named '{game.Name}' on your shelf for the platform '{ownedPlatformName}' " +
                        $"with media type '{crossType.MediaType}' and edition '{edition}'.");
                }
            }

            // Keep ShelfGame.Name / Denormalized* in sync with CustomFields so that
            // Filter / Search / Sort / JSON round-trip behave exactly as if the values
            // had been edited via the edit overlay.
            ShelfGameFieldOverrides.SyncDenormalizedFields(game);

            try
            {
                await _repository.AddAsync(game);
            }
            catch (DbUpdateException ex)
            {
                throw new InvalidOperationException(
                    $"Failed to add custom game to shelf for platform '{ownedPlatformName}'.", ex);
            }

            return game;
        }

        public async Task<List<ShelfGame>> LoadShelfAsync()
        {
            return await _repository.GetAllAsync();
        }

        // Filtered shelf view — applies the predicates described by <paramref name="filter"/>
        // at the repository level.
        public async Task<List<ShelfGame>> GetFilteredAsync(ShelfFilter filter)
        {
            ArgumentNullException.ThrowIfNull(filter);
            return await _repository.GetFilteredAsync(filter);
        }

        public async Task<bool> RemoveGameFromShelfAsync(long id)
        {
            return await _repository.RemoveAsync(id);
        }

        public async Task<ShelfGame?> GetByIdAsync(long id)
        {
            return await _repository.GetBySurrogateIdAsync(id);
        }

        // Persists user edits for the row identified by game.Id.
        public async Task UpdateGameAsync(ShelfGame game)
        {
            ArgumentNullException.ThrowIfNull(game);

            // The loaded row only proves the id exists. The instance passed in is what gets saved.
            var existing = await _repository.GetBySurrogateIdAsync(game.Id);
            if (existing == null)
            {
                throw new InvalidOperationException(
                    $"Game with shelf ID {game.Id} was not found on the shelf.");
            }

            // Normalize before handing off so a digital row never carries
            // orphan physical-edition fields.
            game.NormalizePhysicalOnlyFields();
            GameTriviaCastEditing.Normalize(game);

            // Physical-only fields are stripped first, so a digital row is stored without them.
            await _repository.UpdateAsync(game);
        }

        // Fetch distinct genres from current shelf
        public async Task<List<string>> GetDistinctGenresAsync()
        {
            return await _repository.GetDistinctGenresAsync();
        }

        public async Task<List<string>> GetDistinctPlatformsAsync()
        {
            return await _repository.GetDistinctPlatformsAsync();
        }

        public async Task<List<string>> GetDistinctEditionsAsync()
        {
            return await _repository.GetDistinctEditionsAsync();
        }
    }
}

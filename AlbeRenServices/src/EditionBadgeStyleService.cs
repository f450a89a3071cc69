using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Thin layer over the badge style repository that rejects null names before it sees them.
    /// </summary>
    public class EditionBadgeStyleService : IEditionBadgeStyleService
    {
        private readonly IEditionBadgeStyleRepository _repository;

        public EditionBadgeStyleService(IEditionBadgeStyleRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Must run before the other calls on a fresh database, since it creates the schema.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _repository.EnsureCreatedAsync();
        }

        public async Task<List<EditionBadgeStyle>> LoadAllAsync()
        {
            return await _repository.GetAllAsync();
        }

        public async Task<EditionBadgeStyle?> GetByEditionNameAsync(string editionName)
        {
            // A null name is rejected here instead of reaching the repository query.
            ArgumentNullException.ThrowIfNull(editionName);
            return await _repository.GetByEditionNameAsync(editionName);
        }

        public async Task SaveAsync(EditionBadgeStyle style)
        {
            ArgumentNullException.ThrowIfNull(style);
            await _repository.SaveAsync(style);
        }

        public async Task<bool> DeleteAsync(string editionName)
        {
            // Same null guard as the lookup; an unknown name still returns false from the
            // repository.
            ArgumentNullException.ThrowIfNull(editionName);
            return await _repository.DeleteAsync(editionName);
        }
    }
}

/*
 * Wraps IPlatformSpineStyleRepository one method at a time, adding null-argument checks before
 * forwarding and passing results through unchanged. InitializeAsync maps to EnsureCreatedAsync, so
 * it is the call to make before loading, saving or deleting styles.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public class PlatformSpineStyleService : IPlatformSpineStyleService
    {
        private readonly IPlatformSpineStyleRepository _repository;

        public PlatformSpineStyleService(IPlatformSpineStyleRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public async Task InitializeAsync()
        {
            await _repository.EnsureCreatedAsync();
        }

        public async Task<List<PlatformSpineStyle>> LoadAllAsync()
        {
            return await _repository.GetAllAsync();
        }

        public async Task<PlatformSpineStyle?> GetByPlatformNameAsync(string platformName)
        {
            // Only null is rejected here; empty or whitespace names are passed to the repository
            // as given.
            ArgumentNullException.ThrowIfNull(platformName);
            return await _repository.GetByPlatformNameAsync(platformName);
        }

        public async Task SaveAsync(PlatformSpineStyle style)
        {
            ArgumentNullException.ThrowIfNull(style);
            await _repository.SaveAsync(style);
        }

        public async Task<bool> DeleteAsync(string platformName)
        {
            ArgumentNullException.ThrowIfNull(platformName);
            return await _repository.DeleteAsync(platformName);
        }
    }
}

/*
 * Declares a cancellable update check that takes the caller's current version string.
 */
namespace AlbeRen.AlbeRenServices.Updates
{
    public interface IUpdateCheckService
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(string currentVersion, CancellationToken ct = default);
    }
}

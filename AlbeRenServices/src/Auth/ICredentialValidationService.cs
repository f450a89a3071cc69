/*
 * Declares one cancellable asynchronous check of a client ID and secret pair.
 */
namespace AlbeRen.AlbeRenServices.Auth
{
    public interface ICredentialValidationService
    {
        Task<CredentialValidationResult> ValidateAsync(
            string clientId,
            string clientSecret,
            CancellationToken ct = default);
    }
}

/*
 * Immutable outcome of a credential check, with an optional error message.
 */
namespace AlbeRen.AlbeRenServices.Auth;

public record CredentialValidationResult(bool Success, string? Error);

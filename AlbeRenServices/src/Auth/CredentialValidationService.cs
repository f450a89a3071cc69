/*
 * Checks an IGDB client id and secret by asking Twitch for a client-credentials token and turning
 * the outcome into a CredentialValidationResult. The token in a successful response is discarded;
 * only whether the request succeeded matters. Every failure path returns a result carrying a
 * readable message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices.Auth;

namespace AlbeRen.AlbeRenServices.Auth;

public class CredentialValidationService : ICredentialValidationService
{
    private const string TwitchTokenUrl = "https://id.twitch.tv/oauth2/token";

    private readonly HttpClient _httpClient;

    /// <summary>
    /// Without an injected client, a private one with a 15-second timeout is created.
    /// </summary>
    public CredentialValidationService(HttpClient? httpClient = null)
    {
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
    }

    public async Task<CredentialValidationResult> ValidateAsync(string clientId, string clientSecret, CancellationToken ct = default)
    {
        // Blank input is rejected locally, so no request is sent.
        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
        {
            return new CredentialValidationResult(false, "Both Client ID and Client Secret are required.");
        }

        var form = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("client_id", clientId),
            new KeyValuePair<string, string>("client_secret", clientSecret),
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
        });

        try
        {
            // Any 2xx status counts as valid credentials, and the response body is then not read.
            var response = await _httpClient.PostAsync(TwitchTokenUrl, form, ct);
            if (response.IsSuccessStatusCode)
            {
                return new CredentialValidationResult(true, null);
            }

            var body = await response.Content.ReadAsStringAsync(ct);
            // Twitch's JSON message field is preferred; otherwise the status is shown, for example
            // "(400 BadRequest)".
            var detail = TryExtractTwitchErrorMessage(body);
            var message = detail is not null
                ? detail
                : $"Twitch rejected these credentials ({(int)response.StatusCode} {response.StatusCode}).";

            return new CredentialValidationResult(false, message);
        }
        catch (Exception ex)
        {
            // Network errors, timeouts and cancellation all end here as a failed result.
            return new CredentialValidationResult(false, $"Could not reach Twitch: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns null when the body is not JSON or has no message property, which selects the generic
    /// status message.
    /// </summary>
    private static string? TryExtractTwitchErrorMessage(string body)
    {
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("message", out var messageProp))
            {
                return messageProp.GetString();
            }
        }
        catch (JsonException)
        {
            // Fall through to the generic error message.
        }

        return null;
    }
}

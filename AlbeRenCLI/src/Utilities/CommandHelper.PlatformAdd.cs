/*
 * Adds an IGDB platform to the user's owned-platform collection from command-line values and
 * prints owned-platform details. The add handler looks the platform up by ID, settles on one
 * version or none, and parses condition, date and ownership, falling back to defaults. It then
 * hands everything to the management service and may start caching the logo without waiting for
 * it. A record type describes trivia and cast edits and reports whether any edit was asked for.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using IGDB;
using IGDB.Models;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.FieldEditing;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenCLI.Utilities;

public static partial class CommandHelper
{
    /// <summary>Display helper for platform creation/update output.</summary>
    private static void DisplayOwnedPlatformDetails(OwnedPlatform platform, CoverArtCacheManager? coverArtCacheManager = null)
    {
        // When no cache manager is passed, or it yields null, the logo falls back to an IGDB image
        // URL built from LogoImageId, or to "N/A" when there is no image id.
        var logoDisplay = coverArtCacheManager?.ResolveDisplayLogoPath(
            platform.CustomLogoPath,
            platform.UseCustomLogo,
            platform.LogoImageId)
            ?? (!string.IsNullOrEmpty(platform.LogoImageId)
            ? $"https://images.igdb.com/igdb/image/upload/t_logo_med/{platform.LogoImageId}.png"
            : "N/A");

        // Each label is left-aligned in a 20-character column so the colons line up across all
        // rows.
        Console.WriteLine($"{"ID",-20} : {platform.Id}");
        Console.WriteLine($"{"Name",-20} : {DisplayName(platform)}");
        Console.WriteLine($"{"Abbreviation",-20} : {OwnedPlatformFieldOverrides.GetEffectiveAbbreviation(platform) ?? "N/A"}");
        Console.WriteLine($"{"Alternative Name",-20} : {OwnedPlatformFieldOverrides.GetEffectiveAlternativeName(platform) ?? "N/A"}");
        Console.WriteLine($"{"Generation",-20} : {OwnedPlatformFieldOverrides.GetEffectiveGeneration(platform)?.ToString() ?? "N/A"}");
        Console.WriteLine($"{"Summary",-20} : {OwnedPlatformFieldOverrides.GetEffectiveSummary(platform) ?? "N/A"}");
        Console.WriteLine($"{"Logo",-20} : {logoDisplay}");
        Console.WriteLine($"{"IGDB URL",-20} : {platform.IgdbUrl ?? "N/A"}");
        Console.WriteLine($"{"Condition",-20} : {platform.Condition}");
        Console.WriteLine($"{"Ownership",-20} : {platform.OwnershipStatus}");
        Console.WriteLine($"{"Acquired",-20} : {platform.AcquisitionDate?.ToString("yyyy-MM-dd") ?? "N/A"}");
        // The "C" format uses the current culture's currency symbol and rules.
        Console.WriteLine($"{"Purchase Price",-20} : {platform.PurchasePrice?.ToString("C") ?? "N/A"}");
        Console.WriteLine($"{"Edition",-20} : {platform.Edition}");
        Console.WriteLine($"{"Firmware",-20} : {platform.FirmwareVersion ?? "N/A"}");
        Console.WriteLine($"{"Location",-20} : {platform.StorageLocation ?? "N/A"}");
        Console.WriteLine($"{"Notes",-20} : {platform.PersonalNotes ?? "N/A"}");
        Console.WriteLine($"{"Date Added",-20} : {platform.DateAdded:yyyy-MM-dd}");
    }

    /// <summary>Add or remove trivia and cast entries on a shelf game.</summary>
    public sealed record TriviaCastEdit(
        string[] AddTrivia,
        int[] RemoveTrivia,
        bool ClearTrivia,
        string[] AddCast,
        int[] RemoveCast,
        bool ClearCast)
    {
        /// <summary>
        /// This is true when any add or remove array is non-empty or either clear flag is set. With
        /// all arrays empty and both flags false it is false. Every array must be non-null, since
        /// Length is read on each one.
        /// </summary>
        public bool HasEdits => AddTrivia.Length > 0 || RemoveTrivia.Length > 0 || ClearTrivia ||
                                AddCast.Length > 0 || RemoveCast.Length > 0 || ClearCast;
    }

    /// <summary>
    /// Every failure path prints a message and returns without adding the platform. Only a lookup
    /// that finds the platform and a valid version choice reaches AddPlatformAsync.
    /// </summary>
    public static async Task HandlePlatformsAddCommand(
        IPlatformSearchService platformSearchService,
        IPlatformManagementService platformManagementService,
        long id,
        string? conditionStr,
        string? acquiredStr,
        string? firmware,
        string? location,
        string? notes,
        string? ownershipStr,
        decimal? price,
        string? edition,
        long versionId,
        CoverArtCacheManager? coverArtCacheManager = null)
    {
        try
        {
            var platform = await platformSearchService.SearchPlatformByIdAsync(id);

            if (platform is null)
            {
                Console.WriteLine($"Platform with ID {id} not found in IGDB.");
                return;
            }

            // Either Versions or its Values may be null, which leaves versions null rather than an
            // empty list.
            var versions = platform.Versions?.Values?.ToList();
            PlatformVersion? version;
            // A versionId of 0 means no version was chosen. That is accepted only when the
            // platform has no versions. For example, a platform with 3 versions and id 0 prints a
            // hint and adds nothing.
            if (versionId == 0)
            {
                if (versions is { Count: > 0 })
                {
                    Console.WriteLine($"Platform '{platform.Name}' has {versions.Count} version(s). Specify --version-id <VERSION_ID>.");
                    Console.WriteLine($"Use 'search platforms --name \"{platform.Name}\"' to see available versions.");
                    return;
                }

                version = null;
            }
            else
            {
                // A non-zero id must match one of the platform's versions. If the platform has no
                // versions, version stays null and the error below is printed.
                version = versions?.FirstOrDefault(v => v.Id == versionId);
                if (version == null)
                {
                    Console.WriteLine($"Version ID {versionId} was not found for platform '{platform.Name}'.");
                    Console.WriteLine($"Use 'search platforms --name \"{platform.Name}\"' to list available versions.");
                    return;
                }
            }

            // A missing or unparseable condition quietly becomes Good, with no warning.
            if (!Enum.TryParse<PlatformCondition>(conditionStr, ignoreCase: true, out var condition))
                condition = PlatformCondition.Good;

            DateTimeOffset? acquisitionDate = null;
            // An unparseable date is ignored and the acquisition date stays null, with no message.
            if (!string.IsNullOrEmpty(acquiredStr) && DateTimeOffset.TryParse(acquiredStr, out var parsedDate))
                acquisitionDate = parsedDate;

            if (!Enum.TryParse<PlatformOwnershipStatus>(ownershipStr, ignoreCase: true, out var ownership))
                ownership = PlatformOwnershipStatus.Owned;

            // A null, empty or whitespace edition is stored as "Standard".
            var editionType = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;

            await platformManagementService.AddPlatformAsync(
                platform,
                version,
                condition,
                acquisitionDate,
                firmware,
                location,
                notes,
                ownership,
                price,
                editionType);

            // When a version was chosen, its name is shown in parentheses, e.g. "Name
            // (VersionName)".
            var displayName = version != null ? $"{platform.Name} ({version.Name})" : platform.Name;
            Console.WriteLine($"Added '{displayName}' to your platform collection.");

            if (coverArtCacheManager != null)
            {
                // The version's logo is preferred, and the platform's own logo is used when the
                // version has none.
                var logoImageId = version?.PlatformLogo?.Value?.ImageId
                    ?? platform.PlatformLogo?.Value?.ImageId;
                if (!string.IsNullOrWhiteSpace(logoImageId))
                {
                    // The task is discarded, so the command can end before caching finishes, and
                    // errors from it are not seen by these catch blocks.
                    _ = coverArtCacheManager.CachePlatformLogoAsync(logoImageId);
                }
            }
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException only prints its message. Every other exception is logged
            // through CliErrorHandler first, and the specific catch has to stay ahead of the
            // general one.
            Console.WriteLine($"Error: {ex.Message}");
        }
        catch (Exception ex)
        {
            CliErrorHandler.LogOnly(ex, null);
            Console.WriteLine($"Failed to add platform: {ex.Message}");
        }
    }
}

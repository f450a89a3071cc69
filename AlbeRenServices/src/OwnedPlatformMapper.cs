using System;
using System.Collections.Generic;
using System.Linq;
using AlbeRen.AlbeRenServices.Models;
using IGDB.Models;
using Newtonsoft.Json;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// The platform-side twin of ShelfGameMapper: turns an IGDB platform (and optionally one of its
/// versions) into an OwnedPlatform, and flattens its JSON columns for display.
/// </summary>
public static class OwnedPlatformMapper
{
    public static OwnedPlatform FromIgdbPlatform(
        Platform igdbPlatform,
        PlatformVersion? version,
        PlatformCondition condition,
        DateTimeOffset? acquisitionDate,
        string? firmwareVersion,
        string? storageLocation,
        string? notes,
        PlatformOwnershipStatus ownershipStatus,
        decimal? purchasePrice,
        string edition)
    {
        ArgumentNullException.ThrowIfNull(igdbPlatform);

        // Same summary rule as RefreshPlatformMetadataAsync: the family's own, else the first
        // version that has one.
        var summary = igdbPlatform.Summary;
        if (string.IsNullOrWhiteSpace(summary))
            summary = igdbPlatform.Versions?.Values?.Select(v => v.Summary).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));

        return new OwnedPlatform
        {
            IgdbPlatformId = igdbPlatform.Id ?? 0,
            IgdbVersionId = version?.Id,
            VersionName = version?.Name,
            PlatformName = igdbPlatform.Name,
            Abbreviation = igdbPlatform.Abbreviation,
            AlternativeName = igdbPlatform.AlternativeName,
            Generation = igdbPlatform.Generation,
            Summary = summary,
            LogoImageId = version?.PlatformLogo?.Value?.ImageId ?? igdbPlatform.PlatformLogo?.Value?.ImageId,
            IgdbUrl = igdbPlatform.Url,
            Category = MapPlatformCategory(igdbPlatform.PlatformType?.Value?.Name),
            PlatformFamily = igdbPlatform.PlatformFamily?.Value?.Name,
            WebsitesJson = SerializeList(igdbPlatform.Websites?.Values?.Select(w => new { url = w.Url, category = w.Category?.ToString() })),
            Cpu = version?.CPU,
            Graphics = version?.Graphics,
            Memory = version?.Memory,
            Storage = version?.Storage,
            Os = version?.OS,
            Output = version?.Output,
            Resolutions = version?.Resolutions,
            Sound = version?.Sound,
            Media = version?.Media,
            Connectivity = version?.Connectivity,
            MainManufacturer = version?.MainManufacturer?.Value?.Company?.Value?.Name,
            CompaniesJson = SerializeList(version?.Companies?.Values?.Select(c => new
            {
                name = c.Company?.Value?.Name,
                developer = c.Developer,
                manufacturer = c.Manufacturer
            })),
            Edition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition,
            Condition = condition,
            AcquisitionDate = acquisitionDate,
            FirmwareVersion = firmwareVersion,
            StorageLocation = storageLocation,
            PersonalNotes = notes,
            OwnershipStatus = ownershipStatus,
            PurchasePrice = purchasePrice,
            DateAdded = DateTimeOffset.UtcNow
        };
    }

    /// <summary>
    /// IGDB type names are snake_case ("portable_console"); an unlisted name maps to Other and a
    /// missing one to null.
    /// </summary>
    private static PlatformCategory? MapPlatformCategory(string? igdbTypeName)
    {
        if (igdbTypeName == null) return null;
        return Enum.TryParse<PlatformCategory>(igdbTypeName.Replace("_", "").Replace(" ", ""), ignoreCase: true, out var category)
            ? category
            : PlatformCategory.Other;
    }

    // Same rule as ShelfGameMapper: null or empty input is stored as null, never "[]".
    private static string? SerializeList<T>(IEnumerable<T>? items)
    {
        var list = items?.ToList();
        return list == null || list.Count == 0 ? null : JsonConvert.SerializeObject(list);
    }

    private class NamedItem
    {
        [JsonProperty("url")] public string? Url { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
    }

    /// <summary>Comma-separated URLs from WebsitesJson; malformed JSON gives "".</summary>
    public static string DeserializeWebsitesDisplay(string? websitesJson)
        => JoinValues(websitesJson, i => i.Url);

    /// <summary>Comma-separated company names from CompaniesJson; malformed JSON gives "".</summary>
    public static string DeserializeCompaniesListDisplay(string? companiesJson)
        => JoinValues(companiesJson, i => i.Name);

    private static string JoinValues(string? json, Func<NamedItem, string?> select)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<NamedItem>>(json);
            return items == null ? "" : string.Join(", ", items.Select(select).Where(v => !string.IsNullOrEmpty(v)));
        }
        catch { return ""; }
    }
}

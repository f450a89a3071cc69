/*
 * Keeps a collection of owned platforms by passing storage work to an injected repository, adding
 * duplicate checks on insert and copying descriptive data from IGDB platform objects on refresh.
 * InitializeAsync asks the repository to ensure its store exists. AddPlatformAsync checks for an
 * existing entry, maps the IGDB platform and chosen options into an OwnedPlatform, and stores it.
 * RefreshPlatformMetadataAsync overwrites an owned platform's descriptive fields from fresh IGDB
 * data and saves it.
 */
using AlbeRen.AlbeRenServices.Models;
using IGDB.Models;

namespace AlbeRen.AlbeRenServices;

public class PlatformManagementService : IPlatformManagementService
{
    private readonly IPlatformRepository _repository;

    public PlatformManagementService(IPlatformRepository repository)
    {
        // A null repository fails here at construction rather than at the first call.
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public async Task InitializeAsync()
    {
        await _repository.EnsureCreatedAsync();
    }

    public async Task AddPlatformAsync(
        Platform igdbPlatform,
        PlatformVersion? version = null,
        PlatformCondition condition = PlatformCondition.Unknown,
        DateTimeOffset? acquisitionDate = null,
        string? firmwareVersion = null,
        string? storageLocation = null,
        string? notes = null,
        PlatformOwnershipStatus ownershipStatus = PlatformOwnershipStatus.Owned,
        decimal? purchasePrice = null,
        string edition = "Standard")
    {
        ArgumentNullException.ThrowIfNull(igdbPlatform);

        // Check if this specific version is already in collection
        if (version?.Id != null)
        {
            // When the chosen version has an Id, only that version is checked, so other versions
            // of the same family can still be added.
            var versionExists = await _repository.ExistsByVersionIdAsync(version.Id.Value);
            if (versionExists)
            {
                throw new InvalidOperationException($"'{version.Name}' is already in your collection.");
            }
        }
        else
        {
            // Check if platform family is already in collection
            var exists = await _repository.ExistsAsync(igdbPlatform.Id ?? 0);
            // The family check above passes 0 when the IGDB platform has no Id.
            if (exists)
            {
                throw new InvalidOperationException($"Platform '{igdbPlatform.Name}' is already in your collection.");
            }
        }

        // Mapping runs only after the duplicate checks pass, so a rejected platform never reaches
        // AddAsync.
        var ownedPlatform = OwnedPlatformMapper.FromIgdbPlatform(
            igdbPlatform, version, condition, acquisitionDate,
            firmwareVersion, storageLocation, notes,
            ownershipStatus, purchasePrice, edition);

        await _repository.AddAsync(ownedPlatform);
    }

    public async Task<List<OwnedPlatform>> LoadPlatformsAsync()
    {
        return await _repository.GetAllAsync();
    }

    public async Task<List<OwnedPlatform>> GetFilteredAsync(PlatformFilter filter)
    {
        return await _repository.GetFilteredAsync(filter);
    }

    public async Task<OwnedPlatform?> GetByIdAsync(long id)
    {
        return await _repository.GetByIdAsync(id);
    }

    public async Task<bool> RemovePlatformAsync(long id)
    {
        return await _repository.RemoveAsync(id);
    }

    public async Task UpdatePlatformAsync(OwnedPlatform platform)
    {
        ArgumentNullException.ThrowIfNull(platform);
        // A null platform throws before the repository is called.
        await _repository.UpdateAsync(platform);
    }

    public async Task RefreshPlatformMetadataAsync(OwnedPlatform ownedPlatform, Platform igdbPlatform)
    {
        ArgumentNullException.ThrowIfNull(ownedPlatform);
        ArgumentNullException.ThrowIfNull(igdbPlatform);

        // The version is null when no version Id is stored, the family lists no versions, or none
        // matches the stored Id.
        var version = ownedPlatform.IgdbVersionId.HasValue
            ? igdbPlatform.Versions?.Values?.FirstOrDefault(v => v.Id == ownedPlatform.IgdbVersionId.Value)
            : null;

        ownedPlatform.PlatformName = igdbPlatform.Name;
        ownedPlatform.Abbreviation = igdbPlatform.Abbreviation;
        ownedPlatform.AlternativeName = igdbPlatform.AlternativeName;
        ownedPlatform.Generation = igdbPlatform.Generation;
        // A matched version's logo wins over the family logo, and the field becomes null when
        // neither has one.
        ownedPlatform.LogoImageId = version?.PlatformLogo?.Value?.ImageId ?? igdbPlatform.PlatformLogo?.Value?.ImageId;
        ownedPlatform.IgdbUrl = igdbPlatform.Url;
        // Prefer the family's own summary and fall back to the first version that has one.
        var summary = igdbPlatform.Summary;
        if (string.IsNullOrWhiteSpace(summary) && igdbPlatform.Versions?.Values != null)
        {
            summary = igdbPlatform.Versions.Values
                .Select(v => v.Summary)
                .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }
        // A blank family summary becomes null when no version has a non-blank summary.
        ownedPlatform.Summary = summary;

        // Null values from IGDB overwrite stored fields too, and none of these changes is saved
        // until this update.
        await _repository.UpdateAsync(ownedPlatform);
    }
}

/*
 * Holds one owned console as a flat record: identity and descriptive fields taken from IGDB,
 * technical specs and company data, the physical copy's purchase and condition details, display
 * image choices, and a nullable user override for most metadata fields. There are no methods, so
 * any merging of overrides with source values happens in calling code. Defaults make a new
 * instance count as an owned Standard edition in Unknown condition.
 */
using System;
using Newtonsoft.Json;

namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// A console the user owns. Tracks physical condition and purchase
/// details. Edition is tracked separately for the platform — the logo
/// and IGDB data are shared across all editions of a platform.
/// </summary>
public class OwnedPlatform
{
    public long Id { get; set; }

    // ── Identity ────────────────────────────────────────────

    public long   IgdbPlatformId { get; set; }
    /// <summary>
    /// Nullable, unlike IgdbPlatformId, so a record can exist with no version chosen;
    /// IgdbPlatformId instead defaults to 0 when unset.
    /// </summary>
    public long?  IgdbVersionId  { get; set; }
    public string? VersionName   { get; set; }
    /// <summary>
    /// The default! initializer only silences the nullable warning; the value is still null until a
    /// caller or deserializer assigns it.
    /// </summary>
    public string PlatformName   { get; set; } = default!;
    public string? Abbreviation  { get; set; }

    // ── Metadata ────────────────────────────────────────────

    public string? AlternativeName { get; set; }
    public int?    Generation      { get; set; }
    public string? Summary         { get; set; }
    public string? LogoImageId     { get; set; }
    public string? IgdbUrl         { get; set; }
    public PlatformCategory? Category { get; set; }
    public string? PlatformFamily  { get; set; }
    /// <summary>
    /// Holds JSON as raw text rather than a parsed list; its override is WebsitesOverride, without
    /// the Json suffix.
    /// </summary>
    public string? WebsitesJson    { get; set; }

    // Technical specs
    public string? Cpu         { get; set; }
    public string? Graphics    { get; set; }
    public string? Memory      { get; set; }
    public string? Storage     { get; set; }
    public string? Os          { get; set; }
    public string? Output      { get; set; }
    public string? Resolutions { get; set; }
    public string? Sound       { get; set; }
    public string? Media       { get; set; }
    public string? Connectivity { get; set; }

    // Companies
    public string? MainManufacturer { get; set; }
    /// <summary>
    /// Raw JSON text like WebsitesJson; paired with CompaniesOverride.
    /// </summary>
    public string? CompaniesJson    { get; set; }

    // ── Physical copy ──────────────────────────────────────────

    public string Edition { get; set; } = "Standard";

    // ── Basic ───────────────────────────────────────────────

    public DateTimeOffset? AcquisitionDate   { get; set; }
    /// <summary>
    /// Condition starts as Unknown and ownership as Owned, so a record created without these values
    /// is still counted as owned.
    /// </summary>
    public PlatformCondition       Condition { get; set; } = PlatformCondition.Unknown;
    public PlatformOwnershipStatus OwnershipStatus { get; set; } = PlatformOwnershipStatus.Owned;
    public decimal? PurchasePrice { get; set; }

    // ── Capability ──────────────────────────────────────────

    public string? FirmwareVersion { get; set; }

    // ── Storage ─────────────────────────────────────────────

    public string? StorageLocation { get; set; }

    // ── Personal ────────────────────────────────────────────

    public string? PersonalNotes { get; set; }

    // ── App-specific metadata ───────────────────────────────

    public DateTimeOffset DateAdded { get; set; }

    /// <summary>
    /// The path and its flag are independent fields, so a stored path can remain while
    /// UseCustomLogo is false.
    /// </summary>
    public string? CustomLogoPath { get; set; }
    public bool    UseCustomLogo { get; set; }

    /// <summary>
    /// Works like the custom logo pair: the photo path is kept even when UseConsolePhoto is false.
    /// </summary>
    public string? ConsolePhotoPath { get; set; }
    public bool    UseConsolePhoto  { get; set; }

    // ── User overrides (metadata) ───────────────────────────

    public string?            AbbreviationOverride      { get; set; }
    /// <summary>
    /// Each override is nullable and sits beside its source field; the class stores both and never
    /// chooses between them. Null means no override is set.
    /// </summary>
    public string?            AlternativeNameOverride   { get; set; }
    public int?               GenerationOverride        { get; set; }
    public string?            SummaryOverride           { get; set; }
    public PlatformCategory?  CategoryOverride          { get; set; }
    public string?            PlatformFamilyOverride    { get; set; }
    public string?            WebsitesOverride          { get; set; }
    public string?            CpuOverride               { get; set; }
    public string?            GraphicsOverride          { get; set; }
    public string?            MemoryOverride            { get; set; }
    public string?            StorageOverride           { get; set; }
    public string?            OsOverride                { get; set; }
    public string?            OutputOverride            { get; set; }
    public string?            ResolutionsOverride       { get; set; }
    public string?            SoundOverride             { get; set; }
    public string?            MediaOverride             { get; set; }
    public string?            ConnectivityOverride      { get; set; }
    public string?            MainManufacturerOverride  { get; set; }
    public string?            CompaniesOverride         { get; set; }
}

/*
 * Resolves a platform's displayed values by preferring a per-field override over the base value,
 * and sets, clears and lists those overrides by field name. String overrides count as present only
 * when they hold non-whitespace text, while Generation and Category count by HasValue, and every
 * method here applies that same rule. TrySetOverride and TryRevertField address fields by the
 * exact names in FieldNames, so a field added to the model needs a case in both switches, a check
 * in GetOverriddenFieldNames and an entry in FieldNames to stay editable and visible.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices.FieldEditing;

public static class OwnedPlatformFieldOverrides
{
    /// <summary>
    /// An override of empty or whitespace-only text, such as "  ", falls back to the base
    /// Abbreviation; any other override is returned as stored, without trimming.
    /// </summary>
    public static string? GetEffectiveAbbreviation(OwnedPlatform model)
    {
        if (string.IsNullOrWhiteSpace(model.AbbreviationOverride))
            return model.Abbreviation;
        return model.AbbreviationOverride;
    }

    /// <summary>
    /// Same fallback rule as the abbreviation: a whitespace-only override yields the base
    /// AlternativeName.
    /// </summary>
    public static string? GetEffectiveAlternativeName(OwnedPlatform model)
    {
        if (string.IsNullOrWhiteSpace(model.AlternativeNameOverride))
            return model.AlternativeName;
        return model.AlternativeNameOverride;
    }

    /// <summary>
    /// The override wins whenever it has a value, including 0 or a negative number, because only
    /// HasValue is checked, not the number itself.
    /// </summary>
    public static int? GetEffectiveGeneration(OwnedPlatform model)
    {
        int? value = model.GenerationOverride;
        if (!value.HasValue)
            return model.Generation;
        return value;
    }

    /// <summary>
    /// Whitespace-only SummaryOverride falls back to the base Summary, matching the other string
    /// getters.
    /// </summary>
    public static string? GetEffectiveSummary(OwnedPlatform model)
    {
        if (string.IsNullOrWhiteSpace(model.SummaryOverride))
            return model.Summary;
        return model.SummaryOverride;
    }

    /// <summary>
    /// A null model or field name returns false instead of throwing, the same result as an unknown
    /// name. Names match case-sensitively, so "cpu" is rejected. Clearing an override that is
    /// already null still returns true.
    /// </summary>
    public static bool TryRevertField(OwnedPlatform model, string fieldName)
    {
        if (model == null || fieldName == null)
            return false;

        switch (fieldName)
        {
            case "Abbreviation":
                model.AbbreviationOverride = null;
                break;

            case "AlternativeName":
                model.AlternativeNameOverride = null;
                break;

            case "Generation":
                model.GenerationOverride = null;
                break;

            case "Summary":
                model.SummaryOverride = null;
                break;

            case "Category":
                model.CategoryOverride = null;
                break;

            case "PlatformFamily":
                model.PlatformFamilyOverride = null;
                break;

            case "Websites":
                model.WebsitesOverride = null;
                break;

            case "Cpu":
                model.CpuOverride = null;
                break;

            case "Graphics":
                model.GraphicsOverride = null;
                break;

            case "Memory":
                model.MemoryOverride = null;
                break;

            case "Storage":
                model.StorageOverride = null;
                break;

            case "Os":
                model.OsOverride = null;
                break;

            case "Output":
                model.OutputOverride = null;
                break;

            case "Resolutions":
                model.ResolutionsOverride = null;
                break;

            case "Sound":
                model.SoundOverride = null;
                break;

            case "Media":
                model.MediaOverride = null;
                break;

            case "Connectivity":
                model.ConnectivityOverride = null;
                break;

            case "MainManufacturer":
                model.MainManufacturerOverride = null;
                break;

            case "Companies":
                model.CompaniesOverride = null;
                break;

            default:
                return false;
        }

        return true;
    }

    /// <summary>
    /// String fields store rawValue verbatim with no trimming or validation. Storing "" or
    /// whitespace is accepted and returns true, yet the effective getters and
    /// GetOverriddenFieldNames treat it as no override, so the base value shows through. Field
    /// names match case-sensitively, as in TryRevertField.
    /// </summary>
    public static bool TrySetOverride(OwnedPlatform model, string fieldName, string rawValue, out string? error)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(fieldName);
        ArgumentNullException.ThrowIfNull(rawValue);

        switch (fieldName)
        {
            case "Abbreviation":
                model.AbbreviationOverride = rawValue;
                break;

            case "AlternativeName":
                model.AlternativeNameOverride = rawValue;
                break;

            case "Summary":
                model.SummaryOverride = rawValue;
                break;

            case "PlatformFamily":
                model.PlatformFamilyOverride = rawValue;
                break;

            case "Websites":
                model.WebsitesOverride = rawValue;
                break;

            case "Cpu":
                model.CpuOverride = rawValue;
                break;

            case "Graphics":
                model.GraphicsOverride = rawValue;
                break;

            case "Memory":
                model.MemoryOverride = rawValue;
                break;

            case "Storage":
                model.StorageOverride = rawValue;
                break;

            case "Os":
                model.OsOverride = rawValue;
                break;

            case "Output":
                model.OutputOverride = rawValue;
                break;

            case "Resolutions":
                model.ResolutionsOverride = rawValue;
                break;

            case "Sound":
                model.SoundOverride = rawValue;
                break;

            case "Media":
                model.MediaOverride = rawValue;
                break;

            case "Connectivity":
                model.ConnectivityOverride = rawValue;
                break;

            case "MainManufacturer":
                model.MainManufacturerOverride = rawValue;
                break;

            case "Companies":
                model.CompaniesOverride = rawValue;
                break;

            case "Generation":
            {
                int intVal;
                // On a parse failure the existing GenerationOverride is left untouched.
                // int.TryParse tolerates surrounding whitespace and a sign, so " 7 " stores 7 and
                // "-1" stores -1, while "7.5" or "" fail.
                if (!int.TryParse(rawValue, out intVal))
                {
                    error = $"'{rawValue}' is not a valid integer for field 'Generation'.";
                    return false;
                }
                model.GenerationOverride = intVal;
                break;
            }

            case "Category":
            {
                PlatformCategory pcVal;
                // Names match regardless of case, so "console" and "CONSOLE" both parse.
                // Enum.TryParse also accepts numeric text, converting a digit string such as "2"
                // to that underlying value rather than rejecting it. The error message lists every
                // member name of the enum.
                if (!Enum.TryParse<PlatformCategory>(rawValue, ignoreCase: true, out pcVal))
                {
                    error = $"'{rawValue}' is not a valid PlatformCategory (valid: {string.Join(", ", Enum.GetNames<PlatformCategory>())}).";
                    return false;
                }
                model.CategoryOverride = pcVal;
                break;
            }

            default:
                // The message lists FieldNames, so the valid-field text shown to the user follows
                // that array, not the switch cases.
                error = $"'{fieldName}' is not an editable field. Valid fields: {string.Join(", ", FieldNames)}.";
                return false;
        }

        // error is assigned null only on this success path; each failing branch sets its own
        // message and returns before reaching here.
        error = null;
        return true;
    }

    /// <summary>
    /// Names are added in the same order as FieldNames. A string override holding only whitespace
    /// is left out, so a field set to "  " through TrySetOverride does not appear here.
    /// </summary>
    public static List<string> GetOverriddenFieldNames(OwnedPlatform model)
    {
        ArgumentNullException.ThrowIfNull(model);

        var result = new List<string>();

        if (!string.IsNullOrWhiteSpace(model.AbbreviationOverride))
            result.Add("Abbreviation");
        if (!string.IsNullOrWhiteSpace(model.AlternativeNameOverride))
            result.Add("AlternativeName");
        if (model.GenerationOverride.HasValue)
            result.Add("Generation");
        if (!string.IsNullOrWhiteSpace(model.SummaryOverride))
            result.Add("Summary");
        if (model.CategoryOverride.HasValue)
            result.Add("Category");
        if (!string.IsNullOrWhiteSpace(model.PlatformFamilyOverride))
            result.Add("PlatformFamily");
        if (!string.IsNullOrWhiteSpace(model.WebsitesOverride))
            result.Add("Websites");
        if (!string.IsNullOrWhiteSpace(model.CpuOverride))
            result.Add("Cpu");
        if (!string.IsNullOrWhiteSpace(model.GraphicsOverride))
            result.Add("Graphics");
        if (!string.IsNullOrWhiteSpace(model.MemoryOverride))
            result.Add("Memory");
        if (!string.IsNullOrWhiteSpace(model.StorageOverride))
            result.Add("Storage");
        if (!string.IsNullOrWhiteSpace(model.OsOverride))
            result.Add("Os");
        if (!string.IsNullOrWhiteSpace(model.OutputOverride))
            result.Add("Output");
        if (!string.IsNullOrWhiteSpace(model.ResolutionsOverride))
            result.Add("Resolutions");
        if (!string.IsNullOrWhiteSpace(model.SoundOverride))
            result.Add("Sound");
        if (!string.IsNullOrWhiteSpace(model.MediaOverride))
            result.Add("Media");
        if (!string.IsNullOrWhiteSpace(model.ConnectivityOverride))
            result.Add("Connectivity");
        if (!string.IsNullOrWhiteSpace(model.MainManufacturerOverride))
            result.Add("MainManufacturer");
        if (!string.IsNullOrWhiteSpace(model.CompaniesOverride))
            result.Add("Companies");

        return result;
    }

    /// <summary>
    /// Holds the 19 names that both switches accept, and it is also the text shown in error
    /// messages. Editing this array alone changes only those messages; the switch cases decide
    /// which names actually work.
    /// </summary>
    public static readonly IReadOnlyList<string> FieldNames = new string[]
    {
        "Abbreviation",
        "AlternativeName",
        "Generation",
        "Summary",
        "Category",
        "PlatformFamily",
        "Websites",
        "Cpu",
        "Graphics",
        "Memory",
        "Storage",
        "Os",
        "Output",
        "Resolutions",
        "Sound",
        "Media",
        "Connectivity",
        "MainManufacturer",
        "Companies"
    };
}

using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;
using PlatformCondition = AlbeRen.AlbeRenServices.Models.PlatformCondition;

namespace AlbeRen.AlbeRenCLI.Utilities;

public static partial class CommandHelper
{
    /// <summary>Default number of rows shown per terminal page when --limit isn't given explicitly.</summary>
    private const int DefaultPageSize = 10;

    /// <summary>
    /// Version string used as a placeholder when no real version name has been entered.
    /// Suppressed from display so users only see the version once they've set it explicitly.
    /// </summary>
    private const string InitialVersionPlaceholder = "Initial Version";
    
}

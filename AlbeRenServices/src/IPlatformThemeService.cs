/*
 * Declares palette lookup by platform name, with a separate default palette property.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformThemeService
    {
        PlatformThemePalette DefaultPalette { get; }
        PlatformThemePalette GetPalette(string platformName);
    }
}

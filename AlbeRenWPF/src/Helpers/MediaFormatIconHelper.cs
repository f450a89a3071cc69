/*
 * Maps a media format name to a badge that holds a pack URI for an icon in the application's
 * resources and a hex colour.
 */
namespace AlbeRen.AlbeRenWPF.Helpers;

/// <summary>
/// Picks the pack URI and hex colour used for each media format's badge.
/// </summary>
public static class MediaFormatIconHelper
{
    /// <summary>
    /// IconPack is a WPF pack URI to an application resource; ColorHex is written as #AARRGGBB, and
    /// every entry has alpha FF.
    /// </summary>
    public record Badge(string IconPack, string ColorHex);

    /// <summary>
    /// Matching is exact and case-sensitive. Any unlisted name, a different casing such as "cd", or
    /// a null argument falls to the discard and yields null, so callers must handle a missing
    /// badge.
    /// </summary>
    public static Badge? GetBadge(string mediaFormat) => mediaFormat switch
    {
        "Cartridge" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/cartridge.png", "#FF8C6E3E"),
        "GameCard" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/game_card.png", "#FF3E8C8C"),
        "CD" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/cd.png", "#FF9AA4AC"),
        "GdRom" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/gd_rom.png", "#FFB5651D"),
        "DVD" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/dvd.png", "#FF4B4B8C"),
        "GameCubeDisc" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/gamecube_disc.png", "#FF6A3E8C"),
        "BluRay" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/blu_ray.png", "#FF2C6FBF"),
        "UMD" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/umd.png", "#FF4A5568"),
        "SDCard" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/sd_card.png", "#FF4C8C5A"),
        "FloppyDisk" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/floppy_disk.png", "#FF38516B"),
        "CassetteTape" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/cassette_tape.png", "#FF7A5C3E"),
        "Other" => new Badge("pack://application:,,,/Resources/Icons/MediaFormats/other.png", "#FF6B7280"),
        _ => null,
    };
}

/*
 * Maps a free-text platform name to a fixed set of named colors, including shelf plank colors. The
 * name is reduced to lower-case letters and digits, and then the catalog is scanned in order. The
 * first entry with a keyword contained in that text wins, and a blank name or no hit yields
 * DefaultPalette. Because matching is by substring and first hit, the order of entries decides the
 * result whenever one keyword is contained in another. The palettes are built once per service
 * instance, and the same objects are returned on every call.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public class PlatformThemeService : IPlatformThemeService
    {
        /// <summary>
        /// Returned for blank input and for names that no keyword matches, so GetPalette never
        /// returns null. As a getter-only auto-property, it is created with the service, and the
        /// same instance comes back each time.
        /// </summary>
        public PlatformThemePalette DefaultPalette { get; } = new()
        {
            PlatformName = "Default",
            Abbreviation = "",
            PrimaryColor = "#FFF5F1EB",
            SecondaryColor = "#FFE8E0D0",
            AccentColor = "#FF5EACDB",
            ShelfPlankTopColor = "#FFD9A84C",
            ShelfPlankBottomColor = "#FF8A5510",
            ShelfPlankHighlightColor = "#60FFDF80"
        };

        /// <summary>
        /// Each tuple pairs a palette with the keywords that select it. Keywords must be lower-case
        /// letters or digits only, because they are compared ordinally against normalized text; a
        /// keyword written as "PS5" or "xbox one" would never match. Order matters: an entry whose
        /// keyword is contained in another entry's keyword must come later. That is why
        /// "playstation" follows "playstation5" through "playstation2", the plain "xbox" entry
        /// follows Series, One and 360, and Game Boy Advance precedes Game Boy. Sega Genesis sits
        /// before NES, so "genesis" wins even though "genesis" also contains "nes".
        /// </summary>
        private readonly List<(PlatformThemePalette Palette, string[] Keywords)> _catalog = new()
        {
            (new PlatformThemePalette
            {
                PlatformName = "PlayStation 5",
                Abbreviation = "PS5",
                PrimaryColor = "#FFFFFFFF",
                SecondaryColor = "#FF003791",
                AccentColor = "#FF00439C",
                ShelfPlankTopColor = "#FFE8ECF5",
                ShelfPlankBottomColor = "#FFB9C3D6",
                ShelfPlankHighlightColor = "#6000439C"
            }, new[] { "playstation5", "ps5" }),

            (new PlatformThemePalette
            {
                PlatformName = "PlayStation 4",
                Abbreviation = "PS4",
                PrimaryColor = "#FF003791",
                SecondaryColor = "#FF0070D1",
                AccentColor = "#FFFFFFFF",
                ShelfPlankTopColor = "#FF0058B0",
                ShelfPlankBottomColor = "#FF002A6E",
                ShelfPlankHighlightColor = "#60FFFFFF"
            }, new[] { "playstation4", "ps4" }),

            (new PlatformThemePalette
            {
                PlatformName = "PlayStation 3",
                Abbreviation = "PS3",
                PrimaryColor = "#FF060608",
                SecondaryColor = "#FF1B1B2F",
                AccentColor = "#FF2E5C8A",
                ShelfPlankTopColor = "#FF23233A",
                ShelfPlankBottomColor = "#FF0C0C14",
                ShelfPlankHighlightColor = "#602E5C8A"
            }, new[] { "playstation3", "ps3" }),

            (new PlatformThemePalette
            {
                PlatformName = "PlayStation 2",
                Abbreviation = "PS2",
                PrimaryColor = "#FF0A0E27",
                SecondaryColor = "#FF142850",
                AccentColor = "#FF3E92CC",
                ShelfPlankTopColor = "#FF1B2A57",
                ShelfPlankBottomColor = "#FF0A1330",
                ShelfPlankHighlightColor = "#603E92CC"
            }, new[] { "playstation2", "ps2" }),

            (new PlatformThemePalette
            {
                PlatformName = "PlayStation",
                Abbreviation = "PS1",
                PrimaryColor = "#FF4A4A4A",
                SecondaryColor = "#FF2E2E2E",
                AccentColor = "#FF6FA8DC",
                ShelfPlankTopColor = "#FF5A5A5A",
                ShelfPlankBottomColor = "#FF2A2A2A",
                ShelfPlankHighlightColor = "#606FA8DC"
            }, new[] { "playstation", "psone", "ps1" }),

            (new PlatformThemePalette
            {
                PlatformName = "Xbox Series X|S",
                Abbreviation = "XSX",
                PrimaryColor = "#FF000000",
                SecondaryColor = "#FF0E0E0E",
                AccentColor = "#FF107C10",
                ShelfPlankTopColor = "#FF1C1C1C",
                ShelfPlankBottomColor = "#FF060606",
                ShelfPlankHighlightColor = "#60107C10"
            }, new[] { "xboxseriesx", "xboxseriess", "xboxseries" }),

            (new PlatformThemePalette
            {
                PlatformName = "Xbox One",
                Abbreviation = "XB1",
                PrimaryColor = "#FF0C0C0C",
                SecondaryColor = "#FF1A1A1A",
                AccentColor = "#FF107C10",
                ShelfPlankTopColor = "#FF202020",
                ShelfPlankBottomColor = "#FF0A0A0A",
                ShelfPlankHighlightColor = "#60107C10"
            }, new[] { "xboxone" }),

            (new PlatformThemePalette
            {
                PlatformName = "Xbox 360",
                Abbreviation = "X360",
                PrimaryColor = "#FF101010",
                SecondaryColor = "#FF202020",
                AccentColor = "#FF7CBB00",
                ShelfPlankTopColor = "#FF232323",
                ShelfPlankBottomColor = "#FF0C0C0C",
                ShelfPlankHighlightColor = "#607CBB00"
            }, new[] { "xbox360" }),

            (new PlatformThemePalette
            {
                PlatformName = "Xbox",
                Abbreviation = "XBOX",
                PrimaryColor = "#FF0E0E0E",
                SecondaryColor = "#FF1B1B1B",
                AccentColor = "#FF107C10",
                ShelfPlankTopColor = "#FF1F1F1F",
                ShelfPlankBottomColor = "#FF0A0A0A",
                ShelfPlankHighlightColor = "#60107C10"
            }, new[] { "xbox" }),

            (new PlatformThemePalette
            {
                PlatformName = "Sega Genesis / Mega Drive",
                Abbreviation = "GEN",
                PrimaryColor = "#FF0C0C0C",
                SecondaryColor = "#FF1A1A1A",
                AccentColor = "#FF0089CF",
                ShelfPlankTopColor = "#FF242424",
                ShelfPlankBottomColor = "#FF0A0A0A",
                ShelfPlankHighlightColor = "#600089CF"
            }, new[] { "segagenesis", "genesis", "segamegadrive", "megadrive" }),

            (new PlatformThemePalette
            {
                PlatformName = "Sega Saturn",
                Abbreviation = "SAT",
                PrimaryColor = "#FF4A4A52",
                SecondaryColor = "#FF1E1E24",
                AccentColor = "#FF6B3FA0",
                ShelfPlankTopColor = "#FF5C5C66",
                ShelfPlankBottomColor = "#FF2A2A30",
                ShelfPlankHighlightColor = "#606B3FA0"
            }, new[] { "segasaturn", "saturn" }),

            (new PlatformThemePalette
            {
                PlatformName = "Sega Dreamcast",
                Abbreviation = "DC",
                PrimaryColor = "#FFF5F5F5",
                SecondaryColor = "#FFFF6600",
                AccentColor = "#FF1A1A1A",
                ShelfPlankTopColor = "#FFFFFFFF",
                ShelfPlankBottomColor = "#FFD8D8D8",
                ShelfPlankHighlightColor = "#60FF6600"
            }, new[] { "dreamcast" }),

            (new PlatformThemePalette
            {
                PlatformName = "Sega Game Gear",
                Abbreviation = "GG",
                PrimaryColor = "#FF1A1A1A",
                SecondaryColor = "#FF2E2E2E",
                AccentColor = "#FFE4002B",
                ShelfPlankTopColor = "#FF2A2A2A",
                ShelfPlankBottomColor = "#FF0E0E0E",
                ShelfPlankHighlightColor = "#60E4002B"
            }, new[] { "segagamegear", "gamegear" }),

            (new PlatformThemePalette
            {
                PlatformName = "Sega Master System",
                Abbreviation = "SMS",
                PrimaryColor = "#FF16161A",
                SecondaryColor = "#FF7A1F2B",
                AccentColor = "#FFD4AF37",
                ShelfPlankTopColor = "#FF262629",
                ShelfPlankBottomColor = "#FF0C0C0E",
                ShelfPlankHighlightColor = "#60D4AF37"
            }, new[] { "segamastersystem", "mastersystem" }),

            (new PlatformThemePalette
            {
                PlatformName = "Nintendo Switch",
                Abbreviation = "SW",
                PrimaryColor = "#FFE60012",
                SecondaryColor = "#FF1A1A1A",
                AccentColor = "#FFEEEEEE",
                ShelfPlankTopColor = "#FFFF2D3A",
                ShelfPlankBottomColor = "#FFB8000C",
                ShelfPlankHighlightColor = "#60EEEEEE"
            }, new[] { "nintendoswitch", "switch" }),

            (new PlatformThemePalette
            {
                PlatformName = "Super Nintendo Entertainment System",
                Abbreviation = "SNES",
                PrimaryColor = "#FF5A4E9E",
                SecondaryColor = "#FF8C8C9E",
                AccentColor = "#FFD6D6E0",
                ShelfPlankTopColor = "#FF6E62B0",
                ShelfPlankBottomColor = "#FF443A78",
                ShelfPlankHighlightColor = "#60D6D6E0"
            }, new[] { "snes", "superfamicom", "supernintendo" }),

            (new PlatformThemePalette
            {
                PlatformName = "Nintendo Entertainment System",
                Abbreviation = "NES",
                PrimaryColor = "#FFA8A8A8",
                SecondaryColor = "#FFD62828",
                AccentColor = "#FF333333",
                ShelfPlankTopColor = "#FFBDBDBD",
                ShelfPlankBottomColor = "#FF7A7A7A",
                ShelfPlankHighlightColor = "#60D62828"
            }, new[] { "nintendoentertainmentsystem", "nes", "famicom" }),

            (new PlatformThemePalette
            {
                PlatformName = "Nintendo 64",
                Abbreviation = "N64",
                PrimaryColor = "#FF1A3E8C",
                SecondaryColor = "#FF6D6D6D",
                AccentColor = "#FFF2C230",
                ShelfPlankTopColor = "#FF2A54B0",
                ShelfPlankBottomColor = "#FF12275A",
                ShelfPlankHighlightColor = "#60F2C230"
            }, new[] { "nintendo64", "n64" }),

            (new PlatformThemePalette
            {
                PlatformName = "GameCube",
                Abbreviation = "GC",
                PrimaryColor = "#FF5B2A86",
                SecondaryColor = "#FF2E1650",
                AccentColor = "#FFC8A2E0",
                ShelfPlankTopColor = "#FF6E3A9E",
                ShelfPlankBottomColor = "#FF3A1A5E",
                ShelfPlankHighlightColor = "#60C8A2E0"
            }, new[] { "gamecube", "ngc" }),

            (new PlatformThemePalette
            {
                PlatformName = "Wii",
                Abbreviation = "Wii",
                PrimaryColor = "#FFF5F5F5",
                SecondaryColor = "#FF4FA8D8",
                AccentColor = "#FFDDDDDD",
                ShelfPlankTopColor = "#FFFFFFFF",
                ShelfPlankBottomColor = "#FFC8C8C8",
                ShelfPlankHighlightColor = "#604FA8D8"
            }, new[] { "wii" }),

            (new PlatformThemePalette
            {
                PlatformName = "Game Boy Advance",
                Abbreviation = "GBA",
                PrimaryColor = "#FF5A3E96",
                SecondaryColor = "#FF2E1E52",
                AccentColor = "#FF8ED1E8",
                ShelfPlankTopColor = "#FF6E4EA8",
                ShelfPlankBottomColor = "#FF3A2668",
                ShelfPlankHighlightColor = "#608ED1E8"
            }, new[] { "gameboyadvance", "gba" }),

            (new PlatformThemePalette
            {
                PlatformName = "Game Boy",
                Abbreviation = "GB",
                PrimaryColor = "#FF8B9C7E",
                SecondaryColor = "#FF4A5240",
                AccentColor = "#FFC6D4B8",
                ShelfPlankTopColor = "#FF9CAB8F",
                ShelfPlankBottomColor = "#FF616E54",
                ShelfPlankHighlightColor = "#60C6D4B8"
            }, new[] { "gameboy" }),

            (new PlatformThemePalette
            {
                PlatformName = "Nintendo DS",
                Abbreviation = "DS",
                PrimaryColor = "#FFE0E0E0",
                SecondaryColor = "#FF3A6EA5",
                AccentColor = "#FFFFFFFF",
                ShelfPlankTopColor = "#FFF0F0F0",
                ShelfPlankBottomColor = "#FFB8B8B8",
                ShelfPlankHighlightColor = "#603A6EA5"
            }, new[] { "nintendods", "nds" }),

            (new PlatformThemePalette
            {
                PlatformName = "PC",
                Abbreviation = "PC",
                PrimaryColor = "#FF1E2229",
                SecondaryColor = "#FF2C313A",
                AccentColor = "#FF00B4D8",
                ShelfPlankTopColor = "#FF343A45",
                ShelfPlankBottomColor = "#FF14171C",
                ShelfPlankHighlightColor = "#6000B4D8"
            }, new[] { "microsoftwindows", "windowspc", "personalcomputer", "pc" })
        };

        /// <summary>
        /// Callers may pass any display form of a name, because matching ignores case, spacing and
        /// punctuation. For example, "PlayStation 4 Pro" normalizes to "playstation4pro", misses
        /// both PS5 keywords and matches "playstation4", returning the PS4 palette. Because
        /// keywords are found anywhere in the text, related names also land on a catalog entry:
        /// "Wii U" becomes "wiiu" and gets the Wii palette, and "PlayStation Vita" reaches the PS1
        /// entry through "playstation".
        /// </summary>
        public PlatformThemePalette GetPalette(string platformName)
        {
            // Null, empty and whitespace-only names return the default before Normalize runs, so
            // Normalize never sees null.
            if (string.IsNullOrWhiteSpace(platformName))
                return DefaultPalette;

            // For example, "Xbox Series X|S" becomes "xboxseriesxs", which contains "xboxseriesx".
            // Normalizing once here keeps the loop to plain Contains checks. A name made only of
            // symbols, such as "---", has no characters left after this step, matches nothing and
            // falls through to the default.
            var normalized = Normalize(platformName);

            // The scan stops at the first entry with any matching keyword, so later entries are
            // not checked once an earlier one hits. Trace for "Sega Mega-Drive": the normalized
            // "segamegadrive" misses every PlayStation and Xbox keyword, and then the Genesis
            // entry's "segamegadrive" matches and its palette is returned. Each call walks the
            // list from the start, and nothing is cached between calls.
            foreach (var (palette, keywords) in _catalog)
            {
                // Contains with StringComparison.Ordinal compares exact characters, which works
                // only because both the normalized name and the keywords are already lower-case.
                // Short keywords also match inside longer words: "Game Boy Color" gives
                // "gameboycolor", which passes over Game Boy Advance and matches "gameboy".
                if (keywords.Any(keyword => normalized.Contains(keyword, StringComparison.Ordinal)))
                    return palette;
            }

            // Reached when no keyword appears in the normalized name. For example, "Nintendo 3DS"
            // becomes "nintendo3ds", which contains neither "nintendods" nor "nds".
            return DefaultPalette;
        }

        /// <summary>
        /// Keeps the characters for which char.IsLetterOrDigit is true and lower-cases them with
        /// the invariant culture, so the result does not depend on the machine's culture. For
        /// example, "Mega Drive / Genesis" becomes "megadrivegenesis".
        /// </summary>
        private static string Normalize(string value) =>
            new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }
}

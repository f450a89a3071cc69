using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices.FieldEditing;

/// <summary>
/// Domain logic for editing a game's trivia notes and cast (voice actors):
/// parsing the cast CLI token syntax and normalizing/ordering the collections before persistence.
/// </summary>
public static class GameTriviaCastEditing
{
    /// <summary>
    /// Parses a single cast CLI token: <c>Actor</c> or <c>Actor=Character</c>.
    /// Splits at the first '=' only, so values may themselves contain '='.
    /// Trims each side; a whitespace-only actor is invalid; an empty/whitespace character side means no character.
    /// </summary>
    public static bool TryParseCastToken(string token, out string actorName, out string? characterName, out string? error)
    {
        // Out values are set before any check so callers get defined values on the failure path:
        // an empty actor and no character.
        actorName = string.Empty;
        characterName = null;
        error = null;

        // For example, "=Mario" fails with an empty actor, and "Luigi=" gives actor "Luigi" with
        // no character.
        int idx = token.IndexOf('=');
        string actorPart = (idx < 0 ? token : token.Substring(0, idx)).Trim();
        string? characterPart = idx < 0 ? null : token.Substring(idx + 1).Trim();

        if (actorPart.Length == 0)
        {
            error = $"Invalid cast entry '{token}': the actor name is required (expected Actor or Actor=Character).";
            return false;
        }

        actorName = actorPart;
        // The character side is already trimmed, so an IsNullOrEmpty test also catches text that
        // was only whitespace.
        characterName = string.IsNullOrEmpty(characterPart) ? null : characterPart;
        return true;
    }

    /// <summary>
    /// Null-guards and normalizes the game's notes/cast: backfills null collections,
    /// drops blank entries (empty actor / empty note), trims, and re-sequences sort orders
    /// so they are unique and contiguous after mutation or replacement.
    /// </summary>
    public static void Normalize(ShelfGame game)
    {
        game.Trivia ??= new();
        game.VoiceActors ??= new();

        // Blank rows are removed before renumbering so sort orders stay contiguous. For example,
        // notes "a", " ", "b" become "a", "b" with orders 0 and 1. Renumbering follows the current
        // list position, not the old SortOrder values.
        game.Trivia.RemoveAll(t => string.IsNullOrWhiteSpace(t.Text));
        for (int i = 0; i < game.Trivia.Count; i++)
        {
            game.Trivia[i].Text = game.Trivia[i].Text.Trim();
            game.Trivia[i].SortOrder = i;
        }

        game.VoiceActors.RemoveAll(a => string.IsNullOrWhiteSpace(a.ActorName));
        for (int i = 0; i < game.VoiceActors.Count; i++)
        {
            GameVoiceActor a = game.VoiceActors[i];
            a.ActorName = a.ActorName.Trim();
            a.CharacterName = string.IsNullOrWhiteSpace(a.CharacterName) ? null : a.CharacterName.Trim();
            a.SortOrder = i;
        }
    }

    /// <summary>
    /// Replaces all trivia notes wholesale from an ordered list of texts,
    /// reusing existing rows by position (preserving Ids where a row already existed) then normalizing.
    /// </summary>
    public static void ReplaceTrivia(ShelfGame game, IEnumerable<string> texts)
    {
        // Taken in (SortOrder, Id) order so reuse by position follows the displayed order.
        // Existing rows past the last text are left out of the new list. A reused row that is
        // given blank text is then dropped by Normalize.
        List<GameTrivia> existing = OrderedTrivia(game);
        List<GameTrivia> replacement = new();

        foreach (string text in texts)
        {
            // Reuse the existing row at this position (keeps its Id), otherwise create a new one.
            GameTrivia note = replacement.Count < existing.Count
                ? existing[replacement.Count]
                : new GameTrivia();
            note.Text = text;
            replacement.Add(note);
        }

        game.Trivia = replacement;
        Normalize(game);
    }

    /// <summary>
    /// Replaces all cast wholesale from an ordered list of (actor, character) pairs,
    /// reusing existing rows by position (preserving Ids where a row already existed) then normalizing.
    /// </summary>
    public static void ReplaceCast(ShelfGame game, IEnumerable<(string actor, string? character)> entries)
    {
        List<GameVoiceActor> existing = OrderedCast(game);
        List<GameVoiceActor> replacement = new();

        foreach ((string actor, string? character) in entries)
        {
            // Reuse the existing row at this position (keeps its Id), otherwise create a new one.
            GameVoiceActor row = replacement.Count < existing.Count
                ? existing[replacement.Count]
                : new GameVoiceActor();
            // Stored untrimmed; Normalize below trims the actor and turns a blank character into
            // null.
            row.ActorName = actor;
            row.CharacterName = character;
            replacement.Add(row);
        }

        game.VoiceActors = replacement;
        Normalize(game);
    }

    /// <summary>
    /// Returns the game's notes ordered by (SortOrder, Id).
    /// </summary>
    public static List<GameTrivia> OrderedTrivia(ShelfGame game) =>
        game.Trivia.OrderBy(t => t.SortOrder).ThenBy(t => t.Id).ToList();

    /// <summary>
    /// Returns the game's cast ordered by (SortOrder, Id).
    /// </summary>
    public static List<GameVoiceActor> OrderedCast(ShelfGame game) =>
        game.VoiceActors.OrderBy(a => a.SortOrder).ThenBy(a => a.Id).ToList();
}

using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Signals that a shelf already contains a game that may duplicate the one being
    /// added. Carries the matching ShelfGame so the UI can show where it already is.
    /// </summary>
    public class PossibleDuplicateException : Exception
    {
        public ShelfGame ExistingGame { get; }

        public PossibleDuplicateException(ShelfGame existingGame, string message)
            : base(message)
        {
            // Stored as given. existingGame is not checked for null.
            ExistingGame = existingGame;
        }
    }
}

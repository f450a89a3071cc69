namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Loan/borrow status of a media item.
    /// Bidirectional: <see cref="LoanedOut"/> means you lent this to someone else;
    /// <see cref="Borrowed"/> means you borrowed it from someone else.
    /// </summary>
    public enum LoanStatus
    {
        /// <summary>
        /// None is 0, meaning not on loan either way.
        /// </summary>
        None,
        LoanedOut,
        Borrowed
    }
}

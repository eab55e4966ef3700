/*
 * Lists the outcomes a verification attempt can report: expired, match, mismatch, not found, or
 * error.
 */
namespace Silver.Application
{
    #region Enum: VerificationResult
    /// <summary>
    /// Possible verification results
    /// </summary>
    public enum VerificationResult
    {
        Expired,
        Match,
        Mismatch,
        NotFound,
        Error
    }

    #endregion Enum: VerificationResult
}

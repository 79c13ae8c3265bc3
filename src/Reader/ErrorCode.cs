/*
 * Two error codes with explicit values, with zero as the unknown case.
 */
namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Error codes
    /// </summary>
    public enum ErrorCode
    {
        Unknown                         = 0,
        FailureToCopyDocumentToLibrary  = 1
    }
}

/*
 * Chat outcomes are numbered 0 to 4, so an unset field reads as ServerError, the 0 member.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Outcome of a chat data request.
    /// </summary>
    public enum DriverChatDataAcquisitionResult
    {
        ServerError,
        Success,
        InvalidRecipient,
        NotAuthenticated,
        Forbidden,
        /// <summary>
        /// Aliases share values; for example, Unauthorized equals NotAuthenticated, 3.
        /// </summary>
        Error = ServerError,
        ForbiddenToRead = Forbidden,
        Unauthorized = NotAuthenticated,
        SendMessageFailError_DriverSignIsAbsent = InvalidRecipient
    }
}

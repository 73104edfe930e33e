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
        ForbiddenToRead,
        Unauthorized,
        SendMessageFailError_DriverSignIsAbsent,
        Error = ServerError
    }
}

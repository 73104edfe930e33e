namespace SolvoTia
{

	/// <summary>
	/// Xchg client status
	/// </summary>
    public enum XchgClientStatus
    {
        /// <summary>
        /// The stopped state comes first, so it is the default value.
        /// </summary>
        ClientStopped,
        ClientStarted,
        ConnectionEstablished,
        SendingData,
        ReceivingData,
        ConnectionError,
    }
}

/*
 * Message classes are numbered 0 to 18 with no aliases, so each name has its own value.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Whether delivery of a message is required.
    /// </summary>
    public enum MessageClasses
    {
        Ordinary,
        Mandatory,
        Normal,
        Repeat,
        Direct,
        Current,
        Regular,
        DescriptionNotRequired,
        Important,
        /// <summary>
        /// Undefined (9), None (10) and Unknown (13) are distinct values.
        /// </summary>
        Undefined,
        None,
        Taximeter,
        ToAcknowledge,
        Unknown,
        MsgPriorityHigh,
        Primary,
        Registration,
        ChangeParametersRequest,
        Message
    }
}

namespace WelviRex.Xchg
{
    /// <summary>
    /// Whether delivery of a message is required.
    /// </summary>
    public enum MessageClasses
    {
        Ordinary,
        Mandatory
    }
}

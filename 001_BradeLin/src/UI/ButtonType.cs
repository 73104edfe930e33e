namespace BradeLin.UI
{
    /// <summary>
    /// Visual style of a button.
    /// </summary>
    public enum ButtonType
    {
        Standard,
        RedBackground,
        ActiveTaxi,
        WaitingTime,
        Cancel
    }
}

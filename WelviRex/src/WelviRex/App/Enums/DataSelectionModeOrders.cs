namespace WelviRex.App.Enums
{
    /// <summary>
    /// Режим выборки заказов
    /// </summary>
    public enum DataSelectionModeOrders
    {
        /// <summary>
        /// Values are implicit, from All = 0 to Closed = 4.
        /// </summary>
        All,
        Owned,
        Created,
        Monitored,
        Closed
    }
}

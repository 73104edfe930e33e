namespace WelviRex.App.Enums
{
    /// <summary>
    /// Статус сменного документа водителя
    /// </summary>
    public enum DriverShiftStt
    {
        /// <summary>
        /// Свободен
        /// </summary>
        Available,

        /// <summary>
        /// Выполняет заказ
        /// </summary>
        OnOrder,

        /// <summary>
        /// На стопе
        /// </summary>
        Dining,
        None,
        Undefined,
        Unknown,
        BreakTime = Dining,
        Free = Available,
        WorkingBreak = Dining,
        Break = Dining,
        ExecutingOrder = OnOrder,
        NoOrder = Available,
        NotWork = Available,
        Work = OnOrder
    }
}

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
        BreakTime,
        Free,
        None,
        Undefined,
        WorkingBreak,
        Break,
        ExecutingOrder,
        NoOrder,
        NotWork,
        Work,
        Unknown
    }
}

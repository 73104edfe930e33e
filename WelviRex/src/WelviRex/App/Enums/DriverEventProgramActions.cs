namespace WelviRex.App.Enums
{
    /// <summary>
    /// Событие
    /// </summary>
    public enum DriverEventProgramActions
    {
        /// <summary>
        /// Начало смены
        /// </summary>
        ShiftBegin,

        /// <summary>
        /// Закрытие смены
        /// </summary>
        ShiftEnd,

        /// <summary>
        /// Установлен признак смены
        /// </summary>
        ShiftStatusEstablished,

        /// <summary>
        /// Определяется признак смены
        /// </summary>
        ShiftStatusEstablishing, 

        /// <summary>
        /// Водитель устанавливается в стоп
        /// </summary>
        SetToStop,

        /// <summary>
        /// Водитель уходит со стопа
        /// </summary>
        LeaveStop,

        /// <summary>
        /// Водителю закрашивается на балк
        /// </summary>
        BalkTurn,

        /// <summary>
        /// Водитель назначен на заказ
        /// </summary>
        OrderAppointed,

        /// <summary>
        /// Водителю назначен заказ
        /// </summary>
        OrderAssigned,

        /// <summary>
        /// Снятие водителя с заказа
        /// </summary>
        OrderDisappointed,

        /// <summary>
        /// Закрытие заказа
        /// </summary>
        OrderClosed,

        /// <summary>
        /// Перед установкой в стоп 
        /// </summary>
        BeforeSetToStop
    }
}

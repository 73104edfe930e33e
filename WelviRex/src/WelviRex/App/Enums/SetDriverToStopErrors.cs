namespace WelviRex.App.Enums
{
    /// <summary>
    /// Ошибки при выполнении попытки постановки водителя на стоп
    /// </summary>
    public enum SetDriverToStopErrors
    {
        /// <summary>
        /// Отказ - водитель уже на стопе
        /// </summary>
        DriverIsAlreadyOnStop,

        /// <summary>
        /// Отказ - водитель не на стопе
        /// </summary>
        DriverIsNotOnStop,

        /// <summary>
        /// За водителем до сих пор закреплены заказы, выполнение которых закончено или которые принято модифицировать
        /// </summary>
        OpenedOrdersPresent,

        /// <summary>
        /// У водителя недостаточно разрешающих сборов для работы в данном заказе 
        /// </summary>
        DriverCanNotPerformOperation
    }
}

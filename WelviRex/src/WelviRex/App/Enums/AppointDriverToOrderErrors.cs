namespace WelviRex.App.Enums
{
    /// <summary>
    /// Ошибки при выполнении попытки назначения водителя на заказ
    /// </summary>
    public enum AppointDriverToOrderErrors
    {
        /// <summary>
        /// Новый водитель отсутствует на смене
        /// </summary>
        DriverIsAbsentOnShift,
        /// <summary>
        /// За этим заказом уже закреплён другой водитель 
        /// </summary>
        AnotherDriverAssigned,
        /// <summary>
        /// На балансе водителя недостаточно средств для принятия заказа
        /// </summary>
        DriverBalanceIsTooLow,
        /// <summary>
        /// Водитель уже имеет активный заказ
        /// </summary>
        DriverIsOnOrder,
        /// <summary>
        /// Ожидает распределения на значок
        /// </summary>
        OrderBroadcasted,
        /// <summary>
        /// У водителя недостаточно разрешающих сборов для работы в данном заказе 
        /// </summary>
        DriverCanNotPerformOrder,
        /// <summary>
        /// Водитель не принимает банковские карты
        /// </summary>
        DriverNotAcceptBankCard,
        /// <summary>
        /// Отношение клиент-водитель отключено
        /// </summary>
        DriverClientDisabled,
        /// <summary>
        /// Отношение водитель-клиент отключено
        /// </summary>
        ClientDriverDisabled
    }
}

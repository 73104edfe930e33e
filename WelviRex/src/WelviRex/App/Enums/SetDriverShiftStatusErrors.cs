namespace WelviRex.App.Enums
{
    /// <summary>
    /// Ошибки при выполнении установки состояния смены водителя
    /// </summary>
    public enum SetDriverShiftStatusErrors
    {
        /// <summary>
        /// Автомобиль с таким идентификатором уже занят на смене другим водителем
        /// </summary>
        CarAlreadyIsOnShift,

        /// <summary>
        /// Позывной уже выставлен на смену другим водителем
        /// </summary>
        DriverSignAlreadyUsed,

        /// <summary>
        /// В регионе присутствует несколько водителей с таким позывным 
        /// </summary>
        FoundSeveralDrivers,

        /// <summary>
        /// Автомобиль не зарегистрирован в базе данных
        /// </summary>
        CarIsNotRegistered,

        /// <summary>
        /// За водителем до сих пор закреплены открытые заказы
        /// </summary>
        OpenedOrdersPresent,

        /// <summary>
        /// Водитель уже открыл смену на другом автомобиле. Параметры нового авто не были проверены.
        /// </summary>
        DriverIsAlreadyOnShiftOnAnotherCar,

        /// <summary>
        /// Для смены не указан тариф
        /// </summary>
        TariffNotDefined,

        /// <summary>
        /// Открытие смены с данного устройства не разрешено для этого водителя
        /// </summary>
        DisallowedDevice,

        /// <summary>
        /// У водителя недостаточно разрешающих сборов для работы в данном заказе 
        /// </summary>
        DriverCanNotPerformOperation
    }    
}

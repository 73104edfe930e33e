namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды записей водителей
	/// </summary>
	public enum DriverStt
	{
        /// <summary>
        /// На линии
        /// </summary>
        Active,

        /// <summary>
        /// Неактивный
        /// </summary>
        Inactive,

        /// <summary>
        /// Регистрация
        /// </summary>
        Registering,

        /// <summary>
        /// Отказ
        /// </summary>
        Rejected,

        /// <summary>
        /// Уволен
        /// </summary>
        Dismissed,

        /// <summary>
        /// Нет закрепленного авто
        /// </summary>
        NoCar,

        /// <summary>
        /// Снят с линии старшим смены
        /// </summary>
        ShiftOffByOverman = 100,

        /// <summary>
        /// Снят с линии из-за грязной машины
        /// </summary>
        ShiftOffDirtyCar,

        /// <summary>
        /// Снят с линии диспетчером
        /// </summary>
        ShiftOffByDispatcher,

        /// <summary>
        /// Снят с линии за срыв заказа
        /// </summary>
        ShiftOffOrderObstruction,

        /// <summary>
        /// Снят с линии администрацией
        /// </summary>
        ShiftOffByAdministration,

        /// <summary>
        /// Снят с линии за неуплату
        /// </summary>
        ShiftOffNonPayment,

        /// <summary>
        /// Болеет
        /// </summary>
        Ill = 200,

        /// <summary>
        /// В отпуске
        /// </summary>
        Vacation,

        /// <summary>
        /// Потерян
        /// </summary>
        Lost
    }
}

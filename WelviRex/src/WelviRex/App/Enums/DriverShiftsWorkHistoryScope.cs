namespace WelviRex.App.Enums
{
	/// <summary>
	/// Определение области видимости журнала работы водителей
	/// </summary>
	public enum DriverShiftsWorkHistoryScope
	{
		/// <summary>
		/// По интервалу дат
		/// </summary>
		DateInterval,

		/// <summary>
		/// Текущая смена
		/// </summary>
		CurrentShift,

		/// <summary>
		/// Предыдущая смена
		/// </summary>
		PreviousShift
	}
}

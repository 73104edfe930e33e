namespace WelviRex.App.Enums.System
{
	/// <summary>
	/// Перечисление таблиц для меню выбора страницы
	/// </summary>
	public enum Tables
	{
		/// <summary>
		/// Orders is 0 and DriverShifts is 1 by member order.
		/// </summary>
		Orders,
		DriverShifts
	}
}

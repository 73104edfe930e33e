namespace WelviRex.App.Enums.System
{
	/// <summary>
	/// Коды активных правил отображения цветовых кодов для таблиц водителей
	/// </summary>
	public enum ColorRulesDriverShifts
	{
		Available,
		OnOrder,
		Dining,
		ToHome,
		OnOrderByDriver,
		/// <summary>
		/// Jumps to 10, leaving 5 to 9 unused; NotConnectedDouble is 11.
		/// </summary>
		NotConnected = 10,
		NotConnectedDouble
	}
}

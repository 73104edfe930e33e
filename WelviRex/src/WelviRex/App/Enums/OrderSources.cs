namespace WelviRex.App.Enums
{
	/// <summary>
	/// Источник создания заказа
	/// </summary>
	public enum OrderSources
	{
		/// <summary>
		/// Phone is 0, so a default value reads as a phone order.
		/// </summary>
		Phone,
		Software,
		Driver,
		Sites,
		DesktopDispatch,
		Fast,
		Dispatcher,
		InStreet_External
	}
}

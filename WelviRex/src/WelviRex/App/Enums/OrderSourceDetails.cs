namespace WelviRex.App.Enums
{
	/// <summary>
	/// Источник создания заказа - дополнительная информация
	/// </summary>
	public enum OrderSourceDetails
	{
		/// <summary>
		/// NativeApp is 0 and WebApp is 1, fixed only by member order.
		/// </summary>
		NativeApp,
		WebApp
	}
}

namespace WelviRex.App.Enums
{
	/// <summary>
	/// Инициатор отстранения водителя от заказа
	/// </summary>
	public enum OrderDriverDisappointmentSources
	{
		/// <summary>
		/// От диспетчера
		/// </summary>
		ByDispatcher,

		/// <summary>
		/// От водителя
		/// </summary>
		ByDriver,

		/// <summary>
		/// системой
		/// </summary>
		BySystem,

		/// <summary>
		/// от диспетчера по таймауту
		/// </summary>
		Timeout,
		Admin,
		Passenger,
		Undefined,
		Driver = ByDriver,
		Dispatcher = ByDispatcher
	}
}

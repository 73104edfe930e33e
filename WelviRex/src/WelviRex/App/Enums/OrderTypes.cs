namespace WelviRex.App.Enums
{
	/// <summary>
	/// Типы заказов
	/// </summary>
	public enum OrderTypes
	{
		/// <summary>
		/// Travels by name (register code, DataContract and JSON string converter), so names must
		/// match the server's codes and none is an alias. Undefined is the default.
		/// </summary>
		Undefined,
		OrderToBar,
		OrderToPost,
		OrderToEvent,
		Persistent,
		OrderToSchool,
		OrderDriverToEvent,
		OrderPayWithBonus,
		OrderToCafe,
		OrderToHospital,
		OrderToRestaurant,
		OrderDriverGetCleaner,
		OrderPayByCard,
		OrderToClinic,
		OrderToShop,
		OrderToCapital,
		OrderToOtherLocal,
		OrderFromB,
		OrderToGuest,
		OrderInCourtesyToClient,
		OrderDPPEntrust,
		OrderWithBooking,
	}
}

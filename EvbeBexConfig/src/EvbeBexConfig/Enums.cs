/*
 * Declares enumerations for sounds, PutOnAutoStopTypes, message groups, screen orientation, colour
 * scheme and navigator; each lists its distinct values first, then alias names that reuse one of
 * those values.
 */
namespace EvbeBexConfig
{
	/// <summary>
	/// Мелодии
	/// </summary>
	public enum Songs
	{
		/// <summary>
		/// Values follow declaration order from 0, so reordering changes any stored or transmitted
		/// value.
		/// </summary>
		OrderBroadcastedToDriver,
		StatusChanged,
		AssignmentOrder,
		ConfirmDialog,
		AppointDialog,
		StopPlaceFirst,
		StopPlaceChanged,
		OrderStatusChanged,
		ChatSOSMessage,
		ChatIncomingMessage,
		OrderStatusRefused,
		OrderPaymentDone,
		InvalidOperation,
		SpeedLimitViolation,
		NoGPS,
		PopUpDialog,
		Alarm,
		BarabumBoom,
		BoomTz,
		Demonstration,
		Dontbethatway,
		Offer,
		OrderUpdAlarm,
		Rush,
		Serenity,
		SiWi,
		Skyline,
		Spring,
		Taxi,
		Tick,
		Vanished,
		Walking,
		Exiting,
		SendPosition,
		Ontime,
		OutstreetZone,
		AccidentWarning,
		ClientInOrder,
		ErrorOnCommunication,
		RegistrationSuccessful,
		/// <summary>
		/// None is 40, not 0, so default(Songs) is OrderBroadcastedToDriver rather than None.
		/// </summary>
		None,
		System,
		availableNavigationIsOff,
		TaximeterNotAvailable,
		Speaker,
		Message,
		Notification,
		AccessApiBlocked,
		receivedMessageIsDelivered,
		error,
		Offered_the_order,
		/// <summary>
		/// From here each name is an alias adding no new number; ToString on a shared value may
		/// return any of its names.
		/// </summary>
		NewOrder = OrderBroadcastedToDriver,
		OrderAssigned = AssignmentOrder,
		Appointment = AppointDialog,
		PutOnStop = StopPlaceFirst,
		PutOnAnyStop = StopPlaceChanged,
		DriverSOSAlert = ChatSOSMessage,
		D_CHAT_SOS_EXT = ChatSOSMessage,
		DriverChatAlert = ChatIncomingMessage,
		OrderDeleted = OrderStatusRefused,
		Signal2 = InvalidOperation,
		UserActionRequired = SpeedLimitViolation,
		WarningCritical = NoGPS,
		ExclamationCommon = NoGPS,
		Vibrator = PopUpDialog
	}

	public enum PutOnAutoStopTypes
	{
		Ask,
		Auto,
		Manual,
		/// <summary>
		/// AutoInRoute and Never both equal Manual, so a stored 2 cannot tell them apart.
		/// </summary>
		AlwaysAsk = Ask,
		AutoInRoute = Manual,
		AutoStay = Auto,
		Never = Manual
	}

	public enum MessageGroups
	{
		FromDriver,
		Information,
		Important,
		OutputMessage = FromDriver,
		TrivialMessage = Information,
		/// <summary>
		/// Comfort and OutputMessage both alias FromDriver, which is 0 and so the default value.
		/// </summary>
		Comfort = FromDriver,
		ErrorStatus = Important,
		RegularStatus = Information,
		ImportantMessage = Important
	}

	public enum ScreenOrientations
	{
		Auto,
		Portrait,
		Landscape,
		Sensor = Auto
	}

	public enum ColorSchemes
	{
		Night,
		Day,
		Dark = Night,
		Light = Day
	}

	/// <summary>
	/// Declaration order sets the numeric values; append new navigators at the end.
	/// </summary>
	public enum NavigatorType
	{
		Yandex,
		Google,
		CityGuide,
		TourMap,
		MapsMe,
		HereWeGo,
		AzNav,
		Waze,
		GeoNET,
		Apple,
		Citymapper,
		N3,
		Osmand,
		/// <summary>
		/// Yandex2 is its own value, 13, not an alias of Yandex.
		/// </summary>
		Yandex2,
		GeoNet = GeoNET,
		GoogleMaps = Google
	}
}

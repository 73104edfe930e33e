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
		PopUpDialog
	}

	public enum PutOnAutoStopTypes
	{
		Ask,
		Auto,
		Manual
	}

	public enum MessageGroups
	{
		FromDriver,
		Information,
		Important
	}

	public enum ScreenOrientations
	{
		Auto,
		Portrait,
		Landscape
	}

	public enum ColorSchemes
	{
		Night,
		Day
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
		GeoNET
	}
}

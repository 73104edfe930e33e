namespace WelviRex.App.Enums
{
	/// <summary>
	/// Подстатусы заказов
	/// </summary>
	public enum OrderSubStt
	{
		/// <summary>
		/// Values are implicit and follow declaration order; append new members only. The members
		/// up to CompleteUnsuccessfullyCarSearchCancellation are the ones OrdersHelper.Stt maps;
		/// it throws for the others.
		/// </summary>
		CreatedCreated,
		CreatedCalculating,
		CreatedClientConfirmation,
		CarSearchEstimate,
		CarSearchAuto,
		CarSearchClientSelect,
		CarSearchClientWaitingAnswer,
		CarSearchByDispatcher,
		CarSearchBroadcast,
		CarOnRoadDriverConfirmed,
		CarOnRoadDriverStarts,
		CarOnRoadDriverIsLate,
		CarWaitingDriverArrived,
		CarWaitingClientNotified,
		CarWaitingIdleCharges,
		InProgressWithClient,
		InProgressStartTaximeter,
		CompleteWaitPay,
		CancelledCarNotFound,
		CancelledClientNotOut,
		CancelledDriverRejection,
		CancelledClientRejection,
		CompleteSuccessfullyPayed,
		CompleteSuccessfullyFilingFeesCar,
		CompleteUnsuccessfullyCarNotFound,
		CompleteUnsuccessfullyClientRejection,
		CompleteUnsuccessfullyInvalidCalculation,
		CompleteUnsuccessfullyOperatorGuilty,
		CompleteUnsuccessfullyDriverGuilty,
		CompleteUnsuccessfullyInvalidRoute,
		CompleteUnsuccessfullyClientNotSelect,
		CompleteUnsuccessfullyCarSearchCancellation,
		None,
		YandexCreated,
		TaxiServiceCreated,
		YandexCarSearchBegin,
		YandexCarSearchContinue,
		YandexCarSearchNextOffer,
		YandexCarSearchBackToStart,
		YandexCarNotFound,
		DriverCanContinueProcessOrderAfterStarts,
		Preinformed,
		Late,
		WaitingFreePeriod,
		CompletedCacheless,
		NoClients,
		PaymentFailed,
		Expired,
		IAmLate,
		FailedByDispatcher,
		DriverDontSeeClient,
		ClientLate,
		Cancelled,
		CalcProgressStarted,
		CalcProgressResumed,
		DriverNotReady,
		Free,
		KcExecuteCarEntered,
		KcExecuteOnPlace,

		// Other spellings of the same sub-states, as callers name them; the driver's way to the
		// client starts at DriverArriving, and the thresholds on it compare within CarOnRoad
		DriverArriving = CarOnRoadDriverConfirmed,
		BeforeStartWaiting = CarOnRoadDriverConfirmed,
		DriverStartSearchNearOrders = CarOnRoadDriverStarts,
		DriverWaiting = CarWaitingDriverArrived,
		DriverCarWaiting = CarWaitingDriverArrived,
		ExecWithClient = InProgressWithClient,
		DrvWithClient = InProgressWithClient,
		ClientGotInTaximeterStarted = InProgressStartTaximeter,
		NoDrivers = CancelledCarNotFound,
		CompletedPayed = CompleteSuccessfullyPayed,
		DriverNotFound = CompleteUnsuccessfullyCarNotFound,
		BadRoute = CompleteUnsuccessfullyInvalidRoute,
	}
}

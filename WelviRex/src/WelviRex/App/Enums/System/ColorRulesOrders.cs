namespace WelviRex.App.Enums.System
{
	/// <summary>
	/// Коды активных правил отображения цветовых кодов для таблиц заказов
	/// </summary>
	public enum ColorRulesOrders
	{
		/// <summary>
		/// Codes count up implicitly from NewOrder = 0 to OrderXchgProcessing = 30, so inserting a
		/// member above the jump renumbers everything after it.
		/// </summary>
		NewOrder,
		CarSearch,
		CarOnRoad,
		CarWaiting,
		CarWaitingClientNotified,
		InProgress,
		Complete,
		Cancelled,
		PreOrder,
		SMSSent,
		SMSDelivered,
		SMSNotDelivered,
		CarOnRoadDriverIsLate,
		CarWaitingIdleCharges,
		PreOrder1Hour,
		PreOrder3Hour,
		CompleteSuccessfully,
		CompleteUnSuccessfully,
		CarSearchAuto,
		CarSearchClientSelect,
		CarSearchClientWaitingAnswer,
		CarSearchByDispatcher,
		CarSearchBroadcast,
		AwaitingDriverConfirmation,
		CarPresentOnStop,
		PayBankCard,
		PayTypeNonCash,
		SMSDrvSent,
		SMSDrvDelivered,
		SMSDrvNotDelivered,
		OrderXchgProcessing,
		/// <summary>
		/// Explicit 32 leaves 31 unused; later codes count on from here, so
		/// CreatedClientConfirmation is 66.
		/// </summary>
		OrderXchgTakenByAnother = 32,
		OrderXchgFromAnotherCash,
		OrderXchgFromAnotherNonCash,
		OrderNeedCallClient,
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
		OrderNeedCallClientMine,
		OrderNeedCallClientNonMine,
		OrderLineNumber,
		OrderLocked,
		OrderUseTaximeter,
		OrderSrcPhone,
		OrderSrcDriver,
		OrderSrcSoftNative,
		OrderSrcSoftWeb,
		OrderCarClassMismatchDriver,
		OrderCarSearchPeriodManually,
		OrderNeedCallDriver,
		OrderNeedCallDriverMine,
		OrderNeedCallDriverNonMine,
		OrderNonCashCardDefined,
		OrderFromCorporateCabinet,
		OrderDriverIsLateByTime,
		OrderDriverNearStart,
		OrderDriverNearFinish,
		CreatedClientConfirmation
	}
}

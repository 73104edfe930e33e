namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды заказов
	/// </summary>
	public enum OrderStt
	{
		/// <summary>
		/// Values are implicit and follow declaration order; states are compared with &lt; and &gt;,
		/// so append new members only. The first nine are the states OrdersHelper knows. Free and
		/// preliminary orders lie below DriverReady; an order the driver has runs DriverReady &lt;
		/// ClientMeet &lt; InProgress &lt; ClientDeparture &lt; Archive, below the closing states, so
		/// a closed order is no candidate for the current order while another is running.
		/// </summary>
		Created,
		CarSearch,
		CarOnRoad,
		CarWaiting,
		InProgress,
		Complete,
		Cancelled,
		CompleteSuccessfully,
		CompleteUnsuccessfully,
		FailedByAdmin,

		// Other spellings of the same states, as callers name them
		Preliminary = Created,
		Confirmed = CarSearch,
		Opened = CarSearch,
		Free = CarSearch,
		SearchIsInProgress = CarSearch,
		DriverReady = CarOnRoad,
		New = CarOnRoad,
		OnLine = CarOnRoad,
		DriverToClient = CarOnRoad,
		KcAccepted = CarOnRoad,
		WasAssigned = CarOnRoad,
		Done = CarOnRoad,
		ClientMeet = CarWaiting,
		DriverWaiting = CarWaiting,
		KcStarted = CarWaiting,
		ClientPickUpping = CarWaiting,
		Started = InProgress,
		ClientGotIn = InProgress,
		KcExecute = InProgress,
		Executing = InProgress,
		Executable = InProgress,
		OrderExecuting = InProgress,
		ClientGotOut = Complete,
		OrderFinished = Complete,
		ClientDeparture = Complete,
		Blocked = Complete,
		FailedByClient = Cancelled,
		OrderCanceled = Cancelled,
		Archive = Cancelled,
		CompletedPayed = CompleteSuccessfully,
		Successfully = CompleteSuccessfully,
		FinishedSuccessfully = CompleteSuccessfully,
		CompletedCacheless = CompleteUnsuccessfully,
		Unsuccessfully = CompleteUnsuccessfully,
		FinishedUnsuccessfully = CompleteUnsuccessfully,
	}
}

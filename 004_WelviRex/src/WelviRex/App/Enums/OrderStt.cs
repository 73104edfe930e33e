namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды заказов
	/// </summary>
	public enum OrderStt
	{
		/// <summary>
		/// Values are implicit and follow declaration order; states are compared with &lt; and &gt;,
		/// so append new members only. The first nine are the states OrdersHelper knows.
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
		Preliminary,

		// Other spellings of the same states, as callers name them
		Confirmed = CarSearch,
		New = CarSearch,
		Opened = CarSearch,
		Free = CarSearch,
		SearchIsInProgress = CarSearch,
		DriverReady = CarSearch,
		OnLine = CarOnRoad,
		ClientDeparture = CarOnRoad,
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
		Archive = Complete,
		Blocked = Complete,
		FailedByClient = Cancelled,
		OrderCanceled = Cancelled,
		CompletedPayed = CompleteSuccessfully,
		Successfully = CompleteSuccessfully,
		FinishedSuccessfully = CompleteSuccessfully,
		CompletedCacheless = CompleteUnsuccessfully,
		Unsuccessfully = CompleteUnsuccessfully,
		FinishedUnsuccessfully = CompleteUnsuccessfully,
	}
}

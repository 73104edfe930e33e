namespace WelviRex.App.Enums
{
	/// <summary>
	/// Источник вызова расчёта по водителю
	/// </summary>
	public enum DriverCalculationSource
	{
		/// <summary>
		/// закрытие заказа
		/// </summary>
		ClosingOrder,

		/// <summary>
		/// закрытие смены водителя
		/// </summary>
		ClosingShift,

		/// <summary>
		/// пополнение баланса
		/// </summary>
		ManualReplenishment,

		/// <summary>
		/// пополнение через платёжные терминалы
		/// </summary>
		ReplenishmentByTerminal,

		/// <summary>
		/// штраф
		/// </summary>
		Penalty,

		/// <summary>
		/// ежедневное начисление
		/// </summary>
		DailyCalculation,

		/// <summary>
		/// расчёт через платёжную систему
		/// </summary>
		PaymentSystem,

		/// <summary>
		/// перерасчёт при успешном закрытии/восстановлении заказа
		/// </summary>
		RecalcClosingOrder,

		/// <summary>
		/// перерасчёт при успешном закрытии/восстановлении смены
		/// </summary>
		RecalcClosingShift,

		/// <summary>
		/// перерасчёт при успешном расчёте ежедневного начисления
		/// </summary>
		RecalcDailyCalculation,

		/// <summary>
		/// начисление или списание при установке баланса
		/// </summary>
		BalanceCorrection,

		/// <summary>
		/// начисления по агентскому вознаграждению по параллельным заказам
		/// </summary>
		AgentFeeAccrual,
		AdminOrder,
		Encashment,
		Penaltyforrefuse,
		SMSCharge,
		StatusBonus,
		Systemerror,
		TollRoad,
		Transfer,
		Withdrawal,
		DriverShiftNotConfirmed,
		OrderNotConfirmed,
		Administration = BalanceCorrection,
		DriverOrder = ClosingOrder,
		DriverShift = ClosingShift,
		Order = ClosingOrder
	}
}

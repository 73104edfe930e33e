namespace WelviRex.App.Enums
{
	/// <summary>
	/// Тип рассчётной операции
	/// </summary>
	public enum DriverStatisticIndices
	{
		/// <summary>
		/// Расходы по закрытым заказам
		/// </summary>
		ClosingOrderSpending,

		/// <summary>
		/// Поступления по закрытым заказам
		/// </summary>
		ClosingOrderAcquisition,

		/// <summary>
		/// Внутренние расчёты водителя
		/// </summary>
		DailyCalcSpending,

		/// <summary>
		/// Расходы по закрытым сменам
		/// </summary>
		ClosingShiftSpending,

		/// <summary>
		/// Денежные штрафы за любую причину
		/// </summary>
		Penalty,

		/// <summary>
		/// Ручное пополнение баланса
		/// </summary>
		Manual,

		/// <summary>
		/// Пополнение баланса через терминалы
		/// </summary>
		Terminal,

		/// <summary>
		/// Расходы по операциям через платёжную систему списания
		/// </summary>
		PaymentSystemSpending,

		/// <summary>
		/// Поступления по операциям через платёжную систему пополнения
		/// </summary>
		PaymentSystemAcquisition,

		/// <summary>
		/// Начисления от агента (принимающий партнёр) по заказам другого партнёра (исполняющий парнтёр)
		/// </summary>
		AgentFeeAccrual,

		/// <summary>
		/// ВИРТУАЛЬНЫЙ ПОКАЗАТЕЛЬ: Размер задолженности водителя на начало
		/// </summary>
		OpeningDebt = 100,

		/// <summary>
		/// ВИРТУАЛЬНЫЙ ПОКАЗАТЕЛЬ: Размер задолженности водителя на конец
		/// </summary>
		ClosingDebt,

		/// <summary>
		/// ВИРТУАЛЬНЫЙ ПОКАЗАТЕЛЬ: Общие затраты
		/// </summary>
		TotalSpending,

		/// <summary>
		/// ВИРТУАЛЬНЫЙ ПОКАЗАТЕЛЬ: Общие поступления
		/// </summary>
		TotalAcquisition
	}
}

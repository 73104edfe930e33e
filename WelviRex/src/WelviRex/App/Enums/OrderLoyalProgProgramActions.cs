namespace WelviRex.App.Enums
{
	/// <summary>
	/// Действия программы лояльности по заказу
	/// </summary>
	public enum OrderLoyalProgProgramActions
	{
		/// <summary>
		/// Расчёт заказа
		/// </summary>
		OrderCalculation,

		/// <summary>
		/// Расчёт при остановке таксометра
		/// </summary>
		StopTaximeterCalculation
	}
}

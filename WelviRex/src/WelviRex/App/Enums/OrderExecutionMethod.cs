namespace WelviRex.App.Enums
{
	/// <summary>
	/// Метод выполнения заказа
	/// </summary>
	public enum OrderExecutionMethod
	{
		/// <summary>
		/// Любой
		/// </summary>
		Any,

		/// <summary>
		/// Тариф
		/// </summary>
		Tariff,

		/// <summary>
		/// Таксометр
		/// </summary>
		Taximeter
	}
}

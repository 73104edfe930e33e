namespace WelviRex.App.Enums
{
	/// <summary>
	/// Ошибка в некомпонуемых параметрах
	/// </summary>
	public enum OrderDataErrors
	{
		/// <summary>
		/// Несоответствие вида оплаты по заказу заказанному классу машин
		/// </summary>
		PaymentTypeNotMatchesCarClass
	}
}

namespace WelviRex.App.Enums
{
	/// <summary>
	/// Способ доставки сообщения
	/// </summary>
	public enum MessageDeliveryType
	{
		/// <summary>
		/// SMS-сообщение
		/// </summary>
		SMS,

		/// <summary>
		/// Электронная почта
		/// </summary>
		EMail,

		/// <summary>
		/// По телефону
		/// </summary>
		ByPhone
	}
}

namespace WelviRex.App.Enums
{
	/// <summary>
	/// Тип учетной записи в платёжной системе
	/// </summary>
	public enum PaymentAccountTypes
	{
        /// <summary>
        /// Банковская карта
        /// </summary>
        BankCard,

        /// <summary>
        /// Телефон
        /// </summary>
        Phone
	}
}

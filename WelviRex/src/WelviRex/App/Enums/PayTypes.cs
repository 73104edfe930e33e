namespace WelviRex.App.Enums
{
	/// <summary>
	/// Вид оплаты
	/// </summary>
	public enum PayTypes
	{
		/// <summary>
		/// Наличные
		/// </summary>
		Currency,

		/// <summary>
		/// Безналичные с использованием пластиковой карты
		/// </summary>
		BankCard,

		/// <summary>
		/// Безналичные счётом
		/// </summary>
		NonCash,
		ServiceWallet,
		Cash = Currency,
		CASH_ON_ARRIVAL = Currency,
		Card = BankCard,
		Cashless = NonCash,
		NONCASH_ON_ARRIVAL = NonCash
	}
}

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
		NonCash
	}
}

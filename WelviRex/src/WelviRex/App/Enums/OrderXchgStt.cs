namespace WelviRex.App.Enums
{
	/// <summary>
	/// Состояние заказа на бирже
	/// </summary>
	public enum OrderXchgStt
	{
		/// <summary>
		/// нет
		/// </summary>
		None,

		/// <summary>
		/// обрабативается
		/// </summary>
		Processing,

		/// <summary>
		/// выполнение назначено
		/// </summary>
		ExecutorDefined
	}
}

namespace WelviRex.App.Enums
{
	/// <summary>
	/// Ошибки при выполнении попытки установки статуса заказа
	/// </summary>
	public enum SetOrderStatusErrors
	{
		/// <summary>
		/// DriverIsUndefined is 0, so a default-initialized value reads as this error.
		/// </summary>
		DriverIsUndefined,
		DriverIsAbsentOnShift
	}
}

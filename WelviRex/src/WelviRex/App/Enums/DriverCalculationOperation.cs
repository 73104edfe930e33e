namespace WelviRex.App.Enums
{
	/// <summary>
	/// Вид расчётной операции с водителем
	/// </summary>
	public enum DriverCalculationOperation
	{
		/// <summary>
		/// уменьшение объёма средств в распоряжении водителя
		/// </summary>
		Spending = 0,

		/// <summary>
		/// увеличение
		/// </summary>
		Acquisition = 1
	}
}

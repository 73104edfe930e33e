namespace WelviRex.App.Enums
{
	/// <summary>
	/// Выборка предназначена для области видимости региона
	/// </summary>
	public enum DataSelectionModeDrivers
	{
		/// <summary>
		/// Values are implicit: All is 0, Registering is 3.
		/// </summary>
		All,

		Active,

        Inactive,

        /// <summary>
		/// Экран заявок на регистрацию - для ЦОБ
		/// </summary>
		Registering
	}
}

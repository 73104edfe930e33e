namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды записей о партнёрах
	/// </summary>
	public enum PartnerStt
	{
		/// <summary>
		/// Активная
		/// </summary>
		Active = 0,

		/// <summary>
		/// Неактивная
		/// </summary>
		Inactive = 1
	}
}

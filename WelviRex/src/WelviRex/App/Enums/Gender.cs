namespace WelviRex.App.Enums
{
	/// <summary>
	/// Пол
	/// </summary>
	public enum Gender
	{
		/// <summary>
		/// Не указан
		/// </summary>
		Unspecified = 0,

		/// <summary>
		/// Мужской
		/// </summary>
		Male = 1,

		/// <summary>
		/// Женский
		/// </summary>
		Female = 2,
		unknown = Unspecified,
		NotDef = Unspecified
	}
}

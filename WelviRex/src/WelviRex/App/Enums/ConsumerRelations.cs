namespace WelviRex.App.Enums
{
	/// <summary>
	/// Степень родства
	/// </summary>
	public enum ConsumerRelations
	{
		/// <summary>
		/// Друг
		/// </summary>
		Friend,

		/// <summary>
		/// Родственник
		/// </summary>
		Relative
	}
}

namespace WelviRex.App.Enums
{
	/// <summary>
	/// Values are implicit, starting at Private = 0, so member order fixes them.
	/// </summary>
	public enum CarOwnTypes
	{
		/// <summary>
		/// Частный автомобиль
		/// </summary>
		Private,

		/// <summary>
		/// Автомобиль компании
		/// </summary>
		Company,

		/// <summary>
		/// Автомобиль в аренде
		/// </summary>
		Rent
	}
}

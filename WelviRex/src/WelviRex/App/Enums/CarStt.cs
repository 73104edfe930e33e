namespace WelviRex.App.Enums
{
	/// <summary>
	/// Статусные коды записей об автомобилях
	/// </summary>
	public enum CarStt
	{
		/// <summary>
		/// Values are implicit, 0 to 5; inserting a member renumbers those after it.
		/// </summary>
		Active,
		Inactive,
		Repair,
		LongTimeRepair,
		ShortTimeRepair,
		NoDriver,
		Unknown = Active
	}
}

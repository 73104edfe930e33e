namespace WelviRex.App.Enums
{
	/// <summary>
	/// Классы автомобилей
	/// </summary>
	public enum CarClasses
	{
		/// <summary>
		/// Travels by name (DataContract), so none is an alias. Undefined is the default, passed
		/// when no class is known; the others also read as "no class".
		/// </summary>
		Undefined,
		NotDefined,
		Unknown,
		OTHER,
		B_CARS_WITHOUT_CLASS,
		Desktop,
	}
}

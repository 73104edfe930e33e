namespace WelviRex
{
	/// <summary>
	/// The underlying ints follow declaration order, so RU = 0 and default(SysLangs) is RU.
	/// Reordering the members changes those numbers. An unknown language is read as RU, as FromISO639_2 and ToCulture read it.
	/// </summary>
	public enum		SysLangs			{ RU, UK, EN, LT, AZ, UnknownLanguage = RU }
	public enum		Countries			{ UA, KZ, UZ, AZ, LT, MT }
	public enum		ProgrammingLanguage { VBNet, CSharp }

	public enum		FieldDataTypes		{ Undefined, Numeric, Decimal }
	public enum		DataSelectionMode	{ All, Active, Inactive, ForSelection }
}

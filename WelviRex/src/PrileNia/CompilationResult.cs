namespace PrileNia
{
	/// <summary>
	/// Статус компиляции скрипта
	/// </summary>
	public enum CompilationResult
	{
		/// <summary>
		/// Success is 0, so a default value reads as success.
		/// </summary>
		Success,
		Errors,
		Empty
	}
}

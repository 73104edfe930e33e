namespace WelviRex.App.Enums
{
	/// <summary>
	/// Состояния работы таксометра
	/// </summary>
	public enum TaximeterStt
	{
		/// <summary>
		/// идёт счёт
		/// </summary>
		Run,

		/// <summary>
		/// приостановлен
		/// </summary>
		Paused,

		/// <summary>
		/// остановлен
		/// </summary>
		Stopped,
		Finished = Stopped
	}
}

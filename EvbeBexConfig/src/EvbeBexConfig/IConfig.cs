/*
 * Screen metrics and date format the host supplies through Config.Setup.
 */
namespace EvbeBexConfig
{
	public interface IConfig
	{
		int StatusBarHeightPX { get; }

		int TotalWidthPX {get;}

		int TotalHeightPX {get;}

		float Density { get; }

		string DateFormat { get; }
	}
}

/*
 * Converts three-letter language codes into SysLangs values and SysLangs values into .NET culture
 * names, falling back to Russian for anything unknown.
 */
using System;

namespace WelviRex
{
	public static class LanguageHelpers
	{
		public static SysLangs FromISO639_2(this string code)
		{
			// Null, empty or whitespace-only codes throw ArgumentNullException instead of taking
			// the RU fallback.
			if (string.IsNullOrWhiteSpace(code))
			{
				throw new ArgumentNullException("code");
			}

			// Upper-casing makes the match ignore case, so "eng" and "Eng" both give EN, while an
			// unlisted code such as "deu" gives RU.
			switch (code.ToUpper())
			{
				case "RUS":
					return SysLangs.RU;
				case "UKR":
					return SysLangs.UK;
				case "ENG":
					return SysLangs.EN;
				case "LIT":
					return SysLangs.LT;
				case "AZE":
					return SysLangs.AZ;
				default:
					return SysLangs.RU;
			}
		}

		public static string ToCulture(this SysLangs lang)
		{
			switch (lang)
			{
				case SysLangs.RU:
					return "ru-RU";
				case SysLangs.UK:
					return "uk-UA";
				case SysLangs.EN:
					return "en-US";
				case SysLangs.LT:
					return "lt-LT";
				case SysLangs.AZ:
					return "az-AZ";
				// Any value outside the five members maps to Russian, the same fallback
				// FromISO639_2 uses.
				default:
					return "ru-RU";
			}
		}
	}
}

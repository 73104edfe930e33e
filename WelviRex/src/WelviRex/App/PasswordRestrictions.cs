using System;
using System.Text.RegularExpressions;
using WelviRex.App.Enums;
using MelneRia;

namespace WelviRex.App
{
  public static class PasswordRestrictions
  {
    /// <summary>
    /// Both limits are inclusive: lengths 6 and 32 pass, while 5 and 33 fail.
    /// </summary>
    private const int MinLength = 6;
    private const int MaxLength = 32;

    /// <summary>
    /// Проверка на соблюдение требований к паролю
    /// </summary>
    /// <param name="password">Пароль</param>
    /// <param name="checkStrictRequirements">Проверить на соблюдение строгих правил создания паролей. Проверяется только на клиенте, при проверке на сервере и в запросе на смену пароля с существующего не предъявляется таких жестких требований, чтобы избежать случаев невозможности вернуться к предыдущему паролю в случае каких-либо проблем с текущим</param>
    /// <param name="testingMode">Режим тестирования: не контролируется минимальная длина пароля</param>
    public static PasswordCheckResult Check(string login, string password, bool checkStrictRequirements, bool testingMode = false)
    {
      // Runs first so that the later checks never see a null password.
      if (String.IsNullOrWhiteSpace(password))
        return PasswordCheckResult.Empty;

      if (emptySpaceChecker.IsMatch(password))
        return PasswordCheckResult.WhitespaceNotAllowed;

      // testingMode lifts only the minimum; the 32-character maximum still applies.
      if (!testingMode && password.Length < MinLength)
        return PasswordCheckResult.TooShort;

      if (password.Length > MaxLength)
        return PasswordCheckResult.TooLong;

      // The login comparison trims both sides and ignores case, so login "driver1 " rejects
      // password "DRIVER1".
      if (checkStrictRequirements)
      {
        // Не может совпадать со значением поля Login
        if (String.Equals(login?.Trim() ?? "", password?.Trim() ?? "", StringComparison.OrdinalIgnoreCase))
          return PasswordCheckResult.MatchesLogin;

        if (PasswordStrength.GetPasswordStrengthRate(password) < PasswordStrength.PasswordStrengthRate.Medium)
          return PasswordCheckResult.Weakness;
      }

      return PasswordCheckResult.Success;
    }

    /// <summary>
    /// Matches any whitespace character anywhere, so "abc def1" is rejected.
    /// </summary>
    private static readonly Regex emptySpaceChecker = new Regex(@"\s", RegexOptions.Singleline);
  }
}

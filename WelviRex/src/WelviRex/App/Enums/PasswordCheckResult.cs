namespace WelviRex.App.Enums
{
    /// <summary>
    /// Результаты проверки пароля
    /// </summary>
    public enum PasswordCheckResult
    {
        /// <summary>
        /// Проверка пройдена успешно
        /// </summary>
        Success = 0,

        /// <summary>
        /// Пароль не задан
        /// </summary>
        Empty,

        /// <summary>
        /// Слишком короткий
        /// </summary>
        TooShort,

        /// <summary>
        /// Слишком длинный
        /// </summary>
        TooLong,

        /// <summary>
        /// Разделители пробелы не допускаются
        /// </summary>
        WhitespaceNotAllowed,

        /// <summary>
        /// Совпадает с кодом пользователя
        /// </summary>
        MatchesLogin,

        /// <summary>
        /// Слишком слабый
        /// </summary>
        Weakness,
        isNoDifLetters,
        isNoDifNumbers,
        isNoSpecChars,
        PasswordContainsCommonPatterns,
        SpecialCharsNotAllowed,
        Edited,
        Expired,
        Expiring,
        Initial,
        None,
        Unchanged,
        ok = Success,
        isLess = TooShort,
        isEqualsLogin = MatchesLogin,
        isSimple123_ = Weakness,
        PasswordTooShort = TooShort,
        PasswordTooLong = TooLong,
        PasswordContainsLogin = MatchesLogin,
        PasswordTooSimple = Weakness
    }
}

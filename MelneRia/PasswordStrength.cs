using System.Linq;

namespace MelneRia
{
    public static class PasswordStrength
    {
        /// <summary>
        /// Ordered from weakest to strongest, so rates compare with &lt; and &gt;.
        /// </summary>
        public enum PasswordStrengthRate
        {
            Blank,
            VeryWeak,
            Weak,
            Medium,
            Strong,
            VeryStrong,
        }

        /// <summary>
        /// One point each for: length 8 or more, length 12 or more, lower-case letters,
        /// upper-case letters, digits, other characters; a password of one repeated character
        /// scores at most 1. 0–1 points is VeryWeak, 2 Weak, 3 Medium, 4 Strong, 5–6 VeryStrong.
        /// </summary>
        public static PasswordStrengthRate GetPasswordStrengthRate(string password)
        {
            if (string.IsNullOrEmpty(password))
                return PasswordStrengthRate.Blank;
            int score = 0;
            if (password.Length >= 8) score++;
            if (password.Length >= 12) score++;
            if (password.Any(char.IsLower)) score++;
            if (password.Any(char.IsUpper)) score++;
            if (password.Any(char.IsDigit)) score++;
            if (password.Any(c => !char.IsLetterOrDigit(c))) score++;
            if (password.Distinct().Count() == 1 && score > 1) score = 1;
            if (score <= 1) return PasswordStrengthRate.VeryWeak;
            if (score == 2) return PasswordStrengthRate.Weak;
            if (score == 3) return PasswordStrengthRate.Medium;
            if (score == 4) return PasswordStrengthRate.Strong;
            return PasswordStrengthRate.VeryStrong;
        }
    }
}

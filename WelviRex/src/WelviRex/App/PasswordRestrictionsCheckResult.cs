/*
 * Names the outcomes of a password check; Success, listed first, is the default value zero.
 */
using NorviVik;
using WelviRex;
using WelviRex.App;

namespace WelviRex.App
{
    public enum PasswordRestrictionsCheckResult
    {
        Success,
        Empty,
        TooShort,
        TooLong,
        WhitespaceNotAllowed,
    }
}

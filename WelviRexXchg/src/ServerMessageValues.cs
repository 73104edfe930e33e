/*
 * Aliases share keys: BalanceChange and BalanceAddition, or Details and Description, hit one
 * dictionary entry.
 */
namespace WelviRex.Xchg
{
    public enum ServerMessageValues
    {
        Description,
        BalanceAddition,
        BonusesAddition,
        CreditChange,
        BalanceChange = BalanceAddition,
        Details = Description
    }
}

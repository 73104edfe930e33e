namespace WelviRex.Xchg
{
    /// <summary>
    /// Keys for a server notice's Values.
    /// </summary>
    public enum ServerMessageValues
    {
        Description,
        BalanceAddition,
        BonusesAddition,
        BalanceChange,
        CreditChange,
        Details
    }
}

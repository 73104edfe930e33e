/*
 * Top-up outcomes are numbered 0 to 6, and Error is another name for ServerError, the default 0
 * value.
 */
namespace WelviRex.Xchg
{
    /// <summary>
    /// Outcome of a balance top-up.
    /// </summary>
    public enum DriverPaymentBalanceReplenishmentResult
    {
        ServerError,
        Success,
        InsufficientMeans,
        AccountCannotBeUsed,
        AccountTemporarilyUnavailable,
        PaymentSystemDisabled,
        PaymentSystemMisconfigured,
        Error = ServerError
    }
}

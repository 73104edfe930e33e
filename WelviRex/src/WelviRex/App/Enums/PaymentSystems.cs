namespace WelviRex.App.Enums
{
    /// <summary>
    /// Платёжные системы
    /// </summary>
    public enum PaymentSystems
    {
        /// <summary>
        /// WayForPay
        /// </summary>
        WayForPay,

        /// <summary>
        /// EposAz
        /// </summary>
        EposAz,

        /// <summary>
        /// AssetPaymentsGateway
        /// </summary>
        AssetPayments
    }
}

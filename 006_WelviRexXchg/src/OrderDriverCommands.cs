namespace WelviRex.Xchg
{
    /// <summary>
    /// Order commands from the driver: progress steps, taximeter control, rejections, closing, own
    /// orders, app lifecycle and calls.
    /// </summary>
    public enum OrderDriverCommands
    { 
        CarArrived,
        WithClient,
        StartTaximeter,
        StopTaximeter,
        PauseTaximeter,
        ContinueTaximeter,
        ResetTaximeter,
        IntermediateTaximeter,
        SwitchToTaximeter,
        DriverIsLate,
        ClientNotOut,
        ClientRejection,
        DriverRejection,
        DriverConfirmed,
        CalculateOrder,
        CloseOrder,
        RegisterOwnOrder,
        AppointToOrder,
        InformedAboutOrder,
        ApplicationExited,
        ApplicationClosed,
        GpsTurnedOff,
        ApplicationOpened,
        CallClient,
        CallDriver
    }
}

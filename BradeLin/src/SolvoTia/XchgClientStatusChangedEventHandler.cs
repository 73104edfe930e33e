namespace SolvoTia
{
    /// <summary>
    /// XchgClient status changed event handler
    /// </summary>
    public delegate void XchgClientStatusChangedEventHandler( object sender, XchgClientStatus status );
}

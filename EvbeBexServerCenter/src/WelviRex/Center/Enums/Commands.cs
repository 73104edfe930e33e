namespace WelviRex.Center.Enums
{
    /// <summary>
    /// перечень поддерживаемых команд на сервере разработчика
    /// </summary>
    public enum Commands
    {
        GetResource,
        GetResourceCompressed,
        GetPage,
        StoreClientLog,
        StoreClientFeedback,
        GetClientInfo,
        ClientUpdate
    }
}

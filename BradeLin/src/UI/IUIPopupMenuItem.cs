namespace BradeLin.UI
{
    /// <summary>
    ///   Interface implemented by items used in popup menu
    /// </summary>
    public interface IUIPopupMenuItem
    {
        /// <summary>
        /// Holds both an icon resource and a text resource alongside a plain Text string.
        /// </summary>
        int IconResource { get; }
        int TextResource { get; }
        string Text { get; }

        UIPopupMenuAction Action { get; }
        /// <summary>
        /// Returns true when the item can be chosen.
        /// </summary>
        UIPopupMenuItemIsAvailable Available { get; }
    }


    public delegate void UIPopupMenuAction();
    public delegate bool UIPopupMenuItemIsAvailable();
}

/*
 * Holds one popup-menu entry: icon and text resources, the action to run and an optional
 * availability check. Text is the only member that can change after construction.
 */
using BradeLin.UI;

namespace BradeLin.Desktop
{
    internal sealed class MenuItem : IUIPopupMenuItem
    {
        internal MenuItem(int iconResource, int textResource, UIPopupMenuAction action, UIPopupMenuItemIsAvailable available = null)
        {
            IconResource = iconResource;
            TextResource = textResource;
            Action = action;
            Available = available;
        }

        public int IconResource { get; }
        public int TextResource { get; }
        public string Text { get; set; }
        public UIPopupMenuAction Action { get; }
        public UIPopupMenuItemIsAvailable Available { get; }
    }
}

/*
 * Callback types for activity presence changes and for closed dialogs.
 */
namespace BradeLin
{
    public delegate void ActivityPresenceNotifier(bool activityPresent);

    public delegate void DialogCloseNotifier(UI.UIActivity context);
}

/*
 * Callback type raised with the UIActivity that was destroyed.
 */
using MelneRia;

namespace BradeLin.UI
{
    public delegate void ActivityDestroyedEventHandler(UIActivity activity);
}

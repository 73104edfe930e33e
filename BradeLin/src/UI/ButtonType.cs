/*
 * Button styles; ActiveTaxi, WaitingTime and Cancel reuse the two base values.
 */
namespace BradeLin.UI
{
    public enum ButtonType
    {
        Standard,
        RedBackground,
        ActiveTaxi = Standard,
        WaitingTime = RedBackground,
        Cancel = RedBackground
    }
}

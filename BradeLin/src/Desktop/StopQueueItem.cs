/*
 * Shows the queue of drivers at the driver's current stop as one line of text above a horizontal
 * delimiter, and hides itself when there is no queue to show.
 */
using Android.Content;
using Android.Views;
using System.Globalization;
using System.Text;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Класс элемента управления пользователя для отображения очереди водителей на остановке.
    /// </summary>
    sealed class StopQueueItem : UILinearLayout
    {
        UILabelField _queueList;
        public StopQueueItem(Context context)
            : base(context, -2, -1)
        {
            _queueList = new UILabelField(this.Context, -1, false, -1);

            this.AddView(_queueList);
            this.AddView(new UIHorizontalDelimiter(this.Context, 1));
            this.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
        }

        public void Update()
        {
            // Shown only when session data is loaded, the driver is on shift and on a stop, and
            // the queue holds more than one driver.
            if (
                (SessionData.I?.Loaded == true) &&
                (SessionData.I?.IsOnShift == true) && (SessionData.I?.Shift?.STOPID > 0) && (SessionData.I?.Shift?.StopQueue?.Length > 1)
               )
            {
                StringBuilder sb = new StringBuilder();
                foreach (var driver in SessionData.I.Shift.StopQueue)
                {
                    // Each driver appears by sign, or by id when there is no sign, and the current
                    // driver is put in brackets: signs 12 and 7 (own) and a signless id 305 give
                    // "12 (7) 305 ".
                    string drv = (driver.DRVSIGN.HasValue ? driver.DRVSIGN.ToString() : driver.DRVID.ToString(CultureInfo.InvariantCulture));
                    sb.Append((driver.DRVID == SessionData.I?.Profile?.RID) ? "(" + drv + ") " : drv + " ");
                }
                _queueList.PureText = sb.ToString();
                this.Visibility = ViewStates.Visible;
            }
            else
            {
                _queueList.PureText = null;
                this.Visibility = ViewStates.Gone;
            }
        }
    }
}

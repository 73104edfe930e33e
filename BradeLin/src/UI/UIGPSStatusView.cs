/*
 * An icon that mirrors the GPS status from the location service and is drawn half transparent
 * while location emulation is on. It subscribes to the status event on attach and unsubscribes on
 * detach. Each attach resets it to the default icon and asks the location service to check its
 * services.
 */
namespace BradeLin.UI
{
    public class UIGPSStatusView : UIImageView
    {
        private readonly Platform.GPSStatusChangeNotifier _gpsStatusChangeEvent;
        /// <summary>
        /// These cached values are volatile because the handler writes them on whatever thread
        /// raises the event, while attach resets them on the UI thread.
        /// </summary>
        private volatile bool _gpsEmulationEnabled;
        private volatile Platform.GPSStatus _gpsStatus;
        private bool _attached;

        public UIGPSStatusView(UIActivity context, Android.Views.ViewGroup.LayoutParams layoutParams = null) : base(context, imageResource: Resource.Drawable.target, layoutParams: layoutParams)
        {
            _gpsStatusChangeEvent = new Platform.GPSStatusChangeNotifier(delegate (Platform.GPSStatus status)
            {
                // If both the status and the emulation flag match the cached values, the
                // notification is ignored and no UI work is posted.
                if (status == _gpsStatus && Global.I?.Location?.EmulationEnabled == _gpsEmulationEnabled)
                {
                    return;
                }

                _gpsStatus = status;

                _gpsEmulationEnabled = Global.I?.Location?.EmulationEnabled ?? false;

                // On maps to target_on, Trying maps to target_trying, and any other status maps to
                // the default target icon.
                var resourceId = status == Platform.GPSStatus.On ? Resource.Drawable.target_on : (status == Platform.GPSStatus.Trying ? Resource.Drawable.target_trying : Resource.Drawable.target);

                // View properties may only change on the UI thread, so the icon and alpha update
                // is posted there.
                Global.RunOnUiThread(delegate
                {
                    SetImageResource(resourceId);
                    Alpha = Global.I?.Location?.EmulationEnabled ?? false ? 0.5f : 1f;
                });
            });
        }

        protected override void OnAttachedToWindow()
        {
            // Resetting the cached state and the image to the default together keeps them in
            // step, so the next notification redraws whenever it differs from the default.
            _gpsEmulationEnabled = false;
            _gpsStatus = Platform.GPSStatus.Off;
            SetImageResource(Resource.Drawable.target);
            Alpha = 1f;

            // This flag stops a repeated attach without a detach from subscribing the handler
            // twice.
            if (!_attached)
            {
                _attached = true;

                if (Global.I?.Location != null)
                {
                    Global.I.Location.GPSStatusChangeEvent += _gpsStatusChangeEvent;
                }
            }

            Global.I?.Location?.CheckLocationServices();

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (Global.I?.Location != null)
            {
                Global.I.Location.GPSStatusChangeEvent -= _gpsStatusChangeEvent;
            }

            _attached = false;
        }
    }
}

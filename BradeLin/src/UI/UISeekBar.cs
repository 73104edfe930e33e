/*
 * A SeekBar that takes an optional progress-changed handler in its constructor. The handler is
 * subscribed only while the bar is attached to a window, and a flag prevents subscribing it twice.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace BradeLin.UI
{
    public class UISeekBar : SeekBar
    {
        private readonly EventHandler<ProgressChangedEventArgs>  _progressChanged;
        /// <summary>
        /// True after the handler is subscribed. It is cleared on detach so a re-attach subscribes
        /// again.
        /// </summary>
        private          bool                                    _attached;


        public UISeekBar(Context context, EventHandler<ProgressChangedEventArgs> progressChanged = null) : base(context)
        {
            _progressChanged = progressChanged;
        }



        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;

                // With no handler passed, the flag is still set but nothing is subscribed.
                if (_progressChanged != null)
                {
                    ProgressChanged += _progressChanged;
                }
            }

            base.OnAttachedToWindow();
        }


        protected override void OnDetachedFromWindow()
        {
            // The same delegate instance stored in the field is removed, so the unsubscribe
            // matches the earlier subscribe.
            base.OnDetachedFromWindow();

            if (_progressChanged != null)
            {
                ProgressChanged -= _progressChanged;
            }

            _attached =  false;
        }
    }
}

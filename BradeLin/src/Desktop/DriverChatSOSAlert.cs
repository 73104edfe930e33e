/*
 * Shows a full-screen popup for an SOS chat message, with a header, the message text, a button
 * that opens navigation to the message's coordinates, and a close button. The static Show method
 * is the entry point. It creates a popup only when the static _instance field is empty, checking
 * it under a shared lock, and it builds the popup on the UI thread of the current activity. When
 * no suitable activity is running, Show retries from a thread-pool thread once a second for up to
 * 15 seconds. For a new message the popup plays a sound when it opens and stops the player when it
 * is dismissed, and taps on the background or card do not close it.
 */
using System;
using System.Threading;

using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeBexConfig;
using EvbeBexServerCenter;
using BradeLin.Platform;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterChats;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class DriverChatSOSAlert : UIPopupWindow
    {
        /// <summary>
        /// Guards _instance, which is read and written both on the UI thread and in Dismiss, so the
        /// check-then-set steps happen under this lock.
        /// </summary>
        private static readonly object _instanceLocker = new object();
        /// <summary>
        /// The popup currently on screen. Dismiss sets it back to null so that Show can create
        /// another one.
        /// </summary>
        private static DriverChatSOSAlert _instance;

        private readonly UIButton _closeButton;
        private readonly EventHandler _closeButtonClickEventHandler;
        private readonly UILinearLayout _contentView;
        private readonly EventHandler _contentViewEventHandler;
        private readonly UIButton _navigatorButton;
        private readonly EventHandler _navigatorButtonClickEventHandler;
        /// <summary>
        /// Chooses whether the alert plays and later stops the sound, and whether tapping the
        /// background or card closes it.
        /// </summary>
        private readonly bool _newMessage;
        private readonly UILinearLayout _screenView;
        private readonly EventHandler _screenViewEventHandler;

        /// <summary>
        /// Runtime wrapping constructor; every field stays at its default, so the null checks in
        /// Dismiss matter for such instances.
        /// </summary>
        public DriverChatSOSAlert(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private DriverChatSOSAlert(UIActivity context, RstChatsToShow message, bool newMessage)
            : base(context)
        {
            lock (_instanceLocker)
                _instance = this;

            _newMessage = newMessage;

            // -1 is the Android match-parent size, so the window and its mask drawable cover the
            // whole screen.
            Width = -1;
            Height = -1;

            SetBackgroundDrawable(UIStyle.WindowMask);

            _screenView = new UILinearLayout(context, -2, -1)
                              {
                                  LayoutParameters = new ViewGroup.LayoutParams(-1, -1)
                              };

            _screenView.SetGravity(GravityFlags.Center);

            // An already-seen SOS closes on any tap on the background, while a new one must be
            // closed with a button; its handler field then stays null.
            if (!newMessage)
            {
                _screenViewEventHandler = (s, a) => Dismiss();
                _screenView.Click += _screenViewEventHandler;
            }

            _contentView = new UILinearLayout(context, -2, -1)
                               {
                                   Background = new UIRoundedCorners(
                                       UIStyle.ChatMessageColor(MessageType.CHAT_SOS),
                                       UIRoundedCorners.Corners.all)
                               };

            _contentView.SetPadding(
                UIConstants.BaseLayoutHorizontalIndentPX,
                UIConstants.BaseLayoutHorizontalIndentPX,
                UIConstants.BaseLayoutHorizontalIndentPX,
                UIConstants.BaseLayoutHorizontalIndentPX);

            if (!newMessage)
            {
                _contentViewEventHandler = (s, a) => Dismiss();
                _contentView.Click += _contentViewEventHandler;
            }

            var head = new UITextView(context, Resource.String.sos_header, false)
                           {
                               LayoutParameters = new ViewGroup.LayoutParams(-1, -2),
                               Gravity = GravityFlags.Center
                           };

            var sosMessage = new UITextView(context, message.MSGTEXT, false);

            // A disabled button raises no Click, so the navigator handler runs only when
            // coordinates exist and are defined.
            _navigatorButton = new UIButton(context, Resource.String.sos_show, null)
            {
                Enabled = message.Coordinates !=null && message.Coordinates.Defined
            };

            _closeButton = new UIButton(context, Resource.String.button_close, null);

            // Each button takes half the working width minus one indent and sits at the opposite
            // edge; with a width of 1080 px and an indent of 24 px, each button is 516 px wide.
            RelativeLayout.LayoutParams navigatorLayoutParams =
                new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX/2-UIConstants.BaseLayoutHorizontalIndentPX, -2);
            navigatorLayoutParams.AddRule(LayoutRules.AlignParentLeft);

            RelativeLayout.LayoutParams dealerLayoutParams =
                new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX/2-UIConstants.BaseLayoutHorizontalIndentPX, -2);
            dealerLayoutParams.AddRule(LayoutRules.AlignParentRight);

            UIRelativeLayout sosButtons = new UIRelativeLayout(context, -1);
            sosButtons.SetPadding(
                sosButtons.PaddingLeft,
                UIConstants.GroupDelimiterSizePX,
                sosButtons.PaddingRight,
                sosButtons.PaddingBottom);


            sosButtons.AddView(_navigatorButton, navigatorLayoutParams);
            sosButtons.AddView(_closeButton, dealerLayoutParams);

            _contentView.AddView(head);
            _contentView.AddView(sosMessage);
            _contentView.AddView(sosButtons);

            _screenView.AddView(_contentView);

            // Routes from the device's position when a current location is available, otherwise
            // only shows the point; either way the alert closes afterwards.
            _navigatorButtonClickEventHandler = (s, a) =>
                                                    {
                                                        if (Global.I?.Location?.CurrentLocationAvailable == true)
                                                        {
                                                            ObjectPoint routePoint = new ObjectPoint()
                                                                                         {
                                                                                             Coordinates = message.Coordinates
                                                                                         };
                                                            BradeLin.Platform.Navigator.I?.ShowRoute(routePoint);
                                                        }
                                                        else
                                                        {
                                                            BradeLin.Platform.Navigator.I?.ShowPoint(message.Coordinates);
                                                        }

                                                        Dismiss();
                                                    };

            _navigatorButton.Click += _navigatorButtonClickEventHandler;

            _closeButtonClickEventHandler = (s, a) => Dismiss();
            _closeButton.Click += _closeButtonClickEventHandler;

            ContentView = _screenView;
            Focusable = true;
            OutsideTouchable = false;     

            // The sound starts only for a new message; Dismiss stops the player under the same
            // condition.
            if (newMessage)
                AudioPlayer.I?.Play(Songs.D_CHAT_SOS_EXT, true, false);
        }

        public override void Dismiss()
        {
            // A fast unlocked exit; the check is repeated under the lock so that concurrent or
            // repeated calls tear down only once.
            if (_instance == null)
                return;

            lock (_instanceLocker)
            {
                if (_instance == null)
                    return;

                // Cleared before base.Dismiss so that a re-entrant call returns early and Show can
                // open a fresh alert.
                _instance = null;

                // Removing a null handler, as for new messages, leaves the event unchanged.
                if (_screenView != null)
                    _screenView.Click -= _screenViewEventHandler;

                if (_contentView != null)
                    _contentView.Click -= _contentViewEventHandler;

                if (_navigatorButton != null)
                    _navigatorButton.Click -= _navigatorButtonClickEventHandler;

                if (_closeButton != null)
                    _closeButton.Click -= _closeButtonClickEventHandler;

                if (_newMessage)
                    BradeLin.Platform.AudioPlayer.I?.Stop();

                base.Dismiss();
            }
        }

        public static void Show(RstChatsToShow message, bool newMessage)
        {
            UIActivity activity = Global.I?.CurrentActivity;

            // The login screen never hosts the alert; like a stopped or missing activity, it sends
            // the request to the delayed retry below.
            if (activity != null && activity.IsRunning && !(activity is ActivityLogin))
            {
                activity.RunOnUiThread(() =>
                                       {
                                           // Double-checked so that two queued Show calls cannot
                                           // both create a popup.
                                           if (_instance == null)
                                           {
                                               lock (_instanceLocker)
                                               {
                                                   // Without a container nothing is shown and no retry
                                                   // is scheduled, so the message is dropped.
                                                   if (_instance == null && activity.Container != null)
                                                   {
                                                       _instance = new DriverChatSOSAlert(activity, message, newMessage);
                                                       _instance.ShowAtLocation(activity.Container);
                                                   }
                                               }
                                           }
                                       });
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        // Polls up to 15 times at one-second intervals; if no activity is running
                        // by then, the alert is dropped.
                        for (int i = 0; i < 15; i++)
                        {
                            Thread.Sleep(1000);

                            if (Global.I?.CurrentActivity?.IsRunning == true)
                            {
                                // Re-enters Show, which checks the activity again; if it is the
                                // login screen, a new 15-second wait starts.
                                Show(message, newMessage);
                                break;
                            }
                        }
                    });
            }
        }
    }
}

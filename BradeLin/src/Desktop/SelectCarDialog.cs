/*
 * Builds a popup that lists cars with a radio button per row and, on accept, sends a change-car
 * shift operation with the chosen car's RID. Show keeps only cars whose STT is CarStt.Unknown and
 * opens the popup only when more than one remains. The constructor builds a caption, a scrolling
 * list and a two-button row, and preselects the profile's default car or else the first row. Every
 * UICarItem passes clicks on its row and radio button to a shared handler, which leaves only the
 * clicked car checked. The list height is capped so that caption, list and buttons fit the work
 * height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ManageRegisters;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class SelectCarDialog : UIPopupWindow
    {
        #region Names

        /// <summary>
        /// Every row the constructor creates, in display order. The row click handler and the
        /// accept button both read it to set or find the checked car.
        /// </summary>
        private readonly List<UICarItem> _carItems = new List<UICarItem>();

        #endregion

        #region Construction and destruction

        /// <summary>
        /// This JNI-handle constructor is the one Xamarin.Android needs to wrap a Java peer. It
        /// adds no views.
        /// </summary>
        public SelectCarDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// This constructor is private, so within the class only Show calls it, and Show does so
        /// only after finding at least two eligible cars.
        /// </summary>
        private SelectCarDialog(UIActivity context, IEnumerable<Car> cars) : base(context)
        {
            Width  = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.WrapContent;

            SetBackgroundDrawable(UIStyle.WindowMask);

            int horInd = UIConstants.MenuVerticalIndentPX;

            var mainLayout = new UILinearLayout(context, -2, -1) {Background = new UIRoundedCorners(UIConstants.BorderSizePX)};
            mainLayout.SetPadding(horInd, horInd, horInd, horInd);

            var txtCaption = new UITextView(context, Resource.String.sSelectCar, false)
                             {
                                 LayoutParameters = new LinearLayout.LayoutParams(-1, -2),
                                 Gravity          = GravityFlags.Center,
                             };
            txtCaption.SetPadding(horInd, horInd, horInd, horInd);
            // Measure(0, 0) passes UNSPECIFIED specs, so MeasuredHeight holds the caption's
            // natural height, which the scroll-height calculation below subtracts.
            txtCaption.Measure(0, 0);

            var containerMain  = new UIScrollView(context, -1);
            var containerItems = new UILinearLayout(context, -2, -1);
            containerItems.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

            // This flag is shared through the closure by every row handler. It stops a second
            // click from re-entering while the loop rewrites Checked on all rows, and the double
            // test inside the lock makes the test-and-set atomic.
            bool process = false;

            bool selected = false;

            // ReSharper disable once IdentifierTypo
            foreach (Car car in cars)
            {
                // Each handler captures its own car's RID, so it compares rows against the car it
                // was built for.
                int carId = car.RID;
                // If SessionData.I or Profile is null, the comparison is with null and chk is
                // false.
                bool chk = car.RID == SessionData.I?.Profile?.DEFAULTCAR;
                var cItem = new UICarItem(car, context, chk, (s, a) =>
                                                               {
                                                                   if (process) return;
                                                                   lock (this)
                                                                   {
                                                                       if (process) return;
                                                                       process = true;
                                                                   }

                                                                   // Checks only the rows whose car RID equals the
                                                                   // clicked car's RID. A row whose Car is null
                                                                   // compares as 0.
                                                                   _carItems.ForEach(x =>
                                                                                     {
                                                                                         x.Checked =
                                                                                             (x.Car?.RID ?? 0) ==
                                                                                             carId;
                                                                                     });

                                                                   // The flag is cleared outside the lock once every
                                                                   // row has been updated.
                                                                   process = false;
                                                               });
                
                // A delimiter goes before each row, so there is one above the first car as well.
                containerItems.AddView(new UIHorizontalDelimiter(context));
                containerItems.AddView(cItem);
                _carItems.Add(cItem);
                // selected ends up true if any listed car matched the profile's default.
                selected |= chk;
            }

            // Example: if the default car was filtered out or is unset, the first row is checked,
            // so accept has a car whenever rows exist.
            if (!selected && _carItems.Any()) _carItems.First().Checked = true;

            containerMain.AddView(containerItems);
            containerMain.Measure(0, 0);

            var btnSet = new UIButton(context, Resource.String.sAccept,
                (s, a) =>
                {
                    // If no row is checked, or the checked row has no Car, RID 0 is sent.
                    int rid = _carItems.FirstOrDefault(x => x.Checked)?.Car?.RID ?? 0;
                    // The operation is sent with shift state Unknown. If SessionData.I is null
                    // nothing is sent, but the popup is still dismissed.
                    SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.change_car,
                        DriverShiftStt.Unknown,
                        rid);
                    Dismiss();
                }, false, false, ButtonType.Standard);
            var btnCan = new UIButton(context, Resource.String.sCancel, (s, a) => Dismiss(), false, false,
                ButtonType.Standard);

            // Each button is half the work width minus one indent, and one is pinned left, one
            // right. Example: with a 1080 px work width and a 20 px indent, each button is 520 px
            // wide.
            int splitWidth = UIActivity.WorkWidthPX / 2;
            var btnSetLay = new RelativeLayout.LayoutParams(
                splitWidth - UIConstants.MenuVerticalIndentPX,
                WindowManagerLayoutParams.WrapContent);
            btnSetLay.AddRule(LayoutRules.AlignParentLeft);
            var btnCanLay = new RelativeLayout.LayoutParams(
                splitWidth - UIConstants.MenuVerticalIndentPX,
                WindowManagerLayoutParams.WrapContent);
            btnCanLay.AddRule(LayoutRules.AlignParentRight);

            var containerBtn = new UIRelativeLayout(context, -1);
            
            // Adds GroupDelimiterSizePX of top padding to separate the buttons from the list,
            // keeping the other paddings.
            containerBtn.SetPadding(containerBtn.PaddingLeft, UIConstants.GroupDelimiterSizePX, containerBtn.PaddingRight, containerBtn.PaddingBottom);
            containerBtn.AddView(btnSet, btnSetLay);
            containerBtn.AddView(btnCan, btnCanLay);
            containerBtn.Measure(0, 0);

            // This is the height left for the list. Example: work height 1800, caption 100,
            // buttons 150, indent 20 gives 1800 − (100 + 150 + 80) = 1470. A list measured taller
            // gets a fixed height of 1470 and scrolls; a shorter one keeps its own layout.
            int scrollHeight = UIActivity.WorkHeightPX - (txtCaption.MeasuredHeight + containerBtn.MeasuredHeight +
                                                          UIConstants.MenuVerticalIndentPX * 4);
            if (scrollHeight < containerMain.MeasuredHeight)
                containerMain.LayoutParameters =
                    new ViewGroup.LayoutParams(-1,
                        scrollHeight);

            mainLayout.AddView(txtCaption);
            mainLayout.AddView(containerMain);
            mainLayout.AddView(containerBtn);

            ContentView = mainLayout;
            // Focusable lets the popup window take focus and key input.
            Focusable   = true;
        }

        #endregion

        #region Publics

        /// <summary>
        /// Returns false without showing anything if the context or its Container is null, or if
        /// fewer than two eligible cars exist. Otherwise it shows the popup at the container and
        /// returns true.
        /// </summary>
        public static bool Show(UIActivity context)
        {
            if (context?.Container == null) return false;

            List<Car> cars = SessionData.I?.Cars?.Where(x => x.STT == CarStt.Unknown).ToList();
            // A null session or car list counts as 0 cars. With 0 or 1 eligible car no choice is
            // offered.
            if ((cars?.Count ?? 0) <= 1) return false;

            new SelectCarDialog(context, cars).ShowAtLocation(context.Container);
            return true;
        }

        #endregion

        #region Nested

        /// <summary>
        /// A single row showing a radio button beside two text lines (make, model and year; number,
        /// color and note). A click on the row or on its radio button runs the handler passed to
        /// the constructor.
        /// </summary>
        internal sealed class UICarItem : UILinearLayout
        {
            #region Names

            /// <summary>
            /// This handler is subscribed only while the row is attached to a window.
            /// </summary>
            private readonly EventHandler _eventHandler;

            private readonly UIRadioButton _rbCheck;

            private bool _attached;

            #endregion

            #region Construction and destruction

            public UICarItem(Car car, UIActivity context, bool selected, EventHandler eventHandler) :
                base(context, -2, -1)
            {
                Car           = car;
                _eventHandler = eventHandler;
                Orientation   = Orientation.Horizontal;
                SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);

                // The radio button is a square one seventh of the work width wide. Example: 1080 /
                // 7 gives 154 px after integer division.
                int rbSz = UIActivity.WorkWidthPX / 7;

                // The radio button's callback calls the row's own CallOnClick, which runs the
                // row's Click handlers.
                _rbCheck = new UIRadioButton(context, -1,
                    (s, a) => { CallOnClick(); })
                           {
                               LayoutParameters = new ViewGroup.LayoutParams(rbSz, rbSz),
                               Checked          = selected
                           };

                // The title reads "MAKERNM MODELNM (MODELYEAR)", for example "Make Model (2015)".
                // The year part is left out when MODELYEAR is 0 or less.
                var txtCar = new UITextView(context,
                    car.MAKERNM + " " + car.MODELNM + (car.MODELYEAR <= 0 ? "" : " (" + car.MODELYEAR + ")"),
                    false);

                var layCarTxt = new UILinearLayout(context, -2, -1);
                layCarTxt.AddView(txtCar);

                // The second line is NUM, then COLORNM in parentheses, then NOTE after a space.
                // Each of the last two is left out when null or whitespace.
                var txtNumColor = new UITextView(context,
                    car.NUM +
                    (string.IsNullOrWhiteSpace(car.COLORNM) ? "" : " (" + car.COLORNM + ")") +
                    (string.IsNullOrWhiteSpace(car.NOTE) ? "" : " " + car.NOTE) ,
                    false);
                txtNumColor.SetTextSize(Android.Util.ComplexUnitType.Sp, 14.0f);
                layCarTxt.AddView(txtNumColor);

                AddView(_rbCheck);
                AddView(layCarTxt);
            }

            #endregion

            #region Publics

            // ReSharper disable once UnusedAutoPropertyAccessor.Local
            public Car Car { get; set; }

            /// <summary>
            /// Reads and writes the radio button's checked state directly, with no state of its
            /// own.
            /// </summary>
            public bool Checked
            {
                get => _rbCheck.Checked;
                set => _rbCheck.Checked = value;
            }

            protected override void OnAttachedToWindow()
            {
                // The flag keeps handlers from being added twice if attach runs again. Detach
                // removes them and clears the flag, so a later attach subscribes them again.
                if (!_attached)
                {
                    _attached = true;
                    Click += _eventHandler;
                    _rbCheck.Click += _eventHandler;
                }

                base.OnAttachedToWindow();
            }

            protected override void OnDetachedFromWindow()
            {
                base.OnDetachedFromWindow();
                Click -= _eventHandler;
                // The null check guards the radio button field before unsubscribing.
                if (_rbCheck != null) _rbCheck.Click -= _eventHandler;
                _attached = false;
            }

            #endregion
        }

        #endregion
    }
}

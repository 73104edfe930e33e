/*
 * Builds the interface settings page and keeps the user's picks in four pending fields until
 * ApplyChanges copies them into Global.I.UserData. The constructor creates three radio groups:
 * colour scheme with an auto checkbox, screen orientation, and text size. Each button's handler
 * writes its value into the matching field. The stored settings then decide which buttons start
 * checked, and all groups are stacked into a scroll view. Nothing reaches UserData before
 * ApplyChanges, so the user can leave the page without the picks taking effect.
 */
using System;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using BradeLin;
using BradeLin.Common;
using EvbeBexConfig;
using BradeLin.Desktop;
using Java.Interop;
using BradeLin.Platform;
using Uri = Android.Net.Uri;

namespace BradeLin.Settings
{
    public class SettingsInterfaceView : SettingsInnerView
    {
        /// <summary>
        /// Outer container returned by View; it holds only the scroll view built at the end of the
        /// constructor.
        /// </summary>
        private readonly BradeLin.UI.UILinearLayout _view;
        /// <summary>
        /// Pending choices, seeded from UserData in the constructor and written back only by
        /// ApplyChanges.
        /// </summary>
        private EvbeBexConfig.ColorSchemes _colorScheme;
        private bool _colorSchemeAuto;
        private EvbeBexConfig.ScreenOrientations _screenOrientation;
        private float _textSize;

        /// <summary>
        /// Creates the widgets with their handlers first, then loads the stored values into the
        /// fields and buttons, then arranges everything in the scroll view.
        /// </summary>
        public SettingsInterfaceView(ActivitySettings mainView) : base()
        {
            _view = new BradeLin.UI.UILinearLayout(mainView, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent);
            _view.SetGravity(GravityFlags.Top);

            BradeLin.UI.UILinearLayout scl = new BradeLin.UI.UILinearLayout(mainView, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent);
            scl.SetGravity(GravityFlags.Top);
            BradeLin.UI.UILabelField lbColorScheme = new BradeLin.UI.UILabelField(mainView, BradeLin.Library.Resource.String.sixthLevel_interfaceColorTheme, false, BradeLin.UI.UIConstants.MatchParent);

            BradeLin.UI.UIRadioButtonGroup grgColorScheme = new BradeLin.UI.UIRadioButtonGroup(mainView);

            // Only records the checkbox state; picking Day or Night in the group below clears it
            // again.
            var cbColorSchemeAuto = new BradeLin.UI.UICheckBox(mainView, false, BradeLin.Library.Resource.String.seventhLevel_cbAutoThemeCuscall, (s, a) =>
            {
                _colorSchemeAuto = a.IsChecked;
            });

            // Fires for both the newly checked and the unchecked button of the pair, so the auto
            // flag is cleared on any change of the pair, not only on selection.
            BradeLin.UI.UIRadioButton rbColorDay = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_dayTheme, (s, a) =>
            {
                if (a.IsChecked)
                    _colorScheme = EvbeBexConfig.ColorSchemes.Light;
                cbColorSchemeAuto.Checked = _colorSchemeAuto = false;
            });
            BradeLin.UI.UIRadioButton rbColorNight = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_nightTheme, (s, a) =>
            {
                if (a.IsChecked)
                    _colorScheme = EvbeBexConfig.ColorSchemes.Dark;
                cbColorSchemeAuto.Checked = _colorSchemeAuto = false;
            });
            grgColorScheme.AddView(rbColorDay);
            grgColorScheme.AddView(rbColorNight);

            BradeLin.UI.UILabelField lbScreenOrientation = new BradeLin.UI.UILabelField(mainView, BradeLin.Library.Resource.String.sixthLevel_screenOrientation, false, BradeLin.UI.UIConstants.MatchParent);

            BradeLin.UI.UIRadioButtonGroup grgScreenOrientation = new BradeLin.UI.UIRadioButtonGroup(mainView);
            // Auto maps to Sensor, Album to Landscape and Portrait to Portrait; unchecking a
            // button leaves the field to be set by the button that became checked.
            BradeLin.UI.UIRadioButton rbScreenOrientationAuto = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_screenOrientationAuto, (s, a) =>
            {
                if (a.IsChecked)
                    _screenOrientation = EvbeBexConfig.ScreenOrientations.Sensor;
            });
            BradeLin.UI.UIRadioButton rbScreenOrientationAlbum = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_screenOrientationAlbum, (s, a) =>
            {
                if (a.IsChecked)
                    _screenOrientation = EvbeBexConfig.ScreenOrientations.Landscape;
            });
            BradeLin.UI.UIRadioButton rbScreenOrientationPortrait = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_screenOrientationPortrait, (s, a) =>
            {
                if (a.IsChecked)
                    _screenOrientation = EvbeBexConfig.ScreenOrientations.Portrait;
            });
            grgScreenOrientation.AddView(rbScreenOrientationAuto);
            grgScreenOrientation.AddView(rbScreenOrientationAlbum);
            grgScreenOrientation.AddView(rbScreenOrientationPortrait);

            BradeLin.UI.UILabelField lbTextSize = new BradeLin.UI.UILabelField(mainView, BradeLin.Library.Resource.String.sixthLevel_textSizeDescritption, false, BradeLin.UI.UIConstants.MatchParent);

            BradeLin.UI.UIRadioButtonGroup grgTextSize = new BradeLin.UI.UIRadioButtonGroup(mainView);
            // The three sizes are fixed at 14, 18 and 22; ApplyChanges stores the chosen number as
            // UserData.TextSize.
            BradeLin.UI.UIRadioButton rbTextSizeSmall = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_textSizeSmall, (s, a) =>
            {
                if (a.IsChecked)
                    _textSize = 14f;
            });

            BradeLin.UI.UIRadioButton rbTextSizeMedium = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_textSizeMedium, (s, a) =>
            {
                if (a.IsChecked)
                    _textSize = 18f;
            });

            BradeLin.UI.UIRadioButton rbTextSizeBig = new BradeLin.UI.UIRadioButton(mainView, BradeLin.Library.Resource.String.sixthLevel_textSizeBig, (s, a) =>
            {
                if (a.IsChecked)
                    _textSize = 22f;
            });
            // The small and big labels are drawn at the size they stand for, so each one previews
            // itself; the medium button keeps its default text size.
            rbTextSizeSmall.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            rbTextSizeBig.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);

            grgTextSize.AddView(rbTextSizeSmall);
            grgTextSize.AddView(rbTextSizeMedium);
            grgTextSize.AddView(rbTextSizeBig);


            // With no user data the page starts on Dark, auto theme off.
            _colorScheme = Global.I?.UserData?.ColorScheme ?? ColorSchemes.Dark;
            _colorSchemeAuto = Global.I?.UserData?.ColorSchemeAutoSet ?? false;
            rbColorNight.Checked =  (_colorScheme == ColorSchemes.Dark);
            rbColorDay.Checked = (_colorScheme == ColorSchemes.Light);
            cbColorSchemeAuto.Checked = this._colorSchemeAuto;


            // With no user data the page starts on Sensor (the Auto button).
            _screenOrientation = Global.I?.UserData?.ScreenOrientation ?? ScreenOrientations.Sensor;
            rbScreenOrientationAuto.Checked = _screenOrientation == ScreenOrientations.Sensor;
            rbScreenOrientationAlbum.Checked = _screenOrientation == ScreenOrientations.Landscape;
            rbScreenOrientationPortrait.Checked = _screenOrientation == ScreenOrientations.Portrait;

            // Picks the button by lower bound, so sizes between the fixed steps round down. A
            // stored 20 checks Medium, 25 checks Big, and 10, or no user data at all (a null
            // compare is false), checks Small.
            if (Global.I?.UserData?.TextSize >= 22f)
                rbTextSizeBig.Checked = true;
            else if (Global.I?.UserData?.TextSize >= 18f)
                rbTextSizeMedium.Checked = true;
            else
                rbTextSizeSmall.Checked = true;

            // Read after the buttons are set, so the stored number is kept exactly (for example
            // 20, not 18) unless the user taps a size. Without user data it becomes 0.
            _textSize = Global.I?.UserData?.TextSize ?? 0;

            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(lbColorScheme);
            scl.AddView(new BradeLin.UI.UIHorizontalDelimiter(mainView, 1));
            scl.AddView(grgColorScheme);
            scl.AddView(cbColorSchemeAuto);
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));


            scl.AddView(lbScreenOrientation);
            scl.AddView(new BradeLin.UI.UIHorizontalDelimiter(mainView, 1));
            scl.AddView(grgScreenOrientation);
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(lbTextSize);
            scl.AddView(new BradeLin.UI.UIHorizontalDelimiter(mainView, 1));
            scl.AddView(grgTextSize);


            // Only scl scrolls, so a long page stays reachable on small screens.
            BradeLin.UI.UIScrollView sc = new BradeLin.UI.UIScrollView(mainView, BradeLin.UI.UIConstants.MatchParent);
            sc.AddView(scl);

            _view.AddView(sc);
        }




        public override View View
        {
            get
            {
                return this._view;
            }
        }

        public override string Title
        {
            // Resolved on each read through the outer view's resources.
            get { return _view.Resources.GetString(BradeLin.Library.Resource.String.interfaceSettings); }
        }


        public override void ApplyChanges()
        {
            base.ApplyChanges();

            // With no user data the pending choices are dropped and nothing is written.
            if (Global.I?.UserData != null)
            {
                Global.I.UserData.ColorScheme = this._colorScheme;
                Global.I.UserData.ColorSchemeAutoSet = this._colorSchemeAuto;
                Global.I.UserData.ScreenOrientation = this._screenOrientation;
                Global.I.UserData.TextSize = this._textSize;
            }
        }
    }
}

/*
 * Runs the user settings screen, with a view pager of settings pages above Apply and Cancel
 * buttons, plus the base class those pages derive from. Apply asks each page to apply its changes
 * and refreshes the visual style. Cancel asks each page to revert. Both save user data and finish
 * with a matching result. The notification page is kept in a field so that a ringtone pick result
 * can be routed back to it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Settings;
using BradeLin.UI;

namespace BradeLin
{
    [Activity]
    public class ActivitySettings : UIActivity
    {
        public UIViewPager Pager { get; private set; }

        SettingsNotificationView _settingsNotificationView;

        protected override void OnCreate(Bundle bundle)
        {
            if (Global.I == null)
            {
                base.OnCreate(bundle);

                this.SetResult(Result.Canceled);
                Finish();
                return;
            }

            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Global.I == null || Global.I.ExitRequested)
            {
                this.SetResult(Result.Canceled);
                Finish();
            }
        }

        protected override void SetupView()
        {
            if ((Global.I == null) || (Global.I.ExitRequested))
                return;

            // The color scheme is updated before the pages apply their changes, and the style
            // change event is raised only after user data is saved. Every page must derive from
            // SettingsInnerView for the cast in the loop.
            var btnApply = new UIButton(this, Resource.String.APPLY, (s, a) =>
            {
                var button = (UIButton)s;
                button.Enabled = false;
                
                UIStyle.ActualizeColorScheme(true);

                if (Pager?.Pages != null)
                {
                    foreach (SettingsInnerView page in Pager.Pages)
                    {
                        page?.ApplyChanges();
                    }
                }

                UserDataSave();
                UIStyle.RaiseOnStyleChanged();

                SetResult(Result.Ok);
                Finish();
            });

            // User data is still saved after the pages revert, so whatever CancelChanges restores
            // is written too.
            var btnCancel = new UIButton(this, Resource.String.CANCEL, (s, a) =>
            {
                var button = (UIButton)s;
                button.Enabled = false;

                if (Pager?.Pages != null)
                {
                    foreach (SettingsInnerView page in Pager.Pages)
                    {
                        page?.CancelChanges();
                    }
                }

                UserDataSave();

                SetResult(Result.Canceled);
                Finish();
            });

            var applyButtonParams = new RelativeLayout.LayoutParams(WorkWidthPX / 2 - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            applyButtonParams.AddRule(LayoutRules.AlignParentLeft);
            var cancelButtonParams = new RelativeLayout.LayoutParams(WorkWidthPX / 2 - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            cancelButtonParams.AddRule(LayoutRules.AlignParentRight);

            var btns = new UIRelativeLayout(this);
            btns.SetPadding(btns.PaddingLeft, UIConstants.GroupDelimiterSizePX, btns.PaddingRight, btns.PaddingBottom);
            btns.AddView(btnApply, applyButtonParams);
            btns.AddView(btnCancel, cancelButtonParams);
            btns.Measure(0, 0);

            Pager = new UIViewPager(this, true, WorkHeightPX - btns.MeasuredHeight);
            var layout = new UILinearLayout(this);
            layout.AddView(Pager);
            layout.AddView(btns);

            SetupPages();

            base.SetupView(layout);
        }

        /// <summary>
        /// The notification page is added as an instance rather than a type so that
        /// OnActivityResult can reach it. The cars page needs both the editing permission and
        /// loaded session data.
        /// </summary>
        private void SetupPages()
        {
            _settingsNotificationView = new SettingsNotificationView(this);

            Pager.AddPage(typeof(SettingsInterfaceView));
            Pager.AddPage(typeof(SettingsSystemView));

            Pager.AddPage(_settingsNotificationView);

            Pager.AddPage(typeof(SettingsAutomationView));
            Pager.AddPage(typeof(SettingsOrdersView));
            Pager.AddPage(typeof(SettingsMessagesView));
            Pager.AddPage(typeof(SettingsProvisionView));
            if (ServiceSettings.I?.DriverCanEditParameters ?? false)
            {
                if (SessionData.I?.Loaded ?? false)
                    Pager.AddPage(typeof(SettingsCarsView));
            }
            Pager.AddPage(typeof(SettingsAboutView));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Non-Ok results are dropped before the intent is read, so the extra is only read from
            // successful results.
            if (resultCode != Result.Ok)
                return;

            var uri = (Android.Net.Uri)data.GetParcelableExtra(Android.Media.RingtoneManager.ExtraRingtonePickedUri);

            // The request code carries the song slot that was being picked and is cast back to
            // EvbeBexConfig.Songs.
            _settingsNotificationView?.OnSongSelected(this, uri, (EvbeBexConfig.Songs)requestCode);
        }

    }

    /// <summary>
    /// Base for every page in the settings pagers. Each hook does nothing by default. Unlike
    /// DesktopInnerView, selecting a page triggers no refresh. ApplyChanges and CancelChanges are
    /// called by the Apply and Cancel buttons.
    /// </summary>
    public abstract class SettingsInnerView : IUIPagerInnerView
    {
        public abstract View View { get; }
        public abstract String Title { get; }

        public virtual void PageSelected()
        {
        }

        public virtual void OtherPageSelected()
        {
        }
        
        public virtual void ApplyChanges()
        {
        }

        public virtual void CancelChanges()
        {
        }
    }

}

/*
 * Builds the review form in SetupView only when the Global.I session exists and no exit is
 * requested; otherwise OnCreate and OnResume finish the activity. The send handler reads both edit
 * boxes, builds one text block that puts system info and contact details ahead of the review, and
 * passes it to MaintenanceFeedback.SendToCenter. Its boolean result decides between the sent and
 * not-sent messages. Click handlers are kept in fields so that OnDestroy can detach the same
 * delegate instances it attached.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using EvbeBexConfig;
using NorviVik;
using EvbeBexServerCenter;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Collects a contact and review text from the driver and sends them with system info to the
    /// service centre.
    /// </summary>
    [Activity]
    public class ActivityReview : UIActivity
    {
        #region Constants
        
        /// <summary>
        /// Fixed 24-hour sortable format for the review timestamp.
        /// </summary>
        private const string FormatStringDateTime = "yyyy-MM-dd HH:mm:ss";

        #endregion
        
        #region Variables
        
        /// <summary>
        /// Both buttons stay null when SetupView returns early, which is why OnDestroy checks them
        /// before unhooking.
        /// </summary>
        private UIButton _btnCancel;
        private UIButton _btnSend;
        /// <summary>
        /// These hold the exact delegates that were added, because removing an event handler with
        /// -= only succeeds when it gets the same delegate instance.
        /// </summary>
        private EventHandler _clickCancelEventHandler;
        private EventHandler _clickSendEventHandler;
        private UILinearLayout _view;
        
        #endregion

        #region Methods

        protected override void OnCreate(Bundle bundle)
        {
            // base.OnCreate is still called before Finish in this branch, because an Android
            // activity must call through to the base OnCreate.
            if (Global.I == null)
            {
                base.OnCreate(bundle);
                Finish();
                return;
            }
            
            base.OnCreate(bundle);
        }
        
        protected override void OnResume()
        {
            base.OnResume();
            // Unlike the orders screen, this check runs on every resume whether or not the
            // activity is already running.
            if (Global.I == null || Global.I.ExitRequested)
            {
                Finish();
            }
        }

        protected override void OnDestroy()
        {
            // Handlers are unhooked here because they capture this activity and the edit boxes.
            if (_btnCancel != null)
            {
                _btnCancel.Click -= _clickCancelEventHandler;
            }
            
            if (_btnSend != null)
            {
               _btnSend.Click -= _clickSendEventHandler;
            }
            
            base.OnDestroy();
        }

        protected override void SetupView()
        {
            // Returning here builds no views and leaves every field null, so OnDestroy has nothing
            // to detach.
            if (Global.I == null || Global.I.ExitRequested)
            {
                return;
            }
            
            _view = new UILinearLayout(this);
            _view.SetGravity(GravityFlags.Top);
            var viewPageHeader = new UIViewPagerPageHeader(this, Resource.String.TITLE_REVIEW);
            viewPageHeader.SetPadding(0, UIConstants.PagerNativeTitleSizePX, 0, UIConstants.PagerNativeTitleSizePX);
            var lbContact = new UILabelField(this, Resource.String.LBL_CONTACT, false, ViewGroup.LayoutParams.MatchParent);
            var txtContact = new UIEditBox(this);
            var lbReview = new UILabelField(this, Resource.String.LBL_REVIEW_TEXT, false, ViewGroup.LayoutParams.MatchParent);
            // The review box takes a quarter of the work height, e.g. 1600 px gives 400 px.
            var txtReview = new UIMultiLineEditBox(this, ViewGroup.LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.Top | GravityFlags.Left,
                LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, 
                    WorkHeightPX / 4)
            };
            var txtInfo = new UITextView(this, Resource.String.DESK_REVIEW_INFO, false);
            
            _btnSend = new UIButton(this, Resource.String.BTN_SEND);
            _btnCancel = new UIButton(this, Resource.String.LBL_CANCEL);
            
            // Each button is half the work width minus MenuVerticalIndentPX. For example, a width
            // of 1000 and an indent of 20 give 480 px per button, and the left and right alignment
            // leaves a 40 px gap between them.
            var halfWidth = WorkWidthPX / 2;
            
            var lpSend = new RelativeLayout.LayoutParams(
                halfWidth - UIConstants.MenuVerticalIndentPX,
                ViewGroup.LayoutParams.WrapContent);
					    
            var lpCancel = new RelativeLayout.LayoutParams(
                halfWidth - UIConstants.MenuVerticalIndentPX,
                ViewGroup.LayoutParams.WrapContent);
            
            lpSend.AddRule(LayoutRules.AlignParentLeft);
            lpCancel.AddRule(LayoutRules.AlignParentRight);
           
            var layoutButtons = new UIRelativeLayout(this, ViewGroup.LayoutParams.MatchParent);
            // Only the top padding changes, set to GroupDelimiterSizePX, to separate the buttons
            // from the info text above them; the other three sides keep their current padding.
            layoutButtons.SetPadding(
                layoutButtons.PaddingLeft, 
                UIConstants.GroupDelimiterSizePX,
                layoutButtons.PaddingRight,
                layoutButtons.PaddingBottom);
            
            layoutButtons.AddView(_btnSend, lpSend);
            layoutButtons.AddView(_btnCancel, lpCancel);

            _view.AddView(viewPageHeader);
            _view.AddView(lbContact);
            _view.AddView(txtContact);
            _view.AddView(lbReview);
            _view.AddView(txtReview);
            _view.AddView(txtInfo);
            _view.AddView(layoutButtons);

            _clickCancelEventHandler = (s, a) =>
            {
                Finish();
            };
            _btnCancel.Click += _clickCancelEventHandler;

            _clickSendEventHandler = (s,a) =>
            {
                // Both fields are required; an empty one takes focus and nothing is sent.
                if (string.IsNullOrWhiteSpace(txtContact.Text))
                {
                    txtContact.RequestFocus();
                    return;
                }
                
                if (string.IsNullOrWhiteSpace(txtReview.Text))
                {
                    txtReview.RequestFocus();
                    return;
                }
                
                // The contact phone falls back in order: the profile WORKPHONE, then the platform
                // phone number, then "Undefined". For example, a blank WORKPHONE with a known
                // device number uses the device number. Sections are separated by CRLF and dash
                // lines.
                var text = Logger.SystemInfo +
                           "\r\n----------\r\n" +
                           $"Timestamp:\t\t{DateTime.Now.ToString(FormatStringDateTime)}\r\n" +
                           $"Contact phone:\t\t{(string.IsNullOrWhiteSpace(SessionData.I?.Profile?.WORKPHONE) ? string.IsNullOrWhiteSpace(NorviVik.Platform.MyPhoneNumber) ? "Undefined" : NorviVik.Platform.MyPhoneNumber : SessionData.I.Profile.WORKPHONE)}\r\n" +
                           $"Contact info:\t\t{(string.IsNullOrWhiteSpace(txtContact.Text) ? "Undefined" : txtContact.Text)}\r\n" +
                           $"----------\r\n" +
                           $"{txtReview.Text}\r\n\r\n";

                // The activity closes only on successful sending; on failure it stays open with
                // the text kept for a retry.
                if (MaintenanceFeedback.SendToCenter(text))
                {
                    Global.I?.SetStatusAndShowMessage(
                        Resource.String.DESK_REVIEW_SENT, 
                        false);
                    Finish();
                }
                else
                {
                    Global.I?.SetStatusAndShowMessage(
                        Resource.String.DESK_REVIEW_NOT_SENT,
                        true);
                }
            };
            _btnSend.Click += _clickSendEventHandler;

            // The finished layout is handed to the base SetupView overload, which places it in the
            // activity.
            SetupView(_view, false);
        }
        
        #endregion
    }
}

/*
 * Popup window where a driver sets their relation to an order's client: not a client, friend,
 * relative or pilgrim. The constructor builds a header, an optional quoted client label, a radio
 * group and Save and Cancel buttons. The local driverClientRelation starts as the order's current
 * value; radio handlers overwrite it and Save reads it. Save sends a SetClientRelation
 * DataDriverCommand only when the choice differs from the order's value, then updates the order.
 * Both buttons dismiss the window.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class DriverClientRelationsDialog : UIPopupWindow
    {
        /// <summary>
        /// This constructor lets the Android runtime wrap an existing Java peer object, as Xamarin
        /// requires for Java-backed subclasses.
        /// </summary>
        public DriverClientRelationsDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) 
            : base(javaReference, transfer)
        {
        }

        public DriverClientRelationsDialog(UIActivity context, DataOrder order)
            : base(context)
        {
            var driverClientRelation = order?.DriverClientRelation;
            // The label falls back from name to full phone to the last four phone digits. For
            // example, a blank name with a phone present shows the phone.
            var clientName = !string.IsNullOrWhiteSpace(order?.ClientName)
                ? order.ClientName
                : !string.IsNullOrWhiteSpace(order?.ClientPhone)
                    ? order.ClientPhone
                    : order?.ClientPhoneLast4;
            
            // When all three values are blank, no client label is added.
            var txtOrderInformation = !string.IsNullOrWhiteSpace(clientName)
                ? new UITextView(context, "\"" + clientName + "\"", false)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                    Gravity = GravityFlags.Center
                }
                : null;
            
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.WrapContent;
            SetBackgroundDrawable(UIStyle.WindowMask);
            
            var mainLayout = new UILinearLayout(context)
            {
                Background = new UIRoundedCorners(UIConstants.BorderSizePX)
            };
            mainLayout.SetPadding(
                UIConstants.MenuVerticalIndentPX, 
                UIConstants.MenuVerticalIndentPX,
                UIConstants.MenuVerticalIndentPX,
                UIConstants.MenuVerticalIndentPX);
            
            var viewPageHeader = new UIViewPagerPageHeader(context, Resource.String.DIALOG_MENU_TITLE_DRIVER_SET_RELATION);
            
            // Each handler acts only when its button becomes checked, so unchecking a button does
            // not reset the captured value.
            var rbAsNotClient = new UIRadioButton(context, Resource.String.LBL_RELATION_AS_NOT_CLIENT, (s, a) =>
            {
                if (a.IsChecked)
                {
                    driverClientRelation = null;    
                }
            });
            var rbAsFriend = new UIRadioButton(context, Resource.String.LBL_RELATION_AS_FRIEND,(s, a) =>
            {
                if (a.IsChecked)
                {
                    driverClientRelation = DriverClientRelations.Friend;    
                }
            });
            var rbAsRelative = new UIRadioButton(context, Resource.String.LBL_RELATION_AS_RELATIVE, (s, a) =>
            {
                if (a.IsChecked)
                {
                    driverClientRelation = DriverClientRelations.Relative;    
                }
            });
            var rbAsPilgrim = new UIRadioButton(context, Resource.String.LBL_RELATION_AS_PILGRIM, (s, a) =>
            {
                if (a.IsChecked)
                {
                    driverClientRelation = DriverClientRelations.Pilgrim;    
                }
            });
            
            var rgOptions = new UIRadioButtonGroup(context);
            
            rgOptions.AddView(rbAsNotClient);
            rgOptions.AddView(rbAsFriend);
            rgOptions.AddView(rbAsRelative);
            rgOptions.AddView(rbAsPilgrim);
            
            // The handlers are already attached, but each sets the value it was preselected for,
            // so the initial check leaves driverClientRelation unchanged.
            rbAsNotClient.Checked = !driverClientRelation.HasValue;
            rbAsFriend.Checked = driverClientRelation == DriverClientRelations.Friend;
            rbAsRelative.Checked = driverClientRelation == DriverClientRelations.Relative;
            rbAsPilgrim.Checked = driverClientRelation == DriverClientRelations.Pilgrim;

            mainLayout.AddView(viewPageHeader);
            
            if (txtOrderInformation != null)
            {
                mainLayout.AddView(txtOrderInformation);    
            }
            
            mainLayout.AddView(new UIHorizontalDelimiter(context, 1));
            mainLayout.AddView(rgOptions);

            var btnSave = new UIButton(context, Resource.String.LBL_RELATION_SET, (s, a) =>
            {
                // Nullable comparison: null against null counts as equal, so choosing "not a
                // client" for an order with no relation sends nothing.
                if (driverClientRelation != order?.DriverClientRelation)
                {
                    var driverCommand = new DataDriverCommand
                    {
                        Command = DriverCommands.SetClientRelation,
                        RelationType = driverClientRelation, 
                        OrderId = order?.OrderId ?? 0
                    };
                    Global.I?.ClientSendMessage(driverCommand);
                    if (order != null)
                    {
                        // The order object is updated in place, so reopening the dialog for this
                        // order preselects the new value.
                        order.DriverClientRelation = driverClientRelation;
                    }
                }
                Dismiss();
            });
            var btnCancel = new UIButton(context, Resource.String.LBL_CANCEL, (s, a) =>
            {
                Dismiss();
            }); 

            // Each button takes half the work width minus the menu indent, and the two are pinned
            // to opposite edges, leaving a gap between them.
            var halfWidth = UIActivity.WorkWidthPX / 2;
            
            var lpSave = new RelativeLayout.LayoutParams(
                halfWidth - UIConstants.MenuVerticalIndentPX,
                ViewGroup.LayoutParams.WrapContent);
					    
            var lpCancel = new RelativeLayout.LayoutParams(
                halfWidth - UIConstants.MenuVerticalIndentPX,
                ViewGroup.LayoutParams.WrapContent);
            
            lpSave.AddRule(LayoutRules.AlignParentLeft);
            lpCancel.AddRule(LayoutRules.AlignParentRight);
           
            var layoutButtons = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
            layoutButtons.SetPadding(
                layoutButtons.PaddingLeft, 
                UIConstants.GroupDelimiterSizePX,
                layoutButtons.PaddingRight,
                layoutButtons.PaddingBottom);
            
            layoutButtons.AddView(btnSave, lpSave);
            layoutButtons.AddView(btnCancel, lpCancel);
            
            mainLayout.AddView(layoutButtons);

            ContentView = mainLayout;
            // A focusable popup window takes touch and key input, so its radio buttons and buttons
            // respond.
            Focusable = true;
        }
    }
}

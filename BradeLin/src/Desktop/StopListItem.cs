/*
 * Draws a stop tile with the stop's name and car count; tapping it opens a popup menu of queue
 * operations. Create fills a recycled or new tile with the stop id, name and count. The click
 * handler is attached on window attach and removed on detach. OnStopClick first checks the session
 * state, then builds four menu items. Each item pairs an action with an availability test that
 * repeat the same conditions from ServiceSettings.I, SessionData.I and Global.I. An action whose
 * conditions fail shows an error status instead of sending an operation.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class StopListItem : BaseListViewLinearLayout, IStylized
    {
        private readonly EventHandler _clickEventHandler;
        private readonly UILabelField _txtName;
        private readonly UILabelField _txtNums;
        private bool _attached;
        private UIActivity _context;

        private StopListItem(UIActivity context) : base(context)
        {
            _context = context;
            // Integer division over the work width minus three indents: 3 tiles per row in
            // portrait, 4 otherwise. Example: width 1080 and indent 20 give 1020/3 = 340 px, or
            // 255 px in landscape.
            var height = (UIActivity.WorkWidthPX - UIConstants.BaseLayoutHorizontalIndentPX * 3) / (context.CurrentOrientation == Android.Content.Res.Orientation.Portrait ? 3 : 4);
            LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
            SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
            var lnNums = new UILinearLayout(context)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            lnNums.SetGravity(GravityFlags.Bottom | GravityFlags.CenterHorizontal);
            _txtName = new UILabelField(context)
            {
                Gravity = GravityFlags.CenterHorizontal
            };
            _txtNums = new UILabelField(context);
            lnNums.AddView(_txtNums);
            AddView(_txtName);
            AddView(lnNums);
            AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX * 3));
            // Style is set once here; the tile does not subscribe to style changes the way
            // MessageListItem does.
            ApplyStyle();

            // StopId is read at click time, so a recycled tile acts on whatever id Create last
            // assigned.
            _clickEventHandler = new EventHandler(delegate { OnStopClick(StopId); });
        }

        public int StopId { get; set; }

        public void ApplyStyle()
        {
            _txtName?.SetTextSize(ComplexUnitType.Dip, 14);
            _txtNums?.SetTextSize(ComplexUnitType.Dip, 40);
            Background = new UIRoundedCorners(UIStyle.ActivityBackgroundColor, UIStyle.ActivityBackgroundColor, 1, UIRoundedCorners.Corners.all, 1);
        }

        protected override void OnAttachedToWindow()
        {
            // Detach clears _context; this restores it from the current activity if Create has not
            // set it again.
            _context = _context ?? Global.I?.CurrentActivity;
            if (!_attached)
            {
                _attached = true;
                Click += _clickEventHandler;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            Click -= _clickEventHandler;
            _attached = false;
            _context = null;
        }

        public static StopListItem Create(StopListItem convertView, ManageRegisters.AutoStop stop, UIActivity context)
        {
            var result = convertView ?? new StopListItem(context);
            result._context = context;
            // A null stop gives id -1 and empty texts. The count is formatted with the invariant
            // culture.
            result.StopId = stop?.RID ?? -1;
            result._txtName.PureText = stop?.NM;
            result._txtNums.PureText = stop?.NUMBEROFCARS.ToString(CultureInfo.InvariantCulture);
            return result;
        }

        private void OnStopClick(int stopId)
        {
            // Without a loaded session on shift, only an error status is shown and no menu opens.
            if (Global.I == null || SessionData.I == null || !SessionData.I.Loaded || !SessionData.I.IsOnShift)
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.Status_Error_CannotPerformOperation);
                return;
            }
            var menuItems = new List<IUIPopupMenuItem>
            {
                new MenuItem(Resource.Drawable.ListStop, Resource.String.StopsMenu_PutInQueue, new UIPopupMenuAction(delegate
                {
                    if (ServiceSettings.I != null)
                    {
                        // Manual queueing needs a shift, the manual setting on and the GPS-only
                        // setting off. During an order it also needs the order setting, and the
                        // tapped stop must differ from the shift's current stop. The availability
                        // test below checks the same chain.
                        if (SessionData.I?.Shift != null && ServiceSettings.I.DriverCanSetToStop && !ServiceSettings.I.DriverCanSetToStopOnlyByGPS)
                        {
                            if (!SessionData.I.IsOnOrder || ServiceSettings.I.DriverOnOrderCanSetToStop)
                            {
                                if (SessionData.I.Shift.STOPID != stopId)
                                {
                                    SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.PutInQueue, stopId);
                                    return;
                                }
                            }
                        }
                    }
                    Global.I?.SetStatusAndShowMessage(Resource.String.Status_Error_CannotPerformOperation);
                }), new UIPopupMenuItemIsAvailable(delegate
                {
                    if (ServiceSettings.I != null)
                    {
                        if (SessionData.I?.Shift != null && ServiceSettings.I.DriverCanSetToStop && !ServiceSettings.I.DriverCanSetToStopOnlyByGPS)
                        {
                            if (!SessionData.I.IsOnOrder || ServiceSettings.I.DriverOnOrderCanSetToStop)
                            {
                                return SessionData.I.Shift.STOPID != stopId;
                            }
                        }
                    }
                    return false;
                })),
                new MenuItem(Resource.Drawable.LocationOn, Resource.String.StopsMenu_PutInQueueGPS, new UIPopupMenuAction(delegate
                {
                    if (ServiceSettings.I != null && SessionData.I != null)
                    {
                        // The GPS item ignores stopId and asks DesktopStopsView to place the
                        // driver by location; it needs a location source, the set-to-stop setting,
                        // the order condition and GPS switched on.
                        if (Global.I?.Location != null && ServiceSettings.I.DriverCanSetToStop)
                        {
                            if (!SessionData.I.IsOnOrder || ServiceSettings.I.DriverOnOrderCanSetToStop)
                            {
                                if (Global.I.Location.GPSIsOn)
                                {
                                    DesktopStopsView.PutOnAutoStop(PutAutoStopSource.ByGPS);
                                    return;
                                }
                            }
                        }
                    }
                    Global.I?.SetStatusAndShowMessage(Resource.String.Status_Error_CannotPerformOperation);
                }), new UIPopupMenuItemIsAvailable(delegate
                {
                    if (ServiceSettings.I != null && SessionData.I != null)
                    {
                        if (Global.I?.Location != null && ServiceSettings.I.DriverCanSetToStop)
                        {
                            if (!SessionData.I.IsOnOrder || ServiceSettings.I.DriverOnOrderCanSetToStop)
                            {
                                return Global.I.Location.GPSIsOn;
                            }
                        }
                    }
                    return false;
                })),
                new MenuItem(Resource.Drawable.ListDeleteEnd, Resource.String.StopsMenu_DeleteFromQueueEnd, new UIPopupMenuAction(delegate
                {
                    // Requires a shift at a stop (STOPID > 0) and a non-empty queue whose last
                    // entry's DRVID differs from the profile RID. For example, a last DRVID of 7
                    // with profile RID 7 disables it. The operation is sent with the tapped tile's
                    // stopId.
                    if (SessionData.I?.Shift != null && SessionData.I.Shift.STOPID > 0 && SessionData.I.Shift.StopQueue?.Length > 0 && (SessionData.I.Shift.StopQueue?.Last()?.DRVID != SessionData.I?.Profile?.RID))
                    {
                        SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.MoveToQueueEnd, stopId);
                        return;
                    }
                    Global.I?.SetStatusAndShowMessage(Resource.String.Status_Error_CannotPerformOperation);
                }), new UIPopupMenuItemIsAvailable(delegate
                {
                    return SessionData.I?.Shift != null && SessionData.I.Shift.STOPID > 0 && SessionData.I.Shift.StopQueue?.Length > 0 && (SessionData.I.Shift.StopQueue?.Last()?.DRVID != SessionData.I?.Profile?.RID);
                })),
                new MenuItem(Resource.Drawable.ListDelete, Resource.String.StopsMenu_DeleteFromQueue, new UIPopupMenuAction(delegate
                {
                    if (ServiceSettings.I != null)
                    {
                        // Deleting needs a shift, the set-to-stop setting and a current stop;
                        // unlike queueing, it ignores the GPS-only and order settings.
                        if (SessionData.I?.Shift != null && ServiceSettings.I.DriverCanSetToStop && SessionData.I.Shift.STOPID > 0)
                        {
                            SessionData.I?.SendDriverManageStopsOperation(DriverManageStopsOperations.DeleteFromQueue, stopId);
                            return;
                        }
                    }
                    Global.I?.SetStatusAndShowMessage(Resource.String.Status_Error_CannotPerformOperation);
                }), new UIPopupMenuItemIsAvailable(delegate
                {
                    return ServiceSettings.I != null && SessionData.I?.Shift != null && ServiceSettings.I.DriverCanSetToStop && SessionData.I.Shift.STOPID > 0;
                }))
            };
            // The menu is built on every click, so each availability test reads the current state;
            // it is anchored to the activity's container.
            var contextMenu = new UIPopupMenu(_context, Resource.String.StopsMenu_Tittle, menuItems);
            contextMenu.Run(_context.Container);
        }
    }

}

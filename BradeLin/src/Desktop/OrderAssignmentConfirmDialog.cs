/*
 * Shows one incoming order assignment at a time as a full-screen popup with a countdown, and turns
 * the driver's answer into a command that is resent until its time runs out. Show queues each
 * incoming order as a DataOrderTimed, whose own thread counts its seconds down, and opens a dialog
 * for the first entry with more than one second left. Answering the dialog or letting it time out
 * calls Show again so the next order can open. A confirm button, an entry of the Change menu or
 * the nested enter-time dialog records a DataOrderProcessed, which sends its command at once and
 * then repeats it every second. Static fields shared by all instances and guarded by
 * _instanceLocker track the current dialog, the order in the Change flow, and that flow's menu or
 * enter-time dialog; while the dialog, menu or enter-time dialog is set, no other order is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.Platform;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.Xchg;
using EvbeBexConfig;
using MelneRia;

using Orientation = Android.Widget.Orientation;

namespace BradeLin.Desktop
{
    /// <summary>
    /// A popup for the order in _orderTimed. The private constructor makes the new dialog the
    /// current _instance, and ShowAtLocation refuses to open a dialog once it has stopped being
    /// current.
    /// </summary>
    internal sealed class OrderAssignmentConfirmDialog : UIPopupWindow
    {
        /// <summary>
        /// Orders waiting to be shown, in arrival order. showOrder takes the first one with more
        /// than one second left, and each entry removes itself when its countdown ends.
        /// </summary>
        private static readonly SynchronizedCollection<DataOrderTimed> _assignmentOrders = new SynchronizedCollection<DataOrderTimed>();
        /// <summary>
        /// Answers being sent. Each entry resends its command every second until its timer runs
        /// out, it is removed, or the session's current order changes; OrderInQueue and Show
        /// consult this list so an answered order is not shown again.
        /// </summary>
        private static readonly SynchronizedCollection<DataOrderProcessed> _processedOrders = new SynchronizedCollection<DataOrderProcessed>();
        /// <summary>
        /// The dialog that currently owns the screen. It is set in the constructor, cleared in
        /// Dismiss, and read by Show to decide whether the next order may open.
        /// </summary>
        private static OrderAssignmentConfirmDialog _instance;
        /// <summary>
        /// Guards _instance, _orderSelectTime and the select-time and enter-time fields; the nested
        /// enter-time dialog locks it as well.
        /// </summary>
        private static readonly object _instanceLocker = new object();
        /// <summary>
        /// The Change menu and the id of its order, kept so Close can dismiss the menu when that
        /// order is withdrawn; an id of 0 means none.
        /// </summary>
        private static UIPopupMenu _selectTime;
        private static int _selectTimeOrderId;
        /// <summary>
        /// The enter-time dialog and the id of its order, kept for the same reason as the menu pair
        /// above.
        /// </summary>
        private static OrderAssignmentEnterTimeDialog _enterTime;
        private static int _enterTimeOrderId;

        /// <summary>
        /// The order the driver moved from the confirm dialog into the Change flow. While it is
        /// set, Dismiss leaves that order's countdown running, and both the menu actions and the
        /// enter-time dialog read its remaining Timer and clear it once an answer is recorded.
        /// </summary>
        private static DataOrderTimed _orderSelectTime;

        /// <summary>
        /// The queue entry being shown; its Timer drives the countdown label, and the dialog closes
        /// when it reaches 0.
        /// </summary>
        private readonly DataOrderTimed _orderTimed;

        /// <summary>
        /// Minute values for the quick buttons and for the Change menu, filled by
        /// CreateTakeTimeLists only for orders without a planned begin. In the menu list, -2 stands
        /// for the entry that opens the enter-time dialog.
        /// </summary>
        private readonly List<int> _takeTimeButtons;
        private readonly List<int> _takeTimeMenuItems;
        /// <summary>
        /// Lets through one click per showing. It is checked both before and inside lock(this), and
        /// reset in Dismiss.
        /// </summary>
        private volatile bool _clickEventFired;

        /// <summary>
        /// Constructor used by the Android runtime when it wraps an existing Java object; it builds
        /// no content.
        /// </summary>
        public OrderAssignmentConfirmDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private OrderAssignmentConfirmDialog(UIActivity context, DataOrderTimed orderTimed) : base(context)
        {
            // Made current before anything else, because ShowAtLocation returns without showing
            // while _instance is null.
            lock (_instanceLocker) {
                _instance = this;
            }

            _context  = context;
            _orderTimed = orderTimed;

            Width  = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.MatchParent;

            SetBackgroundDrawable(UIStyle.WindowMask);

            var winLayout = new UILinearLayout(context, -2, -1) {
                LayoutParameters = new ViewGroup.LayoutParams(-1, -1)
            };
            winLayout.SetGravity(GravityFlags.Center);

            var layout = new UILinearLayout(context, -2, -1) {
                Background = new UIRoundedCorners(UIStyle.OrderAssignmentColor(_order), UIRoundedCorners.Corners.all)
            };

            layout.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);

            //-- 2.1 Title: Order (Укажите время подъездa)  (time in seconds)

            var headerLayout = new UILinearLayout(context, -2, -1) {
                Orientation = Orientation.Horizontal
            };

            var headerText = new UILabelField(context, Resource.String.OrderWaitingDuration);

            var timeOutLabel = new UILabelField(context); //--  time in seconds

            headerLayout.SetGravity(GravityFlags.Center);
            headerLayout.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX,
                                    UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);
            // Measuring with unspecified sizes gives the title a MeasuredHeight before layout.
            // That height sizes the square icon and the separator below to match the text.
            headerText.Measure(0, 0);

            // CarSearchBroadcast orders get a different header icon from all other orders.
            var imageEvent = new UIImageView(context, -1, _order.SubStt == WelviRex.App.Enums.OrderSubStt.CarSearchBroadcast ? Resource.Drawable.aaa202_address_05 : Resource.Drawable.aaa202_address_09,
                                             true, false, new ViewGroup.LayoutParams(headerText.MeasuredHeight, headerText.MeasuredHeight));
            var imageSeparator = new UIImageView(context, -1, -1, false, false, new ViewGroup.LayoutParams(UIConstants.GroupDelimiterSizePX, headerText.MeasuredHeight));

            //--  2.2 Order detail

            var orderDetailView = new UIOrderDetailView(_order, context, true, false, false, true, false, null);
            orderDetailView.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX);

            //-- 2.3 Buttons

            var buttonsLayout = new OrderSelectionConfirmDialog.ConfirmDialogButtonsLayout(context,
                                                                                           UIConstants.OrderDialogButtonsHeightPX * 2 + UIConstants.BaseLayoutHorizontalIndentPX * 6);
            // The default height set above fits two rows of buttons plus six indents; the
            // planned-begin branch below replaces it with a single row.
            buttonsLayout.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX * 2, 0, UIConstants.BaseLayoutHorizontalIndentPX * 2);

            // An order with a planned begin offers only a confirm button, sent with
            // waitingDuration -1, and a cancel button. The quick time buttons and the Change menu
            // are built only for orders without a planned begin.
            if (_orderTimed.Order.PlannedBegin.HasValue) {
                buttonsLayout.LayoutParameters =
                    new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                    UIConstants.OrderDialogButtonsHeightPX + UIConstants.BaseLayoutHorizontalIndentPX * 4);

                buttonsLayout.AddView(CreateApplyButton(new[] {LayoutRules.AlignParentLeft, LayoutRules.AlignParentTop},
                                                        -1, Global.ResourceGetString(Resource.String.OrderWaitingDuration)));

                buttonsLayout.AddView(CreateApplyButton(new[] {LayoutRules.AlignParentRight, LayoutRules.AlignParentTop},
                                                        -100,
                                                        Global.ResourceGetString(Resource.String.Cancel)));
            }
            else {
                // 5 in landscape and 3 in portrait; it is passed as the limit to CreateTakeTimeLists.
                int maxApplyButtons = context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? 5 : 3;
                // Counts the buttons added so far; it is the slot index read by layoutRules.
                int cnt         = 0;

                // Places the button about to be added, using cnt as its slot. Landscape has three
                // columns (cnt % 3) in two rows split at 3; portrait has two columns (cnt % 2)
                // split at 2. For example, in portrait slots 0 to 3 give top-left, top-right,
                // bottom-left and bottom-right. The lambda reads cnt when it is called, so it must
                // run before cnt is incremented.
                LayoutRulesDelegate layoutRules = () => _context.CurrentOrientation == Android.Content.Res.Orientation.Landscape
                                            ? new[] {
                                                cnt % 3 == 2 ? LayoutRules.AlignParentRight : cnt % 3 == 1 ? LayoutRules.CenterHorizontal : LayoutRules.AlignParentLeft,
                                                cnt >= 3 ? LayoutRules.AlignParentBottom : LayoutRules.AlignParentTop
                                            }
                                            : new[] {
                                                cnt % 2 == 1 ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft,
                                                cnt >= 2 ? LayoutRules.AlignParentBottom : LayoutRules.AlignParentTop
                                            };

                //-- 2.3  Первые кнопки (10, 15...)

                ServiceSettings.I?.CreateTakeTimeLists(maxApplyButtons, out _takeTimeButtons, out _takeTimeMenuItems);

                // Each quick button confirms with its own minute value. When ServiceSettings.I is
                // null, the call above is skipped and both lists stay null, so only Cancel is
                // added.
                if (_takeTimeButtons?.Count > 0) {
                    foreach (var takeTime in _takeTimeButtons) {
                        buttonsLayout.AddView(CreateApplyButton(layoutRules(), takeTime, MessageBuilder.OrderTakingString(takeTime)));
                        cnt++; // должно быть не больше, чем по parentRelRule. иначе кнопки наезжают
                    }
                }

                //--  2.3  Кнопка Изменение (кнопка-список)

                if (_takeTimeMenuItems?.Count > 0) {
                    // The Change button gets SelectTimeClickEvent instead of the default handler,
                    // so its -1 only selects the standard button style.
                    buttonsLayout.AddView(CreateApplyButton(layoutRules(), -1, Global.ResourceGetString(Resource.String.Change), SelectTimeClickEvent));
                    cnt++;
                }

                //--  2.3 Кнопка Отменить

                buttonsLayout.AddView(CreateApplyButton(layoutRules(), -100,
                                                        Global.ResourceGetString(Resource.String.Cancel)));
            }

            layout.AddView(headerLayout);
            headerLayout.AddView(imageEvent);
            headerLayout.AddView(imageSeparator);
            headerLayout.AddView(headerText);
            headerLayout.AddView(timeOutLabel);

            //--  2.1 Order detail

            layout.AddView(orderDetailView);

            //--  2.3 Buttons

            layout.AddView(buttonsLayout);

            //----

            var scrollView = new UIScrollView(context, ViewGroup.LayoutParams.MatchParent);
            scrollView.AddView(layout);

            winLayout.AddView(scrollView);
            ContentView = winLayout;

            this.Focusable          = true;
            this.OutsideTouchable = false;

            //--

            AudioPlayer.I?.Play(_order.SubStt == WelviRex.App.Enums.OrderSubStt.CarSearchBroadcast || _order.DriverClaimed ? Songs.OutstreetZone : Songs.Ontime, true);

            // Seeds the countdown label before the first refresh arrives.
            timeOutLabel.PureText = _orderTimed.Timer.ToString(CultureInfo.InvariantCulture);

            // Reads Timer anew on each run, so every UI-thread refresh shows the value current at
            // that moment.
            var isUpdateTimer = new Action(() => timeOutLabel.PureText = _orderTimed.Timer.ToString(CultureInfo.InvariantCulture));

            // Polls the shared Timer every 100 ms, while the queue entry's own thread lowers it
            // once a second. Close setting the Timer to 0 also ends this loop early.
            ThreadPool.QueueUserWorkItem(o => {

                while (_orderTimed.Timer > 0) {
                    Global.RunOnUiThread(isUpdateTimer);

                    Thread.Sleep(100);
                }

                // таймер закончился - окно закрыть и включить диалоги по очереди заказов
                // также проверить очередь - показать следующий
                Global.RunOnUiThread(() => {
                    // The countdown has run out: Dismiss closes this order, and Show then opens
                    // the next queued order, if any. A dialog already answered has been dismissed
                    // and another order's may be on screen, so only the one still shown closes.
                    if (_instance == this)
                        Dismiss();

                    Show();
                });
            });
        }

        /// <summary>
        /// True while a confirm dialog is current, whether or not it has reached the screen yet.
        /// </summary>
        public static bool Running => _instance != null;

        private DataOrder _order => _orderTimed?.Order;

        /// <summary>
        /// The order in front of the driver: the confirm dialog's order, else the order in the
        /// Change flow, else 0.
        /// </summary>
        public static int
            TimedOrderId => _instance?._orderTimed?.Order?.OrderId ?? _orderSelectTime?.Order?.OrderId ?? 0;

        /// <summary>
        /// Заказ в очереди или на рассмотрении
        /// Проверка при получении сообщения о заказе
        /// </summary>
        public static bool OrderInQueue(int orderId)
        {
            // Checks the order in front of the driver first, then the pending queue, then the
            // answers still being sent.
            if (TimedOrderId == orderId) {
                return true;
            }

            // заказ в списке на рассмотрении (выбран и ждет проверки ответов, которые еще не пришли) 

            lock (_assignmentOrders.SyncRoot) { //-- DataOrderTimed
                if (_assignmentOrders.Any(x => x.Order?.OrderId == orderId)) {
                    return true;
                }
            }

            lock (_processedOrders.SyncRoot) { //-- DataOrderProcessed
                if (_processedOrders.Any(x => x.OrderId == orderId)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops resending the answers recorded for this order. Removing an entry makes its resend
        /// thread break at its next one-second check. The loop enumerates Clone() rather than the
        /// live collection it removes from.
        /// </summary>
        public static void OrderIsNotProcessed(int orderId)
        {
            foreach (var x in _processedOrders.Clone().Where(x => x.OrderId == orderId)) {
                _processedOrders.Remove(x);
            }
        }

        /// <summary>
        /// Shows this dialog only if it is still current, closing other open dialogs first; a null
        /// parent is ignored.
        /// </summary>
        public override void ShowAtLocation(View parent)
        {
            if (parent == null) {
                return;
            }

            // Keeps the activity given to the constructor, falling back to the parent's activity
            // only if it is missing.
            _context = _context ?? parent.Context as UIActivity;

            // Clears any leftover Change menu and enter-time state before a new order appears.
            lock (_instanceLocker) {
                _selectTime       = null;
                _selectTimeOrderId       = 0;
                _enterTime = null;
                _enterTimeOrderId        = 0;

                // If the dialog was already dismissed, for example because its countdown ended
                // before it reached the screen, nothing is shown.
                if (_instance == null) {
                    return;
                }

                Global.I?.DialogsClose();

                base.ShowAtLocation(parent);
            }
        }

        /// <summary>
        /// Only the current dialog releases the shared state; a dialog that is no longer current
        /// just closes. The check repeats inside the lock because another thread may replace or
        /// clear _instance between the two checks.
        /// </summary>
        public override void Dismiss()
        {
            if (_instance != this) {
                _clickEventFired = false;
                base.Dismiss();
                return;
            }

            lock (_instanceLocker) {
                if (_instance != this) { // for high concurrency or multithreading
                    _clickEventFired = false;
                    base.Dismiss();
                    return;
                }

                _instance = null;

                // Stops the alert sound started in the constructor.
                AudioPlayer.I?.Stop();

                // When the driver moved this order into the Change flow, its queue entry is left
                // alone, so its Timer keeps counting for the menu and the enter-time dialog.
                // Otherwise, Close zeroes and drops the entry and dismisses any menu tied to it.
                if (_orderSelectTime?.Order?.OrderId != _order.OrderId) {
                    Close(_order.OrderId);
                }

                _clickEventFired = false;
                base.Dismiss();
            }
        }

        /// <summary>
        /// Handler of the Change button. The same double-checked flag as the other buttons lets
        /// only the first click through, and the menu is then built on the UI thread.
        /// </summary>
        private void SelectTimeClickEvent(object s, EventArgs a)
        {
            if (_clickEventFired) {
                return;
            }

            lock (this) {
                if (_clickEventFired) {
                    return;
                }

                _clickEventFired = true;
            }

            Global.RunOnUiThread(SelectTime);
        }

        /// <summary>
        /// Moves the order from the confirm dialog into a menu of waiting times. The dialog is
        /// dismissed only after _orderSelectTime is set, so the order's countdown keeps running,
        /// and the menu times its answer from that same entry.
        /// </summary>
        private void SelectTime()
        {
            var context = _context;
            var layout  = _context?.Container;
            var parent  = _parent;

            // Without an activity container or a parent, the menu has nowhere to appear, so the
            // click does nothing.
            if (layout == null || parent == null) {
                return;
            }

            lock (_instanceLocker) {
                // Only one order may be in the Change flow at a time.
                if (_orderSelectTime != null) {
                    return;
                }

                _orderSelectTime = _orderTimed;

                // Dismiss takes the same lock again on this thread, which a Monitor allows.
                // Because _orderSelectTime already names this order, the order's queue entry and
                // timer survive the dismissal.
                Dismiss();

                if (_selectTime != null || _enterTime != null) {
                    _orderSelectTime = null;
                    return;
                }

                var menuItems = new List<IUIPopupMenuItem>();

                if (_takeTimeMenuItems?.Count > 0) {
                    foreach (var item in _takeTimeMenuItems) {
                        // -2 is the entry that asks for a typed time instead of a listed one.
                        if (item == -2) {
                            menuItems.Add(new MenuItem(Resource.Drawable.aaa038_table, -1,
                                                       new UIPopupMenuAction(() => {
                                                           lock (_instanceLocker) {
                                                               // Menu actions run later, so they re-check under the
                                                               // lock that the order is still in the Change flow,
                                                               // since something else may have cleared it in the
                                                               // meantime.
                                                               if (_order == null || _orderSelectTime == null) {
                                                                   return;
                                                               }

                                                               if (_enterTime != null) {
                                                                   return;
                                                               }

                                                               // The id is recorded first so that Close can dismiss
                                                               // the enter-time dialog if the order is withdrawn.
                                                               _enterTimeOrderId = _order.OrderId;
                                                               _enterTime = new OrderAssignmentEnterTimeDialog(context);

                                                               _enterTime?.ShowAtLocation(parent);
                                                           }
                                                       })) {
                                Text = MessageBuilder.OrderTakingString(item)
                            });
                        }
                        else {
                            menuItems.Add(new MenuItem(Resource.Drawable.aaa038_table, -1,
                                                       //-- выбранный таймер - из списка таймеров
                                                       new UIPopupMenuAction(() => {
                                                           lock (_instanceLocker) {
                                                               if (_order == null || _orderSelectTime == null) {
                                                                   return;
                                                               }

                                                               // Sends the confirmation with the chosen minutes and
                                                               // keeps resending it for the seconds left on the
                                                               // order's countdown. Clearing _orderSelectTime then
                                                               // ends the Change flow.
                                                               _processedOrders.Add(new DataOrderProcessed(_order.OrderId, _orderSelectTime.Timer, OrderDriverCommands.Confirmation, item));

                                                               _orderSelectTime = null;
                                                           }

                                                           //-- если в данный момент страница order, то переходим на страницу статуса - что бы заменить кнопки

                                                           var ca = Global.I?.CurrentActivity as ActivityDesktop;
                                                           
                                                           ca?.SetPage(ActivityDesktop.PageNumbers.Status);
                                                       })) {
                                Text = MessageBuilder.OrderTakingString(item)
                            });
                        }
                    }
                }

                // The menu's SelectedAction drops the rest of the queue. Its DismissAction ends
                // the Change flow and calls Show so the next queued order can appear.
                _selectTime = new UIPopupMenu(context, Resource.String.OrderWaitingDuration, menuItems) {
                    SelectedAction = new UIPopupMenuAction(() => {
                        _assignmentOrders.Clear(); // если выбран Enter time - других заказов не показывать

                        _selectTime       = null;
                        _selectTimeOrderId       = 0;
                    }),
                    DismissAction = new UIPopupMenuAction(() => {
                        _selectTime       = null;
                        _selectTimeOrderId = 0;
                        _orderSelectTime   = null;

                        Show();
                    })
                };
            }

            // Recorded so that Close(orderId) can find and dismiss this menu.
            _selectTimeOrderId = _order.OrderId;

            _selectTime.Run(layout);
        }

        /// <summary>
        /// Builds one answer button placed by the two layout rules in location. With no handler
        /// given, waitingDuration decides what a click sends. A value of -1 or more confirms with
        /// that value (the listed minutes, or -1 for a planned order); -2 opens the enter-time
        /// dialog; anything lower, such as -100, ignores the order. Values of -100 and below also
        /// get the Cancel style.
        /// </summary>
        private UIButton CreateApplyButton(IReadOnlyList<LayoutRules> location, int waitingDuration, string text, EventHandler eventHandler = null)
        {
            if (eventHandler == null) {
                eventHandler = (s, a) => {
                    var context = _context;

                    if (context == null) {
                        return;
                    }

                    if (_clickEventFired) {
                        return;
                    }

                    lock (this) {
                        if (_clickEventFired) {
                            return;
                        }

                        _clickEventFired = true;
                    }

                    bool repeat = false;

                    lock (_instanceLocker) {
                        if (_order == null || _orderTimed == null) {
                            return;
                        }

                        // Confirming one order answers every other queued order with Ignore, sent
                        // for this order's remaining seconds, and empties the queue.
                        if (waitingDuration >= -1) {
                            // если выбран Confirmation - других заказов не показывать

                            lock (_assignmentOrders.SyncRoot) {
                                foreach (var tmOther in _assignmentOrders.Where(o => o.Order.OrderId != _order.OrderId)) {
                                    _processedOrders.Add(new DataOrderProcessed(tmOther.Order.OrderId, _orderTimed.Timer, OrderDriverCommands.Ignore));
                                }
                            }

                            _assignmentOrders.Clear();
                            _processedOrders.Add(new DataOrderProcessed(_order.OrderId, _orderTimed.Timer, OrderDriverCommands.Confirmation, waitingDuration));

                            // Marks that a confirmation was recorded, which switches the page
                            // below.
                            repeat = true;
                        }
                        else if (waitingDuration >= -2) {
                            // The same hand-over as the menu's typed-time entry: the order enters
                            // the Change flow, and the enter-time dialog times its answer from
                            // this entry.
                            _orderSelectTime = _orderTimed;
                            _enterTimeOrderId       = _order.OrderId;

                            _enterTime = new OrderAssignmentEnterTimeDialog(context);
                            _enterTime?.ShowAtLocation(_parent);
                        }
                        else {
                            // Cancel: the order is answered with Ignore, resent for its remaining
                            // seconds.
                            _processedOrders.Add(new DataOrderProcessed(_order.OrderId, _orderTimed.Timer, OrderDriverCommands.Ignore));
                        }
                    }

                    //-- если в данный момент страница order, то переходим на страницу статуса - что бы заменить кнопки
                    if (repeat) {
                        var ca = Global.I?.CurrentActivity as ActivityDesktop;
                        
                        ca?.SetPage(ActivityDesktop.PageNumbers.Status);
                    }

                    // Whatever was chosen, this dialog closes and Show runs. Show opens the next
                    // queued order unless the enter-time dialog or another popup still holds the
                    // screen.
                    Global.RunOnUiThread(() => {
                        Dismiss();
                        Show();
                    });
                };
            }

            // Sets the number of buttons per row: three in landscape, two in portrait. Each button
            // gets that share of the work width minus one indent. For example, a 1080 px width in
            // portrait with a 20 px indent gives 540 - 20 = 520 px.
            var secondLines          = _context.CurrentOrientation == Android.Content.Res.Orientation.Landscape ? 3 : 2;
            var btn = new UIButton(_context, -1, eventHandler, true, false,
                                   waitingDuration > -100 ? ButtonType.Standard : ButtonType.Cancel) {
                Text = text
            };

            var btnLayoutParam = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / secondLines - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            // Only the first two rules are applied: one horizontal anchor and one vertical anchor.
            btnLayoutParam.AddRule(location[0]);
            btnLayoutParam.AddRule(location[1]);
            btn.LayoutParameters = btnLayoutParam;
                    
            return btn;
        }

        /// <summary>
        /// Withdraws an order from display. Zeroing its queue entry's Timer ends the entry's
        /// countdown thread and the refresh loop of any confirm dialog showing that entry; the
        /// entry is then removed. A menu or enter-time dialog bound to the order is dismissed on
        /// the UI thread through a local copy, so clearing the field right after does not affect
        /// the posted dismissal.
        /// </summary>
        public static void Close(int orderId)
        {
            lock (_instanceLocker) {
                DataOrderTimed tm;
                lock (_assignmentOrders.SyncRoot) {
                    tm = _assignmentOrders.FirstOrDefault(x => x.Order?.OrderId == orderId);
                }

                if (tm != null) {
                    tm.Timer = 0;
                    _assignmentOrders.Remove(tm);
                }

                if (orderId == _selectTimeOrderId) {
                    var st = _selectTime;
                    Global.RunOnUiThread(() => st?.Dismiss());
                    _selectTime       = null;
                    _selectTimeOrderId       = 0;
                }

                if (orderId == _enterTimeOrderId) {
                    var et = _enterTime;
                    Global.RunOnUiThread(() => et?.Dismiss());
                    _enterTime = null;
                    _enterTimeOrderId        = 0;
                }
            }
        }

        /// <summary>
        /// Entry point both for new orders and for moving on to the next one; it is called without
        /// an order after a dialog closes. An order already answered is not shown again; its
        /// recorded command is just resent as a repeat.
        /// </summary>
        public static void Show(DataOrder order = null)
        {
            if (order != null) {
                lock (_processedOrders.SyncRoot) {
                    var proc = _processedOrders.FirstOrDefault(x => x.OrderId == order.OrderId);
                    if (proc != null) {
                        proc.DoAction(true);
                        return ;
                    }
                }

                // Kept before Close so the code can tell whether the dialog on screen was showing
                // this same order.
                var tm = _instance?._orderTimed;

                Close(order.OrderId); // включая точку среди T/O, если есть

                // An update for the order on screen replaces that dialog. Close has zeroed the
                // Timer, so the dialog's refresh loop dismisses it on the UI thread. This thread
                // waits in 100 ms steps until _instance no longer holds the old entry.
                if (tm?.Order?.OrderId == order.OrderId) { // точка активна - та же самая точка, что и в _instance - поменялась
                    while (_instance?._orderTimed == tm) {
                        Thread.Sleep(100);
                    }
                }

                // Queued with a fresh countdown computed from the current settings.
                _assignmentOrders.Add(new DataOrderTimed(order));
            }

            if (_assignmentOrders.Count <= 0) {
                return;
            }

            // A dialog, menu or enter-time dialog already owns the screen, so the order waits in
            // the queue.
            if (_instance != null || _selectTime != null || _enterTime != null) {
                return;
            }

            Global.I?.ResumeApplication(); // after TaskRemove not work resume

            var activity = Global.I?.CurrentActivity;

            // Dialogs open only over a running activity other than the login screen. Otherwise, a
            // worker checks every 100 ms, for up to 150 tries (about 15 seconds), for a running
            // activity, calls Show again when one appears, and gives up if none does.
            if (activity != null && activity.IsRunning && !(activity is ActivityLogin)) {
                activity.RunOnUiThread(showOrder);
            }
            else {
                ThreadPool.QueueUserWorkItem(o => {
                    for (int i = 0; i < 150; i++) {
                        Thread.Sleep(100);

                        if (Global.I?.CurrentActivity?.IsRunning == true) {
                            Show();

                            break;
                        }
                    }
                });
            }

            // Runs on the UI thread. The state is checked before the lock and again inside it,
            // because another show may have started in between.
            void showOrder()
            {
                if (_instance == null && _selectTime == null && _enterTime == null) {
                    lock (_instanceLocker) {
                        if (_instance == null && _selectTime == null && _enterTime == null) {
                            DataOrderTimed tm = null;

                            try {
                                lock (_assignmentOrders.SyncRoot) {
                                    // Entries with one second or less left are skipped, so a
                                    // dialog does not open with almost no time remaining.
                                    tm = _assignmentOrders.FirstOrDefault(x => x.Timer > 1);
                                }
                            } catch (InvalidOperationException) {
                            } // be removed in multithread

                            OrderAssignmentConfirmDialog oadg = null;

                            if (tm != null) {
                                // Construction already makes the new dialog current in _instance.
                                oadg = new OrderAssignmentConfirmDialog(activity, tm);
                            }

                            // The dialog is shown only while its entry still has time left and the
                            // activity has a container to anchor it to.
                            if (oadg?._orderTimed?.Timer > 0 && activity.Container != null) {
                                SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.Clear, tm?.Order?.OrderId ?? 0, 0, 0, MessageClasses.Repeat); // начало оповещения о точке

                                oadg.ShowAtLocation(activity.Container);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A queued order plus its seconds left. A worker thread started in the constructor lowers
        /// Timer once a second and removes the entry from the queue when it reaches 0. Timer is
        /// volatile because that thread, the dialogs' refresh loops and Close all read or write it.
        /// </summary>
        public class DataOrderTimed
        {
            public DataOrder Order;
            public volatile int Timer;

            public DataOrderTimed(DataOrder order)
            {
                Order = order;

                //-- таймер согласования определяется статусом заказа

                Timer = !order.DriverClaimed ? ServiceSettings.I?.DriverConfirmOrderProcessingTime ?? 0 :
                                               ServiceSettings.I?.DriverConfirmOrderClaimedProcessingTime ?? 0;

                // Time already spent on the appointment is subtracted, floored at 0. For example,
                // with a 30 s setting and an AppointmentDuration of 12, the countdown starts at
                // 18; with 40, it starts at 0.
                Timer -= Math.Min(Timer, order.AppointmentDuration);

                ThreadPool.QueueUserWorkItem(o => {
                    while (Timer > 0) {
                        Thread.Sleep(1000);
                        Timer--;
                    }

                    _assignmentOrders.Remove(this); // если попытаться открыть позже, то будет отображен как Out of Time
                });
            }
        }

        /// <summary>
        /// An answer being delivered. The command is sent once as Normal when the entry is created,
        /// then resent as Repeat every second for the given number of seconds while the entry
        /// remains in _processedOrders. The loop's timer is a captured local shared with the
        /// session handler, which can end the loop early.
        /// </summary>
        private class DataOrderProcessed
        {
            private readonly OrderDriverCommands _command;
            private readonly int _waitingDuration;

            public DataOrderProcessed(int orderId, int timer, OrderDriverCommands command, int waitingDuration = 0)
            {
                OrderId          = orderId;
                _command         = command;
                _waitingDuration = waitingDuration;

                // This first send happens before the caller adds the entry to _processedOrders.
                DoAction(false);

                if (SessionData.I != null) {
                    SessionData.I.OnDataChanged += OnSessionDataChangedHandler;
                }

                ThreadPool.QueueUserWorkItem(o => {
                    while (timer > 0) {
                        Thread.Sleep(1000);

                        // Removal elsewhere, as by OrderIsNotProcessed or the session handler,
                        // ends the resending at the next tick.
                        if (_processedOrders.IndexOf(this) < 0) {
                            break;
                        }

                        DoAction(true);

                        timer--;
                    }

                    // Leaves the list and unsubscribes once done, however the loop ended.
                    _processedOrders.Remove(this);

                    if (SessionData.I != null) {
                        SessionData.I.OnDataChanged -= OnSessionDataChangedHandler;
                    }
                });

                // Stops resending once the session's current order is a different one, or has
                // reached CarOnRoad or a later state in the enum's order. Setting timer to 0 ends
                // the loop above.
                void OnSessionDataChangedHandler(bool changed)
                {
                    if (SessionData.I?.CurrentOrder?.OrderId != OrderId || SessionData.I?.CurrentOrder?.Stt >= WelviRex.App.Enums.OrderStt.CarOnRoad) {
                        _processedOrders.Remove(this);
                        timer = 0;
                    }
                }
            }

            public int OrderId { get; }

            public void DoAction(bool repeat = false)
            {
                SessionData.I?.SendOrderDriverCommand(_command, OrderId, _waitingDuration, 0, repeat ? MessageClasses.Repeat : MessageClasses.Normal);
            }
        }

        /// <summary>
        /// Asks for a hand-typed waiting time for the order in _orderSelectTime, which must be set
        /// before construction because the header and countdown read it. The dialog closes when the
        /// order's Timer reaches 0 or _orderSelectTime is cleared, and its Dismiss ends the Change
        /// flow.
        /// </summary>
        public sealed class OrderAssignmentEnterTimeDialog : UIPopupWindow
        {
            private readonly UIButton _btnCancel;
            private readonly UIButton _btnSend;
            /// <summary>
            /// Handlers are kept in fields so Dismiss can detach the same delegates that
            /// ShowAtLocation attached.
            /// </summary>
            private readonly EventHandler _cancelClick;
            private readonly UINumberEditBox _edtAmount;
            private readonly EventHandler _sendClick;

            public OrderAssignmentEnterTimeDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            public OrderAssignmentEnterTimeDialog(UIActivity context) : base(context)
            {
                //--

                Width  = ViewGroup.LayoutParams.MatchParent;
                Height = ViewGroup.LayoutParams.WrapContent;

                SetBackgroundDrawable(UIStyle.WindowMask);

                var layout = new UILinearLayout(context, -2, -1) {
                    Background = new UIRoundedCorners(UIConstants.BorderSizePX)
                };
                layout.SetPadding(UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX);

                //-- Title: Order (Укажите время подъездa)  (time in seconds)

                var headerLayout = new UILinearLayout(context, -2, -1) {
                    Orientation = Orientation.Horizontal
                };

                var headerText = new UILabelField(context, Resource.String.OrderWaitingDuration);

                var timeOutLabel = new UILabelField(context); //--  time in seconds

                headerLayout.SetGravity(GravityFlags.Center);
                headerLayout.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX,
                                        UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);
                headerText.Measure(0, 0);

                var imageEvent = new UIImageView(context, -1, _order.SubStt == WelviRex.App.Enums.OrderSubStt.CarSearchBroadcast ? Resource.Drawable.aaa202_address_05 : Resource.Drawable.aaa202_address_09,
                                                 true, false, new ViewGroup.LayoutParams(headerText.MeasuredHeight, headerText.MeasuredHeight));
                var imageSeparator = new UIImageView(context, -1, -1, false, false, new ViewGroup.LayoutParams(UIConstants.GroupDelimiterSizePX, headerText.MeasuredHeight));

                //--

                headerLayout.AddView(imageEvent);
                headerLayout.AddView(imageSeparator);
                headerLayout.AddView(headerText);
                headerLayout.AddView(timeOutLabel);

                layout.AddView(headerLayout);

                //-- Размещение заказа

                string requestMessage = Global.ResourceGetString(Resource.String.OrderEnterTime);
                layout.AddView(new UILabelField(context, requestMessage));

                _edtAmount = new UINumberEditBox(context, 0);

                _edtAmount.EditorAction += UIHelpers.TextViewActionHideKeyboard;
                layout.AddView(_edtAmount);

                //-- Кнопки управления: [Выбрать][ОТМЕНА]
                _btnSend = new UIButton(context, Resource.String.Send);
                _btnCancel = new UIButton(context, Resource.String.Cancel);

                //-- 
                var wl  = UIActivity.WorkWidthPX / 2;

                // Two buttons per row, each half the work width minus one menu indent.
                var btnLayoutParamSend = new RelativeLayout.LayoutParams(wl - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent); // ширина кнопок "Подтвердить" и "Отменить"
                btnLayoutParamSend.AddRule(LayoutRules.AlignParentLeft);

                var btnLayoutParamCstl = new RelativeLayout.LayoutParams(wl - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent); // ширина кнопок "Подтвердить" и "Отменить"
                btnLayoutParamCstl.AddRule(LayoutRules.AlignParentRight);

                var layBtn = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
                layBtn.SetPadding(layBtn.PaddingLeft, UIConstants.GroupDelimiterSizePX, layBtn.PaddingRight, layBtn.PaddingBottom);

                layBtn.AddView(_btnSend, btnLayoutParamSend);
                layBtn.AddView(_btnCancel, btnLayoutParamCstl);

                layout.AddView(layBtn);

                ContentView    = layout;
                this.Focusable = true;

                _cancelClick        = (s, e) => { Dismiss(); };
                _sendClick = (s, e) => {
                    ActivityDesktop bActivity;

                    lock (_instanceLocker) {
                        // Accepted values run from 1 to DriverOrderWaitingDurationMax, or to 180
                        // when settings are missing. For example, 0, or 200 under the default
                        // limit, shows an input error and leaves the dialog open.
                        int waitingDuration = _edtAmount?.ValueInt32 ?? 0;

                        if (waitingDuration <= 0 || waitingDuration > (ServiceSettings.I?.DriverOrderWaitingDurationMax ?? 180)) {
                            Global.I?.SetStatusAndShowMessage(Resource.String.ErrorNotCorrectInput);
                            return;
                        }

                        // If the Change flow ended in the meantime, Send does nothing.
                        if (_order == null || _orderSelectTime == null) {
                            return;
                        }

                        // The typed value becomes the confirmation's waiting duration, resent for
                        // the seconds the order has left.
                        _processedOrders.Add(new DataOrderProcessed(_order.OrderId, _orderSelectTime.Timer, OrderDriverCommands.Confirmation, waitingDuration));
                        _orderSelectTime = null;
                    }

                    //-- если в данный момент страница order, то переходим на страницу статуса - что бы заменить кнопки

                    bActivity = Global.I?.CurrentActivity as ActivityDesktop;

                    bActivity?.SetPage(ActivityDesktop.PageNumbers.Status);
                    
                    Dismiss();
                };

                //-- Update таймер сообщений - всегда в последнюю очередь
                timeOutLabel.PureText = _orderSelectTime?.Timer.ToString(CultureInfo.InvariantCulture);

                var isUpdateTimer = new Action(() => timeOutLabel.PureText = _orderSelectTime?.Timer.ToString(CultureInfo.InvariantCulture));

                ThreadPool.QueueUserWorkItem(o => {
                    // A null _orderSelectTime does not compare as greater than 0, so clearing it,
                    // as Send does, ends this loop just as a countdown reaching 0 does. The dialog
                    // then dismisses itself on the UI thread.
                    while (_orderSelectTime?.Timer > 0) {
                        Global.RunOnUiThread(() => isUpdateTimer());

                        Thread.Sleep(100);
                    }

                    Global.RunOnUiThread(Dismiss);
                });
            }

            /// <summary>
            /// Static, so it follows whatever order is in the Change flow rather than one fixed at
            /// construction.
            /// </summary>
            private static DataOrder _order => _orderSelectTime?.Order;

            public override void ShowAtLocation(View parent)
            {
                // Without a parent the dialog cannot open, so its Change-flow state is cleared
                // here. This includes _enterTime, which would otherwise keep Show from opening
                // other orders.
                if (parent == null) {
                    _orderSelectTime        = null;
                    _enterTime = null;
                    _enterTimeOrderId        = 0;
                    return;
                }

                //-- 2.4 Button Events

                _btnCancel.Click        += _cancelClick;
                _btnSend.Click += _sendClick;
                
                base.ShowAtLocation(parent);
            }

            /// <summary>
            /// Detaches every handler, then ends the Change flow by clearing the shared fields.
            /// </summary>
            public override void Dismiss()
            {
                if (_edtAmount != null) {
                    _edtAmount.EditorAction -= UIHelpers.TextViewActionHideKeyboard;
                }

                //-- 2.4  Подготовка к закрытию

                if (_btnCancel != null) {
                    _btnCancel.Click -= _cancelClick;
                }

                if (_btnSend != null) {
                    _btnSend.Click -= _sendClick;
                }

                _orderSelectTime        = null;
                _enterTime = null;
                _enterTimeOrderId        = 0;

                base.Dismiss();
            }
        }

        /// <summary>
        /// Returns the pair of RelativeLayout rules for the next answer button.
        /// </summary>
        private delegate Android.Widget.LayoutRules[] LayoutRulesDelegate();
    }
}

/*
 * Builds the localized notification and dialog texts for orders, stops, payments, client updates,
 * taximeter state and driver limits. Each method fetches a resource template with
 * Global.ResourceGetString and fills it with string.Format or concatenation. Values come from the
 * arguments and from shared singletons: SessionData.I, ServiceSettings.I, RegistersData and
 * Global.I. Most of these reads go through null-conditional operators with fallbacks, so a missing
 * session, settings or location gives a default value. Where an address is shown,
 * OrderListViewItem.GetFullAddressString is called on the point first and FullAddressString is
 * read only afterwards, so that call must stay ahead of the read. Money is formatted in invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BradeLin.Common;
using BradeLin.Common.Registers;
using BradeLin.Desktop;
using WelviRex.App;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using NorviVik;

namespace BradeLin.SolvoTia.RegisterMessages
{
    /// <summary>
    /// Builds localized notification texts. Money values arrive in hundredths and are divided by
    /// 100, so 12345 becomes "123.45".
    /// </summary>
    public static class MessageBuilder
    {
        /// <summary>
        /// The result has the form "&lt;AssignedOrder text&gt;: &lt;origin address&gt; (&lt;order
        /// id&gt;)", for example "…: &lt;address&gt; (42)".
        /// </summary>
        public static string AssignmentOrderString(DataOrder order)
        {
            // An order without an origin is swapped for the copy held in the session list with the
            // same id, under the list's lock. If there is no match, or no list, the original order
            // is kept.
            if (order.From == null)
            {
                // When SessionData.I is null, orders is null, the lock is skipped and the incoming
                // order is used as it is.
                var orders = SessionData.I?.Orders;
                if (orders?.SyncRoot != null)
                    lock (orders.SyncRoot)
                        order = orders.FirstOrDefault(o => o.OrderId == order.OrderId) ?? order;
            }

            // Fills From.FullAddressString in place. A missing origin shows "???".
            OrderListViewItem.GetFullAddressString(order.From, order, true);

            // IsNullOrWhiteSpace is used, so a blank address string also shows "???", not only a
            // null origin.
            var result = $"{Global.ResourceGetString(Resource.String.AssignedOrder)}: {(string.IsNullOrWhiteSpace(order.From?.FullAddressString) ? "???" : order.From.FullAddressString)} ({order.OrderId})";
            return result;
        }

        /// <summary>
        /// There is no session-list lookup here, unlike AssignmentOrderString, so an order whose
        /// From is null always shows "???".
        /// </summary>
        public static string OrderCaptureString(DataOrder order)
        {
            OrderListViewItem.GetFullAddressString(order.From, order, true);

            var result = $"{Global.ResourceGetString(Resource.String.CapturedOrder)}: {(string.IsNullOrWhiteSpace(order.From?.FullAddressString) ? "???" : order.From.FullAddressString)} ({order.OrderId})";
            return result;
        }

        public static string OrderPriceChangedString(DataOrder order)
        {
            var template = Global.ResourceGetString(Resource.String.OrderPriceChanged);
            // FactPayment is in hundredths, so 1500 becomes 15. The service's PaymentFormat is
            // used when set, otherwise "0.00", in invariant culture so the separator is a dot.
            var payment = Math.Round(order.FactPayment / 100d, 2);
            // When ServiceSettings.I is null, the format falls back to "0.00" and the currency
            // code is null, which concatenates as empty. FactPayment 1500 then gives "15.00 " with
            // a trailing space.
            var result = string.Format(template, payment.ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture) + " " + ServiceSettings.I?.CurrencyCode);
            return result;
        }

        /// <summary>
        /// Lists one line per field that differs between the incoming order and the listed copy.
        /// Returns an empty string when nothing differs.
        /// </summary>
        public static string OrderChangedString(DataOrder order, DataOrder orderInList)
        {
            // Each detected change appends one resource line followed by "\r\n". The final Trim
            // removes the last separator.
            var result = new Java.Lang.StringBuilder();

            // A substatus change is reported only when the main status stays the same.
            if (order.Stt == orderInList.Stt && order.SubStt != orderInList.SubStt)
            {
                // The line shows the incoming order's status text, so it names the new substatus
                // rather than the old one.
                result.Append(order.StatusText());
                result.Append("\r\n");
            }

            // Only a change into a preorder is reported. A preorder that turns into a regular
            // order adds no line.
            if (order.Preorder && !orderInList.Preorder)
            {
                result.Append(Global.ResourceGetString(Resource.String.ToPreorder));
                result.Append("\r\n");
            }

            // Both origins are rebuilt with the same flag before the comparison, so both strings
            // come from the same call.
            OrderListViewItem.GetFullAddressString(order.From, order, false);
            OrderListViewItem.GetFullAddressString(orderInList.From, orderInList, false);
            // Addresses are compared case-insensitively after both have been rebuilt with the same
            // flag.
            if (!string.Equals(order.From?.FullAddressString, orderInList.From?.FullAddressString, StringComparison.OrdinalIgnoreCase))
            {
                result.Append(Global.ResourceGetString(Resource.String.ChangedOriginCharged));
                result.Append("\r\n");
            }

            // Null against null compares equal here, and so does "Gate" against "gate". Null
            // against "" counts as a change.
            if (!string.Equals(order.Meet, orderInList.Meet, StringComparison.OrdinalIgnoreCase))
            {
                result.Append(Global.ResourceGetString(Resource.String.Meet));
                result.Append("\r\n");
            }

            // Car class and payment type below are compared by plain inequality, with no
            // normalization.
            if (order.CarClass != orderInList.CarClass)
            {
                result.Append(Global.ResourceGetString(Resource.String.CarClass));
                result.Append("\r\n");
            }

            // Provisions count as changed when the lengths differ or either side holds a value the
            // other lacks. Order and repeats are ignored, so {1,2} and {2,1} compare equal.
            if (order.Provisions?.Length != orderInList.Provisions?.Length
                || ((order.Provisions?.Any(x => orderInList.Provisions?.All(y => x != y) ?? true) ?? false)
                    || (orderInList.Provisions?.Any(x => order.Provisions?.All(y => x != y) ?? true) ?? false)))
            {
                result.Append(Global.ResourceGetString(Resource.String.Provisions));
                result.Append("\r\n");
            }

            // The loop stops at the first pair of points that differs. Arrays of different length,
            // or a null set against a non-null one, count as not equal.
            var destinationsEqual = true;
            // The lengths are compared through ?. so null against null gives null == null, which
            // is true. A null array against an empty one gives null against 0, which is false, and
            // marks the destinations as changed.
            if (order.ObjectPoints?.Length == orderInList.ObjectPoints?.Length)
            {
                // When both arrays are null, this guard skips the loop and destinationsEqual keeps
                // its initial true.
                if (order.ObjectPoints != null && orderInList.ObjectPoints != null)
                    for (var i = 0; destinationsEqual && i < order.ObjectPoints.Length; i++)
                    {
                        var op1 = order.ObjectPoints[i];
                        var op2 = orderInList.ObjectPoints[i];
                        // Each point is rebuilt against its own order before its string is read.
                        OrderListViewItem.GetFullAddressString(op1, order, false);
                        OrderListViewItem.GetFullAddressString(op2, orderInList, false);
                        // Two null points at the same index compare equal, since
                        // string.Equals(null, null) is true.
                        destinationsEqual = string.Equals(op1?.FullAddressString, op2?.FullAddressString, StringComparison.OrdinalIgnoreCase);
                    }
            }
            else
                destinationsEqual = false;
            // The destination line is added when the destinations differ. When both arrays are null,
            // destinationsEqual stays true and nothing is added.
            if (!destinationsEqual)
            {
                result.Append(Global.ResourceGetString(Resource.String.ChangedDestination));
                result.Append("\r\n");
            }

            if (order.PayType != orderInList.PayType)
            {
                result.Append(Global.ResourceGetString(Resource.String.PaymentMethod));
                result.Append("\r\n");
            }

            // When no branch appended anything, the builder is empty and "" is returned.
            return result.ToString().Trim();
        }

        /// <summary>
        /// Produces one row per order from the PreorderNotification template, with {0} as the time
        /// in "HH:mm" and {1} as the origin address. An empty list yields "".
        /// </summary>
        public static string PreorderNotificationString(List<DataOrder> orders)
        {
            var result = new Java.Lang.StringBuilder();

            var template = Global.ResourceGetString(Resource.String.PreorderNotification);
            foreach (var order in orders)
            {
                // A missing origin leaves the address argument empty rather than "???", unlike
                // most other builders here.
                OrderListViewItem.GetFullAddressString(order.From, order, true);
                // An order without a planned start shows the current time.
                var row = string.Format(template, (order.PlannedBegin ?? DateTime.Now).ToString("HH:mm"), order.From?.FullAddressString ?? "");
                result.Append(row);
                result.Append("\r\n");
            }

            return result.ToString().Trim();
        }

        /// <summary>
        /// This matches OrderPriceChangedString except for the template. FactPayment 999 becomes
        /// 9.99, printed as "9.99" under the default format, followed by the currency code.
        /// </summary>
        public static string OrderPaymentDoneString(DataOrder order)
        {
            var template = Global.ResourceGetString(Resource.String.OrderPaymentDone);
            var payment = Math.Round(order.FactPayment / 100d, 2);
            var result = string.Format(template, payment.ToString(ServiceSettings.I?.PaymentFormat ?? "0.00", CultureInfo.InvariantCulture) + " " + ServiceSettings.I?.CurrencyCode);
            return result;
        }

        /// <summary>
        /// With the default Undefined source and a status that is not Completed, the last branch is
        /// taken and only the address is shown.
        /// </summary>
        public static string OrderNotBelongToDriverString(DataOrder orderInQuery, DataOrder orderInList, OrderDriverDisappointmentSources disappointmentSource = OrderDriverDisappointmentSources.Undefined)
        {
            // The address is taken from the incoming order, falling back to the listed copy. It is
            // built using the listed copy's data.
            var orderPoint = orderInQuery.From ?? orderInList.From;
            OrderListViewItem.GetFullAddressString(orderPoint, orderInList, true);
            var address = string.IsNullOrWhiteSpace(orderPoint?.FullAddressString) ? "???" : orderPoint.FullAddressString;

            string result;
            // EventType maps the incoming status to an event. Only the Completed event is checked;
            // any other event falls through to the source checks.
            var eventRecord = OrdersHelper.EventType(orderInQuery.Stt);
            // A completed status takes priority over the source of the disappointment. Only the
            // Admin and Passenger variants also show the status text.
            if (eventRecord == OrderEvents.Completed)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderNotBelongToDriver2), address, orderInQuery.StatusText());
            else if (disappointmentSource == OrderDriverDisappointmentSources.Admin)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderNotBelongToDriver3), address, orderInQuery.StatusText());
            else if (disappointmentSource == OrderDriverDisappointmentSources.Passenger)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderNotBelongToDriver4), address, orderInQuery.StatusText());
            else if (disappointmentSource == OrderDriverDisappointmentSources.Driver)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderNotBelongToDriver5), address);
            else
                result = string.Format(Global.ResourceGetString(Resource.String.OrderNotBelongToDriver), address);
            // Completed, Admin and Passenger pass two arguments, the address and the status text.
            // Driver and the fallback pass only the address.
            return result;
        }

        /// <summary>
        /// The result has the form "&lt;StatusSetted text&gt; &lt;status text&gt; (&lt;address or
        /// ???&gt;)".
        /// </summary>
        public static string OrderStatusChangedString(DataOrder order)
        {
            OrderListViewItem.GetFullAddressString(order.From, order, true);

            var result = $"{Global.ResourceGetString(Resource.String.StatusSetted)} {order.StatusText()} ({(string.IsNullOrWhiteSpace(order.From?.FullAddressString) ? "???" : order.From.FullAddressString)})";
            return result;
        }

        /// <summary>
        /// The origin address fills {0} of the question template. A blank or missing address shows
        /// "???".
        /// </summary>
        public static string RefuseOrderQuestionString(DataOrder order)
        {
            OrderListViewItem.GetFullAddressString(order.From, order, true);
            return string.Format(Global.ResourceGetString(Resource.String.RefuseOrderQuestion), string.IsNullOrWhiteSpace(order.From?.FullAddressString) ? "???" : order.From.FullAddressString);
        }

        /// <summary>
        /// A null order or a null fee amount gives 0, shown as "0.00". This method always uses
        /// "0.00" and not the service's PaymentFormat. A fee of 2050 shows "20.50".
        /// </summary>
        public static string CloseOrderAgentFeeString(DataOrder order)
        {
            var result = string.Format(Global.ResourceGetString(Resource.String.CloseOrderAgentFee), Math.Round(((order?.AgentFeeFactAmount ?? 0)) / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture), ServiceSettings.I?.CurrencyCode);
            return result;
        }

        public static string AutoStayOnStopString(ManageRegisters.AutoStop stop)
        {
            // NUMBEROFCARS + 1 is shown, as the driver's position in the queue once they join: 3
            // cars already waiting gives 4.
            var result = string.Format(Global.ResourceGetString(Resource.String.AutoStayOnStop), stop.NM, stop.NUMBEROFCARS + 1);
            return result;
        }

        public static string StayOnStopString()
        {
            // When there are no stops or no shift, stop id 0 is looked up. A stop that isn't found
            // shows "???".
            var stopInfo = RegistersData.AutoStops == null ? null : RegistersData.Find(RegistersData.AutoStops, SessionData.I?.Shift?.STOPID ?? 0);
            // Without a shift, the queue position shown is 0 and stop id 0 is looked up, which
            // usually ends in "???".
            var result = string.Format(Global.ResourceGetString(Resource.String.StayOnStopHint), stopInfo == null ? "???" : stopInfo.NM, SessionData.I?.Shift?.STOPORDER ?? 0);
            return result;
        }

        /// <summary>
        /// {0} is the local app version and {1} is the server's version. The offer variant below
        /// passes the same two arguments to a different template.
        /// </summary>
        public static string ActivityLoginDlgConfirmClientUpdateString(string serverVersion)
        {
            var result = string.Format(Global.ResourceGetString(Resource.String.ActivityLoginConfirmClientUpdate), NorviVik.Platform.AppVersion, serverVersion);
            return result;
        }

        public static string ActivityLoginDlgOfferClientUpdateString(string serverVersion)
        {
            var result = string.Format(Global.ResourceGetString(Resource.String.ActivityLoginOfferClientUpdate), NorviVik.Platform.AppVersion, serverVersion);
            return result;
        }

        /// <summary>
        /// The checks use type tests in a fixed order, so subclasses match too. For example,
        /// FileNotFoundException derives from IOException and gets the device text.
        /// </summary>
        public static string ErrorClientUpdateString(Exception ex = null)
        {
            var result = Global.ResourceGetString(Resource.String.ErrorClientUpdate);
            // With a null or unrecognized exception, resId stays -1 and only the generic text is
            // returned.
            var resId = -1;
            if (ex is WelviRex.Exceptions.ServerError)
                resId = Resource.String.ErrorClientUpdateServer;
            else if (ex is WelviRex.Exceptions.NetworkError)
                resId = Resource.String.ErrorClientUpdateNetwork;
            else if (ex is System.IO.IOException)
                resId = Resource.String.ErrorClientUpdateDevice;
            // The detail is appended only when the resource lookup returns non-blank text.
            // Otherwise the generic message stands alone.
            var s = resId >= 0 ? Global.ResourceGetString(resId) : null;
            if (!string.IsNullOrWhiteSpace(s))
                result += ": " + s;
            return result;
        }

        /// <summary>
        /// The caller's text is appended verbatim after ": ". Null or blank text leaves only the
        /// generic message.
        /// </summary>
        public static string ErrorClientUpdateString(string text)
        {
            var result = Global.ResourceGetString(Resource.String.ErrorClientUpdate);
            if (!string.IsNullOrWhiteSpace(text))
                result += ": " + text;
            return result;
        }

        /// <summary>
        /// The sign number is passed straight into the template with no formatting.
        /// </summary>
        public static string ErrorDriverSignIsAbsentString(int sign)
        {
            return string.Format(Global.ResourceGetString(Resource.String.ErrorDriverSignIsAbsent), sign);
        }

        public static string TaximeterTariffSelectedAutomaticallyString(string name)
        {
            return string.Format(Global.ResourceGetString(Resource.String.TariffSelectedAutomatically), name);
        }

        /// <summary>
        /// percent is passed as given, with no scaling or clamping, so the caller must supply
        /// 0–100.
        /// </summary>
        public static string DownloadingUpdateString(long percent)
        {
            return string.Format(Global.ResourceGetString(Resource.String.DownloadingUpdate), percent);
        }

        /// <summary>
        /// Argument order: {0} funded, {1} currency, {2} amount, {3} fee, {4} balance. Each money
        /// value is divided by 100, so Funded 10000 shows "100.00".
        /// </summary>
        public static string PaymentsBalanceReplenishmentSuccessString(DataDriverPaymentBalanceReplenishmentResult data)
        {
            return string.Format(Global.ResourceGetString(Resource.String.PaymentsBalanceReplenishmentSuccess),
                Math.Round(data.Funded / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                ServiceSettings.I?.CurrencyCode,
                Math.Round(data.Amount / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                Math.Round(data.Fee / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                Math.Round(data.Balance / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// amount is in hundredths, so 5000 shows "50.00" followed by the currency code as {1}.
        /// </summary>
        public static string PaymentsBalanceReplenishmentConfirmationString(long amount)
        {
            return string.Format(Global.ResourceGetString(Resource.String.PaymentsBalanceReplenishmentConfirmation),
                Math.Round(amount / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                ServiceSettings.I?.CurrencyCode);
        }

        public static string CommandsCloseOrderDialogConfirmationString(long amount = 0)
        {
            // A zero or negative amount gives a plain question with no amount in it.
            if (amount <= 0)
                return Global.ResourceGetString(Resource.String.CommandsCloseOrder) + "?";

            // A positive amount such as 2550 becomes "25.50" and is passed as {0}, with the
            // currency as {1}.
            return string.Format(Global.ResourceGetString(Resource.String.CommandsCloseOrderWithPayment),
                Math.Round(amount / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                ServiceSettings.I?.CurrencyCode);
        }

        /// <summary>
        /// This uses the same amount conversion as the close-order dialog, but without a zero
        /// check, so 0 shows "0.00".
        /// </summary>
        public static string CommandsOwnOrderBillingConfirmationString(long amount)
        {
            return string.Format(Global.ResourceGetString(Resource.String.OwnOrderBillingConfirmation),
                Math.Round(amount / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                ServiceSettings.I?.CurrencyCode);
        }

        /// <summary>
        /// No template arguments are used; "?" is appended to turn the resource text into a
        /// question.
        /// </summary>
        public static string CommandsIdleDialogSwitchToTaximeterString()
        {
            return (Global.ResourceGetString(Resource.String.SwitchToTaximeter) + "?");
        }

        /// <summary>
        /// {0} is the profile balance, {1} is the service balance limit and {2} is the currency.
        /// Both values default to 0 when missing, and a BALANCE of -550 shows "-5.50".
        /// </summary>
        public static string BalanceTooLowString()
        {
            var result = string.Format(Global.ResourceGetString(Resource.String.BalanceTooLow),
                Math.Round((SessionData.I?.Profile?.BALANCE ?? 0) / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                Math.Round((ServiceSettings.I?.BalanceLimit ?? 0) / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture),
                ServiceSettings.I?.CurrencyCode);
            return result;
        }

        /// <summary>
        /// This and the next method append ": reason" only for a non-blank reason.
        /// </summary>
        public static string DriverCanNotPerformOrderString(string reason)
        {
            var result = Global.ResourceGetString(Resource.String.DriverCanNotPerformOrder);
            if (!string.IsNullOrWhiteSpace(reason))
                result += ": " + reason;
            return result;
        }

        public static string DriverCanNotPerformOperationString(string reason)
        {
            var result = Global.ResourceGetString(Resource.String.DriverCanNotPerformOperation);
            if (!string.IsNullOrWhiteSpace(reason))
                result += ": " + reason;
            return result;
        }

        /// <summary>
        /// Without a profile or an end time, the current time is shown, formatted as "dd.MM.yyyy
        /// HH:mm" in the current culture.
        /// </summary>
        public static string DriverBannedString()
        {
            var result = string.Format(Global.ResourceGetString(Resource.String.DriverBanned), (SessionData.I?.Profile?.FORBIDEND ?? DateTime.Now).ToString("dd.MM.yyyy HH:mm"));
            return result;
        }

        public static string DriverSpeedViolationString(ManageLocation.CurrentLocation location)
        {
            // Speed is converted from m/s to km/h with ×3600/1000, so 10 m/s becomes 36.0. The
            // limit is rounded to a whole number.
            var result = string.Format(Global.ResourceGetString(Resource.String.SpeedViolation), Math.Round((location.Speed * 3600 / 1000), 1).ToString("0.0", CultureInfo.InvariantCulture),
                Math.Round((location.SpeedLimit * 3600 / 1000)).ToString("0", CultureInfo.InvariantCulture));
            return result;
        }

        /// <summary>
        /// The takingTime value is passed in as minutes and shown as the count in the minute
        /// message.
        /// </summary>
        public static string OrderTakingString(int takingTime)
        {
            string result;
            // Positive values show the minutes left. Values below -1 show the out-of-time message.
            // Both 0 and -1 show the plain message.
            if (takingTime > 0)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderCountDownTakingMinuteMessage), takingTime);
            else if (takingTime < -1)
                result = Global.ResourceGetString(Resource.String.OrderCountDownTakingOutOfTimeMessage);
            else
                result = Global.ResourceGetString(Resource.String.OrderCountDownTakingMessage);
            return result;
        }

        /// <summary>
        /// Unlike OrderTakingString, there is no out-of-time branch here: zero and every negative
        /// value give the plain message.
        /// </summary>
        public static string OrderLateString(int latingTime)
        {
            string result;
            if (latingTime > 0)
                result = string.Format(Global.ResourceGetString(Resource.String.OrderCountDownLatingMinuteMessage), latingTime);
            else
                result = Global.ResourceGetString(Resource.String.OrderCountDownLatingMessage);
            return result;
        }

        /// <summary>
        /// A null message leaves the resource text followed by ": " and nothing after it.
        /// </summary>
        public static string ChatMessageDialogString(RegisterChats.RstChats message)
        {
            return Global.ResourceGetString(Resource.String.ChatMessageDialogNew) + ": " + message?.MSGTEXT;
        }

        public static string TaximeterAvailabilityString(Taximeter.Calculations.TaximeterAvailability availability)
        {
            // Every state except Available gets ": " followed by a reason. An unlisted value shows
            // "???".
            var result = Global.ResourceGetString(availability == Taximeter.Calculations.TaximeterAvailability.Available ? Resource.String.TaximeterAvailable : Resource.String.TaximeterNotAvailable);
            // The separator is added before the switch, so each non-Available branch only appends
            // its reason.
            if (availability != Taximeter.Calculations.TaximeterAvailability.Available)
                result += ": ";

            switch (availability)
            {
                case Taximeter.Calculations.TaximeterAvailability.Available:
                {
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.GPSTurnedOff:
                {
                    result += Global.ResourceGetString(Resource.String.GPSTurnedOff);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.TariffsAbsent:
                {
                    result += Global.ResourceGetString(Resource.String.TariffsAbsent);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.DriverNotLoggedIn:
                {
                    result += Global.ResourceGetString(Resource.String.DriverNotLoggedIn);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.DriverNotOnShift:
                {
                    result += Global.ResourceGetString(Resource.String.DriverNotOnShift);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.NoCurrentOrder:
                {
                    result += Global.ResourceGetString(Resource.String.NoCurrentOrder);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.CurrentOrderNotExecuted:
                {
                    result += Global.ResourceGetString(Resource.String.CurrentOrderNotExecuted);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.CurrentOrderNotCalculatingByTaximeter:
                {
                    result += Global.ResourceGetString(Resource.String.CurrentOrderNotCalculatingByTaximeter);
                    break;
                }
                case Taximeter.Calculations.TaximeterAvailability.CurrentOrderTaximeterForbidden:
                {
                    result += Global.ResourceGetString(Resource.String.CurrentOrderTaximeterForbidden);
                    break;
                }
                default:
                {
                    result += "???";
                    break;
                }
            }

            return result;
        }

        public static string StopFirstString()
        {
            // A speed of 5 m/s is shown as "18.0". A missing location at any level gives "0.0".
            var speed = Global.I?.Location?.CurrentLocation?.Clone;
            // When there is no current location, the speed shown is 0.0. The value is in km/h,
            // converted from m/s.
            return string.Format(Global.ResourceGetString(Resource.String.StopFirst), ((speed?.Speed ?? 0) * 3600 / 1000).ToString("0.0", CultureInfo.InvariantCulture));
        }
    }
}

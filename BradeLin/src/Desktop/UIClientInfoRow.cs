/*
 * Builds a one-line summary of the client for the driver who holds the order. The line has a
 * localized prefix, optionally the client's name and the last four phone digits, and the client's
 * completed/cancelled order counts. Which parts appear depends on the order's state and on two
 * ServiceSettings flags, and the row is hidden whenever none of them applies. The text is set in
 * the constructor through SetValue, and ApplyStyle sets its size.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;

using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Строка "Информация о клиенте" для UIMainLine.
    /// </summary>
    [Register(nameof(UIClientInfoRow))]
    internal sealed class UIClientInfoRow : UILinearLayout, IStylized
    {
        #region Constructor and fields

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="context"></param>
        public UIClientInfoRow(DataOrder order, Context context)
            : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        {
            Orientation = Android.Widget.Orientation.Horizontal;
            _txtClientInfo = new UITextView(context);
            _txtClientInfo.SetPadding(0, 0, 0, 0);
            SetValue(order);
            ApplyStyle();
            AddView(_txtClientInfo);
            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Строка информации о клиенте.
        /// </summary>
        readonly UITextView _txtClientInfo;

        #endregion

        #region Public methods

        /// <summary>
        ///     Применение стиля представления.
        /// </summary>
        public void ApplyStyle() => _txtClientInfo?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);

        /// <summary>
        ///     Установка информации в представление из данных.
        /// </summary>
        /// <param name="order"></param>
        public void SetValue(DataOrder order)
        {
            // The row stays hidden unless the order belongs to the current profile, did not come
            // from a dispatcher, and has reached ClientPickUpping or later. A free preorder is the
            // one case shown before that status.
            if (order.DriverId != SessionData.I?.Profile?.RID ||
                order.Source == OrderSources.Dispatcher || ((!order.Preorder || order.Stt != OrderStt.Free) &&
                                                            order.Stt < OrderStt.ClientPickUpping))
            {
                Visibility = ViewStates.Gone;
                return;
            }

            // Something is shown only if the client record is present, or if a setting allows a
            // non-empty name or non-empty phone digits to be shown.
            if (order.ClientPresent || ((
                                            (ServiceSettings.I?.OfferClientNameToDriver ?? false) &&
                                            !string.IsNullOrWhiteSpace(order.ClientName)) ||
                                        ((ServiceSettings.I?.OfferClientPhoneLast4ToDriver ?? false) &&
                                         !string.IsNullOrWhiteSpace(order.ClientPhoneLast4))))
            {
                var clientInfo = Global.ResourceGetString(Resource.String.Client);
                var isClientInfoAdded = false;
                // True when either display setting is on; it decides whether a placeholder is
                // appended when neither value could be added.
                var hideClientInfo = (ServiceSettings.I?.OfferClientNameToDriver ?? false) ||
                                     (ServiceSettings.I?.OfferClientPhoneLast4ToDriver ?? false);

                if ((ServiceSettings.I?.OfferClientNameToDriver ?? false) && !string.IsNullOrWhiteSpace(order.ClientName))
                {
                    clientInfo = clientInfo + " " + order.ClientName;
                    isClientInfoAdded = true;
                }
                if ((ServiceSettings.I?.OfferClientPhoneLast4ToDriver ?? false) &&
                    !string.IsNullOrWhiteSpace(order.ClientPhoneLast4))
                {
                    // Without a name this gives prefix + " #1234"; after a name, ", " and " #" are
                    // joined, so two spaces precede the '#'.
                    clientInfo = clientInfo + (isClientInfoAdded ? ", " : "") +
                                 " #" + order.ClientPhoneLast4;
                    isClientInfoAdded = true;
                }

                if (order.ClientPresent)
                {
                    // The completed count is total orders minus cancels, clamped at zero. For
                    // example, 10 orders with 3 cancels gives " (7/3)", and bad data never shows a
                    // negative number.
                    var count = Math.Max(order.ClientOrdersCount - order.ClientOrdersCancelsCount, 0);
                    var cancelsCount = Math.Max(order.ClientOrdersCancelsCount, 0);
                    // "???" is added only when the client is present, nothing was added before,
                    // and at least one display setting is on.
                    clientInfo = clientInfo + (isClientInfoAdded ? "" : hideClientInfo ? "???" : "") +
                                 " (" + count + "/" + cancelsCount + ")";
                }

                _txtClientInfo.Text = clientInfo;

                Visibility = ViewStates.Visible;
            }
            else
            {
                Visibility = ViewStates.Gone;
            }
        }

        #endregion
    }
}

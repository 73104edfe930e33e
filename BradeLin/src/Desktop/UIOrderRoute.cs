/*
 * Builds the view for one order: two bold note lines, then one address row per route stop starting
 * with the order's From point, then a blank spacer at the end. When route limiting is on and more
 * than three object points qualify, only the first two, an ellipsis row and the last point are
 * shown. The constructor builds the rows once. SetValue refills the same rows by index for another
 * order and adds rows only when a route needs more than exist. The held context is dropped on
 * detach, and SetValue does nothing while it is null.
 */
using Android.Content;
using Android.Graphics;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop {
    internal sealed class UIOrderRoute: UILinearLayout {
        /// <summary>
        /// Threshold on qualifying object points above which the route is shortened; for example 6
        /// points show From, p1, p2, …, p6.
        /// </summary>
        private const int RouteLimitedItems = 3;
        private const string Ellipsis = "…";

        /// <summary>
        /// Rows in the same order as they sit in _container, ellipsis row included, because
        /// SetValue updates them by position.
        /// </summary>
        private readonly List<UIAddressRow> _addressRowList;
        private readonly UILinearLayout _container;
        private readonly UITextView _txtNoteOrder;
        private readonly UITextView _txtXchgNote;
        private Context _context;
        /// <summary>
        /// Fixed at construction; SetValue applies the same limiting rule to every later order.
        /// </summary>
        private readonly bool _limitRoute;

        public UIOrderRoute(DataOrder order, Context context, bool limitRoute = false) : base(context, -2, -1) {
            _context = context;
            _limitRoute = limitRoute;
            _container = new UILinearLayout(context);
            _txtXchgNote = new UITextView(context) { AutoLinkMask = Global.I?.UserData?.ShowAutoLinks == true
                ? MatchOptions.All
                : default(MatchOptions)
            };
            _txtXchgNote.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
            _txtXchgNote.SetTypeface(null, TypefaceStyle.Bold);
            _txtXchgNote.Text = order.XchgNote;
            _txtXchgNote.Visibility = string.IsNullOrWhiteSpace(order.XchgNote) ? ViewStates.Gone : ViewStates.Visible;
            _txtNoteOrder = new UITextView(context) { AutoLinkMask = Global.I?.UserData?.ShowAutoLinks == true
                ? MatchOptions.All
                : default(MatchOptions)
            };
            _txtNoteOrder.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
            _txtNoteOrder.SetTypeface(null, TypefaceStyle.Bold);
            _txtNoteOrder.Text = order.NoteOrder;
            _txtNoteOrder.Visibility = string.IsNullOrWhiteSpace(order.NoteOrder) ? ViewStates.Gone : ViewStates.Visible;
            _addressRowList = new List<UIAddressRow>();
            _container.AddView(_txtXchgNote);
            _container.AddView(_txtNoteOrder);
            // Object points are used only for routes that pass IsOfferOrderRoute, and each must be
            // non-null and pass GetFullAddressString; any other order gives an empty list, so only
            // From can appear.
            var items = DataOrderExtended.IsOfferOrderRoute(order) && order.ObjectPoints?.Length > 0
                ? order.ObjectPoints.Where(x => x is not null && OrderListViewItem.GetFullAddressString(x, order, true)).ToList()
                : new();
            // Ограничение количества маршрутных точек: первые 2 и последняя:
            var limited = limitRoute && items.Count > RouteLimitedItems
                ? items.Take(2).ToList()
                : null;
            (limited ?? items).Insert(0, order.From);
            (limited ?? items).ForEach(x => {
                // From is checked here as well, so a From that fails GetFullAddressString gets no
                // row.
                if (OrderListViewItem.GetFullAddressString(x, order, true)) {
                    var addressRow = new UIAddressRow(context, OrderListViewItem.GetStopName(x), x.FullAddressString);
                    _container.AddView(addressRow);
                    _addressRowList.Add(addressRow);
                }
            });
            if (limited is not null) {
                var addressRowEllipsis = new UIAddressRow(context, Ellipsis, Ellipsis);
                _container.AddView(addressRowEllipsis);
                _addressRowList.Add(addressRowEllipsis);
                var lastPoint = items.Last();
                var addressRow = new UIAddressRow(context, OrderListViewItem.GetStopName(lastPoint), lastPoint.FullAddressString);
                _container.AddView(addressRow);
                _addressRowList.Add(addressRow);
            }
            // The spacer must stay the last child, because SetValue inserts new rows at ChildCount
            // - 1 to keep it at the bottom.
            _container.AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX));
            AddView(_container);
        }

        protected override void OnAttachedToWindow() {
            // Restores a context after a detach so SetValue can run again.
            _context = _context ?? Global.I?.CurrentActivity;
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow() {
            base.OnDetachedFromWindow();
            // Releases the context while the view is off screen.
            _context = null;
        }

        public void SetValue(DataOrder order, Context context) {
            _context = context;
            // Without a context nothing is updated, not even the two notes.
            if (_context is null) return;
            _txtXchgNote.Text = order.XchgNote;
            _txtXchgNote.Visibility = string.IsNullOrWhiteSpace(order.XchgNote) ? ViewStates.Gone : ViewStates.Visible;
            _txtNoteOrder.Text = order.NoteOrder;
            _txtNoteOrder.Visibility = string.IsNullOrWhiteSpace(order.NoteOrder) ? ViewStates.Gone : ViewStates.Visible;
            // Blanks every existing row first, so rows beyond the new route's length show nothing
            // instead of the previous order's stops.
            _addressRowList?.ForEach(p => p.SetValue(null, null));
            var items = DataOrderExtended.IsOfferOrderRoute(order) && order.ObjectPoints?.Length > 0
                ? order.ObjectPoints.Where(x => x is not null && OrderListViewItem.GetFullAddressString(x, order, true)).ToList()
                : new();
            var limited = _limitRoute && items.Count > RouteLimitedItems
                ? items.Take(2).ToList()
                : null;
            // Copying items keeps it free of From, so items.Last() below still returns the last
            // route point.
            var shown = limited ?? items.ToList();
            shown.Insert(0, order.From);
            // Filtering after the insert drops a From that fails the check, and the null ellipsis
            // marker is added only afterwards, so it never reaches GetFullAddressString.
            shown = shown.Where(x => OrderListViewItem.GetFullAddressString(x, order, true)).ToList();
            if (limited is not null) {
                // A null entry marks the ellipsis row.
                shown.Add(null);
                shown.Add(items.Last());
            }
            if (_addressRowList is not null) {
                int i = 0;
                foreach (var p in shown) {
                    var name = p is null ? Ellipsis : OrderListViewItem.GetStopName(p);
                    var address = p is null ? Ellipsis : p.FullAddressString;
                    if (i < _addressRowList.Count) {
                        _addressRowList[i++].SetValue(name, address);
                    } else {
                        var addressRow = new UIAddressRow(_context, name, address);
                        // A route longer than any shown before gets extra rows, placed just before
                        // the trailing spacer.
                        _container.AddView(addressRow, _container.ChildCount - 1);
                        _addressRowList.Add(addressRow);
                        i++;
                    }
                }
            }
        }
    }
}

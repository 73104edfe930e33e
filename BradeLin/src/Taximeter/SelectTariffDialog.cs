/*
 * Builds a full-screen popup that lists tariffs as radio-button rows and reports the chosen one
 * through a callback. The rows come from the given selectable ids, or from every tariff the
 * taximeter reports as selectable. An optional automatic-choice row can come first, and it reports
 * null. Show wraps the callback so that an ActivityCommandsTaximeter host is finished before the
 * caller's callback runs. Choosing a row, or tapping the outer layout, dismisses the popup, and
 * Dismiss raises the session data-changed event.
 */
using Android.Graphics.Drawables;
using Android.Views;
using System;
using System.Linq;
using BradeLin.UI;

namespace BradeLin.Taximeter
{
    /// <summary>
    /// Отображает окно с выбором тарифа
    /// </summary>
    internal sealed class SelectTariffDialog : UIPopupWindow
    {
        /// <summary>
        /// A null argument means automatic tariff selection.
        /// </summary>
        public delegate void TariffSelectedDelegate(OrderCalculations.TariffAndRule tariffId);
        
        private readonly UILinearLayout _contentView;
        /// <summary>
        /// Kept so Dismiss can unsubscribe exactly the delegate that was added.
        /// </summary>
        private readonly EventHandler _contentViewClick;

        /// <summary>
        /// Мост для Xamarin
        /// </summary>
        public SelectTariffDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private SelectTariffDialog(UIActivity context, System.Collections.Generic.List<OrderCalculations.TariffAndRule> selectableIds = null, TariffSelectedDelegate onSelected = null, bool autoSelectEnabled = true)
            : base(context)
        {
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.MatchParent;
            SetBackgroundDrawable(UIStyle.WindowMask);

            var defaultMargin = UIConstants.BaseLayoutHorizontalIndentPX;
            _contentView = new UILinearLayout(context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            _contentView.SetGravity(GravityFlags.Center);

            _contentViewClick = (s, a) => { Dismiss(); };
            _contentView.Click += _contentViewClick;

            var title = new UITextView(context, Resource.String.Settings_Message_TariffsDialog, false)
            {
                LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };
            title.SetPadding(defaultMargin, defaultMargin, defaultMargin, defaultMargin);

            var scrollView = new UIScrollView(context, height: ViewGroup.LayoutParams.MatchParent)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            };
            var contentViewList = new UILinearLayout(context);
            contentViewList.SetGravity(GravityFlags.CenterVertical | GravityFlags.Left);

            // The current tariff is marked only when it was picked manually; otherwise the
            // automatic row is the one shown checked.
            var currentTariffId = Calculations.TaximeterCalculate.CurrentTariffSelectedManually ? Calculations.TaximeterCalculate.CurrentTariffId : null;
            var wholeParams = Calculations.TaximeterCalculate.Parameters;
            var tariffs = wholeParams?.Tariffs;
            // A non-empty selectableIds list filters by exact key match; a null or empty list
            // falls back to TariffSelectable on each tariff's parameters.
            if (selectableIds?.Count > 0)
                tariffs = tariffs?.Where(x => selectableIds.Any(y => y == x.Key)).ToDictionary(x => x.Key, x => x.Value);
            else
                tariffs = tariffs?.Where(x => Calculations.TaximeterCalculate.TariffSelectable(x.Value.Parameters)).ToDictionary(x => x.Key, x => x.Value);
            if (autoSelectEnabled)
            {
                contentViewList.AddView(new UIHorizontalDelimiter(context));
                contentViewList.AddView(new TariffListItem(Global.ResourceGetString(Resource.String.Settings_Message_AutoTariff), currentTariffId is null, context, (s, a) =>
                {
                    onSelected?.Invoke(null);
                    Dismiss();
                }));
            }
            if (tariffs is not null)
            {
                // Example: keys for tariffs A and B make this true, so a row with a rule reads
                // "Name - Rule"; if every key belongs to tariff A, only the rule is shown. Rows
                // without a rule always show the tariff name.
                var manyTariffs = tariffs.Keys.Select(x => x.Tariff).Distinct().Count() > 1;
                foreach (var item in tariffs.Select(tariff => new TariffListItem(
                    !string.IsNullOrWhiteSpace(tariff.Value.Rule) ? (manyTariffs ? tariff.Value.Name + " - " + tariff.Value.Rule : tariff.Value.Rule) : tariff.Value.Name,
                    tariff.Key == currentTariffId, context, (s, a) =>
                    {
                        // Each row's handler captures its own key, so the callback receives the
                        // tariff of the row that was tapped.
                        onSelected?.Invoke(tariff.Key);
                        Dismiss();
                    })))
                {
                    // A delimiter precedes every row, including the automatic one.
                    contentViewList.AddView(new UIHorizontalDelimiter(context));
                    contentViewList.AddView(item);
                }
            }
            scrollView.AddView(contentViewList);

            var notificationContainer = new UILinearLayout(context, height: ViewGroup.LayoutParams.MatchParent)
            {
                Background = new UIRoundedCorners()
            };
            notificationContainer.SetPadding(defaultMargin, defaultMargin, defaultMargin, defaultMargin);
            notificationContainer.SetGravity(GravityFlags.Center);
            notificationContainer.AddView(title);
            notificationContainer.AddView(scrollView);
            _contentView.AddView(notificationContainer);

            ContentView = _contentView;
            Focusable = true;
        }

        /// <summary>
        /// Показать диалоговое окно для выбора тарифа
        /// </summary>
        public static void Show(UIActivity context, System.Collections.Generic.List<OrderCalculations.TariffAndRule> selectableIds = null, TariffSelectedDelegate onSelected = null, bool autoSelectEnabled = true)
        {
            // Without a container there is no anchor view, so nothing is shown.
            if (context?.Container is null)
                return;

            // The host activity is finished before the caller's callback runs.
            var dialog = new SelectTariffDialog(context, selectableIds, tariff =>
            {
                if (context is ActivityCommandsTaximeter activity)
                    activity.Finish();
                onSelected?.Invoke(tariff);
            }, autoSelectEnabled);
            dialog.ShowAtLocation(context.Container);
        }

        /// <summary>
        /// Unsubscribes the outer click handler and then notifies session listeners with false;
        /// this runs both after a choice and after an outside tap.
        /// </summary>
        public override void Dismiss()
        {
            if (_contentView is not null)
                _contentView.Click -= _contentViewClick;

            base.Dismiss();
            Common.SessionData.I?.RaiseOnDataChanged(false);
        }

        /// <summary>
        /// One tariff row: a square radio button a seventh of the work width wide, e.g. 100 px for
        /// a 700 px width, followed by a label; tapping the button forwards to the row's own Click
        /// through CallOnClick.
        /// </summary>
        internal sealed class TariffListItem : UILinearLayout
        {
            public TariffListItem(string name, bool selected, Android.Content.Context context, EventHandler eventHandler) : base(context)
            {
                _eventHandler = eventHandler;

                Orientation = Android.Widget.Orientation.Horizontal;
                SetGravity(GravityFlags.CenterVertical | GravityFlags.Left);
                var size = UIActivity.WorkWidthPX / 7;
                var rb = new UIRadioButton(context, -1, (s, a) => { CallOnClick(); })
                {
                    LayoutParameters = new ViewGroup.LayoutParams(size, size),
                    Checked = selected
                };
                var tv = new UITextView(context, name);
                AddView(rb);
                AddView(tv);
            }

            private readonly EventHandler _eventHandler;
            private bool _attached = false;

            /// <summary>
            /// The row handler is added on attach and removed on detach; _attached keeps repeated
            /// attach calls from subscribing it twice.
            /// </summary>
            protected override void OnAttachedToWindow()
            {
                if (!_attached)
                {
                    _attached = true;
                    Click += _eventHandler;
                }
                base.OnAttachedToWindow();
            }

            protected override void OnDetachedFromWindow()
            {
                base.OnDetachedFromWindow();
                Click -= _eventHandler;
                _attached = false;
            }
        }
    }
}

/*
 * Builds a scrollable settings page for automatic order capture. It has two checkboxes, one for
 * enabling capture and one for confirmation, then paired number boxes and seek bars for capture
 * time, minimum price, radius and distance to the order. Each value is read from
 * Global.I.UserData, clamped to limits taken from ServiceSettings.I or from fallbacks, and kept in
 * a private field. Both controls of a pair update that field and keep each other in step. Nothing
 * is saved while the user edits; ApplyChanges later copies the fields back to UserData.
 */
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex;

namespace BradeLin.Settings
{
    public class CaptureSettingsView : SettingsInnerView
    {
        private readonly UIScrollView _view;
        /// <summary>
        /// Falls back to 1000 when ServiceSettings.I is null or the configured maximum is zero or
        /// negative, because a lifted comparison of null with 0 is false. The same rule gives 1000
        /// for _radiusMax and 180 for _timeMax.
        /// </summary>
        private readonly int _distanceMax = ServiceSettings.I?.DriverOrderCarToStartDrivingDistanceMax > 0 ? ServiceSettings.I.DriverOrderCarToStartDrivingDistanceMax : 1000; // Максимальное расстояние до заказа
        private readonly int _radiusMax = ServiceSettings.I?.DriverOrderCarToStartLinearDistanceMax > 0 ? ServiceSettings.I.DriverOrderCarToStartLinearDistanceMax : 1000; // Максимальный радиус, в котором ищется расстояние до заказа
        private readonly int _timeMax = ServiceSettings.I?.DriverOrderWaitingDurationMax > 0 ? ServiceSettings.I.DriverOrderWaitingDurationMax : 180; // Максимальное время принятия заказа (минут)
        /// <summary>
        /// The minimum is zero only when the service allows taking orders without a time; otherwise
        /// capture time cannot go below 5.
        /// </summary>
        private readonly int _timeMin = ServiceSettings.I?.DriverOrderTakeWithoutTime == true ? 0 : 5; // Минимальное время принятия заказа (минут)
        /// <summary>
        /// These fields hold the edited values from construction until ApplyChanges writes them
        /// back; after construction only the control handlers change them.
        /// </summary>
        private bool _confirmation;
        private float _distance;
        private bool _enabled;
        private int _minPrice;
        private float _radius;
        private int _time;

        public CaptureSettingsView(ActivityFilterSettings mainView)
        {
            _view = new UIScrollView(mainView, -1);

            // Основной layout
            UILinearLayout layoutMain = new UILinearLayout(mainView, -2, -1);

            // Each row gives its edit box a fifth of the work width and its caption half.
            int pxEditWidth = UIActivity.WorkWidthPX / 5;
            int pxCaptionWidth = UIActivity.WorkWidthPX / 2;
            // Declared as null first so the edit box and seek bar lambdas can refer to each other;
            // each handler returns early until both controls have been assigned.
            UINumberEditBox tbTime = null;
            UISeekBar skTime = null;

            // Capture starts enabled only when the user flag is set and the service allows auto
            // capture; a missing Global.I or UserData counts as off.
            _enabled = Global.I?.UserData?.AutoCaptureEnabled == true && ServiceSettings.I?.DriverCanAutoCaptureOrders == true;
            _confirmation = Global.I?.UserData?.AutoCaptureConfirmation ?? false;

            // Both checkboxes are disabled when the service does not allow auto capture, so in
            // that case _enabled keeps the false it got above.
            UICheckBox cbEnable = new UICheckBox(mainView, _enabled, Resource.String.capture_enable, (s, a) => _enabled = a.IsChecked) {Enabled = ServiceSettings.I?.DriverCanAutoCaptureOrders == true};
            UICheckBox cbConfirm = new UICheckBox(mainView, _confirmation, Resource.String.capture_confirmation, (s, a) =>
            {
                _confirmation = a.IsChecked;
                // With confirmation on, the time controls are disabled. They are created in the
                // same state through Enabled = !_confirmation.
                tbTime.Enabled = skTime.Enabled = !_confirmation;
            }) {Enabled = ServiceSettings.I?.DriverCanAutoCaptureOrders == true};

            layoutMain.AddView(cbEnable);
            layoutMain.AddView(cbConfirm);

            //
            // Время захвата заказа
            //
            _time = Global.I?.UserData?.AutoCaptureTime ?? 0;
            // Clamps the stored time into [_timeMin, _timeMax]; with limits 5 and 180, a stored 0
            // becomes 5 and 200 becomes 180.
            _time = System.Math.Max(System.Math.Min(_time, _timeMax), _timeMin);
            // Время
            UILinearLayout layoutTime = new UILinearLayout(mainView, -2, -1) {Orientation = Orientation.Horizontal};
            UILabelField lfTime = new UILabelField(mainView, Resource.String.capture_time, false, -1) {LayoutParameters = new ViewGroup.LayoutParams(pxCaptionWidth, -2)};
            tbTime = new UINumberEditBox(mainView, _time, 0, true, (s, a) =>
            {
                if (tbTime == null || skTime == null) return;

                // Out-of-range input is written back into the box, so the box never holds a time
                // the seek bar cannot show.
                _time = tbTime.ValueInt32;

                if (_time < _timeMin)
                {
                    tbTime.ValueInt32 = _time = _timeMin;
                }
                else if (_time > _timeMax)
                {
                    tbTime.ValueInt32 = _time = _timeMax;
                }

                // The seek bar counts from zero, so its position is the time minus _timeMin. With
                // a minimum of 5 and a maximum of 180, a time of 30 gives progress 25 on a bar
                // whose Max is 175.
                skTime.Progress = _time - _timeMin;
            }) {LayoutParameters = new ViewGroup.LayoutParams(pxEditWidth, -2), Enabled = !_confirmation};
            UITextView tvTime = new UITextView(mainView, GlobalResources.I?.StringMinutes);
            skTime = new UISeekBar(mainView, (s, a) =>
            {
                if (tbTime == null || skTime == null) return;

                // Writes to the box only when the bar position disagrees with _time, so a bar move
                // made by the edit handler is not pushed back into the box.
                if (a.Progress + _timeMin != _time) tbTime.ValueInt32 = _time = a.Progress + _timeMin;
            }) {Max = _timeMax - _timeMin, Progress = _time - _timeMin, Enabled = !_confirmation};

            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            layoutTime.AddView(lfTime);
            layoutTime.AddView(tbTime);
            layoutTime.AddView(tvTime);
            layoutMain.AddView(layoutTime);
            layoutMain.AddView(skTime);

            //
            // Минимальная цена
            //
            _minPrice = Global.I?.UserData?.AutoCaptureMinPrice ?? 0;
            // Price is clamped to 0..500, the same 500 used as the seek bar's Max, so the bar can
            // always show the starting value.
            _minPrice = System.Math.Max(System.Math.Min(_minPrice, 500), 0);
            // Сумма
            UILinearLayout layoutPrice = new UILinearLayout(mainView, -2, -1) {Orientation = Orientation.Horizontal};
            UILabelField lfPrice = new UILabelField(mainView, Resource.String.capture_min_price, false, -1)
                {LayoutParameters = new ViewGroup.LayoutParams(pxCaptionWidth, -2)};
            UINumberEditBox tbPrice = null;
            UISeekBar skPrice = null;
            tbPrice = new UINumberEditBox(mainView, _minPrice, 0, true, (s, a) =>
            {
                if (tbPrice == null || skPrice == null) return;

                _minPrice = tbPrice.ValueInt32;
                // Only the upper bound is checked here, against the bar's Max; typing 750 puts 500
                // back into the box.
                if (_minPrice > skPrice.Max) tbPrice.ValueInt32 = _minPrice = skPrice.Max;

                skPrice.Progress = _minPrice;
            }) {LayoutParameters = new ViewGroup.LayoutParams(pxEditWidth, -2)};
            UITextView tvPrice = new UITextView(mainView, ServiceSettings.I?.CurrencyCode);
            skPrice = new UISeekBar(mainView, (s, a) =>
            {
                if (tbPrice == null || skPrice == null) return;

                // As with the time bar, the box is rewritten only when the position differs from
                // _minPrice, which keeps the two handlers from echoing each other.
                if (a.Progress != _minPrice) tbPrice.ValueInt32 = _minPrice = a.Progress;
            }) {Max = 500, Progress = _minPrice};

            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 3));
            layoutMain.AddView(new UIHorizontalDelimiter(mainView, 1));
            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            layoutPrice.AddView(lfPrice);
            layoutPrice.AddView(tbPrice);
            layoutPrice.AddView(tvPrice);
            layoutMain.AddView(layoutPrice);
            layoutMain.AddView(skPrice);

            //
            // Область посадки
            //
            _radius = Global.I?.UserData?.AutoCaptureRadius ?? 0;
            // Clamps the stored radius into 0.._radiusMax before it seeds the box and bar.
            _radius = System.Math.Max(System.Math.Min(_radius, _radiusMax), 0);
            // Дистанция
            UILinearLayout layoutRadius = new UILinearLayout(mainView, -2, -1) {Orientation = Orientation.Horizontal};
            UILabelField lfRadius = new UILabelField(mainView, Resource.String.capture_radius, false, -1) {LayoutParameters = new ViewGroup.LayoutParams(pxCaptionWidth, -2)};
            UIFloatNumberEditBox tbRadius = null;
            UISeekBar skRadius = null;
            tbRadius = new UIFloatNumberEditBox(mainView, _radius, 0, true, (s, a) =>
            {
                if (tbRadius == null || skRadius == null) return;

                try
                {
                    // A blank box counts as 0. Commas become dots and the text is parsed with the
                    // invariant culture, so "2,5" and "2.5" both give 2.5. Text that fails to
                    // parse also gives 0.
                    _radius = string.IsNullOrWhiteSpace(a.Text.ToString()) ? 0 : float.Parse(a.Text.ToString().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    _radius = 0;
                }

                // The bar moves in half steps, so its position is the value doubled and truncated:
                // 2.7 gives 5, which the bar shows as 2.5, while _radius keeps 2.7. Above Max, for
                // example 1200 against a maximum of 1000, the position is held at 2000 and the box
                // is rewritten as 1000.
                int progress = (int) (_radius / 0.5f);
                if (progress > skRadius.Max)
                {
                    progress = skRadius.Max;
                    tbRadius.ValueFloat = progress * 0.5f;
                }

                skRadius.Progress = progress;
            }) {LayoutParameters = new ViewGroup.LayoutParams(pxEditWidth, -2)};
            UITextView tvRadius = new UITextView(mainView, GlobalResources.I?.StringKilometers);
            skRadius = new UISeekBar(mainView, (s, a) =>
            {
                if (tbRadius == null || skRadius == null) return;

                float fltr = a.Progress * 0.5f;
                // The value is taken from the seek bar only when its step differs from the step of
                // the current value, so changes that come back from the edit box do not round its
                // value down to a step.
                if (a.Progress != (int) (_radius / 0.5f)) tbRadius.ValueFloat = _radius = fltr;
            }) {Max = (int) (_radiusMax / 0.5f), Progress = (int) (_radius / 0.5f)};

            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
            layoutMain.AddView(new UIHorizontalDelimiter(mainView, 1));
            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            layoutRadius.AddView(lfRadius);
            layoutRadius.AddView(tbRadius);
            layoutRadius.AddView(tvRadius);
            layoutMain.AddView(layoutRadius);
            layoutMain.AddView(skRadius);

            //
            // Расстояние до заказа
            //
            _distance = Global.I?.UserData?.AutoCaptureDistance ?? 0;
            // Clamps the stored distance into 0.._distanceMax, mirroring the radius setup.
            _distance = System.Math.Max(System.Math.Min(_distance, _distanceMax), 0);
            // Дистанция
            UILinearLayout layoutDistance = new UILinearLayout(mainView, -2, -1) {Orientation = Orientation.Horizontal};
            UILabelField lfDistance = new UILabelField(mainView, Resource.String.capture_distance, false, -1) {LayoutParameters = new ViewGroup.LayoutParams(pxCaptionWidth, -2)};
            UIFloatNumberEditBox tbDistance = null;
            UISeekBar skDistance = null;
            tbDistance = new UIFloatNumberEditBox(mainView, _distance, 0, true, (s, a) =>
            {
                if (tbDistance == null || skDistance == null) return;

                try
                {
                    _distance = string.IsNullOrWhiteSpace(a.Text.ToString()) ? 0 : float.Parse(a.Text.ToString().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    _distance = 0;
                }

                // This uses the same half-step mapping as the radius box, so 3.2 maps to position
                // 6.
                int progress = (int) (_distance / 0.5f);
                if (progress > skDistance.Max)
                {
                    progress = skDistance.Max;
                    tbDistance.ValueFloat = progress * 0.5f;
                }

                skDistance.Progress = progress;
            }) {LayoutParameters = new ViewGroup.LayoutParams(pxEditWidth, -2)};
            UITextView tvDistance = new UITextView(mainView, GlobalResources.I?.StringKilometers);
            skDistance = new UISeekBar(mainView, (s, a) =>
            {
                if (tbDistance == null || skDistance == null) return;

                float fltr = a.Progress * 0.5f;
                // With _distance at 3.2, a bar event at position 6 leaves it untouched, while
                // moving to 7 sets both the field and the box to 3.5.
                if (a.Progress != (int) (_distance / 0.5f)) tbDistance.ValueFloat = _distance = fltr;
            }) {Max = (int) (_distanceMax / 0.5f), Progress = (int) (_distance / 0.5f)};

            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
            layoutMain.AddView(new UIHorizontalDelimiter(mainView, 1));
            layoutMain.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            layoutDistance.AddView(lfDistance);
            layoutDistance.AddView(tbDistance);
            layoutDistance.AddView(tvDistance);
            layoutMain.AddView(layoutDistance);
            layoutMain.AddView(skDistance);

            // The distance controls are editable only when the user's geo distance service flag is
            // on; ApplyChanges still writes the distance either way.
            tbDistance.Enabled = skDistance.Enabled = Global.I?.UserData?.UseGeoDistanceService == true;

            _view.AddView(layoutMain);
        }

        public override View View => _view;
        public override string Title => _view.Resources.GetString(Resource.String.capture_title);

        /// <summary>
        /// Copies all six edited fields into UserData, and nothing is saved when UserData is
        /// missing. The enable flag is ANDed again with the service permission, so it is stored as
        /// false whenever the service disallows auto capture.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();

            if (Global.I?.UserData == null) return;

            Global.I.UserData.AutoCaptureMinPrice = _minPrice;
            Global.I.UserData.AutoCaptureRadius = _radius;
            Global.I.UserData.AutoCaptureDistance = _distance;
            Global.I.UserData.AutoCaptureTime = _time;
            Global.I.UserData.AutoCaptureConfirmation = _confirmation;
            Global.I.UserData.AutoCaptureEnabled = _enabled && ServiceSettings.I.DriverCanAutoCaptureOrders;
        }
    }
}

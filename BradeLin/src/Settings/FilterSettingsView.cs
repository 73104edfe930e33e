/*
 * Builds a scrollable editor for order-filter preferences: an on/off switch, a show-unsuitable
 * switch, and three number box plus seek bar pairs for minimum price, radius and driving distance.
 * The constructor loads each value from the user data, clamps it into range, and keeps the box,
 * the bar and a private field in step through their change handlers. Edits stay only in the
 * private fields until ApplyChanges copies them into the user data, so without that call the
 * stored settings are unchanged.
 */
namespace BradeLin.Settings
{
	using System;
	using System.Globalization;
	using Android.Text;
	using Android.Views;
	using Android.Widget;
	using Common;
	using UI;
	using WelviRex;

	public class FilterSettingsView : SettingsInnerView
	{
		/// <summary>
		/// Upper limit for the distance value, taken from the service settings when it is positive
		/// and otherwise 1000; a missing settings object also gives 1000.
		/// </summary>
		readonly int _distanceMax = ServiceSettings.I?.DriverOrderCarToStartDrivingDistanceMax > 0 ? ServiceSettings.I.DriverOrderCarToStartDrivingDistanceMax : 1000;
		readonly UIScrollView _view;
		/// <summary>
		/// Same rule as the distance limit, applied to the radius.
		/// </summary>
		readonly int _radiusMax = ServiceSettings.I?.DriverOrderCarToStartLinearDistanceMax > 0 ? ServiceSettings.I.DriverOrderCarToStartLinearDistanceMax : 1000;
		float _distance;
		bool _enabled;
		int _minPrice;
		float _radius;
		bool _showUnsuitable;

		public FilterSettingsView(ActivityFilterSettings mainView)
		{
			_view = new UIScrollView(mainView, ViewGroup.LayoutParams.MatchParent);
			{
				UILinearLayout container = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
				// Editors get a fifth of the work width and labels half, so label, box and unit
				// sit side by side in one row.
				int editorWidthPX = UIActivity.WorkWidthPX / 5;
				int labelWidthPX = UIActivity.WorkWidthPX / 2;
				// Filtering is on only when the user turned it on and the service lets drivers
				// filter orders; without that permission the checkbox below is also disabled.
				_enabled = (Global.I?.UserData?.FilterEnabled ?? false)
					&& (ServiceSettings.I?.DriverCanFiltrateOrders ?? false);
				_showUnsuitable = Global.I?.UserData?.FilterShowUnsuitable ?? false;
				UICheckBox chbEnabled = new UICheckBox(mainView, _enabled, Resource.String.stringSettingsFilterEnabled, (s, a) => _enabled = a.IsChecked)
				{ Enabled = ServiceSettings.I?.DriverCanFiltrateOrders ?? false };
				UICheckBox chbShowUnsuitable = new UICheckBox(mainView, _showUnsuitable, Resource.String.stringSettingsFilterShowUnsuitable, (s, a) => _showUnsuitable = a.IsChecked);
				container.AddView(chbEnabled);
				container.AddView(chbShowUnsuitable);
				_minPrice = Global.I?.UserData?.FilterMinPrice ?? 0;
				// Price is held to 0..500, the seek bar's range, so a stored 750 loads as 500.
				_minPrice = Math.Max(Math.Min(_minPrice, 500), 0);
				UILinearLayout priceLayout = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { Orientation = Orientation.Horizontal };
				UILabelField priceLabel = new UILabelField(mainView, Resource.String.stringPrice, false, ViewGroup.LayoutParams.MatchParent) { LayoutParameters = new ViewGroup.LayoutParams(labelWidthPX, ViewGroup.LayoutParams.WrapContent) };
				// Both controls are declared as null first so each handler can capture both; the
				// guard inside ignores any callback that fires before both assignments finish,
				// such as one raised while an object initializer sets Progress.
				UINumberEditBox tbPrice = null;
				SeekBar skPrice = null;
				tbPrice = new UINumberEditBox(mainView, _minPrice, 0, true, (s, a) =>
				{
					if (tbPrice is null || skPrice is null) return;
					_minPrice = tbPrice.ValueInt32;
					// Typing past the bar's maximum snaps the value and the box back to it:
					// entering 700 leaves 500 in both.
					if (_minPrice > skPrice.Max)
					{
						_minPrice = skPrice.Max;
						tbPrice.ValueInt32 = _minPrice;
					}
					skPrice.Progress = _minPrice;
				})
				{ LayoutParameters = new ViewGroup.LayoutParams(editorWidthPX, ViewGroup.LayoutParams.WrapContent) };
				UITextView tvPrice = new UITextView(mainView, ServiceSettings.I?.CurrencyCode, false);
				skPrice = new UISeekBar(mainView, (s, a) =>
				{
					if (tbPrice is null || skPrice is null) return;
					// Skipping the write when the bar already matches keeps the bar from echoing a
					// box edit back into the box.
					if (a.Progress != _minPrice)
					{
						_minPrice = a.Progress;
						tbPrice.ValueInt32 = _minPrice;
					}
				})
				{
					Max = 500,
					Progress = _minPrice
				};
				container.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				priceLayout.AddView(priceLabel);
				priceLayout.AddView(tbPrice);
				priceLayout.AddView(tvPrice);
				container.AddView(priceLayout);
				container.AddView(skPrice);
				_radius = Global.I?.UserData?.FilterRadius ?? 0;
				// Clamped to 0.._radiusMax before it seeds the box and the bar.
				_radius = Math.Max(Math.Min(_radius, _radiusMax), 0);
				UILinearLayout radiusLayout = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { Orientation = Orientation.Horizontal };
				UILabelField radiusLabel = new UILabelField(mainView, Resource.String.stringSettingsFilterRadius, false, ViewGroup.LayoutParams.MatchParent) { LayoutParameters = new ViewGroup.LayoutParams(labelWidthPX, ViewGroup.LayoutParams.WrapContent) };
				UIFloatNumberEditBox tbRadius = null;
				SeekBar skRadius = null;
				tbRadius = new UIFloatNumberEditBox(mainView, _radius, 0, true, (s, a) =>
				{
					if (tbRadius is null || skRadius is null) return;
					try
					{
						// Commas become dots and the text is parsed with the invariant culture, so
						// "2,5" and "2.5" both give 2.5; blank text gives 0, and text that fails
						// to parse also gives 0.
						_radius = string.IsNullOrWhiteSpace(a.Text.ToString()) ? 0 : float.Parse(a.Text.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
					}
					catch
					{
						_radius = 0;
					}
					// The bar counts half-kilometre steps with truncation: 3.7 becomes position 7,
					// which the bar shows as 3.5.
					int val = (int)(_radius / 0.5);
					// With the default limit of 1000 the bar tops out at 2000; typing 2500 gives
					// 5000, so the bar is set to 2000 and the box is rewritten to 1000.
					if (val > skRadius.Max)
					{
						val = skRadius.Max;
						tbRadius.ValueFloat = val * 0.5f;
					}
					skRadius.Progress = val;
				})
				{ LayoutParameters = new ViewGroup.LayoutParams(editorWidthPX, ViewGroup.LayoutParams.WrapContent) };
				UITextView tvRadius = new UITextView(mainView, GlobalResources.I?.StringKilometers, false);
				skRadius = new UISeekBar(mainView, (s, a) =>
				{
					if (tbRadius is null || skRadius is null) return;
					float val = a.Progress * 0.5f;
					// Only a move to a position other than the one _radius maps to is copied back
					// into the box, which breaks the box-to-bar echo.
					if (a.Progress != (int)(_radius / 0.5))
					{
						_radius = val;
						tbRadius.ValueFloat = _radius;
					}
				})
				{
					// Positions are half steps, so the maximum is twice the radius limit.
					Max = (int)(_radiusMax / 0.5),
					Progress = (int)(_radius / 0.5)
				};
				container.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				container.AddView(new UIHorizontalDelimiter(mainView, 1));
				container.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				radiusLayout.AddView(radiusLabel);
				radiusLayout.AddView(tbRadius);
				radiusLayout.AddView(tvRadius);
				container.AddView(radiusLayout);
				container.AddView(skRadius);
				_distance = Global.I?.UserData?.FilterDistance ?? 0;
				_distance = Math.Max(Math.Min(_distance, _distanceMax), 0);
				UILinearLayout distanceLayout = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { Orientation = Orientation.Horizontal };
				UILabelField distanceLabel = new UILabelField(mainView, Resource.String.stringSettingsFilterDistance, false, ViewGroup.LayoutParams.MatchParent) { LayoutParameters = new ViewGroup.LayoutParams(labelWidthPX, ViewGroup.LayoutParams.WrapContent) };
				UIFloatNumberEditBox tbDistance = null;
				SeekBar skDistance = null;
				tbDistance = new UIFloatNumberEditBox(mainView, _distance, 0, true, (s, a) =>
				{
					if (tbDistance is null || skDistance is null) return;
					try
					{
						_distance = string.IsNullOrWhiteSpace(a.Text.ToString()) ? 0 : float.Parse(a.Text.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
					}
					catch
					{
						_distance = 0;
					}
					// Same half-step mapping and overflow snap as the radius box, checked against
					// the distance bar.
					int val = (int)(_distance / 0.5);
					if (val > skDistance.Max)
					{
						val = skDistance.Max;
						tbDistance.ValueFloat = val * 0.5f;
					}
					skDistance.Progress = val;
				})
				{ LayoutParameters = new ViewGroup.LayoutParams(editorWidthPX, ViewGroup.LayoutParams.WrapContent) };
				UITextView tvDistance = new UITextView(mainView, GlobalResources.I?.StringKilometers, false);
				skDistance = new UISeekBar(mainView, (s, a) =>
				{
					if (tbDistance is null || skDistance is null) return;
					float val = a.Progress * 0.5f;
					// As with the radius bar, only a position other than the one _distance maps to
					// is written back to the box.
					if (a.Progress != (int)(_distance / 0.5))
					{
						_distance = val;
						tbDistance.ValueFloat = _distance;
					}
				})
				{
					Max = (int)(_distanceMax / 0.5),
					Progress = (int)(_distance / 0.5)
				};
				container.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				container.AddView(new UIHorizontalDelimiter(mainView, 1));
				container.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
				distanceLayout.AddView(distanceLabel);
				distanceLayout.AddView(tbDistance);
				distanceLayout.AddView(tvDistance);
				container.AddView(distanceLayout);
				container.AddView(skDistance);
				// Distance can be edited only when the user data turns on the geo distance
				// service; otherwise the loaded value is kept and both controls are disabled.
				tbDistance.Enabled = skDistance.Enabled = Global.I?.UserData?.UseGeoDistanceService ?? false;
				_view.AddView(container);
			}
		}

		public override View View => _view;

		public override string Title => _view.Resources.GetString(Resource.String.stringFilterSettings);

		/// <summary>
		/// Copies the buffered values into the user data and does nothing when no user data exists;
		/// the enabled flag is combined with the service permission again, so a permission
		/// withdrawn after loading still saves it as off.
		/// </summary>
		public override void ApplyChanges()
		{
			base.ApplyChanges();
			if (Global.I?.UserData != null)
			{
				Global.I.UserData.FilterMinPrice = _minPrice;
				Global.I.UserData.FilterRadius = _radius;
				Global.I.UserData.FilterDistance = _distance;
				Global.I.UserData.FilterShowUnsuitable = _showUnsuitable;
				Global.I.UserData.FilterEnabled = _enabled && ServiceSettings.I.DriverCanFiltrateOrders;
			}
		}
	}
}

/*
 * Shows the order types known to the registers as a read-only list of icons with their
 * descriptions and names, above a checkbox for the string-provisions display option. Only the
 * checkbox value is buffered in a field, and ApplyChanges writes it to the user data.
 * ProvisionListItem builds each row from an order type's code and name.
 */
namespace BradeLin.Settings
{
	using Android.Content;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using UI;

	public class SettingsProvisionView : SettingsInnerView
	{
		readonly UILinearLayout _view;
		bool useStringProvisions;

		public SettingsProvisionView(ActivitySettings mainView)
		{
			_view = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			_view.SetGravity(GravityFlags.Top);
			UILinearLayout c = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			c.SetGravity(GravityFlags.Top);
			// Buffered copy of the option; the checkbox handler updates it, and ApplyChanges saves
			// it only when user data exists.
			useStringProvisions = Global.I?.UserData?.UseStringProvisions ?? false;
			UICheckBox cbStringProvisions = new UICheckBox(mainView, Global.I?.UserData?.UseStringProvisions ?? false, Resource.String.stringProvisionIconsDrawString, (s, a) => useStringProvisions = a.IsChecked);
			UILinearLayout provisionsContainer = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			provisionsContainer.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);
			// A null order type list leaves the list empty, while the checkbox is still shown.
			if (Common.Registers.RegistersData.OrderTypes != null)
			{
				foreach (ManageDictionaries.OrderType provision in Common.Registers.RegistersData.OrderTypes)
				{
					ProvisionListItem provisionItem = new ProvisionListItem(provision, mainView);
					provisionsContainer.AddView(provisionItem);
					provisionsContainer.AddView(new UIHorizontalDelimiter(mainView, 1));
				}
			}
			c.AddView(cbStringProvisions);
			c.AddView(new UIHorizontalDelimiter(mainView, 1));
			c.AddView(provisionsContainer);
			UIScrollView sv = new UIScrollView(mainView, ViewGroup.LayoutParams.MatchParent);
			sv.AddView(c);
			_view.AddView(sv);
		}

		public override View View => _view;

		public override string Title => _view.Resources.GetString(Resource.String.stringProvisions);

		public override void ApplyChanges()
		{
			base.ApplyChanges();
			if (Global.I?.UserData != null)
			{
				Global.I.UserData.UseStringProvisions = useStringProvisions;
			}
		}
	}

	/// <summary>
	/// One read-only row: the icon and the description are looked up by the order type code, and
	/// the name comes from the order type itself.
	/// </summary>
	internal sealed class ProvisionListItem : UILinearLayout
	{
		public ProvisionListItem(ManageDictionaries.OrderType provision, Context context) : base(context, LayoutParams.WrapContent, LayoutParams.MatchParent)
		{
			Orientation = Orientation.Horizontal;
			SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);
			UILinearLayout tvl = new UILinearLayout(context, LayoutParams.WrapContent, LayoutParams.MatchParent);
			tvl.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, 0, 0, 0);
			UITextView tvCdName = new UITextView(context, provision.NM, false);
			UIImageView iv = new UIImageView(Context, ViewGroup.LayoutParams.MatchParent, Common.GlobalResources.OrderTypeIcon(provision.CD), true);
			UITextView tvNote = new UITextView(context, Common.GlobalResources.OrderTypeString(provision.CD), false);
			// The icon box is twice as wide as it is tall.
			int widthPx = UIConstants.ProvisionIconSizePX * 2;
			iv.LayoutParameters = new ViewGroup.LayoutParams(widthPx, UIConstants.ProvisionIconSizePX);
			// The description goes above the name in a text column indented from the icon.
			tvl.AddView(tvNote);
			tvl.AddView(tvCdName);
			AddView(iv);
			AddView(tvl);
		}
	}
}

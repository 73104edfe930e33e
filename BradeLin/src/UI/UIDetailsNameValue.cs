/*
 * Shows a label and its value side by side in a horizontal row. The value is left-aligned,
 * vertically centred and set off from the label by half the base indent. Its text can be read or
 * replaced later through LabelValue.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public sealed class UIDetailsNameValue : UILinearLayout
    {
        private readonly UILabelValue _labelValue;

        public UIDetailsNameValue(string key, string value, Context context) : base(context, height: LayoutParams.MatchParent)
        {
            Orientation = Android.Widget.Orientation.Horizontal;

            var lk = new UILabelField(context, key);

            _labelValue = new UILabelValue(context, value) { Gravity = GravityFlags.Left | GravityFlags.CenterVertical };
            _labelValue.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX / 2, 0, 0, 0);

            AddView(lk);
            AddView(_labelValue);
        }

        /// <summary>
        /// A negative resource id gives a null label text instead of a resource lookup.
        /// </summary>
        public UIDetailsNameValue(int key, string value, Context context) : this(key >= 0 ? context.Resources.GetString(key) : null, value, context)
        {
        }

        public string LabelValue
        {
            get
            {
                return _labelValue.Text;
            }

            set
            {
                if (_labelValue.Text != value)
                {
                    _labelValue.Text = value;
                }
            }
        }
    }
}

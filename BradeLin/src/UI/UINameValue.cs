/*
 * A row with a resource-backed label pinned left and a value pinned right, both vertically
 * centred. The value's width is fixed in the constructor as the available width minus the label's
 * measured width. Both texts can be changed later, and a null label text falls back to the stored
 * resource id.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public sealed class UINameValue : UIRelativeLayout
    {
        private int _key;

        public UINameValue(int key, string value, Context context, int width = -1, TextUtils.TruncateAt ellipsize = null) : base(context)
        {
            _key = key;

            LabelKey = new UILabelField(context, key);

            var llk = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            llk.AddRule(LayoutRules.CenterVertical);
            llk.AddRule(LayoutRules.AlignParentLeft);
            LabelKey.LayoutParameters = llk;
            LabelKey.SetPadding(0, 0, UIConstants.GroupDelimiterSizePX, 0);
            // Measuring with unspecified constraints (0, 0) gives the label's natural width,
            // including its right padding, before any layout pass.
            LabelKey.Measure(0, 0);
            // The value width is the given width, or the activity work width when width is
            // negative, minus the label width, plus 8. For example, width 600 and a 200-pixel
            // label give 408.
            var vw = (width >= 0 ? width : UIActivity.WorkWidthPX) - LabelKey.MeasuredWidth + 8;

            LabelValue = new UILabelValue(context, value, false, vw, ellipsize);
            var llv = new RelativeLayout.LayoutParams(vw, LayoutParams.WrapContent);
            llv.AddRule(LayoutRules.CenterVertical);
            llv.AddRule(LayoutRules.AlignParentRight);
            LabelValue.LayoutParameters = llv;

            AddView(LabelKey);
            AddView(LabelValue);
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        #region public methods

        public UILabelField LabelKey { get; }
        public UILabelValue LabelValue { get; }

        public string LabelKeyText
        {
            get
            {
                return LabelKey.Text;
            }

            set
            {
                if (LabelKey.Text != value)
                {
                    // A null value restores the text of the stored resource id.
                    LabelKey.Text = value ?? Global.ResourceGetString(_key);
                }
            }
        }

        public int LabelKeyValue
        {
            get
            {
                return _key;
            }

            set
            {
                // The id is stored even when no label exists, and the label then shows the text of
                // the new resource.
                _key = value;

                if (LabelKey != null)
                {
                    LabelKey.Text = Global.ResourceGetString(_key);
                }
            }
        }

        public string LabelValueText
        {
            get
            {
                return LabelValue.Text;
            }

            set
            {
                if (LabelValue != null && LabelValue.Text != value)
                {
                    LabelValue.Text = value;
                }
            }
        }

        #endregion public methods
    }
}

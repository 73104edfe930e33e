/*
 * A RadioGroup subclass that adds nothing beyond the context constructor.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public class UIRadioButtonGroup : RadioGroup
    {
        public UIRadioButtonGroup(Context context) : base(context)
        {
        }
    }
}

/*
 * Plain text box for names with keyboard suggestions turned off.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;

namespace BradeLin.UI
    {
    public class UINameEditBox : UIEditBox
        {
        public UINameEditBox(Context context, string value = null, int maxLength = 0, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, maxLength, textChanged)
            {
            InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
            }
        }
    }

/*
 * Text box preset for date input with the platform's date keyboard.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;

namespace BradeLin.UI
    {
    public class UIDateEditBox : UIEditBox
        {
        public UIDateEditBox(Context context, string value = null, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, 0, textChanged)
            {
            InputType = InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate;
            }

        /// <summary>
        /// Shows the date in the current culture's long date pattern ("D"); a null date gives an
        /// empty box.
        /// </summary>
        public UIDateEditBox(Context context, DateTime? value = null) : this(context, value?.ToString("D"))
            {
            }
        }
    }

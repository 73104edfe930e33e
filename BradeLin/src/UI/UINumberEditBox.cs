/*
 * Whole-number box whose value is read and written as an int, with zero shown as an empty box.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.Text;

namespace BradeLin.UI
    {
    public class UINumberEditBox : UIEditBox
        {
        public UINumberEditBox(Context context, string value = null, int maxLength = 0, bool spaceIfZero = true, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, spaceIfZero && value == "0" ? null : value, maxLength, textChanged)
            {
            InputType = InputTypes.ClassNumber;
            }

        /// <summary>
        /// An int 0 gives an empty box whatever spaceIfZero is; other values use the current UI
        /// culture's format.
        /// </summary>
        public UINumberEditBox(Context context, int value = 0, int maxLength = 0, bool spaceIfZero = true, EventHandler<TextChangedEventArgs> textChanged = null) : this(context, value == 0 ? null : value.ToString(CultureInfo.CurrentUICulture), maxLength, spaceIfZero, textChanged)
            {
            }

        public int ValueInt32
            {
            get
                {
                try
                    {
                    // Blank text gives 0, and so does text Convert.ToInt32 cannot parse: "3,5"
                    // becomes "3.5", which is not an integer, and yields 0.
                    return string.IsNullOrWhiteSpace(Text) ? 0 : Convert.ToInt32(Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                catch
                    {
                    return 0;
                    }
                }

            set
                {
                // Writing 0 clears the text.
                Text = value == 0 ? null : value.ToString(CultureInfo.CurrentUICulture);
                }
            }
        }
    }

/*
 * Signed decimal number box whose value is read and written as a float, with zero shown as an
 * empty box.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.Text;

namespace BradeLin.UI
    {
    public class UIFloatNumberEditBox : UIEditBox
        {
        /// <summary>
        /// With spaceIfZero, a text of exactly "0" starts empty; other texts such as "0.0" are
        /// kept.
        /// </summary>
        public UIFloatNumberEditBox(Context context, string value = null, int maxLength = 0, bool spaceIfZero = true, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, spaceIfZero && value == "0" ? null : value, maxLength, textChanged)
            {
            InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
            }

        /// <summary>
        /// A float 0 gives an empty box whatever spaceIfZero is; other values use the current UI
        /// culture's format.
        /// </summary>
        public UIFloatNumberEditBox(Context context, float value = 0, int maxLength = 0, bool spaceIfZero = true, EventHandler<TextChangedEventArgs> textChanged = null) : this(context, value == 0 ? null : value.ToString(CultureInfo.CurrentUICulture), maxLength, spaceIfZero, textChanged)
            {
            }

        public float ValueFloat
            {
            get
                {
                try
                    {
                    // Commas are read as decimal points and parsing uses the invariant culture, so
                    // "3,5" and "3.5" both give 3.5; blank or unparsable text yields 0.
                    return string.IsNullOrWhiteSpace(Text) ? 0 : Convert.ToSingle(Text.Replace(',', '.'), CultureInfo.InvariantCulture);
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

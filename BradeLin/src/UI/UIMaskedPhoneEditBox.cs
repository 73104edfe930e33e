/*
 * Phone number box that uses a mask when one is given and the platform's phone number formatting
 * otherwise.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Telephony;
using Android.Text;

namespace BradeLin.UI
    {
    public class UIMaskedPhoneEditBox : UIMaskedEditBox
        {
        /// <summary>
        /// Each '9' in the trimmed mask becomes '#', the representation character, and unfilled
        /// positions show '_'; e.g. "(999) 99" becomes "(###) ##".
        /// </summary>
        public UIMaskedPhoneEditBox(Context context, string value = null, string mask = null, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, mask?.Trim().Replace('9', '#'), "_", "#", textChanged)
            {
            InputType = InputTypes.ClassPhone;

            // Without a mask, the platform formatter formats the number as it is typed.
            if (string.IsNullOrWhiteSpace(mask))
                AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
            }
        }
    }

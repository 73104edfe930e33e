/*
 * Phone number box that formats the number as it is typed with the platform's phone number
 * formatter, with no mask and no length limit.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Telephony;
using Android.Text;
using Object = Java.Lang.Object;

namespace BradeLin.UI
    {
    public class UIPhoneEditBox : UIEditBox
        {
        public UIPhoneEditBox(Context context, string value = null, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, 0, textChanged)
            {
            InputType = InputTypes.ClassPhone;

            AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
            }
        }
    }

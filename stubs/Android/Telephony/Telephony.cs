// Stands in for the Android framework (Android.Telephony): own code written from the app's callers.
using System;

namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
    }

    /// <summary>A GSM phone whose SIM does not report its own number; the IMEI is derived from the machine name.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager()
        {
        }

        public PhoneType PhoneType
        {
            get { return PhoneType.Gsm; }
        }

        public string Line1Number
        {
            get { return null; }
        }

        public string Imei
        {
            get
            {
                ulong h = 14695981039346656037UL;
                foreach (var c in System.Environment.MachineName) h = (h ^ c) * 1099511628211UL;
                return "35" + (h % 10000000000000UL).ToString("D13");
            }
        }

        public string Meid
        {
            get { return null; }
        }

        public string DeviceId
        {
            get { return Imei; }
        }
    }

    /// <summary>Formats phone numbers as typed; here it leaves the text as it is.</summary>
    public class PhoneNumberFormattingTextWatcher : Java.Lang.Object, Android.Text.ITextWatcher
    {
        public PhoneNumberFormattingTextWatcher()
        {
        }
    }
}

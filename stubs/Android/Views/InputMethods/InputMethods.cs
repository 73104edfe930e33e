// Stands in for the Android framework (Android.Views.InputMethods): own code written from the app's callers.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Next = 5,
        Done = 6,
    }

    [Flags]
    public enum ImeFlags
    {
        NoEnterAction = 0x40000000,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
    }

    public interface IInputConnection : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public class EditorInfo : Java.Lang.Object
    {
        public ImeFlags ImeOptions { get; set; }
    }

    /// <summary>There is no soft keyboard: hiding it changes nothing.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}

// Stands in for the Android framework (Android.Text, Android.Text.Method, Android.Text.Style, Android.Text.Util): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        DatetimeVariationDate = 0x10,
        TextVariationPassword = 0x80,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
        TextFlagCapCharacters = 0x1000,
        TextFlagAutoCorrect = 0x8000,
        TextFlagMultiLine = 0x20000,
        TextFlagImeMultiLine = 0x40000,
        TextFlagNoSuggestions = 0x80000,
    }

    public interface IInputFilter : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface ITextWatcher : Android.Runtime.IJavaObject, IDisposable
    {
    }

    /// <summary>Keeps a text at most the given length (TextView applies it).</summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        /// <summary>
        /// The stub only records the maximum and has no Filter method, unlike Android's
        /// InputFilter.LengthFilter, which does the truncating itself.
        /// </summary>
        public InputFilterLengthFilter(int max)
        {
            StandInMax = max;
        }

        internal int StandInMax { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class TextUtils : Java.Lang.Object
    {
        private TextUtils()
        {
        }

        public sealed class TruncateAt : Java.Lang.Object
        {
            private readonly string _name;

            private TruncateAt(string name)
            {
                _name = name;
            }

            public static TruncateAt Start { get; } = new TruncateAt("START");
            public static TruncateAt End { get; } = new TruncateAt("END");
            public static TruncateAt Marquee { get; } = new TruncateAt("MARQUEE");

            public override string ToString()
            {
                return _name;
            }
        }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface IMovementMethod : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public HideReturnsTransformationMethod()
        {
        }
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public PasswordTransformationMethod()
        {
        }
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public ScrollingMovementMethod()
        {
        }
    }
}

namespace Android.Text.Style
{
    public abstract class DynamicDrawableSpan : Java.Lang.Object
    {
        public abstract Drawable Drawable { get; }
    }

    /// <summary>A span showing a drawable resource (nothing is drawn: the drawable is a placeholder).</summary>
    public class ImageSpan : DynamicDrawableSpan
    {
        private readonly Drawable _drawable;

        public ImageSpan(Context context, int resourceId)
        {
            // The context and resourceId are ignored here, whereas Android's ImageSpan loads its
            // drawable from that resource.
            _drawable = new ColorDrawable(Android.Graphics.Color.Transparent);
        }

        public override Drawable Drawable
        {
            get { return _drawable; }
        }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        All = 15,
    }
}

// Stands in for the Android framework (Android.Widget: text views, buttons, images, progress, toast): own code written from the app's callers.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>A text view: its text round-trips and every change raises TextChanged with the new text.</summary>
    public class TextView : View
    {
        private string _text = "";
        private IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get { return _text; }
            set { StandInSetText(value); }
        }

        internal string StandInHint { get; private set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
        public PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;
        public InputTypes InputType { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public Typeface Typeface { get; set; }
        public MatchOptions AutoLinkMask { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public ImeAction ImeOptions { get; set; }
        public float TextSize { get; set; } = 14f;
        internal Color StandInTextColor { get; private set; } = Color.Black;
        internal int StandInMaxLines { get; private set; } = int.MaxValue;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(int resid)
        {
            Text = Resources.GetString(resid);
        }

        public void SetHint(int resid)
        {
            StandInHint = Resources.GetString(resid);
            AndroidHost.NotifyChanged();
        }

        /// <summary>
        /// The unit is ignored, so TextSize reads back the raw number given, while Android converts
        /// it by the unit (scaled pixels, density pixels and so on) and reports pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
        }

        /// <summary>
        /// The style argument is ignored here, while Android applies bold or italic to the typeface
        /// by it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
        }

        public void SetTextColor(Color color)
        {
            StandInTextColor = color;
        }

        public void SetHighlightColor(Color color)
        {
        }

        public void SetMaxLines(int maxLines)
        {
            StandInMaxLines = maxLines;
        }

        public void SetSingleLine()
        {
            SetSingleLine(true);
        }

        public void SetSingleLine(bool singleLine)
        {
            StandInMaxLines = singleLine ? 1 : int.MaxValue;
        }

        public void SetCursorVisible(bool visible)
        {
        }

        public void SetTextIsSelectable(bool selectable)
        {
        }

        public void SetMarqueeRepeatLimit(int marqueeLimit)
        {
        }

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
        }

        /// <summary>
        /// The watcher is neither kept nor called here, while Android calls it on every text
        /// change; only the TextChanged event reports changes in this stub.
        /// </summary>
        public void AddTextChangedListener(ITextWatcher watcher)
        {
        }

        /// <summary>Length filters cut the text, as they do for typed and set text.</summary>
        public void SetFilters(IInputFilter[] filters)
        {
            // Only InputFilterLengthFilter has any effect here (in StandInSetText); other filters
            // are stored but never applied, unlike Android, which runs every filter.
            _filters = filters ?? new IInputFilter[0];
        }

        internal void StandInSetText(string value)
        {
            value ??= "";
            foreach (var filter in _filters)
                if (filter is InputFilterLengthFilter length && value.Length > length.StandInMax)
                    value = value.Substring(0, length.StandInMax);
            var before = _text.Length;
            _text = value;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before, value.Length));
            AndroidHost.NotifyChanged();
        }

        /// <summary>The editor action key (Next/Done) as a user presses it; true when a handler took it.</summary>
        internal bool StandInEditorAction(ImeAction actionId)
        {
            var handler = EditorAction;
            if (handler == null) return false;
            var args = new EditorActionEventArgs(false, actionId, null);
            handler(this, args);
            return args.Handled;
        }

        internal override string StandInDescribe()
        {
            // A password transformation shows each character as a dot, as on a device.
            return TransformationMethod is Android.Text.Method.PasswordTransformationMethod && _text != null ? new string('\u2022', _text.Length) : _text;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
        }

        internal int StandInSelection { get; private set; }

        /// <summary>Places the cursor; it is kept within the text.</summary>
        public void SetSelection(int index)
        {
            // An index outside the text is clamped here, while Android's EditText.setSelection
            // throws IndexOutOfBoundsException for it.
            StandInSelection = Math.Max(0, Math.Min(index, Text.Length));
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }
    }

    /// <summary>A two-state button: a click toggles it and every change raises CheckedChange, except a change made
    /// from inside its own CheckedChange (as Android's setChecked avoids recursion).</summary>
    public abstract class CompoundButton : Button
    {
        private bool _checked;
        private bool _broadcasting;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public virtual bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                StandInCheckedChanged(value);
                if (!_broadcasting)
                {
                    _broadcasting = true;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                    _broadcasting = false;
                }
                AndroidHost.NotifyChanged();
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal virtual void StandInCheckedChanged(bool isChecked)
        {
        }

        internal virtual void StandInToggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            StandInToggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    /// <summary>A radio button does not uncheck itself on a click; checking it unchecks the others of its group.</summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        internal override void StandInToggle()
        {
            if (!Checked) Checked = true;
        }

        internal override void StandInCheckedChanged(bool isChecked)
        {
            if (!isChecked || !(StandInParent is RadioGroup group)) return;
            foreach (var child in group.StandInChildren)
                if (child != this && child is RadioButton other) other.Checked = false;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }
        internal int StandInImageResource { get; private set; }

        public void SetImageResource(int resId)
        {
            StandInImageResource = resId;
            var bitmap = BitmapFactory.DecodeResource(Resources, resId);
            Drawable = bitmap == null ? null : new BitmapDrawable(Resources, bitmap);
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
        }

        /// <summary>
        /// The scale type and both color filter overloads are ignored here, and the drawable stays
        /// as decoded, while Android scales and tints the image by them.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetColorFilter(Color color)
        {
        }

        public void SetColorFilter(ColorFilter cf)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType()
            {
            }

            public static ScaleType CenterInside { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
        }
    }

    public class ProgressBar : View
    {
        private int _max = 100;
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max
        {
            get { return _max; }
            set
            {
                _max = Math.Max(0, value);
                if (_progress > _max) Progress = _max;
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                value = Math.Max(0, Math.Min(_max, value));
                if (_progress == value) return;
                _progress = value;
                StandInProgressChanged(value);
                AndroidHost.NotifyChanged();
            }
        }

        internal virtual void StandInProgressChanged(int progress)
        {
        }

        internal override string StandInDescribe()
        {
            return _progress + "/" + _max;
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
            Focusable = true;
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void StandInProgressChanged(int progress)
        {
            // FromUser is always false here, even for a change made on a user's command, while
            // Android passes true when the user moves the thumb.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, false));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
    }

    /// <summary>A short message: shown means recorded by the host.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.Resources.GetString(resId));
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>
        /// The gravity and offsets are ignored here, as is the duration given to MakeText; Android
        /// positions and times the toast by them.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            AndroidHost.Toast(_text);
        }
    }
}

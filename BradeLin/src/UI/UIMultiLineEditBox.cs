/*
 * Multi-line, scrollable text box with autocorrect enabled.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;

namespace BradeLin.UI
    {
    public class UIMultiLineEditBox : UIEditBox
        {
        public UIMultiLineEditBox(Context context, int maxLines = -1, string value = null, int maxLength = 0, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, maxLength, textChanged)
            {
            InputType = InputTypes.TextFlagImeMultiLine | InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagAutoCorrect;
            // The scrolling movement method, with only vertical scrollbars, lets text beyond the
            // visible lines scroll inside the box.
            MovementMethod = new ScrollingMovementMethod();
            VerticalScrollBarEnabled = true;
            HorizontalScrollBarEnabled = false;

            // 0 or less keeps no line limit; a limit of 1 also switches the box to single-line
            // mode.
            if (maxLines > 0)
                {
                SetMaxLines(maxLines);

                if (maxLines == 1)
                    SetSingleLine(true);
                }
            }
        }
    }

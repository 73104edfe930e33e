/*
 * Name box whose text wraps over several lines, while the keyboard's enter key still performs the
 * field's action.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views.InputMethods;

namespace BradeLin.UI
    {
    public class UINameWrappedEditBox : UINameEditBox
        {
        public UINameWrappedEditBox(Context context, string value = null, int maxLength = 0, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, maxLength, textChanged)
            {
            InputType = InputType | InputTypes.TextFlagMultiLine;
            }

        /// <summary>
        /// Multi-line text normally sets NoEnterAction; clearing it after the base call lets the
        /// enter key perform the configured action (Next) rather than insert a line break.
        /// </summary>
        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
            {
            IInputConnection connection = base.OnCreateInputConnection(outAttrs);

            outAttrs.ImeOptions &= ~Android.Views.InputMethods.ImeFlags.NoEnterAction;

            return connection;
            }
        }
    }

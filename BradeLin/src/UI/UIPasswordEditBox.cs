/*
 * Text box for passwords that masks each typed character.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;

namespace BradeLin.UI
    {
    public class UIPasswordEditBox : UIEditBox
        {
        public UIPasswordEditBox(Context context, string value = null, int maxLength = 0, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, value, maxLength, textChanged)
            {
            InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            // Replaces the base's HideReturnsTransformationMethod, so characters are shown masked.
            TransformationMethod = new PasswordTransformationMethod();
            }
        }
    }

/*
 * Shows a modal popup where the signed-in user enters the old password, a new password and its
 * confirmation, and sends a change request to the server. The constructor builds a vertical panel
 * of title, three labelled password boxes, an error line and a two-button footer. The send handler
 * checks the new password with PasswordRestrictions.Check, then the confirmation, then hashes the
 * old and new passwords with a login-derived seed into a DataDriverChangePassword message. It
 * stores the plain new password in SentPassword before sending and closes without waiting for a
 * reply, while cancelling closes only if the password held by Global passes the same rules.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIConstants;
using BradeLin.UI.Application;
using WelviRex.Xchg;
using NorviVik;
using MelneRia;

namespace BradeLin.Settings
{
  // диалог смены пароля пользователя
  internal sealed class SettingsPasswordDialog : UIPopupWindow
  {
    /// <summary>
    /// The new password of the last change sent; DriverChangePasswordResultProcessor takes it into
    /// the credentials once the server accepts the change.
    /// </summary>
    internal static volatile string SentPassword;

    /// <summary>
    /// Used when the runtime wraps an existing Java object; its body is empty, so no views are
    /// built and the edit and error fields stay null on this path.
    /// </summary>
    public SettingsPasswordDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

    /// <summary>
    /// Builds the view tree and assigns the four fields that both click handlers read.
    /// </summary>
    public SettingsPasswordDialog(UIActivity context) : base(context)
    {
      Width = MATCH_PARENT;
      Height = WRAP_CONTENT;
      this.SetBackgroundDrawable(UIStyle.WindowMask);
      int margin = UIConstants.BaseLayoutHorizontalIndentPX;

      UILinearLayout viewMain = new UILinearLayout(context, WRAP_CONTENT, MATCH_PARENT) {
        LayoutParameters = new ViewGroup.LayoutParams(MATCH_PARENT, MATCH_PARENT),
        Background = new UIRoundedCorners(UIRoundedCorners.Corners.all)
      };
      viewMain.SetPadding(margin, margin, margin, margin);

      UILinearLayout viewHeader = new UILinearLayout(context, WRAP_CONTENT, MATCH_PARENT);
      viewHeader.SetGravity(GravityFlags.Center);
      viewHeader.SetPadding(margin, margin, margin, margin);

      // The login is appended only when the session is loaded; otherwise default (null) is
      // concatenated, which adds nothing and leaves the title ending in a space.
      UITextView tvTitle = new UITextView(context, MATCH_PARENT, false) {
        LayoutParameters = new LinearLayout.LayoutParams(MATCH_PARENT, WRAP_CONTENT),
        Gravity = GravityFlags.Center,
        Text = Global.ResourceGetString(Resource.String.SettingsPasswordDialogTitle) + " " + (SessionData.I?.Loaded == true ? SessionData.I?.Profile?.LOGINNM : default)
      };

      UILabelField lfldOldPassword = new UILabelField(context, Resource.String.PasswordOld);
      UILabelField lfldNewPassword = new UILabelField(context, Resource.String.PasswordNew);
      UILabelField lfldApplyNewPassword = new UILabelField(context, Resource.String.PasswordApply);
      // The three boxes are kept in fields because the handlers read their Text; the labels are
      // not kept.
      tbOldPwd = new UIPasswordEditBox(context, null);
      tbNewPwd = new UIPasswordEditBox(context, null);
      tbApplyPwd = new UIPasswordEditBox(context, null);

      tvError = new UITextView(context, MATCH_PARENT, false);

      UIButton btnSend = new UIButton(context, Resource.String.ApplyNewCredentials, new EventHandler(BtnSendOnClick));
      UIButton btnCancel = new UIButton(context, Resource.String.CancelNewCredentials, new EventHandler(BtnCancelOnClick));
      // Each button gets half the work width less one indent: with a 1080 px work width and a 16
      // px indent, that is 540 - 16 = 524 px each, leaving a gap between the left-aligned send
      // button and the right-aligned cancel button.
      int halfWidth = UIActivity.WorkWidthPX / 2;
      RelativeLayout.LayoutParams btnSendLayoutParams = new RelativeLayout.LayoutParams(halfWidth - UIConstants.BaseLayoutHorizontalIndentPX, WRAP_CONTENT);
      btnSendLayoutParams.AddRule(LayoutRules.AlignParentLeft);
      RelativeLayout.LayoutParams btnCancelLayoutParams = new RelativeLayout.LayoutParams(halfWidth - UIConstants.BaseLayoutHorizontalIndentPX, WRAP_CONTENT);
      btnCancelLayoutParams.AddRule(LayoutRules.AlignParentRight);
      UIRelativeLayout viewFooter = new UIRelativeLayout(context, MATCH_PARENT);
      // Only the top padding changes, separating the footer from the error line by one group
      // delimiter.
      viewFooter.SetPadding(viewFooter.PaddingLeft, UIConstants.GroupDelimiterSizePX, viewFooter.PaddingRight, viewFooter.PaddingBottom);
      viewFooter.AddView(btnSend, btnSendLayoutParams);
      viewFooter.AddView(btnCancel, btnCancelLayoutParams);

      // The order of these AddView calls is the on-screen order from top to bottom.
      viewHeader.AddView(tvTitle);
      viewMain.AddView(viewHeader);
      viewMain.AddView(lfldOldPassword);
      viewMain.AddView(tbOldPwd);
      viewMain.AddView(lfldNewPassword);
      viewMain.AddView(tbNewPwd);
      viewMain.AddView(lfldApplyNewPassword);
      viewMain.AddView(tbApplyPwd);
      viewMain.AddView(tvError);
      viewMain.AddView(viewFooter);

      ContentView = viewMain;
      Focusable = true;
      OutsideTouchable = false;
    }

    private readonly UIPasswordEditBox tbApplyPwd;
    private readonly UIPasswordEditBox tbNewPwd;
    private readonly UIEditBox tbOldPwd;
    private readonly UITextView tvError;

    // подтвердить смену пароля
    private void BtnSendOnClick(object sender, EventArgs eventArgs)
    {
      // Clears the message from an earlier attempt, so an attempt that passes every check leaves
      // no stale error.
      tvError.Text = null;

      // проверить корректность нового пароля
      switch (WelviRex.App.PasswordRestrictions.Check(SessionData.I?.Profile?.LOGINNM, tbNewPwd.Text, ServiceSettings.I?.DriverPasswordsStrictRequirements ?? false, NorviVik.Constants.TestingMode))
      {
        // Each failing rule shows its message, moves focus to the new-password box and returns, so
        // nothing is hashed or sent; ok and any unlisted result fall through to the confirmation
        // checks.
        case WelviRex.App.Enums.PasswordCheckResult.isLess:
          tvError.SetText(Resource.String.PasswordVeryShort);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isEqualsLogin:
          tvError.SetText(Resource.String.PasswordCantEqualsLogin);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoDifLetters:
          tvError.SetText(Resource.String.PasswordMustContainLetters);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoDifNumbers:
          tvError.SetText(Resource.String.PasswordMustContainNumbers);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoSpecChars:
          tvError.SetText(Resource.String.PasswordMustContainSpecialChars);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isSimple123_:
          tvError.SetText(Resource.String.PasswordMustNotBeSimple123);
          tbNewPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.ok:
        default:
          break;
      }

      // A blank or whitespace-only confirmation is rejected before the equality test.
      if (string.IsNullOrWhiteSpace(tbApplyPwd.Text))
      {
        tvError.SetText(Resource.String.PasswordMustApply);
        tbApplyPwd.RequestFocus();
        return;
      }

      // String != compares ordinally, so a difference in letter case or a trailing space counts as
      // a mismatch.
      if (tbNewPwd.Text != tbApplyPwd.Text)
      {
        tvError.SetText(Resource.String.PasswordFieldsNotEqual);
        tbApplyPwd.RequestFocus();
        return;
      }

      string old_pwd_seed;
      string old_pwd_hash;
      // A blank old-password box sends null for both seed and hash, so the request carries no old
      // credentials.
      if (string.IsNullOrWhiteSpace(tbOldPwd.Text))
      {
        old_pwd_seed = null;
        old_pwd_hash = null;
      }
      else
      {
        // старый пароль
        old_pwd_seed = PasswordUtils.GetHash(SessionData.I?.Profile?.LOGINNM.ToUpper(), null);
        // The seed is the hash of the upper-cased login with a null seed, and the old password is
        // hashed with it; the same login therefore gives the same seed whatever its letter case.
        old_pwd_hash = PasswordUtils.GetHash(tbOldPwd.Text, old_pwd_seed);
      }

      // новый пароль
      string new_pwd_seed = PasswordUtils.GetHash(SessionData.I?.Profile?.LOGINNM.ToUpper(), null);
      // The new password uses the same login-derived seed, so NewPasswordSeed equals PasswordSeed
      // whenever the old box was filled.
      string new_pwd_hash = PasswordUtils.GetHash(tbNewPwd.Text, new_pwd_seed);

      // Login is sent as stored in the profile, not upper-cased, while both seeds come from the
      // upper-cased form.
      DataDriverChangePassword
        cp = new DataDriverChangePassword {
          Login = SessionData.I?.Profile?.LOGINNM,
          PasswordSeed = old_pwd_seed,
          PasswordHash = old_pwd_hash,
          NewPasswordSeed = new_pwd_seed,
          NewPasswordHash = new_pwd_hash
        };

      // Records an output entry under the dialog title with the ChangePasswordRequest tag before
      // the message is sent.
      ManageMessages.I?.StoreOutput(Resource.String.SettingsPasswordDialogTitle, Tags.ChangePasswordRequest.ToString(), true);
      // Assigned before sending, so the value is already in place when the reply is handled; each
      // later send overwrites it.
      SentPassword = tbNewPwd.Text;
      // Sending does not wait for a server reply; the credentials change on its success.
      Global.I?.ClientSendMessage(cp);

      // Closes at once; the outcome reaches the user only through whatever handles the server
      // reply.
      Dismiss();
    }

    // отмена сброса пароля
    private void BtnCancelOnClick(object sender, EventArgs eventArgs)
    {
      tvError.Text = null;

      // проверить корректность нового пароля
      switch (WelviRex.App.PasswordRestrictions.Check(SessionData.I?.Profile?.LOGINNM, Global.I?.Password, ServiceSettings.I?.DriverPasswordsStrictRequirements ?? false, NorviVik.Constants.TestingMode))
      {
        // Cancel checks the password Global currently holds against the same rules, not any typed
        // box. On failure the rule message shows, focus moves to the old-password box and the
        // dialog stays open, so a stored password that breaks the rules cannot be kept by
        // cancelling.
        case WelviRex.App.Enums.PasswordCheckResult.isLess:
          tvError.SetText(Resource.String.PasswordVeryShort);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isEqualsLogin:
          tvError.SetText(Resource.String.PasswordCantEqualsLogin);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoDifLetters:
          tvError.SetText(Resource.String.PasswordMustContainLetters);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoDifNumbers:
          tvError.SetText(Resource.String.PasswordMustContainNumbers);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isNoSpecChars:
          tvError.SetText(Resource.String.PasswordMustContainSpecialChars);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.isSimple123_:
          tvError.SetText(Resource.String.PasswordMustNotBeSimple123);
          tbOldPwd.RequestFocus();
          return;
        case WelviRex.App.Enums.PasswordCheckResult.ok:
        default:
          break;
      }

      // Reached only when the stored password passes the check or the check returns a result not
      // listed above.
      Dismiss();
    }

  }
}

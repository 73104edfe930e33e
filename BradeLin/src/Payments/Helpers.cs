/*
 * Decides from the loaded driver profile and the service settings whether money can be received or
 * sent by bank card or by phone account, and drives two popup dialogs from that answer. Helpers
 * recomputes every flag from SessionData.I and ServiceSettings.I on each read, so the flags follow
 * profile changes without any refresh call. Payment is the entry point: it checks the settings and
 * the connection, then opens either the balance replenishment dialog or the payment system
 * registration dialog, anchored to the view it holds. Each dialog builds its layout and click
 * handlers in its constructor, attaches the handlers in ShowAtLocation and detaches them in
 * Dismiss, and sends one exchange message through Global.I.ClientSendMessage.
 */
using System;
using System.Linq;
using Android.Views;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.App.Enums;

namespace BradeLin.Payments
{
	#region class Helpers

	/// <summary>
	///   Интерфейс операций по переводу денег
	/// </summary>
	internal static class Helpers
	{

		/// <summary>
		///   Признак наличия необходимых данных для всех типов операций по получению денег
		/// </summary>
		public static bool PaymentsReceiveAvailable => PaymentsReceiveAvailableByBankCard || PaymentsReceiveAvailableByPhone;

		/// <summary>
		///   Признак наличия необходимых данных для всех типов операций по перечислению денег
		/// </summary>
		public static bool PaymentsSendAvailable => PaymentsSendAvailableByBankCard || PaymentsSendAvailableByPhone;

		/// <summary>
		///   Признак наличия необходимых данных для получения денег на банковскую карту
		///   <para>( также доступно для перечисления )</para>
		/// </summary>
		public static bool PaymentsReceiveAvailableByBankCard =>
			PaymentSystemAssignedToDriver &&
			BradeLin.Common.SessionData.I?.Profile?.PAYMENTSYS.AccountTypeSupported(PaymentAccountTypes.BankCard) == true &&
				(
					!string.IsNullOrWhiteSpace(BradeLin.Common.SessionData.I?.Profile?.BANKCARDNUM) ||
					!string.IsNullOrWhiteSpace(BradeLin.Common.SessionData.I?.Profile?.BANKCARDTOKEN)
				)
			;

		/// <summary>
		///   Признак наличия необходимых данных для перечисления денег на банковскую карту
		/// </summary>
		public static bool PaymentsSendAvailableByBankCard =>
			PaymentSystemAssignedToDriver &&
			BradeLin.Common.SessionData.I?.Profile?.PAYMENTSYS.AccountTypeSupported(PaymentAccountTypes.BankCard) == true &&
			!string.IsNullOrWhiteSpace(BradeLin.Common.SessionData.I?.Profile?.BANKCARDTOKEN);

		/// <summary>
		///   Признак наличия необходимых данных для получения денег через СБП-счет
		///   <para>( также доступно для перечисления )</para>
		/// </summary>
		public static bool PaymentsReceiveAvailableByPhone =>
			PaymentSystemAssignedToDriver &&
			BradeLin.Common.SessionData.I?.Profile?.PAYMENTSYS.AccountTypeSupported(PaymentAccountTypes.Phone) == true &&
			!string.IsNullOrWhiteSpace(SessionData.I?.Profile?.PAYMENTPHONE);

		/// <summary>
		///   Признак наличия необходимых данных для перечисления денег через СБП-счет
		/// </summary>
		public static bool PaymentsSendAvailableByPhone =>
			PaymentSystemAssignedToDriver &&
			BradeLin.Common.SessionData.I?.Profile?.PAYMENTSYS.AccountTypeSupported(PaymentAccountTypes.Phone) == true &&
			!string.IsNullOrWhiteSpace(SessionData.I?.Profile?.PAYMENTPHONE);

		/// <summary>
		///   Признак наличия профиля у водителя и назначения платежной системы
		/// </summary>
		public static bool PaymentSystemAssignedToDriver =>
			SessionData.I?.Profile is not null && SessionData.I.Loaded &&
			ServiceSettings.I?.PaymentSystemsAvailable?.Any(x => x.Key == SessionData.I.Profile.PAYMENTSYS) == true;

	}

	#endregion

	#region class Payment

	/// <summary>
	///   Обработка операций с деньгами
	/// </summary>
	internal sealed class Payment
	{

		/// <summary>
		///   Контекст создания формы ввода суммы пополнения
		/// </summary>
		private readonly UIActivity _context;

		/// <summary>
		///   Источник вызова диалога ввода суммы пополнение
		/// </summary>
		private readonly Android.Views.View _parent;

		/// <summary>
		///   Обработка операций с деньгами
		/// </summary>
		public Payment(UIActivity context, Android.Views.View parent)
		{
			// Both references are kept so that each dialog opened later is created on this
			// activity and anchored to this view.
			_context = context;
			_parent = parent;
		}

		/// <summary>
		///   Пополнение баланса водителя
		/// </summary>
		public void BalanceReplenishment()
		{
			// When card replenishment is not allowed by the settings, the request is routed to
			// account registration instead.
			if (ServiceSettings.I?.DriverCanReplenishBalanceByBankCard != true)
			{
				Registration();
				return;
			}
			// An empty or missing list of payment systems ends the call silently, with no message
			// to the user.
			if (ServiceSettings.I?.PaymentSystemsAvailable is not { Count: > 0 })
				return;
			// Only ClientOnline == true passes; a null Global.I or a false value shows the error
			// message when it can and returns.
			if (Global.I?.ClientOnline != true)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.XmsError32);
				return;
			}
			// Replenishment needs the send flags, because money is moved from the registered
			// account. Without them, the driver is sent to registration first.
			if (Helpers.PaymentsSendAvailable)
				new BalanceReplenishmentDialog(_context).ShowAtLocation(_parent);
			else
				new PaymentSystemRegistrationDialog(_context).ShowAtLocation(_parent);
		}

		/// <summary>
		///   Регистрация профиля водителя
		/// </summary>
		public void Registration()
		{
			// Repeats the preconditions of BalanceReplenishment, because this method is also
			// called directly and must stand on its own.
			if (ServiceSettings.I?.PaymentSystemsAvailable is not { Count: > 0 })
				return;
			if (Global.I?.ClientOnline != true)
			{
				Global.I?.SetStatusAndShowMessage(Resource.String.XmsError32);
				return;
			}
			// An account that can already send money is registered again only after the driver
			// confirms. Only the confirming callback is passed, so on refusal nothing is opened
			// here.
			if (Helpers.PaymentsSendAvailable)
				UIDialogYesNo.Show(
					Resource.String.LabRegistrationRepeatedMessage,
					(s1, _) =>
					{
						new PaymentSystemRegistrationDialog(_context).ShowAtLocation(_parent);
					}
				);
			else
				new PaymentSystemRegistrationDialog(_context).ShowAtLocation(_parent);
		}

	}

	#endregion

	#region class PaymentSystemRegistrationDialog

	/// <summary>
	///   Диалог регистрации расчётного счёта водителя в платёжной системе
	/// </summary>
	internal sealed class PaymentSystemRegistrationDialog : UIPopupWindow
	{

		/// <summary>
		///   Кнопка "Отменить"
		/// </summary>
		private readonly UIButton _btnCancel;

		/// <summary>
		///   Кнопка "Продолжить"
		/// </summary>
		private readonly UIButton _btnContinue;

		/// <summary>
		///   Обработчик нажатия кнопки "Отменить"
		/// </summary>
		private readonly EventHandler _cancelClick;

		/// <summary>
		///   Обработчик нажатия кнопки "Продолжить"
		/// </summary>
		private readonly EventHandler _continueClick;

		/// <summary>
		///   Поле ввода номера телефона, с которого производится операция
		/// </summary>
		private readonly UIMaskedPhoneEditBox _edtCellularPhone;

		/// <summary>
		///   Способ получения выплат
		/// </summary>
		private PaymentAccountTypes _accountType;

		/// <summary>
		///   Диалог регистрации расчётного счёта в платёжной системе
		/// </summary>
#pragma warning disable IDE0060 // Необходимо для конструктора. Параметр вызывается в runtime.
		public PaymentSystemRegistrationDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
#pragma warning restore IDE0060
		{
		}
		/// <summary>
		/// SetupParameters must run before the radio buttons are built, because their checked state
		/// is read from _accountType.
		/// </summary>
		public PaymentSystemRegistrationDialog(UIActivity context) : base(context)
		{
			SetupParameters();

			// Both values may be null; the code below guards every use with ?. and a == true
			// comparison.
			var driverInfo = SessionData.I?.Profile;
			var accountTypes = ServiceSettings.I?.PaymentAccountTypesAvailable;

			// The popup spans the full width and fits its height to the content, over the window
			// mask background.
			Width = ViewGroup.LayoutParams.MatchParent;
			Height = ViewGroup.LayoutParams.WrapContent;
			SetBackgroundDrawable(UIStyle.WindowMask);
			var layoutContainer =
				new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) {
					Background = new UIRoundedCorners(UIConstants.BorderSizePX)
				};
			layoutContainer.SetPadding(
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX
			);
			layoutContainer.AddView(
				new UIViewPagerPageHeader(context, Resource.String.PaymentSystemRegistrationHeaderText)
			);

			// Only the account types offered by the service decide which choice is shown; the
			// driver's profile is not consulted here.
			var paymentsEnabledByCard = accountTypes?.Any(x => x.Key == PaymentAccountTypes.BankCard) == true;
			var paymentsEnabledByPhone = accountTypes?.Any(x => x.Key == PaymentAccountTypes.Phone) == true;
			// The choice of payout method is shown only when both card and phone are offered. With
			// one type offered, it is fixed without a choice. With neither, the value from
			// SetupParameters stays.
			if (paymentsEnabledByCard && paymentsEnabledByPhone)
			{
				#region Выбор способа перечисления денег

				layoutContainer.AddView(
					new UILabelField(
						context,
						Resource.String.PaymentRegistrationSelectTypeText,
						false
					)
				);
				var rdgAccountType = new UIRadioButtonGroup(context);
				// Each handler writes _accountType only when its button becomes checked, so
				// unchecking the other button never overwrites the choice.
				var rdbByCard = new UIRadioButton(context, Resource.String.PaymentRegistrationTypeByCard, (_, a) => {
					if (a.IsChecked)
						_accountType = PaymentAccountTypes.BankCard;
				});
				var rdbByPhone = new UIRadioButton(context, Resource.String.PaymentRegistrationTypeByPhone, (_, a) => {
					if (a.IsChecked)
						_accountType = PaymentAccountTypes.Phone;
				});
				rdgAccountType.AddView(rdbByCard);
				rdgAccountType.AddView(rdbByPhone);
				// Sets the initial selection from SetupParameters. Any handler that fires here
				// writes back the same value, so _accountType does not change.
				rdbByCard.Checked = _accountType == PaymentAccountTypes.BankCard;
				rdbByPhone.Checked = _accountType == PaymentAccountTypes.Phone;
				layoutContainer.AddView(
					new UIHorizontalDelimiter(context, 1)
				);
				layoutContainer.AddView(rdgAccountType);

				#endregion
			}
			else if (paymentsEnabledByCard)
				_accountType = PaymentAccountTypes.BankCard;
			else if (paymentsEnabledByPhone)
				_accountType = PaymentAccountTypes.Phone;

			layoutContainer.AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX));
			layoutContainer.AddView(
				new UILabelField(context, Resource.String.LabelDriverRegistrationPaymentsPhoneText)
			);
			// Prefilled with the payment phone, or the work phone when the payment phone is null.
			// An empty payment phone is kept as is, since ?? tests only for null.
			_edtCellularPhone = new UIMaskedPhoneEditBox(
				context, driverInfo?.PAYMENTPHONE ?? driverInfo?.WORKPHONE, ServiceSettings.I?.PhoneMask
			);
			layoutContainer.AddView(_edtCellularPhone);
			layoutContainer.AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX));
			layoutContainer.AddView(
				new UITextView(context, Resource.String.PaymentRegistrationInfoText)
			);
			_btnContinue = new UIButton(context, Resource.String.Continue);
			_btnCancel = new UIButton(context, Resource.String.Cancel);
			// Each button gets half the working width minus one indent, with integer division. For
			// example, a width of 1081 gives 540, and with an indent of 20 each button is 520
			// wide.
			var halfWidth = UIActivity.WorkWidthPX / 2;
			var paramsLeft = new Android.Widget.RelativeLayout.LayoutParams(
				halfWidth - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent
			);
			paramsLeft.AddRule(Android.Widget.LayoutRules.AlignParentLeft);
			var paramsRight = new Android.Widget.RelativeLayout.LayoutParams(
				halfWidth - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent
			);
			paramsRight.AddRule(Android.Widget.LayoutRules.AlignParentRight);
			// The top padding separates the button row from the text above; the other sides keep
			// the layout's own padding.
			var layoutButtons = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
			layoutButtons.SetPadding(
				layoutButtons.PaddingLeft,
				UIConstants.GroupDelimiterSizePX,
				layoutButtons.PaddingRight,
				layoutButtons.PaddingBottom
			);
			// Continue sits on the left edge and Cancel on the right edge of the row.
			layoutButtons.AddView(_btnContinue, paramsLeft);
			layoutButtons.AddView(_btnCancel, paramsRight);
			layoutContainer.AddView(layoutButtons);
			ContentView = layoutContainer;
			// The popup must be focusable so that the phone field can receive keyboard input.
			Focusable = true;

			#region Обработчики событий

			// Handlers are stored in fields rather than attached here, so that Dismiss can remove
			// exactly the same delegate instances.
			_cancelClick = (_, _) =>
			{
				Dismiss();
			};
			_continueClick = (_, _) =>
			{
				// Only Filled == true counts as a complete number; in any other case the error is
				// shown and the dialog stays open.
				if (_edtCellularPhone.Filled != true)
				{
					Global.I?.SetStatusAndShowMessage(Resource.String.LabelErrorCellularPhoneNOTSpecified, true);
					return;
				}
				// The message carries the type chosen in the dialog and RawText from the masked
				// field.
				var registration = new WelviRex.Xchg.DataDriverPaymentSystemRegistration {
					AccountType = _accountType,
					CellularPhone = _edtCellularPhone.RawText
				};
				// The dialog closes right after sending and does not wait for any reply.
				Global.I?.ClientSendMessage(registration);
				Dismiss();
			};

			#endregion

		}

		/// <summary>
		///   Задать параметры диалога
		/// </summary>
		private void SetupParameters()
		{
			// A single offered type wins outright, whatever the driver's profile holds.
			var accountTypes = ServiceSettings.I?.PaymentAccountTypesAvailable;
			if (accountTypes?.Count == 1)
			{
				_accountType = accountTypes.First().Key;
				return;
			}

			// Otherwise the profile decides: card if any card flag is set, then phone if any phone
			// flag is set, else card as the default. For example, with both types offered, no card
			// token or number and a phone account that passes its checks, the result is Phone.
			if (Helpers.PaymentsReceiveAvailableByBankCard || Helpers.PaymentsSendAvailableByBankCard)
				_accountType = PaymentAccountTypes.BankCard;
			else if (Helpers.PaymentsReceiveAvailableByPhone || Helpers.PaymentsSendAvailableByPhone)
				_accountType = PaymentAccountTypes.Phone;
			else
				_accountType = PaymentAccountTypes.BankCard;
		}

		/// <summary>
		///   Показать диалог
		/// </summary>
		public override void ShowAtLocation(Android.Views.View parent)
		{
			// Without an anchor, the dialog is not shown and no handlers are attached, so Dismiss
			// has nothing to remove.
			if (parent is null)
				return;
			// Handlers are attached on every show and removed on every dismiss, so each
			// show/dismiss pair leaves each button with one subscription at most.
			_btnCancel.Click += _cancelClick;
			_btnContinue.Click += _continueClick;
			base.ShowAtLocation(parent);
		}

		/// <summary>
		///   Свернуть диалог
		/// </summary>
		public override void Dismiss()
		{
			// The fields are null on an instance made by the Java-handle constructor, so every
			// removal is guarded.
			if (_btnCancel != null)
				_btnCancel.Click -= _cancelClick;
			if (_btnContinue != null)
				_btnContinue.Click -= _continueClick;
			base.Dismiss();
		}

	}

	#endregion

	#region class BalanceReplenishmentDialog

	/// <summary>
	///   Диалог ввода суммы пополнения баланса
	/// </summary>
	internal sealed class BalanceReplenishmentDialog : UIPopupWindow
	{

		/// <summary>
		///   Кнопка "Отмена"
		/// </summary>
		private readonly UIButton _btnCancel;

		/// <summary>
		///   Кнопка "Перечислить"
		/// </summary>
		private readonly UIButton _btnSend;

		/// <summary>
		///   Обработчик нажатия кнопки "Отменить"
		/// </summary>
		private readonly EventHandler _cancelClick;

		/// <summary>
		///   Поле ввода суммы
		/// </summary>
		private readonly UIFloatNumberEditBox _edtAmount;

		/// <summary>
		///   Обработчик нажатия кнопки "Перечислить"
		/// </summary>
		private readonly EventHandler _sendClick;

		/// <summary>
		///   Диалог ввода суммы пополнения
		/// </summary>
#pragma warning disable IDE0060 // Необходимо для конструктора. Параметр вызывается в runtime.
		public BalanceReplenishmentDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
#pragma warning restore IDE0060
		{
		}

		/// <summary>
		///   Диалог ввода суммы пополнения
		/// </summary>
		public BalanceReplenishmentDialog(UIActivity context) : base(context)
		{
			Width = ViewGroup.LayoutParams.MatchParent;
			Height = ViewGroup.LayoutParams.WrapContent;
			SetBackgroundDrawable(UIStyle.WindowMask);
			var layoutContainer =
				new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) {
					Background = new UIRoundedCorners(UIConstants.BorderSizePX)
				};
			layoutContainer.SetPadding(
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX,
				UIConstants.MenuVerticalIndentPX
			);
			layoutContainer.AddView(
				new UIViewPagerPageHeader(context, Resource.String.BalanceReplenishmentHeaderText)
			);
			// The currency code is appended in parentheses; when it is null, the label ends with
			// empty parentheses "()".
			var labelAmountText = Global.ResourceGetString(Resource.String.InputReplenishmentAmountText) +
				" (" + ServiceSettings.I?.CurrencyCode + ")";
			layoutContainer.AddView(
				new UILabelField(context, labelAmountText, false)
			);
			_edtAmount = new UIFloatNumberEditBox(context, 0f, 0, true, null);
			// The keyboard hides on the editor action. This subscription is undone in Dismiss
			// together with the button handlers.
			_edtAmount.EditorAction += UIHelpers.TextViewActionHideKeyboard;
			layoutContainer.AddView(_edtAmount);
			_btnSend = new UIButton(context, Resource.String.Submit);
			_btnCancel = new UIButton(context, Resource.String.Cancel);
			var halfWidth = UIActivity.WorkWidthPX / 2;
			var paramsLeft = new Android.Widget.RelativeLayout.LayoutParams(
				halfWidth - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent
			);
			paramsLeft.AddRule(Android.Widget.LayoutRules.AlignParentLeft);
			var paramsRight = new Android.Widget.RelativeLayout.LayoutParams(
				halfWidth - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent
			);
			paramsRight.AddRule(Android.Widget.LayoutRules.AlignParentRight);
			var layoutButtons = new UIRelativeLayout(context, ViewGroup.LayoutParams.MatchParent);
			layoutButtons.SetPadding(
				layoutButtons.PaddingLeft,
				UIConstants.GroupDelimiterSizePX,
				layoutButtons.PaddingRight,
				layoutButtons.PaddingBottom
			);
			layoutButtons.AddView(_btnSend, paramsLeft);
			layoutButtons.AddView(_btnCancel, paramsRight);
			layoutContainer.AddView(layoutButtons);
			ContentView = layoutContainer;
			Focusable = true;

			#region Обработчики событий

			// Stored as fields so that ShowAtLocation and Dismiss attach and detach the same
			// delegate instances.
			_cancelClick = (_, _) =>
			{
				Dismiss();
			};
			_sendClick = (_, _) =>
			{
				// Zero and negative amounts are rejected and the dialog stays open for correction.
				if (_edtAmount.ValueFloat <= 0f)
				{
					Global.I?.SetStatusAndShowMessage(Resource.String.InputReplenishmentAmountError, true);
					return;
				}
				// Converts to hundredths of the currency unit, truncating any further fraction:
				// 12.34 gives 1234, and 12.345 gives 1234. The conversion goes through decimal,
				// and the explicit decimal-to-int cast throws OverflowException for amounts above
				// int.MaxValue hundredths.
				var amount = (int)((decimal)_edtAmount.ValueFloat * 100);
				// The amount already converted to hundredths is shown for confirmation. This
				// dialog stays open until the driver answers.
				UIDialogYesNo.Show(
					BradeLin.SolvoTia.RegisterMessages.MessageBuilder.PaymentsBalanceReplenishmentConfirmationString(amount),
					(s1, a1) => {
						// On confirmation, the same hundredths value that was shown is sent, and
						// then the dialog closes.
						var replenishment = new WelviRex.Xchg.DataDriverPaymentBalanceReplenishment {
							Amount = amount
						};
						Global.I?.ClientSendMessage(replenishment);
						Dismiss();
					},
					(s1, a1) => {
						Dismiss();
					}
				);
			};

			#endregion

		}

		/// <summary>
		///   Показать диалог
		/// </summary>
		public override void ShowAtLocation(Android.Views.View parent)
		{
			// With a null anchor, the call returns before any handler is attached.
			if (parent is null)
				return;
			_btnCancel.Click += _cancelClick;
			_btnSend.Click += _sendClick;
			base.ShowAtLocation(parent);
		}

		/// <summary>
		///   Свернуть диалог
		/// </summary>
		public override void Dismiss()
		{
			// Every detach is null-guarded, because an instance made by the Java-handle
			// constructor never assigns these fields.
			if (_edtAmount != null)
				_edtAmount.EditorAction -= UIHelpers.TextViewActionHideKeyboard;
			if (_btnCancel != null)
				_btnCancel.Click -= _cancelClick;
			if (_btnSend != null)
				_btnSend.Click -= _sendClick;
			base.Dismiss();
		}

	}

	#endregion

}

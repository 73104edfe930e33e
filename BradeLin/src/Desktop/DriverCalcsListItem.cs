/*
 * Builds and fills one row of the driver operations list. The private constructor lays out a
 * delimiter above a horizontal container. Its left half holds date, source and description; its
 * right half holds amount and balance. Create either reuses a recycled row or builds one, then
 * assigns Operation, which writes every label. Styling and the click that opens the details window
 * are wired only while the row is attached to a window. Style changes re-run ApplyStyle through
 * the UIStyle event.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
	internal sealed class DriverCalcsListItem : BaseListViewLinearLayout, UIStyle.IStylized
	{
		private DriverCalcsListItem(Context context) : base(context, -1)
		{
			_container = new UILinearLayout(context, -2, -1)
			{
				Orientation = Orientation.Horizontal
			};

			_lbSum = new UITextView(context, -1, true);
			_lbBalance = new UITextView(context, -1, false);
			_lbSource = new UITextView(context, -1, false);
			_lbDate = new UITextView(context, -1, false);
			_lbDescription = new UITextView(context, -1, true);

			var layoutLeft = new UILinearLayout(context, -2, -1)
			{
				LayoutParameters = new ViewGroup.LayoutParams(UIActivity.WorkWidthPX / 2, -2)
			};

			var layoutRight = new UILinearLayout(context, -2, -1)
			{
				LayoutParameters = new ViewGroup.LayoutParams(UIActivity.WorkWidthPX / 2 - UIConstants.BaseLayoutHorizontalIndentPX, -2)
			};

			layoutRight.SetGravity(GravityFlags.Top | GravityFlags.Right);

			layoutLeft.AddView(_lbDate);
			layoutLeft.AddView(_lbSource);

			layoutRight.AddView(_lbSum);
			layoutRight.AddView(_lbBalance);

			layoutLeft.AddView(_lbDescription);

			AddView(new UIHorizontalDelimiter(context, 1));

			_container.AddView(layoutLeft);
			_container.AddView(layoutRight);
			AddView(_container);

			// Operation is read at click time, so a recycled row opens the details of whatever
			// operation it shows at that moment.
			_clickEventHandler = (s, a) =>
			{
				DriverCalcsDetailsWindow.Show((UIActivity)context, Operation);
			};
		}

		public DataDriverCalc Operation
		{
			private get { return _operation; }

			set
			{
				// Amounts arrive in hundredths: a BalanceAddition of 12345 becomes 123.45 and
				// prints "123.45", always with a dot because of the invariant culture.
				_operation = value ?? throw new ArgumentNullException(nameof(Operation));

				var sum = Math.Round(_operation.BalanceAddition / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture);

				_lbSum.Text = sum;

				// If ServiceSettings.I is null, the currency part is empty and the text ends in a
				// space.
				var balance = Math.Round(_operation.BalanceAfter / 100d, 2).ToString("0.00", CultureInfo.InvariantCulture) + " " +
					ServiceSettings.I?.CurrencyCode;

				_lbBalance.Text = balance;

				var srcId = OperationSourceResource(_operation.OperSource);

				// Only driver orders with a positive order id show the id, as the order text
				// followed by " 42" for id 42. Every other source shows its resource string alone.
				if ((DriverCalculationSource.DriverOrder == _operation.OperSource) && (_operation.OrderId > 0))
				{
					var orderText = Global.ResourceGetString(srcId);

					_lbSource.Text = String.Format("{0} {1}", orderText, _operation.OrderId);

				}
				else
				{
					_lbSource.ResourceId = srcId;
				}

				// A missing date leaves the label empty.
				var dt = _operation.OperDateTime?.ToString("dd.MM.yyyy HH:mm") ?? String.Empty;

				_lbDate.Text = dt;

				_lbDescription.Text = _operation.Description;
				_lbDescription.Visibility = String.IsNullOrWhiteSpace(_operation.Description) ? ViewStates.Gone : ViewStates.Visible;

				ApplyStyle();
			}
		}

		public void ApplyStyle()
		{
			// Does nothing until the row is attached, so the call from the Operation setter before
			// attachment is skipped and OnAttachedToWindow applies the style later.
			if (false == _attached)
			{
				return;
			}

			_lbSum?.SetTextSize(ComplexUnitType.Sp, 22);
			_lbSum?.SetTypeface(null, TypefaceStyle.Bold);
			// Acquisition operations colour the amount green; every other type shows red.
			_lbSum?.SetTextColor(DriverCalculationOperation.Acquisition == _operation.OperType ? UIStyle.GreenColor : UIStyle.RedColor);

			_lbDescription?.SetTextSize(ComplexUnitType.Sp, 14);
			_lbDescription?.SetTextColor(UIStyle.TextColorDisabled);
		}

		protected override void OnAttachedToWindow()
		{
			// The flag stops the style event and click handler from being added twice when attach
			// runs again without a detach. Detaching removes both and clears the flag.
			if (false == _attached)
			{
				_attached = true;

				UIStyle.OnStyleChanged += ApplyStyle;
				Click += _clickEventHandler;
			}

			ApplyStyle();

			base.OnAttachedToWindow();
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			UIStyle.OnStyleChanged -= ApplyStyle;
			Click -= _clickEventHandler;

			_attached = false;
		}

		public static DriverCalcsListItem Create(DriverCalcsListItem convertView, DataDriverCalc operation, Context context)
		{
			// The constructor always sets _container, so any non-null recycled row is reused and
			// only a null convertView builds a new one.
			var view = convertView?._container != null ? convertView : new DriverCalcsListItem(context);

			view.Operation = operation;

			return view;
		}

		public static int OperationSourceResource(DriverCalculationSource source)
		{
			switch (source)
			{
				case DriverCalculationSource.DriverOrder: return Resource.String.DriverCalcs_Order;
				case DriverCalculationSource.AdminOrder: return Resource.String.DriverCalcs_OrderAdmin;
				case DriverCalculationSource.Administration: return Resource.String.DriverCalcs_Admin;
				case DriverCalculationSource.Systemerror: return Resource.String.DriverCalcs_Systemerror;
				case DriverCalculationSource.TollRoad: return Resource.String.DriverCalcs_TollRoad;
				case DriverCalculationSource.Withdrawal: return Resource.String.DriverCalcs_Withdrawal;
				case DriverCalculationSource.Penalty: return Resource.String.DriverCalcs_Penalty;
				case DriverCalculationSource.Encashment: return Resource.String.DriverCalcs_Encashment;
				case DriverCalculationSource.StatusBonus: return Resource.String.DriverCalcs_StatusBonus;
				case DriverCalculationSource.Penaltyforrefuse: return Resource.String.DriverCalcs_Penaltyforrefuse;
				case DriverCalculationSource.Transfer: return Resource.String.DriverCalcs_Transfer;
				case DriverCalculationSource.SMSCharge: return Resource.String.DriverCalcs_SMSCharge;
				// Sources not listed here fall back to the unknown string.
				default: return Resource.String.DriverCalcs_Unknown;
			}
		}

		private readonly EventHandler _clickEventHandler;

		private readonly UILinearLayout _container;

		private readonly UITextView _lbBalance;
		private readonly UITextView _lbDate;
		private readonly UITextView _lbDescription;
		private readonly UITextView _lbSource;
		private readonly UITextView _lbSum;

		private bool _attached;

		private DataDriverCalc _operation;
	}
}

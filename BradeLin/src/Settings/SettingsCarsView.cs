/*
 * Lets the driver pick which active car is the default. Each active car gets one row with a
 * checkbox plus make, model, year, number, colour and note, and all rows share the list-level
 * _defaultCar, which starts from the profile. A checkbox change goes through SetDefaultCar, which
 * asks for confirmation before changing _defaultCar and then resets every box with CheckAll.
 * ApplyChanges sends a parameter change request only when the choice differs from the profile.
 */
namespace BradeLin.Settings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Android.Content;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using Common;
	using ManageRegisters;
	using UI;
	using WelviRex.App;
	using WelviRex.App.Enums;
	using WelviRex.Xchg;

	public class SettingsCarsView : SettingsInnerView
	{
		/// <summary>
		/// Rows in display order; CheckAll walks this list to set each box from _defaultCar.
		/// </summary>
		readonly List<UICarItem> _carItems = new List<UICarItem>();
		readonly UILinearLayout _view;
		int _defaultCar;

		public SettingsCarsView(ActivitySettings mainView)
		{
			_view = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			_view.SetGravity(GravityFlags.Top);
			UILinearLayout outerContainer = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			outerContainer.SetGravity(GravityFlags.Top);
			_defaultCar = SessionData.I?.Profile?.DEFAULTCAR ?? 0;
			UILinearLayout carsContainer = new UILinearLayout(mainView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			{
				bool isAnyCarPresent = false;
				if (SessionData.I?.Cars != null)
				{
					// Only cars in the Active state get rows; with no such cars or a null list, a
					// no-active-cars header takes their place.
					foreach (Car car in SessionData.I.Cars.Where(x => x.STT == CarStt.Active))
					{
						UICarItem carItem = new UICarItem(car, mainView, this);
						carsContainer.AddView(carItem);
						carsContainer.AddView(new UIHorizontalDelimiter(mainView, 1));
						_carItems.Add(carItem);
						isAnyCarPresent = true;
					}
				}
				if (!isAnyCarPresent)
				{
					carsContainer.AddView(new UIGroupHeader(mainView, Resource.String.stringNoActiveCars));
				}
			}
			outerContainer.AddView(carsContainer);
			outerContainer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			UIScrollView sv = new UIScrollView(mainView, ViewGroup.LayoutParams.MatchParent);
			sv.AddView(outerContainer);
			_view.AddView(sv);
		}

		public override View View => _view;

		public override string Title => _view.Resources.GetString(Resource.String.stringCars);

		internal sealed class UICarItem : UILinearLayout
		{
			readonly UICheckBox _cbDefault;
			public UICarItem(Car car, UIActivity context, SettingsCarsView container) : base(context, LayoutParams.WrapContent, LayoutParams.MatchParent)
			{
				Car = car;
				Orientation = Orientation.Horizontal;
				// Unchecking a box passes 0, which asks to clear the default rather than pick
				// another car. A box set to mirror _defaultCar (CheckAll) asks nothing.
				_cbDefault = new UICheckBox(context, car.RID == SessionData.I?.Profile?.DEFAULTCAR, ViewGroup.LayoutParams.MatchParent, (s, a) => { if (_cbDefault.Checked != (car.RID == container._defaultCar)) container.SetDefaultCar(context, _cbDefault.Checked ? car.RID : 0, car.NUM); });
				// Year is appended in parentheses only when positive, and colour and note only
				// when not blank.
				UITextView tvCarMakeModel = new UITextView(context, car.MAKERNM + " " + car.MODELNM + (car.MODELYEAR <= 0 ? "" : " (" + car.MODELYEAR + ")"), false);
				UITextView tvCarNumNote = new UITextView(context, car.NUM + (string.IsNullOrWhiteSpace(car.COLORNM) ? "" : " (" + car.COLORNM + ")") + (string.IsNullOrWhiteSpace(car.NOTE) ? "" : " " + car.NOTE), false);
				tvCarNumNote.SetTextSize(ComplexUnitType.Sp, 14f);
				UILinearLayout tl = new UILinearLayout(context, LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
				tl.AddView(tvCarMakeModel);
				tl.AddView(tvCarNumNote);
				AddView(_cbDefault);
				AddView(tl);
			}

			public Car Car { get; set; }
			public bool Checked
			{
				set => _cbDefault.Checked = value;
			}
		}

		public void SetDefaultCar(UIActivity context, int carId, string carNumber)
		{
			// CheckAll first restores the boxes to the current default, undoing the click while
			// the dialog is open. Example: with default 12, checking car 15 is undone here; Yes
			// sets 15, checks it and unchecks 12, while No leaves 12 checked. Because the handler
			// compares each box with _defaultCar, these programmatic changes trigger no further
			// calls.
			CheckAll();
			// A carId of 0 or less means clearing the default, so the question uses the unused-car
			// text.
			int resourceId = carId <= 0 ? Resource.String.stringSetCarAsUnused : Resource.String.stringSetCarAsDefault;
			string message = Global.ResourceGetString(resourceId) + " " + carNumber + "?";
			UIDialogYesNo.Show(
				message,
				(s, a) =>
				{
					_defaultCar = carId;
					CheckAll();
				},
				(s, a) => CheckAll());
		}

		public void CheckAll()
		{
			foreach (UICarItem car in _carItems)
			{
				car.Checked = car.Car.RID == _defaultCar;
			}
		}

		public override void ApplyChanges()
		{
			base.ApplyChanges();
			// No request is sent when the choice matches the profile, including when it was
			// changed and then changed back.
			if (_defaultCar != SessionData.I?.Profile?.DEFAULTCAR)
			{
				DataDriverParameters data = new DataDriverParameters { DefaultCarId = _defaultCar };
				Global.I?.ClientSendMessage(data, MessageClasses.ChangeParametersRequest);
			}
		}
	}
}

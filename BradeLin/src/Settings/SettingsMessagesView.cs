/*
 * Builds a settings page for choosing the colours of three log message groups, whether each group
 * is shown, and the colours of two pay types, all for the user's current colour scheme. The
 * constructor first calls LoadSettings, which fills any missing stored dictionaries in user data
 * with defaults and keeps copies in fields. It then builds selector rows that hold references to
 * those same field dictionaries and write the user's edits straight into them. RestoreDefaults
 * refills the dictionaries in place and repaints the rows, and ApplyChanges assigns the
 * dictionaries back to user data. PageSelected and OtherPageSelected attach and detach the swatch
 * click handlers.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BradeLin.UI;
using WelviRex.App.Enums;
using EvbeBexConfig;
using MelneRia;

// ReSharper disable once CheckNamespace
namespace BradeLin.Settings
{
	/// <summary>
	/// A settings tab with two groups of rows, message groups and pay types, followed by a
	/// restore-defaults button, all inside a scroll view.
	/// </summary>
	public class SettingsMessagesView : SettingsInnerView
	{
		/// <summary>
		/// View - макет
		/// </summary>
		private readonly UILinearLayout _view;

		/// <summary>
		/// Список цветов авиатикера
		/// </summary>
		private Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> _messageColors;

		/// <summary>
		/// Видимость групп сообщений авиатикера согласно настройкам
		/// </summary>
		private Dictionary<MessageGroups, bool> _messageVisibility;

		/// <summary>
		/// Цвета типов оплат для разных цветовых схем
		/// </summary>
		private Dictionary<ColorSchemes, Dictionary<PayTypes, int>> _payColors;

		/// <summary>
		/// Фрейм настройки групп сообщений авиатикера - сообщения от водителя
		/// </summary>
		private readonly MessageColorSelector _msFromDriver;

		/// <summary>
		/// Фрейм настройки групп сообщений авиатикера - важные сообщения
		/// </summary>
		private readonly MessageColorSelector _msImportant;

		/// <summary>
		/// Фрейм настройки групп сообщений авиатикера - информационные сообщения
		/// </summary>
		private readonly MessageColorSelector _msInformation;

		/// <summary>
		/// Фрейм настройки типов оплат - Банковская карта
		/// </summary>
		private readonly PayTypeColorSelector _ptBankCard;

		/// <summary>
		/// Фрейм настройки типов оплат - Без наличных
		/// </summary>
		private readonly PayTypeColorSelector _ptNonCash;


		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="mainView">Основная активность</param>
		public SettingsMessagesView(ActivitySettings mainView)
		{
			//Ставим фрейм
			_view = new UILinearLayout(mainView);
			_view.SetGravity(Android.Views.GravityFlags.Top);

			// Inner column that holds every row; it goes into the scroll view, and the scroll view
			// goes into _view.
			UILinearLayout frame = new UILinearLayout(mainView);
			frame.SetGravity(Android.Views.GravityFlags.Top);

			//Загрузка настроек
			LoadSettings();

			//Блоки настроек
			UILabelField msFromDriverTitle = new UILabelField(mainView, Resource.String.title_settings_log_message_visibility);
			// Header for the pay type group, which has no visibility checkboxes, only colour
			// swatches.
			UILabelField ptTypesTitle = new UILabelField(mainView, Resource.String.title_settings_log_paytype_color);

			// LoadSettings must have run before these lines, because each selector indexes into
			// _messageColors and _messageVisibility in its constructor and keeps the same
			// instances for later edits.
			_msFromDriver = new MessageColorSelector(mainView, MessageGroups.FromDriver, Resource.String.title_settings_log_message_from_driver, _messageColors, _messageVisibility);
			_msInformation = new MessageColorSelector(mainView, MessageGroups.Information, Resource.String.title_settings_log_message_information, _messageColors, _messageVisibility);
			_msImportant = new MessageColorSelector(mainView, MessageGroups.Important, Resource.String.title_settings_log_message_important, _messageColors, _messageVisibility);
			// Pay type rows take their height from a message row measured just above, so both
			// groups line up even though pay rows show a text view instead of a checkbox.
			_ptBankCard = new PayTypeColorSelector(mainView, PayTypes.BankCard, Resource.String.title_paytype_bankcard, _msImportant.FrameHeight, _payColors);
			_ptNonCash = new PayTypeColorSelector(mainView, PayTypes.NonCash, Resource.String.title_paytype_noncash, _msImportant.FrameHeight, _payColors);

			//Структура
			frame.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			frame.AddView(msFromDriverTitle);
			frame.AddView(new UIHorizontalDelimiter(mainView, 1));
			frame.AddView(_msFromDriver);
			frame.AddView(_msInformation);
			frame.AddView(_msImportant);

			frame.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
			frame.AddView(ptTypesTitle);
			frame.AddView(new UIHorizontalDelimiter(mainView, 1));
			frame.AddView(_ptBankCard);
			frame.AddView(_ptNonCash);

			frame.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 2));
			// The button only resets the page's dictionaries and rows; user data changes only when
			// ApplyChanges runs.
			frame.AddView(new UIButton(mainView, Resource.String.button_settings_restore_defaults,
				(s, a) =>
				{
					RestoreDefaults();
				}, false, false, ButtonType.Standard));
			frame.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

			//Делаем содержание скролируемым
			UIScrollView fs = new UIScrollView(mainView);
			fs.AddView(frame);

			_view.AddView(fs);
		}

			
		public override View View => _view;
		

		public override string Title => _view.Resources.GetString(Resource.String.settings_messages_title);
		

		/// <summary>
		/// Загрузка параметров
		/// </summary>
		private void LoadSettings()
		{
			//Цвета сообщений авиатикера
			if (Global.I?.UserData != null)
			{
				// A missing stored value is filled in user data itself, so the next load finds it
				// without falling back again.
				if (Global.I.UserData?.LogMessageColors == null)
				{
					Global.I.UserData.LogMessageColors = UIStyle.DefaultLogMessageColors;
				}
			}

			Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> storedMessageColors = Global.I?.UserData?.LogMessageColors;
			// The page edits the DeepCopy result, not the stored dictionary; it stays null when
			// user data is absent.
			_messageColors = storedMessageColors == null ? null : ObjectsUtils.DeepCopy(storedMessageColors);

			//Видимость сообщений авиатикера
			if (Global.I?.UserData != null)
			{
				if (Global.I.UserData?.LogMessageVisibility == null)
				{
					// Every group starts visible; RestoreDefaults writes the same three entries.
					Global.I.UserData.LogMessageVisibility =
						new Dictionary<MessageGroups, bool>
						{
							{ MessageGroups.FromDriver, true },
							{ MessageGroups.Important, true },
							{ MessageGroups.Information, true }
						};
				}
			}

			Dictionary<MessageGroups, bool> storedMessageVisibility = Global.I?.UserData?.LogMessageVisibility;
			_messageVisibility = storedMessageVisibility == null ? null : ObjectsUtils.DeepCopy(storedMessageVisibility);

			//Цвета типов оплат
			if (Global.I?.UserData != null)
			{
				if (Global.I.UserData?.PayTypeColors == null)
				{
					// Same fill-then-copy pattern as the message colours above, applied to pay
					// type colours.
					Global.I.UserData.PayTypeColors = UIStyle.DefaultPayTypeColors;
				}
			}

			Dictionary<ColorSchemes, Dictionary<PayTypes, int>> storedPayColors = Global.I?.UserData?.PayTypeColors;
			_payColors = storedPayColors == null ? null : ObjectsUtils.DeepCopy(storedPayColors);
		}


		/// <summary>
		/// Clears and refills the existing dictionaries rather than assigning new ones, because the
		/// selectors' checkbox and dialog lambdas captured these exact instances; new objects would
		/// leave those lambdas writing to dictionaries the page no longer reads.
		/// </summary>
		private void RestoreDefaults()
		{
			// Entries are taken from the DeepCopy result, not from UIStyle.DefaultLogMessageColors
			// directly, so later edits on this page write into the copy.
			Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> defaultMessageColors = ObjectsUtils.DeepCopy(UIStyle.DefaultLogMessageColors);
			_messageColors.Clear();
			foreach (KeyValuePair<ColorSchemes, Dictionary<MessageGroups, int>> pair in defaultMessageColors)
			{
				_messageColors[pair.Key] = pair.Value;
			}
			_messageVisibility.Clear();
			_messageVisibility[MessageGroups.FromDriver] = true;
			_messageVisibility[MessageGroups.Important] = true;
			_messageVisibility[MessageGroups.Information] = true;
			Dictionary<ColorSchemes, Dictionary<PayTypes, int>> defaultPayColors = ObjectsUtils.DeepCopy(UIStyle.DefaultPayTypeColors);
			_payColors.Clear();
			foreach (KeyValuePair<ColorSchemes, Dictionary<PayTypes, int>> pair in defaultPayColors)
			{
				_payColors[pair.Key] = pair.Value;
			}

			// Rows do not watch the dictionaries, so each one is repainted from the refilled data.
			_msFromDriver.Refresh(_messageColors, _messageVisibility);
			_msInformation.Refresh(_messageColors, _messageVisibility);
			_msImportant.Refresh(_messageColors, _messageVisibility);

			_ptBankCard.Refresh(_payColors);
			_ptNonCash.Refresh(_payColors);
		}


		/// <summary>
		/// Assigns the page's dictionaries by reference, so after this call user data and the page
		/// share the same instances.
		/// </summary>
		public override void ApplyChanges()
		{
			base.ApplyChanges();

			if (Global.I?.UserData != null)
			{
				//Запоминаем новые настройки цветов и видимости авиатикера
				Global.I.UserData.LogMessageColors = _messageColors;
				Global.I.UserData.LogMessageVisibility = _messageVisibility;

				//Запоминаем новые настройки цветов типов оплат
				Global.I.UserData.PayTypeColors = _payColors;
			}
		}


		/// <summary>
		/// Activate adds a handler each time it runs, so it must alternate with Deactivate; two
		/// calls in a row would add the handler twice and open the colour dialog twice per tap.
		/// </summary>
		public override void PageSelected()
		{
			base.PageSelected();

			//Выделяем компоненты
			_msFromDriver.Activate();
			_msInformation.Activate();
			_msImportant.Activate();

			_ptBankCard.Activate();
			_ptNonCash.Activate();
		}


		/// <summary>
		/// The null-conditional calls allow this to run even when a selector field has not been
		/// set.
		/// </summary>
		public override void OtherPageSelected()
		{
			base.OtherPageSelected();

			//Снимаем выделение компонентов
			_msFromDriver?.Deactivate();
			_msInformation?.Deactivate();
			_msImportant?.Deactivate();

			_ptBankCard?.Deactivate();
			_ptNonCash?.Deactivate();
		}

		/// <summary>
		/// Класс выбора параметра - цвета сообщений авиатикера
		/// </summary>
		private class MessageColorSelector : RelativeLayout
		{
			/// <summary>
			/// Чекбокс активности
			/// </summary>
			private readonly UICheckBox _cbColor;

			/// <summary>
			/// Лейаут цвета
			/// </summary>
			private readonly UILinearLayout _lMessageColor;

			/// <summary>
			/// Обработчик клика по блоку цвета сообщений авиатикера
			/// </summary>
			private readonly EventHandler _lMessageColorClick;

			/// <summary>
			/// Группа сообщений
			/// </summary>
			private readonly MessageGroups _messageGroup;

			/// <summary>
			/// Конструктор
			/// </summary>
			public MessageColorSelector(UIActivity mainView, MessageGroups messageGroup, int textId, Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> messageColors, Dictionary<MessageGroups, bool> messageVisibility)
				: base(mainView)
			{
				//Отступы
				SetPadding(0, UIConstants.GroupDelimiterSizePX, 0, 0);

				//Компоненты
				_cbColor = new UICheckBox(mainView, messageVisibility[messageGroup], textId, (s, a) =>
				{
					// The checkbox writes straight into the shared visibility dictionary, which
					// ApplyChanges later saves.
					messageVisibility[messageGroup] = a.IsChecked;
				});
				// The label takes two thirds of the work width and the swatch one third, using
				// integer division: with WorkWidthPX 1000 that is 333*2=666 and 333, leaving 1
				// pixel unused.
				RelativeLayout.LayoutParams lpCbCheck = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 3 * 2, ViewGroup.LayoutParams.WrapContent);
				lpCbCheck.AddRule(LayoutRules.AlignParentLeft);
				//Измеряем высоту строки (для всех дочерних компонентов родителя одна и та же)
				_cbColor.Measure(0, 0);
				FrameHeight = _cbColor.MeasuredHeight;

				//Поля Дополнительной цветовой схемы
				_lMessageColor = new UILinearLayout(mainView);
				RelativeLayout.LayoutParams lpMessageColor = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 3, FrameHeight);
				lpMessageColor.AddRule(LayoutRules.AlignParentRight);
				// The colour is looked up first by scheme, taken from user data or
				// default(ColorSchemes) when absent, and then by group, so only the current
				// scheme's entry is shown and edited.
				_lMessageColor.SetBackgroundColor(new Color(messageColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][messageGroup]));
				_lMessageColorClick = (s, a) =>
				{
					// The dialog starts from the colour currently in the dictionary; its callback
					// stores the chosen int in the shared dictionary and repaints the swatch.
					UIColorDialog.Show(this, new Color(messageColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][messageGroup]), color =>
					{
						messageColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][messageGroup] = color;
						_lMessageColor.SetBackgroundColor(new Color(color));
					});
				};

				//Заполнение компонентов
				_messageGroup = messageGroup;

				//Структура
				AddView(_cbColor, lpCbCheck);
				AddView(_lMessageColor, lpMessageColor);
			}


			/// <summary>
			/// Natural height of the checkbox row, read by the owning page to size the pay type
			/// rows.
			/// </summary>
			public int FrameHeight { get; }


			/// <summary>
			/// Wires the swatch to open the colour dialog; until this runs, taps on the swatch do
			/// nothing.
			/// </summary>
			public void Activate()
			{
				//Обработчики
				_lMessageColor.Click += _lMessageColorClick;
			}


			/// <summary>
			/// Removing a handler that was never added leaves the event unchanged, so this is
			/// harmless before any Activate.
			/// </summary>
			public void Deactivate()
			{
				//Обработчики
				if (_lMessageColor != null)
				{
					_lMessageColor.Click -= _lMessageColorClick;
				}
			}


			/// <summary>
			/// Reloads both the checkbox and the swatch from the given dictionaries, using the same
			/// scheme lookup as the constructor.
			/// </summary>
			public void Refresh(Dictionary<ColorSchemes, Dictionary<MessageGroups, int>> messageColors, Dictionary<MessageGroups, bool> messageVisibility)
			{
				_cbColor.Checked = messageVisibility[_messageGroup];
				_lMessageColor.SetBackgroundColor(new Color(messageColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][_messageGroup]));
			}
		}

		/// <summary>
		/// Класс выбора параметра - цвета типов оплат
		/// </summary>
		private class PayTypeColorSelector : RelativeLayout
		{
			/// <summary>
			/// Лейаут цвета
			/// </summary>
			private readonly UILinearLayout _lPayTypeColor;

			/// <summary>
			/// Обработчик клика по блоку цвета типов оплат
			/// </summary>
			private readonly EventHandler _lPayTypeColorClick;

			/// <summary>
			/// Тип оплаты
			/// </summary>
			private readonly PayTypes _payType;

			/// <summary>
			/// Конструктор
			/// </summary>
			public PayTypeColorSelector(UIActivity mainView, PayTypes payType, int textId, int height, Dictionary<ColorSchemes, Dictionary<PayTypes, int>> payColors)
				: base(mainView)
			{
				//Отступы
				SetPadding(0, UIConstants.GroupDelimiterSizePX, 0, 0);

				//Компоненты
				UITextView tvColor = new UITextView(mainView, textId);
				// Uses the height passed in rather than measuring the text view, keeping these
				// rows the same height as the message rows.
				RelativeLayout.LayoutParams lpCbCheck = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 3 * 2, height);
				lpCbCheck.AddRule(LayoutRules.AlignParentLeft);

				//Поля Дополнительной цветовой схемы
				_lPayTypeColor = new UILinearLayout(mainView);
				RelativeLayout.LayoutParams lpMessageColor = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 3, height);
				lpMessageColor.AddRule(LayoutRules.AlignParentRight);
				// Same scheme-then-key lookup as the message rows, keyed here by pay type.
				_lPayTypeColor.SetBackgroundColor(new Color(payColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][payType]));
				_lPayTypeColorClick = (s, a) =>
				{
					// Opens the dialog with the stored colour; the callback writes the result into
					// the shared pay colour dictionary and repaints the swatch.
					UIColorDialog.Show(this, new Color(payColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][payType]), color =>
					{
						payColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][payType] = color;
						_lPayTypeColor.SetBackgroundColor(new Color(color));
					});
				};

				//Заполнение компонентов
				_payType = payType;

				//Структура
				AddView(tvColor, lpCbCheck);
				AddView(_lPayTypeColor, lpMessageColor);
			}


			/// <summary>
			/// Must alternate with Deactivate, since each call adds the handler again.
			/// </summary>
			public void Activate()
			{
				//Обработчики
				_lPayTypeColor.Click += _lPayTypeColorClick;
			}


			public void Deactivate()
			{
				//Обработчики
				if (_lPayTypeColor != null)
				{
					_lPayTypeColor.Click -= _lPayTypeColorClick;
				}
			}


			/// <summary>
			/// There is no checkbox to reset for pay types, so only the swatch colour is reloaded.
			/// </summary>
			public void Refresh(Dictionary<ColorSchemes, Dictionary<PayTypes, int>> payColors)
			{
				_lPayTypeColor.SetBackgroundColor(new Color(payColors[Global.I?.UserData?.ColorScheme ?? default(ColorSchemes)][_payType]));
			}
		}
	}
}

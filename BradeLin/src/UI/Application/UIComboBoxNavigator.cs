/*
 * Offers two spinners built on UIComboBox, one for choosing a navigator app and one for a gender,
 * each over a static list of items whose labels come from string resources. Each keeps
 * SelectedValue in step with the spinner and raises its own typed ItemSelected event. Each hooks
 * the base spinner's selection event only while attached to a window and unhooks it on detach. The
 * navigator spinner can also drop one entry for a region, and it picks its starting item from the
 * user's saved navigator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Widget;

using EvbeBexConfig;

using WelviRex;

namespace BradeLin.UI.Application
{
    public delegate void NavigatorSelectedDelegate(NavigatorType nav);

    public sealed class UIComboBoxNavigator : UIComboBox
    {
        public NavigatorType SelectedValue { get; private set; }

        /// <summary>
        /// Shared by every instance. An item's index here is its adapter position, so the handler
        /// maps a position back through this list.
        /// </summary>
        private static readonly List<NavigatorListItem> _Navigators = new List<NavigatorListItem>
        {
            new NavigatorListItem { Navigator = NavigatorType.GoogleMaps, nameId = Resource.String.navi_name_goggle },
            new NavigatorListItem { Navigator = NavigatorType.Waze,       nameId = Resource.String.navi_name_waze },
            new NavigatorListItem { Navigator = NavigatorType.Yandex,     nameId = Resource.String.navi_name_yandex },
            new NavigatorListItem { Navigator = NavigatorType.Citymapper, nameId = Resource.String.navi_name_citymapper },
            new NavigatorListItem { Navigator = NavigatorType.Apple,      nameId = Resource.String.navi_name_apple },
            new NavigatorListItem { Navigator = NavigatorType.MapsMe,     nameId = Resource.String.navi_name_mapsme },
            new NavigatorListItem { Navigator = NavigatorType.Yandex2,    nameId = Resource.String.navi_name_yandex_old },
            new NavigatorListItem { Navigator = NavigatorType.N3,         nameId = Resource.String.navi_name_nnavi },
            new NavigatorListItem { Navigator = NavigatorType.Osmand,     nameId = Resource.String.navi_name_osmand },
        };

        private class NavigatorListItem
        {
            public int nameId;
            public NavigatorType Navigator;
            /// <summary>
            /// The adapter shows each item through ToString, so the label is the resource string
            /// for nameId.
            /// </summary>
            public override string ToString() => Global.ResourceGetString(nameId);
        }

        public event NavigatorSelectedDelegate ItemSelected;
        /// <summary>
        /// Kept in a field so that the same delegate instance can be removed on detach.
        /// </summary>
        private readonly System.EventHandler<AdapterView.ItemSelectedEventArgs> _itemSelected;
        /// <summary>
        /// Stops a second subscription if attach runs again before detach.
        /// </summary>
        private bool _attached;

        /// <summary>
        /// Passes -1 as the position so the base selects nothing; the constructor chooses the item
        /// below, once the list is final.
        /// </summary>
        public UIComboBoxNavigator(Context context, int promptId = Resource.String.choose_from_list)
          : base(context, _Navigators, -1, promptId)
        {
            _itemSelected = (s, a) =>
            {
                // Positions line up with this list because, after any removal, the adapter is
                // rebuilt from the same list.
                var navig = _Navigators[a.Position].Navigator;
                SelectedValue = navig;
                ItemSelected?.Invoke(navig);
            };
            // RemoveAll changes the static list itself, so the entry stays gone for every instance
            // created later in the process. SetList rebuilds the adapter only when something was
            // removed.
            if (Global.I?.IsRegionUkraine == true && !BradeLin.Platform.Navigator.YandexNavigatorInstalled)
            {
                // В Украине иександекс навигатор запускается через стор приложений и не работает с нашими заказами
                // удаляем навигатор из списка
                if (_Navigators.RemoveAll(x => x.Navigator == NavigatorType.Yandex) > 0)
                    SetList(_Navigators);
            }
            // Falls back to the first item when there is no user data or the saved navigator is
            // not in the list. First throws if the list is empty.
            var firstItem = _Navigators.FirstOrDefault(x => x.Navigator == Global.I?.UserData?.Navigator) ??
                            _Navigators.First();

            // Set directly because the handler is not hooked yet, so the SetSelection call below
            // cannot update SelectedValue.
            SelectedValue = firstItem.Navigator;
            SetSelection(_Navigators.IndexOf(firstItem));
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                // The base. qualifier picks the inherited Spinner event, since this class hides it
                // with its own ItemSelected.
                base.ItemSelected += _itemSelected;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Resetting _attached lets the next attach subscribe again.
            base.ItemSelected -= _itemSelected;
            _attached = false;
        }
    }
}

namespace BradeLin.UI.Application
{
    using WelviRex.App.Enums;
    public delegate void GenderSelectedDelegate(Gender gender);

    public sealed class UIComboBoxGender : UIComboBox
    {
        public Gender SelectedValue { get; private set; }

        private static readonly List<GenderListItem> _genders = new List<GenderListItem>
        {
            new GenderListItem { gender = Gender.NotDef, nameId = Resource.String.gender_unknown },
            new GenderListItem { gender = Gender.Male, nameId = Resource.String.gender_male },
            new GenderListItem { gender = Gender.Female, nameId = Resource.String.gender_female }
        };

        private class GenderListItem
        {
            public Gender gender;
            public int nameId;
            public override string ToString() => Global.ResourceGetString(nameId);
        }

        public event GenderSelectedDelegate ItemSelected;
        private readonly System.EventHandler<AdapterView.ItemSelectedEventArgs> _itemSelected;
        private bool _attached;


        /// <summary>
        /// The same integer is checked as a Gender value and also passed to the base as the adapter
        /// index. For example, an undefined 7 makes the base receive (int)Gender.NotDef and sets
        /// SelectedValue to NotDef.
        /// </summary>
        public UIComboBoxGender(Context context, int position, int promptId = Resource.String.choose_from_list)
          : base(context, _genders, Enum.IsDefined(typeof(Gender), position) ? position : (int)Gender.NotDef, promptId)
        {
            SelectedValue = Enum.IsDefined(typeof(Gender), position) ? (Gender)position : Gender.NotDef;
            _itemSelected = (s, a) =>
            {
                // Reads the chosen item from the static list by its adapter position.
                var gender = _genders[a.Position].gender;
                SelectedValue = gender;
                ItemSelected?.Invoke(gender);
            };
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                base.ItemSelected += _itemSelected;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            base.ItemSelected -= _itemSelected;
            _attached = false;
        }
    }
}

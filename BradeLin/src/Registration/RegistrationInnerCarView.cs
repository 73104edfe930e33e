/*
 * Builds the car details page of driver registration: plate number, a registration certificate
 * field only when simplified registration is off, year, maker, model and color combo boxes, and a
 * note. Each combo starts with a single placeholder entry of RID -1 and is filled on the first
 * page selection. LoadRegisters starts the client and requests the color, maker and model
 * registries, and AcceptedDataProcessor replaces the arrays, filters models by the stored maker,
 * refreshes the combos on the UI thread and stops the client. Combo choices are written into the
 * activity's registration data as soon as they are made, while the text fields are copied only by
 * RegistrationDataSave.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.Xchg;
using R = BradeLin.Resource;

namespace BradeLin.Registration
{
    public class RegistrationInnerCarView : RegistrationInnerView
    {
        private readonly UIEditBox _edtNote;
        private readonly UIEditBox _edtNumber;
        private readonly UIEditBox _edtRegCert;
        private readonly UINumberEditBox _edtYear;
        private readonly UIComboBox _selColor;
        private readonly UIComboBox _selMaker;
        private readonly UIComboBox _selModel;
        private readonly UILinearLayout _view;
        private ManageRegisters.CarColor[] _carColors;
        private ManageRegisters.CarMaker[] _carMakers;
        private ManageRegisters.CarModel[] _carModels;
        /// <summary>
        /// Subset of _carModels whose MAKERID equals the stored maker; it is both the model combo's
        /// list and the array its handler indexes.
        /// </summary>
        private ManageRegisters.CarModel[] _carModelsByMaker;
        /// <summary>
        /// True from the point LoadRegisters starts the client until the reply handler or
        /// OtherPageSelected stops it.
        /// </summary>
        private bool _clientStarted;
        private ActivityRegistration _mainView;
        /// <summary>
        /// Set once a registry reply is processed; after that LoadRegisters returns at once, and
        /// before it the maker handler ignores selections and CanRegister rejects the page.
        /// </summary>
        private bool _registryLoaded;


        public RegistrationInnerCarView(ActivityRegistration mainView)
        {
            _mainView = mainView;
            // Each list starts as one placeholder showing the "choose item" text, so every combo
            // has an entry before the registries arrive; a negative RID marks an entry that
            // carries no real choice.
            _carMakers = new ManageRegisters.CarMaker[]
            {
                new ManageRegisters.CarMaker{RID = -1, NM = _comboPlaceholder},
            };
            _carModels = new ManageRegisters.CarModel[]
            {
                new ManageRegisters.CarModel{RID = -1, MAKERID = -1, NM = _comboPlaceholder},
            };
            _carModelsByMaker = new ManageRegisters.CarModel[]
            {
                new ManageRegisters.CarModel{RID = -1, MAKERID = -1, NM = _comboPlaceholder},
            };
            _carColors = new ManageRegisters.CarColor[]
            {
                new ManageRegisters.CarColor{RID = -1, NM = _comboPlaceholder},
            };
            var r = mainView.RegistrationData;
            var l = new UILinearLayout(mainView, -2, -1)
            {
                new UILabelField(mainView, R.String.acrv_CarNumber_label, false, -1),
                (_edtNumber = new UINameEditBox(mainView, r.CarNumber, 16, null)),
            };
            _edtNumber.InputType |= InputTypes.TextFlagCapCharacters;
            // When simplified registration is on, _edtRegCert is never created and stays null, so
            // CanRegister and RegistrationDataSave test the same setting before touching it.
            if (! (ServiceSettings.I?.DriverSimplifiedRegistration ?? false))
            {
                l.Add(new UILabelField(mainView, R.String.acrv_CarRegCert_label, false, -1))
                 .Add(_edtRegCert = new UINameEditBox(mainView, r.RegCert, 64, null));
            }
            l.Add(new UILabelField(mainView, R.String.acrv_CarYear_label, false, -1))
             .Add(_edtYear = new UINumberEditBox(mainView, r.CarYear))
             .Add(new UILabelField(mainView, R.String.acrv_CarMaker_label, false, -1))
             .Add(_selMaker = new UIComboBox(mainView, _carMakers, _idxMaker, R.String.common_combobox_title, (s, a) =>
             {
                 // Before the registries load only the placeholder is listed, so such selections
                 // are ignored.
                 if (!_registryLoaded) return;
                 // Picking the placeholder keeps the previously stored maker.
                 r.CarMaker = _carMakers[a.Position].RID >= 0 ? _carMakers[a.Position].RID : r.CarMaker;
                 _carModelsByMaker = Array.FindAll(_carModels, x => x.MAKERID == r.CarMaker);
                 // The early return above means _registryLoaded is true here, so an empty filter
                 // result becomes an empty array.
                 if (_carModelsByMaker == null || _carModelsByMaker.Length == 0)
                     _carModelsByMaker = _registryLoaded ? new ManageRegisters.CarModel[0] :
                                                           new ManageRegisters.CarModel[]
                                                           {
                                                               new ManageRegisters.CarModel{RID = -1, NM = _comboPlaceholder},
                                                           };
                 // If the stored model does not belong to the new maker, the first model of that
                 // maker is taken: with maker 5 having models 12 and 14 and stored model 3,
                 // _idxModel is -1, so CarModel becomes 12.
                 r.CarModel = _carModelsByMaker.Length > 0 && _carModelsByMaker[0].RID >= 0 && _idxModel < 0 ? _carModelsByMaker[0].RID : r.CarModel;
                 // _idxModel is evaluated after CarModel is updated, so in that example the combo
                 // opens at position 0.
                 _selModel.SetList(_carModelsByMaker, _idxModel);
             }))
             .Add(new UILabelField(mainView, R.String.acrv_CarModel_label, false, -1))
             .Add(_selModel = new UIComboBox(mainView, _carModelsByMaker, _idxModel, R.String.common_combobox_title, (s, a) =>
             {
                 // Picking a placeholder entry keeps the previously stored model.
                 r.CarModel = _carModelsByMaker[a.Position].RID >= 0 ? _carModelsByMaker[a.Position].RID : r.CarModel;
             }))
             .Add(new UILabelField(mainView, R.String.acrv_CarColor_label, false, -1))
             .Add(_selColor = new UIComboBox(mainView, _carColors, _idxColor, R.String.common_combobox_title, (s, a) =>
             {
                 r.CarColor = _carColors[a.Position].RID >= 0 ? _carColors[a.Position].RID : r.CarColor;
             }))
             .Add(new UILabelField(mainView, R.String.arcfview_Note_label, false, -1))
             .Add(_edtNote = new UIMultiLineEditBox(mainView, -1, r.CarNote, 1024, null));


            _view = new UILinearLayout(mainView, -2, -1)
            {
                new UIScrollView(mainView, -1)
                {
                    l,
                },
            };
        }


        public override View View => _view;

        public override string Title => _view.Resources.GetString(R.String.acrv_page_title);


        /// <summary>
        /// Each index helper returns the first entry that is a placeholder or matches the stored
        /// id, so it is 0 while the placeholder array is in place and -1 when nothing matches,
        /// which CanRegister treats as no choice made.
        /// </summary>
        private int _idxMaker => _carMakers == null ? -1 : Array.FindIndex(_carMakers, x => x.RID < 0 || x.RID == _mainView.RegistrationData.CarMaker);

        /// <summary>
        /// A model matches only if both its maker and its id equal the stored values.
        /// </summary>
        private int _idxModel => _carModelsByMaker == null ? -1 : Array.FindIndex(_carModelsByMaker, x => x.RID < 0 || (x.MAKERID == _mainView.RegistrationData.CarMaker && x.RID == _mainView.RegistrationData.CarModel));

        private int _idxColor => _carColors == null ? -1 : Array.FindIndex(_carColors, x => x.RID < 0 || x.RID == _mainView.RegistrationData.CarColor);

        private string _comboPlaceholder => _mainView.Resources.GetString(R.String.common_combobox_chooseItem);


        /// <summary>
        /// Checks the fields in page order and stops at the first failure, showing its message and
        /// returning that field in focusTo so the caller can focus it.
        /// </summary>
        public override bool CanRegister(out View focusTo)
        {
            if (string.IsNullOrWhiteSpace(_edtNumber.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarNumber_error_status);
                focusTo = _edtNumber;
                return false;
            }
            if (! (ServiceSettings.I?.DriverSimplifiedRegistration ?? false))
            {
                if (string.IsNullOrWhiteSpace(_edtRegCert.Text))
                {
                    Global.I?.SetStatusAndShowMessage(R.String.acrv_CarRegCert_error_status);
                    focusTo = _edtRegCert;
                    return false;
                }
            }
            if (string.IsNullOrWhiteSpace(_edtYear.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarYear_error_status);
                focusTo = _edtYear;
                return false;
            }
            // The year must lie between 1 and the current year; a year after the current one or
            // zero is rejected.
            if (_edtYear.ValueInt32 <= 0 || _edtYear.ValueInt32 > DateTime.Today.Year || DateTime.Today.Year - _edtYear.ValueInt32 > 10000)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarYear_invalid_error_status);
                focusTo = _edtYear;
                return false;
            }
            // A maker counts as chosen only once the registries are loaded, since the placeholder
            // alone gives index 0.
            if (!_registryLoaded || _idxMaker < 0)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarMaker_error_status);
                focusTo = _selMaker;
                return false;
            }
            if (_idxModel < 0)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarModel_error_status);
                focusTo = _selModel;
                return false;
            }
            if (_idxColor < 0)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrv_CarColor_error_status);
                focusTo = _selColor;
                return false;
            }
            focusTo = null;
            return true;
        }

        public override void SetEnabled(bool enabled)
        {
            _edtNumber.Enabled = enabled;
            _edtYear.Enabled = enabled;
            // A combo is enabled only when its list starts with a real entry, so it stays disabled
            // while it holds only the placeholder or is empty; the model combo also needs the
            // maker combo enabled.
            _selMaker.Enabled = enabled && _carMakers.Length > 0 && _carMakers.First().RID >= 0;
            _selModel.Enabled = enabled && _selMaker.Enabled && _carModelsByMaker.Length > 0 && _carModelsByMaker.First().RID >= 0;
            _selColor.Enabled = enabled && _carColors.Length > 0 && _carColors.First().RID >= 0;
            _edtNote.Enabled = enabled;
        }

        public override void RegistrationDataSave(DataDriverRegistration data)
        {
            // In simplified mode the certificate field does not exist, so the value already in
            // data is kept.
            data.RegCert = (ServiceSettings.I?.DriverSimplifiedRegistration ?? false) ? data.RegCert :  _edtRegCert?.Text;
            data.CarNumber = _edtNumber?.Text;
            // An absent year field stores 0.
            data.CarYear = _edtYear?.ValueInt32 ?? 0;
            data.CarNote = _edtNote?.Text;
        }

        public override void OnDestroy()
        {
            _mainView = null;
        }

        /// <summary>
        /// Called on every selection of the page; LoadRegisters returns early once the registries
        /// are loaded.
        /// </summary>
        public override void PageSelected()
        {
            LoadRegisters();
        }


        /// <summary>
        /// Stops the client started by LoadRegisters if the reply has not already stopped it.
        /// </summary>
        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            if (_clientStarted)
            {
                _clientStarted = false;
                Global.I?.ClientStop(false);
            }
        }

        private void LoadRegisters()
        {
            if (_registryLoaded)
                return;
            try
            {
                // The data processor is set before the query is sent, so the reply is routed to
                // AcceptedDataProcessor.
                Global.I?.ClientStart(0);
                Global.I?.ClientSetDataProcessor(AcceptedDataProcessor);
                _clientStarted = true;
                var q = new DataRegistersQuery
                {
                    Requested = new[]
                    {
                        RegisterTypes.CarColors,
                        RegisterTypes.CarMakers,
                        RegisterTypes.CarModels,
                    },
                };
                Global.I?.ClientSendMessage(q, MessageClasses.Registration);
            }
            catch
            {
                // Ignore.
            }
        }

        /// <summary>
        /// Handles the registry reply; it returns null on every path.
        /// </summary>
        private DataTransport AcceptedDataProcessor(DataTransport message)
        {
            DataRegistersData schema;
            try
            {
                schema = Newtonsoft.Json.JsonConvert.DeserializeObject<DataRegistersData>(message.Data);
            }
            catch (Exception e)
            {
                EvbeBexConfig.Logger.Exception(e);
                EvbeBexConfig.Logger.Add("Deserialized data:\r\n" + message.Data);
                return null;
            }
            // Replies not tagged as registers data are ignored.
            if (schema.Tag != Tags.RegistersData.ToString())
                return null;

            // Only the registries named in Requested are replaced, and a missing list becomes an
            // empty array rather than null.
            if (schema.Requested.Contains(RegisterTypes.CarColors))
                _carColors = schema.CarColors ?? new ManageRegisters.CarColor[0];
            if (schema.Requested.Contains(RegisterTypes.CarMakers))
                _carMakers = schema.CarMakers ?? new ManageRegisters.CarMaker[0];
            if (schema.Requested.Contains(RegisterTypes.CarModels))
                _carModels = schema.CarModels ?? new ManageRegisters.CarModel[0];

            var dataDriverRegistration = _mainView.RegistrationData;
            // If the stored maker is in the new list, models are filtered and the first one
            // auto-picked as in the maker handler; otherwise the model list is emptied.
            if (_idxMaker >= 0)
            {
                _carModelsByMaker = Array.FindAll(_carModels, x => x.MAKERID == dataDriverRegistration.CarMaker);
                if (_carModelsByMaker == null || _carModelsByMaker.Length == 0)
                    _carModelsByMaker = new ManageRegisters.CarModel[0];
                dataDriverRegistration.CarModel = _carModelsByMaker.Length > 0 && _carModelsByMaker[0].RID >= 0 && _idxModel < 0 ? _carModelsByMaker[0].RID : dataDriverRegistration.CarModel;
            }
            else
                _carModelsByMaker = new ManageRegisters.CarModel[0];

            // Set before the combos are refreshed, so from here on the maker handler acts on
            // selections instead of ignoring them.
            _registryLoaded = true;
            // Combo lists are changed through RunOnUiThread, since Android views may only be
            // modified on the UI thread.
            _mainView.RunOnUiThread(() =>
                                    {
                                        _selColor.SetList(_carColors, _idxColor);
                                        _selMaker.SetList(_carMakers, _idxMaker);
                                        _selModel.SetList(_carModelsByMaker, _idxModel);

                                        // Recomputes which combos are enabled against the newly
                                        // loaded lists.
                                        SetEnabled(true);
                                    });
            // One reply is all this page needs, so the client is stopped here and the flag cleared
            // so OtherPageSelected does not stop it again.
            _clientStarted = false;
            Global.I?.ClientStop(false);
            return null;
        }
    }
}

/*
 * Binds the shared photo tab to the driver's own photo by supplying its title, the user photo
 * parameters, and read/write access to DrvPhotoJpegBase64 in the activity's registration data.
 */
using System;
using Android.Views;
using WelviRex;

namespace BradeLin.Registration
{
  /// <summary>
  /// Представление нициции регистрации для просмотра фотографии.
  /// </summary>
  public class RegistrationInnerDriverPhotoView : RegistrationInnerPhotoView
  {
    public RegistrationInnerDriverPhotoView(ActivityRegistration mainView)
      : base(mainView)
    {
    }

    protected override int TitleResourceId => Resource.String.RegistrationTitlePhoto;

    protected override PhotoParams PhotoParameters => Constants.PhotoParamsUser;

    protected override string PhotoData
    {
      // The getter yields null when the activity or its data is missing, which the base class
      // treats as no photo. The setter has no such guard.
      get => _mainView?.RegistrationData?.DrvPhotoJpegBase64;
      set => _mainView.RegistrationData.DrvPhotoJpegBase64 = value;
    }
  }
}

/*
 * Defines three registration photo pages: car front, car cabin, and the front side of the
 * registration certificate. Each supplies only a title and subtitle resource, photo parameters,
 * and a PhotoData property mapped to one base64 JPEG field of the activity's RegistrationData.
 * RegistrationInnerPhotoView uses these members to show and store the photo.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BradeLin.UI.Application;
using WelviRex;
using WelviRex.Xchg;
using BradeLin.UI;

namespace BradeLin.Registration
{
  public class RegistrationInnerCarPhotoFrontView : RegistrationInnerPhotoView
  {
    public RegistrationInnerCarPhotoFrontView(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationCarPhoto;
    protected override int SubtitleResourceId => Resource.String.RegistrationCarPhotoFront;
    /// <summary>
    /// Both car pages share PhotoParamsCar; the certificate page uses PhotoParamsRegCertificate.
    /// </summary>
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsCar;
    protected override string PhotoData { 
      // The getter returns null when there is no activity, no data or no photo yet. The setter has
      // no null checks, so it needs both _mainView and RegistrationData to exist.
      get => _mainView?.RegistrationData?.CarPhotoFrontJpegBase64;  
      set => _mainView.RegistrationData.CarPhotoFrontJpegBase64 = value; 
    }
  }

  public class RegistrationInnerCarPhotoCabinView : RegistrationInnerPhotoView
  {
    public RegistrationInnerCarPhotoCabinView(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationCarPhoto;
    protected override int SubtitleResourceId => Resource.String.RegistrationCarPhotoCabin;
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsCar;
    protected override string PhotoData { 
      get => _mainView?.RegistrationData?.CarPhotoCabinJpegBase64;  
      set => _mainView.RegistrationData.CarPhotoCabinJpegBase64 = value; 
    }
  }

  /// <summary>
  /// Same title resource pattern as the car pages, but stored in RegCertPhotoFrontJpegBase64; its
  /// back side is RegistrationRegCertPhotoBackSide.
  /// </summary>
  public class RegistrationRegCertPhotoFrontSide : RegistrationInnerPhotoView
  {
    public RegistrationRegCertPhotoFrontSide(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationCarRegCertificate;
    protected override int SubtitleResourceId => Resource.String.RegistrationCarRegCertificateFront;
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsRegCertificate;
    protected override string PhotoData { 
      get => _mainView?.RegistrationData?.RegCertPhotoFrontJpegBase64;  
      set => _mainView.RegistrationData.RegCertPhotoFrontJpegBase64 = value; 
    }
  }
}

/*
 * Defines three more registration photo pages: the driver licence front and back, and the back
 * side of the registration certificate. As with the car pages, each gives title and subtitle
 * resources and photo parameters. Each also maps PhotoData onto one base64 JPEG property of the
 * activity's RegistrationData.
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
  public class RegistrationInnerDriverLicensePhotoFrontView : RegistrationInnerPhotoView
  {
    public RegistrationInnerDriverLicensePhotoFrontView(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationDriverLicensePhoto;
    protected override int SubtitleResourceId => Resource.String.RegistrationDriverLicensePhotoFront;
    /// <summary>
    /// Both licence sides use PhotoParamsUser; the certificate back uses PhotoParamsRegCertificate,
    /// the same as its front side.
    /// </summary>
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsUser;
    protected override string PhotoData { 
      // Returns null if the activity, its data or the photo is absent. The setter dereferences
      // _mainView and RegistrationData without checks.
      get => _mainView?.RegistrationData?.DrvLicPhotoFrontJpegBase64;  
      set => _mainView.RegistrationData.DrvLicPhotoFrontJpegBase64 = value; 
    }
  }

  public class RegistrationInnerDriverLicensePhotoBackView : RegistrationInnerPhotoView
  {
    public RegistrationInnerDriverLicensePhotoBackView(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationDriverLicensePhoto;
    protected override int SubtitleResourceId => Resource.String.RegistrationDriverLicensePhotoBack;
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsUser;
    protected override string PhotoData { 
      get => _mainView?.RegistrationData?.DrvLicPhotoBackJpegBase64;  
      set => _mainView.RegistrationData.DrvLicPhotoBackJpegBase64 = value; 
    }
  }

  public class RegistrationRegCertPhotoBackSide : RegistrationInnerPhotoView
  {
    /// <summary>
    /// Pairs with RegistrationRegCertPhotoFrontSide. Both share the certificate title and differ
    /// only in subtitle and target field.
    /// </summary>
    public RegistrationRegCertPhotoBackSide(ActivityRegistration mainView) : base(mainView) { }
    protected override int TitleResourceId => Resource.String.RegistrationCarRegCertificate;
    protected override int SubtitleResourceId => Resource.String.RegistrationCarRegCertificateBack;
    protected override PhotoParams PhotoParameters => WelviRex.Constants.PhotoParamsRegCertificate;
    protected override string PhotoData { 
      get => _mainView?.RegistrationData?.RegCertPhotoBackJpegBase64;  
      set => _mainView.RegistrationData.RegCertPhotoBackJpegBase64 = value; 
    }
  }
}

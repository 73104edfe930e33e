/*
 * Configures the side-view car photo page by giving the base photo view its title and subtitle
 * resources and the car photo parameters, and by binding the photo to CarPhotoSideJpegBase64 on
 * the activity's registration data.
 */
using WelviRex;

namespace BradeLin.Registration
{
    public class RegistrationInnerCarPhotoSideView : RegistrationInnerPhotoView
    {
        public RegistrationInnerCarPhotoSideView(ActivityRegistration mainView) : base(mainView)
        {
        }

        protected override int TitleResourceId => Resource.String.acrcspview_page_title;

        protected override int SubtitleResourceId => Resource.String.acrcspview_subtitle;

        protected override PhotoParams PhotoParameters => Constants.PhotoParamsCar;

        /// <summary>
        /// The getter returns null when the activity or its registration data is missing, but the
        /// setter dereferences both.
        /// </summary>
        protected override string PhotoData { get => _mainView?.RegistrationData?.CarPhotoSideJpegBase64; set => _mainView.RegistrationData.CarPhotoSideJpegBase64 = value; }
    }
}

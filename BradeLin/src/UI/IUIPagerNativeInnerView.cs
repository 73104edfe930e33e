/*
 * Same page contract as IUIPagerInnerView, with the view type written as the fully qualified
 * Android view.
 */
namespace BradeLin.UI
{
    public interface IUIPagerNativeInnerView
    {
        #region Properties

        Android.Views.View View { get; }

        string Title { get; }

        #endregion Properties

        #region Methods

        void PageSelected();

        void OtherPageSelected();

        #endregion Methods
    }
}

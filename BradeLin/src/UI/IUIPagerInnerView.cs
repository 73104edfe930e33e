/*
 * A page shown inside a pager: it supplies its view and title and is told when it or another page
 * becomes selected.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace BradeLin.UI
{
    public interface IUIPagerInnerView
    {
        #region Properties

        View View { get; }

        string Title { get; }

        #endregion Properties

        #region Methods

        void PageSelected();

        void OtherPageSelected();

        #endregion Methods
    }
}

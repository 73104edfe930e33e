/*
 * Contract for objects that build one list row view from all items, the row position, an optional
 * view to reuse and the parent.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    public interface IUIListItemView
    {
        #region Methods

        View GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent);

        #endregion Methods
    }
}

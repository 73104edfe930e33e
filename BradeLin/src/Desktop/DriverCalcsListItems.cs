/*
 * Adapts the list's item array to rows: for each valid position it takes that operation and hands
 * it, with any recycled view, to DriverCalcsListItem.Create.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
	internal sealed class DriverCalcsListItems : IUIListItemView
	{
		public DriverCalcsListItems(Context context)
		{
			_context = context;
		}

		View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
		{
			if ((null == items) || (position < 0) || (position >= items.Count()))
			{
				return null;
			}

			// Items must be the DataDriverCalc array given to the list, and any recycled view must
			// be a DriverCalcsListItem, or the casts throw.
			var array = (DataDriverCalc[])items;

			var i = array[position];

			return DriverCalcsListItem.Create((DriverCalcsListItem)convertView, i, _context);
		}

		private readonly Context _context;
	}
}

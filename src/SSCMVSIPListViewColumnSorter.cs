using System.Collections;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Sorts the items of a list view by the text of one column.
	/// </summary>
	public class SSCMVSIPListViewColumnSorter : IComparer
	{
		// The "Modified Time" column is compared as dates
		private const int ModifiedTimeColumn = 3;

		private int _sortColumn = 0;
		private SortOrder _order = SortOrder.None;

		public int SortColumn
		{
			get { return _sortColumn; }
			set { _sortColumn = value; }
		}

		public SortOrder Order
		{
			get { return _order; }
			set { _order = value; }
		}

		#region IComparer Members

		public int Compare( object x, object y )
		{
			ListViewItem item1 = x as ListViewItem;
			ListViewItem item2 = y as ListViewItem;

			// A None order, or an object that is not a ListViewItem, compares as equal.
			if ( _order == SortOrder.None || item1 == null || item2 == null )
			{
				return 0;
			}

			// A row with fewer sub-items than the sort column compares as empty text.
			string text1 = _sortColumn < item1.SubItems.Count ? item1.SubItems[_sortColumn].Text : "";
			string text2 = _sortColumn < item2.SubItems.Count ? item2.SubItems[_sortColumn].Text : "";

			int compareResult;
			if ( _sortColumn == ModifiedTimeColumn )
			{
				// An empty time counts as DateTime.MinValue, so it sorts first when ascending.
				System.DateTime time1 = text1 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( text1 );
				System.DateTime time2 = text2 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( text2 );
				compareResult = System.DateTime.Compare( time1, time2 );
			}
			else
			{
				// Ordinary columns use a culture-aware, case-sensitive comparison.
				compareResult = string.Compare( text1, text2 );
			}

			// Descending only flips the sign of the ascending result.
			return _order == SortOrder.Descending ? -compareResult : compareResult;
		}

		#endregion
	}

	/// <summary>
	/// The list view of the pending changes window.
	/// </summary>
	public class SSCMVSIPListView : ListView
	{
	}
}

/*
 * Compares two ListView rows by the text of one column, without regard to case, as an IComparer
 * for sorting. SortColumn and Order are read on every comparison, so changing them and sorting
 * again gives a new order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace com.obvolor.qpauth.view
{
	/// <summary>
	/// 按ListView某一列的文字排序
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		private int m_iSortColumn = 0;
		private SortOrder m_order = SortOrder.None;
		private CaseInsensitiveComparer m_comparer = new CaseInsensitiveComparer();

		/// <summary>
		/// 排序的列
		/// </summary>
		public int SortColumn
		{
			get { return m_iSortColumn; }
			set { m_iSortColumn = value; }
		}

		/// <summary>
		/// 升序、降序或不排序
		/// </summary>
		public SortOrder Order
		{
			get { return m_order; }
			set { m_order = value; }
		}

		public int Compare(object x, object y)
		{
			if (m_order == SortOrder.None)
				return 0;
			// Both objects must be ListViewItems that have a subitem at SortColumn, or the cast or
			// the index throws. Descending negates the result: comparing "TEST-A" with "TEST-B"
			// gives a negative value for ascending and a positive one for descending.
			int iResult = m_comparer.Compare(((ListViewItem)x).SubItems[m_iSortColumn].Text, ((ListViewItem)y).SubItems[m_iSortColumn].Text);
			return m_order == SortOrder.Descending ? -iResult : iResult;
		}
	}
}

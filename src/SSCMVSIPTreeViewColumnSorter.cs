/*
 * Orders SSCMVSIPNode items for a tree view by one of four named columns, with a sort order chosen
 * at construction. Name sorts folders apart from other nodes, Modified Time parses timestamps, and
 * Change Type and Folder compare text.
 */
using System.Collections;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Compares nodes by the column named in _mode, then applies _order.
	/// </summary>
	internal class SSCMVSIPTreeViewColumnSorter : IComparer
	{
		readonly private string _mode;
		readonly private SortOrder _order;

		public SSCMVSIPTreeViewColumnSorter( string mode, SortOrder order )
		{
			_mode = mode;
			_order = order;
		}

		#region IComparer Members

		public int Compare( object x, object y )
		{

			SSCMVSIPNode node1 = x as SSCMVSIPNode;
			SSCMVSIPNode node2 = y as SSCMVSIPNode;

			int compareResult = 0;

			// If either argument is not an SSCMVSIPNode, the result is 0, so the pair counts as
			// equal.
			if ( node1 != null && node2 != null )
			{
				if ( _mode.Equals( "Name" ) )
				{
					// Text is compared only when neither node is a folder. Otherwise each folder
					// scores 0 and each other node 1. For example, folder versus file gives 0 - 1
					// = -1, and two folders give 0.
					if ( node1.Type != SSCMVSIPNode.NodeType.Folder && node2.Type != SSCMVSIPNode.NodeType.Folder )
						compareResult = string.Compare( node1.Text, node2.Text );
					else
						compareResult = ( node1.Type == SSCMVSIPNode.NodeType.Folder ? 0 : 1 ) - ( node2.Type == SSCMVSIPNode.NodeType.Folder ? 0 : 1 );
				}
				else if ( _mode.Equals( "Change Type" ) )
				{
					compareResult = string.Compare( node1.Text2, node2.Text2 );
				}
				else if ( _mode.Equals( "Folder" ) )
				{
					compareResult = string.Compare( node1.Text3, node2.Text3 );
				}
				else if ( _mode.Equals( "Modified Time" ) )
				{
					// An empty Text4 becomes DateTime.MinValue and sorts as the earliest time, so
					// the parser never sees an empty string.
					System.DateTime time1 = node1.Text4 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( node1.Text4 );
					System.DateTime time2 = node2.Text4 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( node2.Text4 );
					compareResult = System.DateTime.Compare( time1, time2 );
				}

				// An unknown mode leaves compareResult at 0. Ascending negates the raw result, and
				// any other order returns it unchanged.
				if ( _order == SortOrder.Ascending )
				{
					return -compareResult;
				}
				else
					return compareResult;
			}
			else
			{
				return compareResult;
			}
		}

		#endregion

		string GetData( object x )
		{
			return ( x as SSCMVSIPNode ).Text;
		}
	}
}

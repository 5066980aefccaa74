using System.Collections;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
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

		public int Compare( object obj1, object obj2 )
		{

			SSCMVSIPNode nn1 = obj1 as SSCMVSIPNode;
			SSCMVSIPNode nn2 = obj2 as SSCMVSIPNode;

			int compareResult = 0;

			if ( nn1 != null && nn2 != null )
			{
				if ( _mode.Equals( "Name" ) )
				{
					if ( nn1.Type != SSCMVSIPNode.NodeType.Folder && nn2.Type != SSCMVSIPNode.NodeType.Folder )
						compareResult = string.Compare( nn1.Text, nn2.Text );
					else
						compareResult = ( nn1.Type == SSCMVSIPNode.NodeType.Folder ? 0 : 1 ) - ( nn2.Type == SSCMVSIPNode.NodeType.Folder ? 0 : 1 );
				}
				else if ( _mode.Equals( "Change Type" ) )
				{
					compareResult = string.Compare( nn1.Text2, nn2.Text2 );
				}
				else if ( _mode.Equals( "Folder" ) )
				{
					compareResult = string.Compare( nn1.Text3, nn2.Text3 );
				}
				else if ( _mode.Equals( "Modified Time" ) )
				{
					System.DateTime time1 = nn1.Text4 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( nn1.Text4 );
					System.DateTime time2 = nn2.Text4 == "" ? System.DateTime.MinValue : SSCMVSIPUtils.ConvertToDateTime( nn2.Text4 );
					compareResult = System.DateTime.Compare( time1, time2 );
				}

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

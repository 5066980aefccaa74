/*
 * Extends a list view row with a link to its matching tree node, the owning project hierarchy, a
 * list of child file paths that is created on first use, and a flag for new files. Two rows count
 * as equal when the texts of their first and third subitems match.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPListViewItem : ListViewItem
    {
        SSCMVSIPNode _treeViewNode;
        IVsHierarchy _project;
        List<string> _childFiles;
        bool _fileIsNew;

        public SSCMVSIPListViewItem()
            : base()
        {
        }

        /// <summary>
        /// ChildFiles stays null until this is first called; duplicate paths are kept.
        /// </summary>
        public void AddChildFile( string file )
        {
            if ( _childFiles == null )
            {
                _childFiles = new List<string>( );
            }

            _childFiles.Add( file );
        }

        public SSCMVSIPNode TwinNode
        {
            get { return _treeViewNode; }
            set { _treeViewNode = value; }
        }

        public List<string> ChildFiles
        {
            get { return _childFiles; }
        }

        public bool FileIsNew
        {
            get { return _fileIsNew; }
            set { _fileIsNew = value; }
        }

        public IVsHierarchy Project
        {
            get { return _project; }
            set
            {
                _project = value;
            }
        }

        /// <summary>
        /// obj must also have at least three subitems, because only this item's count is checked
        /// before both are indexed.
        /// </summary>
        public bool CheckIfEqual( SSCMVSIPListViewItem obj )
        {
            return ( obj != null && SubItems != null && SubItems.Count > 2 && 
                SubItems[0].Text == obj.SubItems[0].Text && SubItems[2].Text == obj.SubItems[2].Text );
        }
    }
}

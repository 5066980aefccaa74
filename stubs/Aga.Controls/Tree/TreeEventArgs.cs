// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;

namespace Aga.Controls.Tree
{
    public class TreeColumnEventArgs : EventArgs
    {
        private readonly TreeColumn _column;

        internal TreeColumnEventArgs(TreeColumn column)
        {
            _column = column;
        }

        public TreeColumn Column
        {
            get { return _column; }
        }
    }

    public class TreePathEventArgs : EventArgs
    {
        private readonly TreePath _path;

        internal TreePathEventArgs(TreePath path)
        {
            _path = path;
        }

        public TreePath Path
        {
            get { return _path; }
        }
    }
}

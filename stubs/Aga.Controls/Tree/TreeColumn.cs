// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System.Windows.Forms;

namespace Aga.Controls.Tree
{
    public class TreeColumn
    {
        private string _header = "";
        private int _width = 50;
        private SortOrder _sortOrder = SortOrder.None;

        public TreeColumn()
        {
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyOwner();
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value < 0 ? 0 : value;
                NotifyOwner();
            }
        }

        /// <summary>Stored only: a header click raises ColumnClicked either way.</summary>
        public bool Sortable { get; set; }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                _sortOrder = value;
                NotifyOwner();
            }
        }

        /// <summary>Stored only (always null in the project).</summary>
        public string TooltipText { get; set; }

        internal TreeViewAdv Owner { get; set; }

        private void NotifyOwner()
        {
            TreeViewAdv owner = Owner;
            if (owner != null)
            {
                owner.OnLayoutChanged();
            }
        }
    }
}

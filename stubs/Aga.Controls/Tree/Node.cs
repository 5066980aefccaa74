// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// A tree item. Changing it raises no UI work on the calling thread: the owning model is told,
    /// and the view marshals its repaint to the UI thread.
    /// </summary>
    public class Node
    {
        private readonly NodeCollection _nodes;
        private string _text;
        private CheckState _checkState = CheckState.Unchecked;
        private Image _image;

        public Node(string text)
        {
            _text = text;
            _nodes = new NodeCollection(this, null);
        }

        public virtual string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyChanged();
            }
        }

        public Collection<Node> Nodes
        {
            get { return _nodes; }
        }

        public Node Parent
        {
            get
            {
                NodeCollection owner = Owner;
                return owner == null ? null : owner.OwnerNode;
            }
        }

        public CheckState CheckState
        {
            get { return _checkState; }
            set
            {
                _checkState = value;
                NotifyChanged();
            }
        }

        public bool IsChecked
        {
            get { return CheckState != CheckState.Unchecked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                NotifyChanged();
            }
        }

        /// <summary>The collection that currently holds this node (null when detached).</summary>
        internal NodeCollection Owner { get; set; }

        internal void NotifyChanged()
        {
            NodeCollection owner = Owner;
            if (owner != null)
            {
                owner.NotifyChanged();
            }
        }
    }

    /// <summary>
    /// Child list of a node or top level of a TreeModel. Keeps Parent links and tells the model of changes.
    /// Mutations and snapshots lock the list, since the pending-changes worker edits it off the UI thread.
    /// </summary>
    internal class NodeCollection : Collection<Node>
    {
        private readonly Node _ownerNode;
        private readonly TreeModel _ownerModel;

        public NodeCollection(Node ownerNode, TreeModel ownerModel)
        {
            _ownerNode = ownerNode;
            _ownerModel = ownerModel;
        }

        public Node OwnerNode
        {
            get { return _ownerNode; }
        }

        public Node[] Snapshot()
        {
            lock (this)
            {
                Node[] copy = new Node[Count];
                Items.CopyTo(copy, 0);
                return copy;
            }
        }

        public bool ContainsReference(Node node)
        {
            lock (this)
            {
                foreach (Node item in Items)
                {
                    if (ReferenceEquals(item, node))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void NotifyChanged()
        {
            if (_ownerNode != null)
            {
                _ownerNode.NotifyChanged();
            }
            else if (_ownerModel != null)
            {
                _ownerModel.RaiseChanged();
            }
        }

        // A node already in this collection is not added twice (the dialogs add a project's node once per file).
        protected override void InsertItem(int index, Node item)
        {
            lock (this)
            {
                if (ContainsReference(item))
                {
                    return;
                }
                base.InsertItem(index, item);
                Attach(item);
            }
            NotifyChanged();
        }

        protected override void SetItem(int index, Node item)
        {
            lock (this)
            {
                Detach(this[index]);
                base.SetItem(index, item);
                Attach(item);
            }
            NotifyChanged();
        }

        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                Detach(this[index]);
                base.RemoveItem(index);
            }
            NotifyChanged();
        }

        protected override void ClearItems()
        {
            lock (this)
            {
                foreach (Node item in Items)
                {
                    Detach(item);
                }
                base.ClearItems();
            }
            NotifyChanged();
        }

        private void Attach(Node item)
        {
            if (item != null)
            {
                item.Owner = this;
            }
        }

        private void Detach(Node item)
        {
            if (item != null && item.Owner == this)
            {
                item.Owner = null;
            }
        }
    }
}

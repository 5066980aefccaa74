// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
    public class TreeModel : ITreeModel
    {
        private readonly NodeCollection _nodes;

        public TreeModel()
        {
            _nodes = new NodeCollection(null, this);
        }

        private event EventHandler Changed;

        event EventHandler ITreeModel.Changed
        {
            add { Changed += value; }
            remove { Changed -= value; }
        }

        public Collection<Node> Nodes
        {
            get { return _nodes; }
        }

        /// <summary>The node at that path, or null when the path no longer resolves.</summary>
        public Node FindNode(TreePath path)
        {
            if (path == null || path.Chain.Length == 0)
            {
                return null;
            }
            NodeCollection level = _nodes;
            Node found = null;
            foreach (Node step in path.Chain)
            {
                if (level == null || !level.ContainsReference(step))
                {
                    return null;
                }
                found = step;
                level = step.Nodes as NodeCollection;
            }
            return found;
        }

        IList<Node> ITreeModel.GetChildren(Node parent)
        {
            NodeCollection list = parent == null ? _nodes : parent.Nodes as NodeCollection;
            return list == null ? new Node[0] : list.Snapshot();
        }

        internal void RaiseChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

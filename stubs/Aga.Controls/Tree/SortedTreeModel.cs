// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aga.Controls.Tree
{
    /// <summary>Shows the inner model with every sibling list stably ordered by Comparer; the inner order is never changed.</summary>
    public class SortedTreeModel : ITreeModel
    {
        private readonly ITreeModel _innerModel;
        private IComparer _comparer;

        public SortedTreeModel(ITreeModel innerModel)
        {
            _innerModel = innerModel;
            if (_innerModel != null)
            {
                _innerModel.Changed += InnerModel_Changed;
            }
        }

        private event EventHandler Changed;

        event EventHandler ITreeModel.Changed
        {
            add { Changed += value; }
            remove { Changed -= value; }
        }

        public ITreeModel InnerModel
        {
            get { return _innerModel; }
        }

        /// <summary>Null means inner order. Setting it re-sorts the view at once.</summary>
        public IComparer Comparer
        {
            get { return _comparer; }
            set
            {
                _comparer = value;
                RaiseChanged();
            }
        }

        IList<Node> ITreeModel.GetChildren(Node parent)
        {
            if (_innerModel == null)
            {
                return new Node[0];
            }
            IList<Node> children = _innerModel.GetChildren(parent);
            IComparer comparer = _comparer;
            if (comparer == null || children.Count < 2)
            {
                return children;
            }
            try
            {
                // OrderBy is a stable sort; the project's comparer returns 0 for many pairs.
                return children.OrderBy(n => n, Comparer<Node>.Create((a, b) => comparer.Compare(a, b))).ToArray();
            }
            catch (Exception)
            {
                return children;
            }
        }

        private void InnerModel_Changed(object sender, EventArgs e)
        {
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

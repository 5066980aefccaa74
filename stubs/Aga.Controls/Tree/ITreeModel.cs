// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;
using System.Collections.Generic;

namespace Aga.Controls.Tree
{
    /// <summary>What TreeViewAdv reads from a model. The members are this stand-in's own choice.</summary>
    public interface ITreeModel
    {
        /// <summary>Children of parent in display order; parent null means the top level.</summary>
        IList<Node> GetChildren(Node parent);

        /// <summary>Raised (on any thread) when nodes, their values or the order change.</summary>
        event EventHandler Changed;
    }
}

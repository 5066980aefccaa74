/*
 * A tree node for a folder-and-file hierarchy that adds three extra text columns, a path, IDs, a
 * node kind, a list of child file names and a linked list-view item to the base Node. The node
 * that acts as the root places each new node by matching its Path against the full path of
 * existing nodes. A node's full path is its Path, a backslash and its Text, but the root uses its
 * Path alone. Folders go first among their siblings and are not added again when a same-named
 * sibling exists; leaves go last. The check-state queries walk all descendants recursively.
 */
using Aga.Controls.Tree;
using System;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPNode : Node
    {
        /// <summary>
        /// Only Folder and Leaf nodes are placed by AddNodeIfParentExists; for a Root-type node it
        /// returns false without adding anything.
        /// </summary>
        public enum NodeType { Root, Folder, Leaf };

        private string _text2 = "";
        private string _text3 = "";
        private string _text4 = "";
        private string _path = "";
        private NodeType _type;
        private NodeProperty _property;
        /// <summary>
        /// Stays null until the first AddChildFile call, so ChildFiles returns null, not an empty
        /// list, when no file was added.
        /// </summary>
        private List<string> _childFiles = null;
        private SSCMVSIPListViewItem _listViewItem;
        private UInt32 _id = 0;
        UInt32 _parentID = 0;

        public SSCMVSIPNode(String text)
            : base(text)
        {
        }

        public string Text2 { get => _text2; set => _text2 = value; }
        public string Text3 { get => _text3; set => _text3 = value; }
        public string Text4 { get => _text4; set => _text4 = value; }
        public string Path { get => _path; set => _path = value; }
        public UInt32 ID { get => _id; set => _id = value; }
        public UInt32 ParentID { get => _parentID; set => _parentID = value; }
        public NodeType Type { get => _type; set => _type = value; }
        public NodeProperty Property { get => _property; set => _property = value; }

        public List<string> ChildFiles
        {
            get => _childFiles;
        }

        public SSCMVSIPListViewItem TwinItem { get => _listViewItem; set => _listViewItem = value; }

        public void AddChildFile(string file)
        {
            if (_childFiles == null)
            {
                _childFiles = new List<string>();
            }
            _childFiles.Add(file);
        }

        /// <summary>
        /// Looks only at direct children, not deeper levels. The cast expects every child to be an
        /// SSCMVSIPNode, or it throws InvalidCastException.
        /// </summary>
        public bool HasChildLeafs()
        {
            bool hasChildLeafs = false;

            foreach (Node curChild in Nodes)
            {
                if (((SSCMVSIPNode)curChild).Type == SSCMVSIPNode.NodeType.Leaf)
                {
                    hasChildLeafs = true;
                    break;
                }
            }
            return hasChildLeafs;
        }

        /// <summary>
        /// Checks descendants only, not this node itself. The search is depth-first and stops at
        /// the first checked node it finds.
        /// </summary>
        public bool HasCheckedChildren()
        {
            bool hasCheckChildren = false;
            foreach (SSCMVSIPNode node in this.Nodes)
            {
                hasCheckChildren = DoesNodeHaveCheckedNodes(node);
                if (hasCheckChildren)
                {
                    break;
                }
            }
            return hasCheckChildren;
        }

        private bool DoesNodeHaveCheckedNodes(SSCMVSIPNode node)
        {
            bool hasCheckChildren = false;
            if (node.IsChecked)
            {
                return true;
            }
            foreach (SSCMVSIPNode child in node.Nodes)
            {
                hasCheckChildren = DoesNodeHaveCheckedNodes(child);
                if (hasCheckChildren)
                {
                    break;
                }
            }
            return hasCheckChildren;
        }
        /// <summary>
        /// Searches depth-first from root for the node whose full path equals node.Path, ignoring
        /// case in the current culture. Leaf nodes return null at once, so files are never treated
        /// as parents. Example: a root with Path "C:\r" has a child folder "src"; a new folder with
        /// Path "C:\r\src" matches that child, whose full path is "C:\r" + "\" + "src".
        /// </summary>
        public SSCMVSIPNode FindTargetParentNode(SSCMVSIPNode root, SSCMVSIPNode node, out bool duplicate)
        {
            duplicate = false;

            if (root.Type == NodeType.Leaf)
            {
                return null;
            }

            string rootPath = "";
            if (root == this)
                rootPath = root.Path;
            else
                rootPath = root.Path + "\\" + root.Text;

            if (rootPath.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (Node child in root.Nodes)
                {
                    // A same-named child means the folder already exists. The match is still
                    // returned, with duplicate set to true.
                    if (((SSCMVSIPNode)child).Text.Equals(node.Text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        duplicate = true;
                        //this nodes already existes
                        return root;
                    }
                }
                return root;
            }
            else
            {
                SSCMVSIPNode retNode = null;
                foreach (SSCMVSIPNode child in root.Nodes)
                {
                    retNode = FindTargetParentNode(child, node, out duplicate);
                    if (retNode != null)
                    {
                        return retNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same path match as FindTargetParentNode, but it does not skip Leaf nodes and does not
        /// look for duplicates.
        /// </summary>
        public SSCMVSIPNode FindTargetParentNodeForLeaf(SSCMVSIPNode root, SSCMVSIPNode node)
        {

            string rootPath = "";
            if (root == this)
                rootPath = root.Path;
            else
                rootPath = root.Path + "\\" + root.Text;

            if (rootPath.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                return root;
            }
            else
            {
                SSCMVSIPNode retNode = null;
                foreach (SSCMVSIPNode child in root.Nodes)
                {
                    retNode = FindTargetParentNodeForLeaf(child, node);
                    if (retNode != null)
                    {
                        return retNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when a folder is inserted or a matching folder already exists, or when a
        /// leaf is appended. Returns false when no parent path matches. Every search starts from
        /// this node, so call it on the root.
        /// </summary>
        public bool AddNodeIfParentExists(ref SSCMVSIPNode newNode)
        {
            bool ret = false;
            if (newNode.Type == SSCMVSIPNode.NodeType.Folder)
            {
                bool duplicateFound = false;
                SSCMVSIPNode parentNode = FindTargetParentNode(this, newNode, out duplicateFound);
                if (parentNode == null)
                {
                    //parent not found.
                    return false;
                }

                if (duplicateFound == true)
                {
                    //node already exists just return
                }
                else
                {
                    // Inserting at index 0 keeps folders ahead of the leaves, which are appended
                    // at the end.
                    parentNode.Nodes.Insert(0, newNode);
                }
                ret = true;
            }
            else if (newNode.Type == SSCMVSIPNode.NodeType.Leaf)
            {
                SSCMVSIPNode parentNode = FindTargetParentNodeForLeaf(this, newNode);
                if (parentNode == null)
                {
                    //parent not found.
                    return false;
                }

                parentNode.Nodes.Add(newNode);
                ret = true;

            }
            return ret;
        }
    }
}

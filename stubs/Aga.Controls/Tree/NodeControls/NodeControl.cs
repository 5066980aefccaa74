// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>Draws one value of a node inside a cell of its ParentColumn, LeftMargin px after the previous control.</summary>
    public abstract class NodeControl
    {
        private static readonly Dictionary<string, PropertyInfo> _propertyCache = new Dictionary<string, PropertyInfo>();

        public TreeColumn ParentColumn { get; set; }

        public int LeftMargin { get; set; }

        /// <summary>Width this control takes for the node; available is what is left of the cell.</summary>
        internal abstract int GetWidth(Node node, int available);

        internal abstract void Draw(Graphics g, Node node, Rectangle bounds, Font font, Color foreColor);

        /// <summary>The public property named name on the node's runtime type, or null when it is missing or null.</summary>
        internal static object ReadProperty(Node node, string name)
        {
            PropertyInfo property = FindProperty(node, name);
            if (property == null || !property.CanRead)
            {
                return null;
            }
            try
            {
                return property.GetValue(node, null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static void WriteProperty(Node node, string name, object value)
        {
            PropertyInfo property = FindProperty(node, name);
            if (property != null && property.CanWrite)
            {
                property.SetValue(node, value, null);
            }
        }

        private static PropertyInfo FindProperty(Node node, string name)
        {
            if (node == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type type = node.GetType();
            string key = type.AssemblyQualifiedName + "|" + name;
            lock (_propertyCache)
            {
                PropertyInfo property;
                if (!_propertyCache.TryGetValue(key, out property))
                {
                    try
                    {
                        property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    }
                    catch (AmbiguousMatchException)
                    {
                        property = null;
                    }
                    _propertyCache[key] = property;
                }
                return property;
            }
        }
    }
}

// Stand-in for Visual Studio 2022's IDE part: the user at a tool window. `window <n> <action>` reads what the shown
// window's form shows (tool bar, text boxes, list and tree rows) and works its controls as a person would: clicks a
// tool-bar, drop-down or context-menu item, selects, checks or double-clicks a list row, types into a text box.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace VisualStudioStandIn
{
    internal sealed class ToolWindowDriver
    {
        private readonly TextWriter output;
        private readonly Form form;

        // A shown tool window's form, or the topmost modal dialog (for `click` on a tool-bar item and `choose`).
        public ToolWindowDriver(TextWriter output, Form form)
        {
            this.output = output;
            this.form = form.Visible ? form : throw new CommandException("the window \"" + form.Text + "\" is not shown");
        }

        // controls | click <text> | select <row> ... | check <row> | open <row> | type <text box> <text> | choose <combo box> <item>
        public void Run(List<string> args)
        {
            string row = args.Count > 1 ? args[1] : null;
            switch (args[0])
            {
                case "controls": Controls(); break;
                case "click": Click(Item(row ?? throw new CommandException("missing button text"))); break;
                case "select": Select(args.Skip(1).ToList()); break;
                case "check": Row(row).Checked = !Row(row).Checked; break;
                // A real double-click sends mouse events, including MouseDoubleClick. Calling the
                // protected OnDoubleClick raises only the list's DoubleClick event.
                case "open": Select(new List<string> { row }); typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(List(), new object[] { EventArgs.Empty }); break;
                // Setting Text raises TextChanged once for the whole text, with no key events,
                // unlike a person typing.
                case "type": (All().OfType<TextBoxBase>().FirstOrDefault(t => t.Visible && t.Name == row) ?? throw new CommandException("no text box " + row)).Text = args.Count > 2 ? args[2] : ""; break;
                case "choose": Choose(All().OfType<ComboBox>().FirstOrDefault(c => c.Visible && c.Name == row) ?? throw new CommandException("no combo box " + row), args.Count > 2 ? args[2] : ""); break;
                default: throw new CommandException("window <n> show|hide|controls|click|select|check|open|type|choose");
            }
        }

        private IEnumerable<Control> All() => All(form);

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        // The tool-bar items with their drop-down items, then the context menu's items (as a right click opens it).
        private IEnumerable<Tuple<string, ToolStripItem>> Items()
        {
            foreach (ToolStrip strip in All().OfType<ToolStrip>().Where(s => s.Visible))
            {
                foreach (ToolStripItem item in strip.Items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)))
                {
                    yield return Tuple.Create("button", item);
                    if (item is ToolStripDropDownItem dropDown)
                    {
                        foreach (ToolStripItem sub in dropDown.DropDownItems.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)))
                        {
                            yield return Tuple.Create("menu " + item.Text + " >", sub);
                        }
                    }
                }
            }
            foreach (ContextMenuStrip menu in new[] { form }.Concat(All()).Select(c => c.ContextMenuStrip).Where(m => m != null).Distinct())
            {
                foreach (ToolStripItem item in menu.Items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)))
                {
                    yield return Tuple.Create("context", item);
                }
            }
        }

        private void Controls()
        {
            foreach (Tuple<string, ToolStripItem> item in Items())
            {
                output.WriteLine(item.Item1 + " \"" + item.Item2.Text + "\" " + (item.Item2.Enabled ? "enabled" : "disabled") + ((item.Item2 as ToolStripButton)?.Checked == true || (item.Item2 as ToolStripMenuItem)?.Checked == true ? " checked" : ""));
            }
            foreach (Control control in All().Where(c => c.Visible))
            {
                if (control is TextBoxBase box)
                {
                    output.WriteLine("textbox " + box.Name + " \"" + box.Text.Replace("\r", "").Replace("\n", "\\n") + "\"");
                }
                else if (control is ListView list)
                {
                    output.WriteLine("list " + string.Join(" | ", list.Columns.Cast<ColumnHeader>().Select(c => c.Text)));
                    foreach (ListViewItem item in list.Items)
                    {
                        output.WriteLine("  " + (list.CheckBoxes ? (item.Checked ? "[x] " : "[ ] ") : "") + string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)) + (item.Selected ? "  (selected)" : ""));
                    }
                }
                else if (control is TreeViewAdv tree)
                {
                    output.WriteLine("tree " + string.Join(" | ", tree.Columns.Select(c => c.Header)));
                    Rows(tree, null, 1);
                }
            }
        }

        // Every node (the package expands the whole tree): its check box and the texts of its columns.
        private void Rows(TreeViewAdv tree, Node parent, int depth)
        {
            foreach (Node node in tree.Model?.GetChildren(parent) ?? new Node[0])
            {
                List<string> cells = new List<string>();
                string check = "";
                foreach (NodeControl control in tree.NodeControls)
                {
                    string name = (control as NodeTextBox)?.DataPropertyName ?? (control as NodeCheckBox)?.DataPropertyName;
                    object value = name == null ? null : node.GetType().GetProperty(name)?.GetValue(node);
                    if (value is CheckState state)
                    {
                        check = state == CheckState.Checked ? "[x] " : state == CheckState.Indeterminate ? "[-] " : "[ ] ";
                    }
                    else if (control is NodeTextBox)
                    {
                        cells.Add(value?.ToString() ?? "");
                    }
                }
                output.WriteLine(new string(' ', 2 * depth) + check + string.Join(" | ", cells).TrimEnd(' ', '|'));
                Rows(tree, node, depth + 1);
            }
        }

        private ToolStripItem Item(string text)
        {
            Tuple<string, ToolStripItem> found = Items().FirstOrDefault(i => string.Equals(i.Item2.Text.Replace("&", ""), text, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandException("no button or menu item \"" + text + "\"");
            if (found.Item1 == "context")
            {
                // A right click on the window opens the menu, which updates its items.
                ContextMenuStrip menu = (ContextMenuStrip)found.Item2.Owner;
                menu.Show(form, new System.Drawing.Point(10, 10));
                menu.Close();
            }
            return found.Item2;
        }

        private void Click(ToolStripItem item)
        {
            if (!item.Enabled)
            {
                throw new CommandException("\"" + item.Text + "\" is disabled");
            }
            item.PerformClick();
            output.WriteLine("clicked \"" + item.Text + "\"");
        }

        private void Choose(ComboBox combo, string text)
        {
            int index = combo.Items.Cast<object>().ToList().FindIndex(i => string.Equals(combo.GetItemText(i), text, StringComparison.OrdinalIgnoreCase));
            // Setting SelectedIndex raises SelectedIndexChanged but not SelectionChangeCommitted,
            // which WinForms raises only for a choice made by the user.
            combo.SelectedIndex = index >= 0 ? index : throw new CommandException("no item \"" + text + "\" in " + combo.Name);
            output.WriteLine("chose \"" + text + "\" in " + combo.Name);
        }

        private ListView List() => All().OfType<ListView>().FirstOrDefault(l => l.Visible) ?? throw new CommandException("no list is shown (try the flat view)");

        private ListViewItem Row(string text) => List().Items.Cast<ListViewItem>().FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase)) ?? throw new CommandException("no row " + text);

        private void Select(List<string> rows)
        {
            ListView list = List();
            List<ListViewItem> chosen = rows.Select(Row).ToList();
            foreach (ListViewItem item in list.Items)
            {
                item.Selected = chosen.Contains(item);
            }
        }
    }
}

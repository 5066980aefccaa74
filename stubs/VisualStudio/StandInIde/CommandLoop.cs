// Stand-in for Visual Studio 2022's IDE part: the user. Typed commands on standard input take the place of Solution
// Explorer clicks, menu clicks, editing and dialog answers; each prints its result lines, then `ok` or
// `error: <message>`.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class CommandLoop
    {
        private const string Help = @"open [<folder>]            open a solution folder (default: the start folder)
close                      close the solution
select [<item> ...]        select items: . (the solution), ProjA, ProjA/Sub/File.cs; none: empty selection
status [<id>]              QueryStatus of one or all commands
cmd <id|name> [context]    run a command (id decimal or 0x hex, or its PkgCmdIDList name)
edit <file> [<text>]       change a document (query-edit on the first change)
save [<file> ...]          save documents (query-save); none: all dirty documents
add <file> [<text>]        add a new file to a project
rename <file> <new name>   rename a file
remove <file> ...          remove files
removeproject <name>       remove a project from the solution (its folder stays; it is back on the next open)
glyphs                     glyphs of every node, tooltips of the project nodes
windows                    list the window frames (and the rows of the lists in shown tool windows)
window <n> show|hide       show or hide a frame
window <n> controls        what a shown tool window shows: tool bar, text boxes, list and tree rows
window <n> click <text>    click its tool-bar, drop-down or context-menu item
window <n> select|check|open <row>   select, check/uncheck or double-click list rows
window <n> type <box> <text>         type into its text box
output                     print the output panes
options                    show the options page
scc off|on                 switch the source-control provider off or on
dialogs                    list open modal dialogs
click <button text>        click a button (or a list row, or a menu item of its tool bar) of the topmost modal dialog
type <text box> <text>     type text into a text box of the topmost modal dialog (its name, as dialogs lists it)
choose <combo> <item>      choose an item in a combo box of the topmost modal dialog
wait <ms>                  let the message loop run
help                       this list
quit                       close the solution and exit";

        private readonly StandInIde ide;
        private readonly Form mainForm;
        private readonly TextReader input;
        private static readonly string EndOfInputMark = new string('\0', 1);
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> incoming = new System.Collections.Concurrent.ConcurrentQueue<string>();
        private readonly Queue<string> queue = new Queue<string>();
        private bool busy;
        private bool quitting;

        private readonly ApplicationContext context;

        public CommandLoop(StandInIde ide, Form mainForm, TextReader input, ApplicationContext context)
        {
            this.context = context;
            this.ide = ide;
            this.mainForm = mainForm;
            this.input = input;
        }

        private TextWriter Out => ide.Out;

        // The reader thread hands each line to the UI thread; the end of input means `quit`. A timer also picks lines
        // up, since Mono's WinForms can lose a BeginInvoke wake-up made before the message loop runs. It posts the pump
        // rather than running it: Mono does not tick a timer again while its tick runs, and a dialog's line may wait
        // for the dialog a command opens.
        public void Start()
        {
            System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer { Interval = 50 };
            poll.Tick += (s, e) => mainForm.BeginInvoke(new Action(Pump));
            poll.Start();
            Thread reader = new Thread(() =>
            {
                string line;
                do
                {
                    line = input.ReadLine();
                    incoming.Enqueue(line ?? EndOfInputMark);
                    try
                    {
                        mainForm.BeginInvoke(new Action(Pump));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                while (line != null);
            })
            { IsBackground = true, Name = "stdin" };
            reader.Start();
        }

        private void Pump()
        {
            while (!quitting && incoming.TryDequeue(out string line))
            {
                queue.Enqueue(ReferenceEquals(line, EndOfInputMark) ? null : line);
            }
            Drain();
        }

        // Runs a step of the IDE's own (the start-up open) as a running command: lines typed meanwhile wait.
        public void RunBusy(Action step)
        {
            busy = true;
            step();
            busy = false;
        }

        // Lines run in the order typed. While a command runs, only a `dialogs`, `click`, `type` or `choose` line runs
        // ahead of it: when it is the next line and a modal dialog (the command's own) is open.
        private void Drain()
        {
            while (!quitting && queue.Count > 0)
            {
                if (busy)
                {
                    string verb = queue.Peek() == null ? "" : Words(queue.Peek()).FirstOrDefault() ?? "";
                    if (!(verb == "dialogs" || verb == "click" || verb == "type" || verb == "choose") || ModalForms().Count == 0)
                    {
                        return;
                    }
                    Execute(queue.Dequeue());
                    continue;
                }
                string line = queue.Dequeue();
                busy = true;
                if (line == null)
                {
                    EndOfInput();
                }
                else if (Execute(line))
                {
                    busy = false;
                }
            }
        }

        private void Finish()
        {
            busy = false;
            Drain();
        }

        private void EndOfInput()
        {
            // Unlike Visual Studio, which stays open when closing the solution is vetoed, the end
            // of input exits either way and leaves the solution unclosed.
            if (!ide.CloseSolution())
            {
                Out.WriteLine("end of input: exiting without closing the solution");
            }
            Quit();
        }

        private void Quit()
        {
            quitting = true;
            Out.Flush();
            context.ExitThread();
        }

        // Returns false for a command that finishes later (wait).
        private bool Execute(string line)
        {
            List<string> words = Words(line);
            if (words.Count == 0)
            {
                return true;
            }
            string verb = words[0];
            List<string> args = words.Skip(1).ToList();
            try
            {
                switch (verb)
                {
                    case "open": ide.OpenSolution(args.Count > 0 ? args[0] : ide.StartFolder ?? throw new CommandException("no folder given")).OrFail("open failed"); break;
                    case "close": ide.CloseSolution().OrFail("close vetoed"); break;
                    case "select": Select(args); break;
                    case "status": Status(args); break;
                    case "cmd": Cmd(args); break;
                    case "edit": ide.Documents.Edit(FilePath(Arg(args, 0, "file")), args.Count > 1 ? args[1] : null); break;
                    case "save": ide.Documents.Save(args.Count == 0 ? ide.Documents.All : args.Select(a => ide.Documents.Find(FilePath(a)) ?? throw new CommandException("not open: " + a)).ToList()).OrFail("not all documents were saved"); break;
                    case "add": Add(args); break;
                    case "rename": Rename(args); break;
                    case "removeproject": ide.RemoveProject(ide.Solution.ProjectOfFolder(Arg(args, 0, "project")) ?? throw new CommandException("no project " + args[0])).OrFail("remove vetoed"); break;
                    case "remove": Out.WriteLine("removed " + ide.Tpd.Remove(args.Select(a => FileItem(a)).ToList()) + " file(s)"); break;
                    case "glyphs": Glyphs(); break;
                    case "windows": Windows(); break;
                    case "window": Window(args); break;
                    case "output": Output(); break;
                    case "options": Out.WriteLine(ide.Options.Show()); break;
                    case "scc": Out.WriteLine(ide.SwitchProvider(Arg(args, 0, "off|on") == "on")); break;
                    case "dialogs": Dialogs(); break;
                    case "click": Click(string.Join(" ", args)); break;
                    case "type": TypeText(Arg(args, 0, "text box"), string.Join(" ", args.Skip(1))); break;
                    case "choose": new ToolWindowDriver(Out, ModalForms().LastOrDefault() ?? throw new CommandException("no dialog is open")).Run(new[] { "choose" }.Concat(args).ToList()); break;
                    case "wait": Wait(int.Parse(Arg(args, 0, "milliseconds"))); return false;
                    case "help": Out.WriteLine(Help); break;
                    case "quit":
                        ide.CloseSolution().OrFail("close vetoed");
                        Out.WriteLine("ok");
                        Quit();
                        return true;
                    default: throw new CommandException("unknown command " + verb + " (try help)");
                }
                Out.WriteLine("ok");
            }
            catch (CommandException e)
            {
                Out.WriteLine("error: " + e.Message);
            }
            catch (Exception e)
            {
                Out.WriteLine("error: " + StandInIde.Describe(e));
            }
            Out.Flush();
            return true;
        }

        // Words separated by spaces; a word in double quotes may hold spaces.
        private static List<string> Words(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (c == ' ' && !quoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                    }
                    word = null;
                }
                else
                {
                    (word = word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        private static string Arg(List<string> args, int i, string what) => i < args.Count ? args[i] : throw new CommandException("missing " + what);

        // ---- items ----

        private string SolutionDir => ide.Solution.IsOpen ? ide.Solution.Dir : throw new CommandException("no solution is open");

        private string FilePath(string relative) => Paths.Combine(SolutionDir, relative);

        // . or the .sln name: the solution node (as Visual Studio hands it over: no hierarchy, VSITEMID_ROOT); ProjA or
        // ProjA/ProjA.csproj: the project node; ProjA/Sub/File.cs: an item.
        private Tuple<IVsHierarchy, uint, Project, Item> Node(string spec)
        {
            string dir = SolutionDir;
            string s = Paths.In(spec).Trim('/');
            if (s == "." || s.Length == 0 || string.Equals(s, Path.GetFileName(ide.Solution.SlnPath), StringComparison.OrdinalIgnoreCase) || string.Equals(s, ide.Solution.Name, StringComparison.OrdinalIgnoreCase))
            {
                return Tuple.Create((IVsHierarchy)null, VSConstants.VSITEMID_ROOT, (Project)null, (Item)null);
            }
            int slash = s.IndexOf('/');
            Project project = ide.Solution.ProjectOfFolder(slash < 0 ? s : s.Substring(0, slash)) ?? throw new CommandException("no project " + spec);
            Item item = project.FindByPath(dir + "/" + s) ?? (slash < 0 ? project.RootItem : null) ?? throw new CommandException("no item " + spec);
            return Tuple.Create((IVsHierarchy)project, item.Id, project, item);
        }

        private Tuple<Project, Item> FileItem(string spec)
        {
            Tuple<IVsHierarchy, uint, Project, Item> node = Node(spec);
            if (node.Item4 == null || node.Item4.IsFolder)
            {
                throw new CommandException(spec + " is not a file in a project");
            }
            return Tuple.Create(node.Item3, node.Item4);
        }

        private void Select(List<string> args)
        {
            List<Tuple<IVsHierarchy, uint>> items = args.Select(Node).Select(n => Tuple.Create(n.Item1, n.Item2)).ToList();
            ide.Selection.Select(items);
            Out.WriteLine(items.Count == 0 ? "selection empty" : "selected " + string.Join(", ", args));
        }

        private void Add(List<string> args)
        {
            string path = FilePath(Arg(args, 0, "file"));
            string parent = Path.GetDirectoryName(path).Replace('\\', '/');
            Project project = ide.Solution.Projects.FirstOrDefault(p => Paths.Same(p.Dir, parent) || parent.StartsWith(p.Dir + "/", StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandException(args[0] + " is not inside a project folder");
            Item folder = Paths.Same(project.Dir, parent) ? project.RootItem : project.FindByPath(parent);
            if (folder == null || !folder.IsFolder || !Directory.Exists(parent))
            {
                throw new CommandException("no folder " + parent);
            }
            if (project.FindByPath(path) != null)
            {
                throw new CommandException(args[0] + " is already in the project");
            }
            ide.Tpd.Add(project, folder, Path.GetFileName(path), args.Count > 1 ? args[1] : null);
            Out.WriteLine("added " + path);
        }

        private void Rename(List<string> args)
        {
            Tuple<Project, Item> file = FileItem(Arg(args, 0, "file"));
            string newName = Arg(args, 1, "new name");
            if (newName.Contains('/') || newName.Contains('\\'))
            {
                throw new CommandException("the new name must stay in the same folder");
            }
            ide.Tpd.Rename(file.Item1, file.Item2, newName);
            Out.WriteLine("renamed to " + file.Item1.PathOf(file.Item2));
        }

        // ---- commands ----

        private void Status(List<string> args)
        {
            IEnumerable<MenuCommand> commands = ide.Commands.Commands;
            if (args.Count > 0)
            {
                int id = ide.Commands.ParseId(args[0]);
                commands = commands.Where(c => c.CommandID.ID == id);
            }
            foreach (MenuCommand command in commands.ToList())
            {
                Out.WriteLine(ide.Commands.Describe(command, ide.Commands.QueryStatus(command)));
            }
        }

        private void Cmd(List<string> args)
        {
            int id = ide.Commands.ParseId(Arg(args, 0, "command id"));
            bool context = args.Count > 1 && args[1] == "context";
            Out.WriteLine(ide.Commands.Run(ide.Commands.Find(id, context)));
        }

        // ---- what Solution Explorer shows ----

        private void Glyphs()
        {
            SolutionDir.ToString();
            // As Solution Explorer: the SCC tooltip is asked only for the nodes of project hierarchies; the solution
            // node shows its StateIconIndex glyph and no tip. An item shown for the first time asks for its glyph.
            Out.WriteLine(Path.GetFileName(ide.Solution.SlnPath) + "  " + GlyphName(Convert.ToInt32(ide.Solution.StateIcon ?? 0)));
            foreach (Project project in ide.Solution.Projects)
            {
                project.AskGlyphs(project.Items().Where(i => !i.HasGlyph && (i.Id == Project.Root || !i.IsFolder)).ToList());
                foreach (Item item in project.Items())
                {
                    Out.WriteLine(project.RelativeName(item) + (item.IsFolder && item.Id != Project.Root ? "/" : "") + "  " + GlyphName((int)item.Glyph) + "  tip=\"" + Tip(project, item.Id) + "\"");
                }
            }
        }

        private static string GlyphName(int glyph) => (glyph < (int)VsStateIcon.STATEICON_MAXINDEX ? ((VsStateIcon)glyph).ToString() : "custom") + " " + glyph;

        private string Tip(IVsHierarchy hierarchy, uint itemid)
        {
            try
            {
                return ide.Scc.Tooltip(hierarchy, itemid);
            }
            catch (Exception e)
            {
                return "(" + StandInIde.Describe(e) + ")";
            }
        }

        private List<object> Frames() => ide.ToolFrames.Cast<object>().Concat(ide.Documents.All.Select(d => d.Frame)).ToList();

        private void Windows()
        {
            List<object> frames = Frames();
            for (int i = 0; i < frames.Count; i++)
            {
                Out.WriteLine(frames[i] is ToolWindowFrame tool
                    ? (i + 1) + " tool window \"" + tool.Caption + "\" " + (tool.Form.Visible ? "visible" : "hidden")
                    : (i + 1) + " document " + ((DocumentFrame)frames[i]).Document.Path + (((DocumentFrame)frames[i]).Document.Dirty ? " (dirty)" : "") + " " + (((DocumentFrame)frames[i]).Visible ? "visible" : "hidden"));
                if (frames[i] is ToolWindowFrame shown && shown.Form.Visible)
                {
                    // The rows of the window's lists, as a person reads them there.
                    foreach (ListView list in All(shown.Form).OfType<ListView>())
                    {
                        Rows(list);
                    }
                }
            }
        }

        private void Window(List<string> args)
        {
            List<object> frames = Frames();
            int n = int.Parse(Arg(args, 0, "frame number"));
            IVsWindowFrame frame = n >= 1 && n <= frames.Count ? (IVsWindowFrame)frames[n - 1] : throw new CommandException("no frame " + n);
            string what = Arg(args, 1, "show|hide");
            if (what != "show" && what != "hide")
            {
                new ToolWindowDriver(Out, (frame as ToolWindowFrame ?? throw new CommandException("frame " + n + " is a document")).Form).Run(args.Skip(1).ToList());
                return;
            }
            ErrorHandler.ThrowOnFailure(what == "show" ? frame.Show() : frame.Hide());
        }

        private void Output()
        {
            foreach (OutputPane pane in ide.OutputWindow.Panes)
            {
                Out.WriteLine("--- " + pane.Name + " ---");
                string text = pane.Text;
                if (text.Length > 0)
                {
                    Out.Write(text.EndsWith("\n") ? text : text + Environment.NewLine);
                }
            }
        }

        // ---- dialogs, answered as a person would ----

        private static List<Form> ModalForms() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList();

        private void Dialogs()
        {
            List<Form> forms = ModalForms();
            foreach (Form form in forms)
            {
                Out.WriteLine("dialog \"" + form.Text + "\"");
                // Mono's MessageBox draws its text itself.
                if (form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) is string message)
                {
                    Out.WriteLine("  text \"" + message.Replace("\r", "").Replace("\n", "\\n") + "\"");
                }
                foreach (Control control in All(form))
                {
                    if (control is CheckBox check && control.Visible)
                    {
                        Out.WriteLine("  checkbox \"" + check.Text.Replace("&", "") + "\" " + (check.Checked ? "checked" : "unchecked") + (control.Enabled ? "" : " (disabled)"));
                    }
                    else if (control is ButtonBase && control.Visible)
                    {
                        Out.WriteLine("  button \"" + control.Text.Replace("&", "") + "\"" + (control.Enabled ? "" : " (disabled)"));
                    }
                    else if (control is Label label && control.Visible && label.Text.Length > 0)
                    {
                        Out.WriteLine("  label \"" + label.Text.Replace("\r", "").Replace("\n", "\\n") + "\"");
                    }
                    else if (control is TextBoxBase box && control.Visible)
                    {
                        Out.WriteLine("  textbox " + box.Name + " \"" + box.Text.Replace("\r", "").Replace("\n", "\\n") + "\"");
                    }
                    else if (control is ListView list)
                    {
                        // A list's rows as a person reads them: check box (if any), then the columns. A hidden list is
                        // the flat view of the dialog's tree (one toolbar click away), so its rows are listed too.
                        Rows(list);
                    }
                    else if (control is ToolStrip strip && control.Visible)
                    {
                        foreach (ToolStripMenuItem item in MenuItems(strip.Items).OfType<ToolStripMenuItem>().Where(i => i.Text.Length > 0))
                        {
                            Out.WriteLine("  menu \"" + item.Text.Replace("&", "") + "\" " + (item.Checked ? "checked" : "unchecked") + (item.Enabled ? "" : " (disabled)"));
                        }
                    }
                    else if (control is ComboBox combo && control.Visible)
                    {
                        Out.WriteLine("  combo " + combo.Name + " \"" + combo.Text + "\"");
                    }
                }
            }
            Out.WriteLine(forms.Count + " dialog(s)");
        }

        private void Rows(ListView list)
        {
            foreach (ListViewItem row in list.Items)
            {
                Out.WriteLine("  item" + (list.CheckBoxes ? (row.Checked ? " checked" : " unchecked") : "") + " " + string.Join(" | ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)) + (row.Selected ? " (selected)" : ""));
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control c in All(child))
                {
                    yield return c;
                }
            }
        }

        private void Click(string text)
        {
            Form form = ModalForms().LastOrDefault() ?? throw new CommandException("no dialog is open");
            ButtonBase button = All(form).OfType<ButtonBase>().FirstOrDefault(b => b.Visible && string.Equals(b.Text.Replace("&", ""), text, StringComparison.OrdinalIgnoreCase));
            // A list row is clicked by its first column: it becomes the only selected row.
            ListViewItem row = button != null ? null : All(form).OfType<ListView>().Where(l => l.Visible).SelectMany(l => l.Items.Cast<ListViewItem>()).FirstOrDefault(r => string.Equals(r.Text, text, StringComparison.OrdinalIgnoreCase));
            if (row != null)
            {
                row.ListView.SelectedItems.Clear();
                row.Selected = true;
                row.Focused = true;
                Out.WriteLine("clicked row \"" + text + "\" on \"" + form.Text + "\"");
                return;
            }
            // A menu item of the dialog's tool bar, as a person opens the drop-down and clicks it.
            ToolStripItem menuItem = button != null ? null : All(form).OfType<ToolStrip>().SelectMany(s => MenuItems(s.Items)).FirstOrDefault(i => string.Equals(i.Text.Replace("&", ""), text, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandException("no button, row or menu item \"" + text + "\" on \"" + form.Text + "\"");
            if (menuItem != null)
            {
                menuItem.PerformClick();
            }
            else if (button is Button b)
            {
                b.PerformClick();
            }
            else
            {
                // A CheckBox or RadioButton gets its OnClick called directly, so no mouse or key
                // events come before it, unlike a real click.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
            }
            Out.WriteLine("clicked \"" + text + "\" on \"" + form.Text + "\"");
        }

        private static IEnumerable<ToolStripItem> MenuItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripDropDownItem dropDown)
                {
                    foreach (ToolStripItem child in MenuItems(dropDown.DropDownItems))
                    {
                        yield return child;
                    }
                }
            }
        }

        private void TypeText(string name, string text)
        {
            Form form = ModalForms().LastOrDefault() ?? throw new CommandException("no dialog is open");
            TextBoxBase box = All(form).OfType<TextBoxBase>().FirstOrDefault(b => b.Visible && b.Name == name)
                ?? throw new CommandException("no text box " + name + " on \"" + form.Text + "\"");
            // Setting Text raises TextChanged but no key events, unlike a person typing, so
            // KeyDown or KeyPress handlers of the box never run.
            box.Text = text;
            Out.WriteLine("typed into " + name + " on \"" + form.Text + "\"");
        }

        // Lets the message loop run (background refreshes) without blocking the UI thread.
        private void Wait(int milliseconds)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                Out.WriteLine("ok");
                Out.Flush();
                Finish();
            };
            timer.Start();
        }
    }

    internal static class BoolExtensions
    {
        public static void OrFail(this bool ok, string message)
        {
            if (!ok)
            {
                throw new CommandException(message);
            }
        }
    }
}

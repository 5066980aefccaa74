// Stand-in for Visual Studio 2022's IDE part: menu command dispatch. As a click on a menu item does, it asks the
// package's IOleCommandTarget for the command's status, then executes it by command set and id.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;

namespace VisualStudioStandIn
{
    internal sealed class CommandDriver
    {
        /// <summary>
        /// These are the OLECMDF bits; OLECMDF_DEFHIDEONCTXTMENU (0x20), with which Visual Studio
        /// hides a command on a context menu, is never read here, so such a command still counts as
        /// visible.
        /// </summary>
        private const uint SUPPORTED = 1, ENABLED = 2, LATCHED = 4, INVISIBLE = 0x10;

        private readonly StandInIde ide;
        private Guid? contextSet;
        private Dictionary<string, int> names;

        public CommandDriver(StandInIde ide)
        {
            this.ide = ide;
        }

        private IOleCommandTarget Target => ide.Package as IOleCommandTarget ?? throw new CommandException("the package is not loaded");

        // The commands the package added, in order.
        public IReadOnlyList<MenuCommand> Commands
        {
            get
            {
                OleMenuCommandService service = ide.Package == null ? null : ((System.IServiceProvider)ide.Package).GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                return service?.StandInCommands ?? new MenuCommand[0];
            }
        }

        // GuidList.guidSSCMVSIPAdapterContextCmdSet of the package assembly: the Solution Explorer context menu's set.
        private Guid ContextSet
        {
            get
            {
                if (contextSet == null)
                {
                    Type guidList = OptionsPageHost.Types(ide.PackageType.Assembly).FirstOrDefault(t => t.Name == "GuidList");
                    object value = guidList?.GetField("guidSSCMVSIPAdapterContextCmdSet", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
                    contextSet = value is Guid g ? g : value is string s ? new Guid(s) : Guid.Empty;
                }
                return contextSet.Value;
            }
        }

        public bool IsContext(MenuCommand command) => command.CommandID.Guid == ContextSet;

        // A decimal or 0x id, or a PkgCmdIDList name (with or without its "cmdid" prefix).
        public int ParseId(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hex))
            {
                return hex;
            }
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int dec))
            {
                return dec;
            }
            return Names.TryGetValue(text, out int named) ? named : throw new CommandException("unknown command " + text);
        }

        private Dictionary<string, int> Names
        {
            get
            {
                if (names != null)
                {
                    return names;
                }
                names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                Type list = ide.PackageType == null ? null : OptionsPageHost.Types(ide.PackageType.Assembly).FirstOrDefault(t => t.Name == "PkgCmdIDList");
                foreach (FieldInfo f in list?.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) ?? new FieldInfo[0])
                {
                    int id = Convert.ToInt32(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
                    names[f.Name] = id;
                    if (f.Name.StartsWith("cmdid"))
                    {
                        names[f.Name.Substring(5)] = id;
                    }
                }
                return names;
            }
        }

        // `cmd <id>` takes the main-set command (or the context one if that is the only one); `cmd <id> context` the
        // context twin.
        public MenuCommand Find(int id, bool context)
        {
            List<MenuCommand> found = Commands.Where(c => c.CommandID.ID == id).ToList();
            MenuCommand command = context ? found.FirstOrDefault(IsContext) : found.FirstOrDefault(c => !IsContext(c)) ?? found.FirstOrDefault();
            return command ?? throw new CommandException("no command " + id + (context ? " in the context menu" : ""));
        }

        public uint QueryStatus(MenuCommand command)
        {
            Guid group = command.CommandID.Guid;
            OLECMD[] cmds = { new OLECMD { cmdID = (uint)command.CommandID.ID } };
            // Visual Studio routes a command along a chain of command targets; here only the
            // package is asked, and a failing HRESULT reads as no flags at all, so the command
            // counts as invisible.
            int hr = Target.QueryStatus(ref group, 1, cmds, IntPtr.Zero);
            return hr < 0 ? 0 : cmds[0].cmdf;
        }

        // QueryStatus, then Exec only if the command is supported, enabled and visible.
        public string Run(MenuCommand command)
        {
            uint status = QueryStatus(command);
            if ((status & INVISIBLE) != 0 || (status & SUPPORTED) == 0)
            {
                throw new CommandException("command " + command.CommandID.ID + " is invisible");
            }
            if ((status & ENABLED) == 0)
            {
                throw new CommandException("command " + command.CommandID.ID + " is disabled");
            }
            Guid group = command.CommandID.Guid;
            int hr = Target.Exec(ref group, (uint)command.CommandID.ID, 0, IntPtr.Zero, IntPtr.Zero);
            return hr < 0 ? throw new CommandException("Exec returned 0x" + hr.ToString("X8")) : "executed " + Describe(command, status);
        }

        public string Describe(MenuCommand command, uint status)
        {
            int id = command.CommandID.ID;
            string name = Names.Where(n => n.Value == id && n.Key.StartsWith("cmdid")).Select(n => n.Key).FirstOrDefault();
            return id + " 0x" + id.ToString("X") + (name != null ? " " + name : "") + " " + (IsContext(command) ? "context" : "main")
                + " " + ((status & INVISIBLE) != 0 || (status & SUPPORTED) == 0 ? "invisible" : "visible")
                + " " + ((status & ENABLED) != 0 ? "enabled" : "disabled")
                + ((status & LATCHED) != 0 ? " checked" : "")
                + " text=\"" + ((command as OleMenuCommand)?.Text ?? "") + "\"";
        }
    }
}

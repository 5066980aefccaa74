// Stand-in for Microsoft.VisualStudio.Shell.OleMenuCommandService (Microsoft.VisualStudio.Shell.15.0 17.14). It
// derives from System.Design's MenuCommandService, whose AddCommand the package calls directly, routes
// IOleCommandTarget to the added commands, and lists them for the stand-in IDE (StandInCommands).
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Routes QueryStatus and Exec only to its own commands; unlike Visual Studio's service,
    /// unknown ones go to no parent target.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService, IOleCommandTarget
    {
        private const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);

        private readonly List<MenuCommand> added = new List<MenuCommand>();

        public OleMenuCommandService(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        // The added commands, in the order they were added (a snapshot).
        public IReadOnlyList<MenuCommand> StandInCommands
        {
            get
            {
                lock (added)
                {
                    return added.ToArray();
                }
            }
        }

        public override void AddCommand(MenuCommand command)
        {
            base.AddCommand(command);
            lock (added)
            {
                added.Add(command);
            }
        }

        int IOleCommandTarget.QueryStatus(ref Guid commandGroup, uint cCmds, OLECMD[] oleCmd, IntPtr oleText)
        {
            for (int i = 0; i < cCmds && i < oleCmd.Length; i++)
            {
                MenuCommand command = FindCommand(new CommandID(commandGroup, (int)oleCmd[i].cmdID));
                if (command == null)
                {
                    return OLECMDERR_E_NOTSUPPORTED;
                }
                oleCmd[i].cmdf = (uint)command.OleStatus;
            }
            return VSConstants.S_OK;
        }

        int IOleCommandTarget.Exec(ref Guid commandGroup, uint nCmdId, uint nCmdExcept, IntPtr pIn, IntPtr vOut)
        {
            MenuCommand command = FindCommand(new CommandID(commandGroup, (int)nCmdId));
            if (command == null)
            {
                return OLECMDERR_E_NOTSUPPORTED;
            }
            // Runs the command with no input or output argument; pIn, vOut and nCmdExcept are
            // ignored.
            command.Invoke();
            return VSConstants.S_OK;
        }
    }
}

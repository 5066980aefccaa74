using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// One Surround SCM command: the same command id registered under the main command set (the
	/// Surround SCM menu), under the context command set (the Solution Explorer context menu), or both.
	/// </summary>
	public class SSCMVSIPMenuCommand
	{
		private OleMenuCommand _mainCommand = null;
		private OleMenuCommand _contextCommand = null;

		/// <summary>
		/// At least one flag must be true. With both false no command is registered, PrimaryCommand
		/// is null, and the Visible and Enabled getters throw NullReferenceException.
		/// </summary>
		public SSCMVSIPMenuCommand(OleMenuCommandService mcs, EventHandler handler, int commandId, bool contextMenuCommand, bool mainMenuCommand)
		{
			if (mainMenuCommand)
			{
				// Both commands share the same id and handler under different command set GUIDs,
				// so either menu runs the same handler.
				_mainCommand = new OleMenuCommand(handler, new CommandID(GuidList.guidSSCMVSIPAdapterCmdSet, commandId));
				mcs.AddCommand(_mainCommand);
			}

			if (contextMenuCommand)
			{
				_contextCommand = new OleMenuCommand(handler, new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, commandId));
				mcs.AddCommand(_contextCommand);
			}
		}

		#region Properties

		/// <summary>
		/// Shows or hides the command in the menu and in the context menu.
		/// </summary>
		public bool Visible
		{
			get { return PrimaryCommand.Visible; }
			set
			{
				if (_mainCommand != null)
				{
					_mainCommand.Visible = value;
				}
				if (_contextCommand != null)
				{
					_contextCommand.Visible = value;
				}
			}
		}

		/// <summary>
		/// Enables the command in the menu and in the context menu; a later EnabledContext overrides
		/// the context menu.
		/// </summary>
		public bool Enabled
		{
			// The getter reads the main command. After EnabledContext has changed only the context
			// command, this value may not match the context menu.
			get { return PrimaryCommand.Enabled; }
			set
			{
				if (_mainCommand != null)
				{
					_mainCommand.Enabled = value;
				}
				if (_contextCommand != null)
				{
					_contextCommand.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Enables the command in the context menu only.
		/// </summary>
		public bool EnabledContext
		{
			// Without a context command the getter reports false and the setter does nothing.
			get { return (_contextCommand != null) ? _contextCommand.Enabled : false; }
			set
			{
				if (_contextCommand != null)
				{
					_contextCommand.Enabled = value;
				}
			}
		}

		/// <summary>
		/// The menu command, or the context menu command when there is no menu command.
		/// </summary>
		private OleMenuCommand PrimaryCommand
		{
			get { return (_mainCommand != null) ? _mainCommand : _contextCommand; }
		}

		#endregion
	}
}

/*
 * A check-in dialog built on SSCMVSIPBaseDialog. When OK is clicked, it sorts the checked rows
 * into two tables keyed by project: files to check in and files to add. It also records whether
 * any checked file is missing on disk. Callers read FilesCheckedOut, FilesAdded and
 * MissingLocalFiles after the dialog closes, and every OK click rebuilds all three from scratch.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Aga.Controls.Tree;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPCheckInDialog : SSCMVSIPBaseDialog
	{
		// project (IVsHierarchy) -> List<string> of files to check in / to add
		private Hashtable _filesCheckedOut = new Hashtable();
		/// <summary>
		/// Same shape as _filesCheckedOut. The lists are created lazily through ProjectList.
		/// </summary>
		private Hashtable _filesAdded = new Hashtable();
		private bool _missingLocalFiles = false;

		public SSCMVSIPCheckInDialog()
		{
			Init();
		}

		void Init()
		{
			Text = "Check In";
			_buttonOK.Text = "Check In";
			_labelSelectItems.Text = "Select items to check in:";
			_checkBoxSilent.Text = "Check in silently and do not show this dialog again";

			DialogType = SSCMVSIPCommandType.cmdCheckIn;
			_menuAdvanced.Click += new System.EventHandler( _menuAdvanced_Click );
			_buttonOK.Click += new System.EventHandler( _buttonOK_Click );

			_model = new SortedTreeModel( new TreeModel() );
			_treeView.Model = _model;
			ShowTreeView();
		}

		override protected void DoUpdateButtonsEnabled()
		{
			// shown without Initialize the dialog only asks for comments
			_buttonOK.Enabled = Nodes == null || _listView.CheckedItems.Count > 0;
		}

		/// <summary>
		/// Returns the list for the project, creating and storing an empty one the first time, so a
		/// table holds at most one list per project.
		/// </summary>
		private static List<string> ProjectList( Hashtable table, object project )
		{
			List<string> projectList = table[project] as List<string>;
			if ( projectList == null )
			{
				projectList = new List<string>();
				table.Add( project, projectList );
			}
			return projectList;
		}

		#region Event Handlers

		protected void _menuAdvanced_Click( object sender, System.EventArgs e )
		{
			_provider.ExecDisplayAdvancedDialog( this.Handle, DialogType );
		}

		protected void _buttonOK_Click( object sender, System.EventArgs e )
		{
			_filesCheckedOut.Clear();
			_filesAdded.Clear();
			_missingLocalFiles = false;

			foreach ( SSCMVSIPListViewItem item in _listView.CheckedItems )
			{
				SSCMVSIPNode node = item.TwinNode;
				string path = node.Path + "\\" + node.Text;

				// A missing main file sets the flag and also skips all of its child files.
				if ( !( new FileInfo( path ) ).Exists )
				{
					_missingLocalFiles = true;
					continue;
				}

				// This creates the add list for every project with an existing checked file, so
				// FilesAdded can hold empty lists for projects with nothing new.
				List<string> addList = ProjectList( _filesAdded, item.Project );
				// For a new file, the file and all of its existing children go into the add list.
				List<string> projectList = item.FileIsNew ? addList : ProjectList( _filesCheckedOut, item.Project );
				projectList.Add( path );

				if ( item.ChildFiles != null )
				{
					foreach ( string childPath in item.ChildFiles )
					{
						if ( !( new FileInfo( childPath ) ).Exists )
						{
							// A missing child file is skipped without setting _missingLocalFiles.
							continue;
						}

						// Child items not under source control are added, the rest are checked in
						if ( item.FileIsNew || SolutionCache.GetControlStatusForFile( childPath ) == SSCMVSIPControlStatus.scsUncontrolled )
						{
							addList.Add( childPath );
						}
						else
						{
							projectList.Add( childPath );
						}
					}
				}
			}
		}

		#endregion

		public Hashtable FilesCheckedOut
		{
			get
			{
				return _filesCheckedOut;
			}
		}

		public Hashtable FilesAdded
		{
			get
			{
				return _filesAdded;
			}
		}

		public bool MissingLocalFiles
		{
			get
			{
				return _missingLocalFiles;
			}
		}
	}
}

/*
 * A check-out dialog built on SSCMVSIPBaseDialog. When OK is clicked, it copies the paths from
 * CheckedFiles into FilesToCheckOut, which stays an empty list if OK never runs.
 */
using System.Collections.Generic;

using Aga.Controls.Tree;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPCheckOutDialog : SSCMVSIPBaseDialog
	{
		private List<string> _filesToCheckOut = new List<string>();

		public SSCMVSIPCheckOutDialog()
		{
			Init();
		}

		void Init()
		{
			Text = "Check Out";
			_buttonOK.Text = "Check Out";
			_labelSelectItems.Text = "Select items to check out:";
			_checkBoxSilent.Text = "Check out silently and do not show this dialog again";

			// Removes the first two entries of the inherited options menu. Which entries these are
			// depends on the order in which the base dialog adds them.
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );

			DialogType = SSCMVSIPCommandType.cmdCheckOut;
			_menuAdvanced.Click += new System.EventHandler( _menuAdvanced_Click );
			_buttonOK.Click += new System.EventHandler( _buttonOK_Click );

			_model = new SortedTreeModel( new TreeModel() );
			_treeView.Model = _model;
			ShowTreeView();
		}

		override protected void DoUpdateButtonsEnabled()
		{
			// Unlike check-in, this dialog has no comments-only mode, so OK needs at least one
			// checked item.
			_buttonOK.Enabled = _listView.CheckedItems.Count > 0;
		}

		#region Event Handlers

		protected void _menuAdvanced_Click( object sender, System.EventArgs e )
		{
			_provider.ExecDisplayAdvancedDialog( this.Handle, DialogType );
		}

		protected void _buttonOK_Click( object sender, System.EventArgs e )
		{
			_filesToCheckOut = CheckedFiles();
		}

		#endregion

		public List<string> FilesToCheckOut
		{
			get
			{
				return _filesToCheckOut;
			}
		}
	}
}

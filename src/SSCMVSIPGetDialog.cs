/*
 * A get dialog built on SSCMVSIPBaseDialog. It hides the silent checkbox and the comments, and
 * removes two options menu entries. When OK is clicked, it stores CheckedFiles in FilesToGet,
 * which stays an empty list if OK never runs.
 */
using System.Collections.Generic;

using Aga.Controls.Tree;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPGetDialog : SSCMVSIPBaseDialog
	{
		private List<string> _filesToGet = new List<string>();

		public SSCMVSIPGetDialog()
		{
			Init();
		}

		void Init()
		{
			Text = "Get";
			_buttonOK.Text = "Get";
			_labelSelectItems.Text = "Select items to get:";
			_checkBoxSilent.Hide();

			// As in the check-out dialog, the first two inherited options menu entries are removed
			// by position.
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );
			_labelComments.Hide();
			_textBoxComments.Hide();

			DialogType = SSCMVSIPCommandType.cmdGet;
			_menuAdvanced.Click += new System.EventHandler( _menuAdvanced_Click );
			_buttonOK.Click += new System.EventHandler( _buttonOK_Click );

			_model = new SortedTreeModel( new TreeModel() );
			_treeView.Model = _model;
			ShowTreeView();
		}

		override protected void DoUpdateButtonsEnabled()
		{
			_buttonOK.Enabled = _listView.CheckedItems.Count > 0;
		}

		#region Event Handlers

		protected void _menuAdvanced_Click( object sender, System.EventArgs e )
		{
			_provider.ExecDisplayAdvancedDialog( this.Handle, DialogType );
		}

		protected void _buttonOK_Click( object sender, System.EventArgs e )
		{
			// Each OK click replaces the previous list instead of adding to it.
			_filesToGet = CheckedFiles();
		}

		#endregion

		public List<string> FilesToGet
		{
			get
			{
				return _filesToGet;
			}
		}
	}
}

/*
 * Undo Check Out dialog built on SSCMVSIPBaseDialog. The constructor sizes the form, then Init
 * hides comment, silent, difference and refresh controls and attaches a sorted tree model.
 * Clicking OK gathers the full paths of checked list items, plus any child files, into a list that
 * callers read through FilesToUndoCheckOut after the dialog closes.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Aga.Controls.Tree;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPUndoCheckOutDialog : SSCMVSIPBaseDialog
	{
		//this reference should be non lazy
		private List<string> _filesToUndoCheckOut = new List<string>();

		public SSCMVSIPUndoCheckOutDialog()
		{
			// Sizes and names the form before Init changes controls and wires handlers.
			InitializeComponentLocal();
			Init();
		}

		void Init()
		{
			Text = "Undo Check Out";
			_buttonOK.Text = "Undo Check Out";
			_labelSelectItems.Text = "Select items to undo check out:";
			_checkBoxSilent.Hide();
			toolStripSeparator2.Visible = false;
			_toolstripButtonDifferences.Visible = false;
			_toolstripButtonRefresh.Visible = false;

			// Two RemoveAt(0) calls drop the first two Options entries, because the second call
			// removes what was first at index 1. This throws if the menu has fewer than two
			// entries.
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );
			_toolstripButtonOptions.DropDownItems.RemoveAt( 0 );
			_labelComments.Hide();
			_textBoxComments.Hide();

			DialogType = SSCMVSIPCommandType.cmdUndoCheckOut;
			_menuAdvanced.Click += new System.EventHandler( _menuAdvanced_Click );

			_buttonOK.Click += new System.EventHandler( _buttonOK_Click ); ;

			// Wraps a TreeModel in a SortedTreeModel and hands it to the tree view before it is
			// shown.
			_model = new SortedTreeModel( new TreeModel() );
			_treeView.Model = _model;
			ShowTreeView();
		}

		/// <summary>
		/// Empty override, so this hook leaves button states as they are.
		/// </summary>
		override protected void DoUpdateButtonsEnabled()
		{
		}


		#region Event Handlers

		protected void _menuAdvanced_Click( object sender, System.EventArgs e )
		{
			_provider.ExecDisplayAdvancedDialog( this.Handle, DialogType );
		}

		protected void _buttonOK_Click( object sender, System.EventArgs e )
		{
			if ( _filesToUndoCheckOut == null )
			{
				_filesToUndoCheckOut = new List<string>();
			}

			// Add any files to be undone
			foreach (SSCMVSIPListViewItem item in _listView.CheckedItems)
			{
				SSCMVSIPNode node = item.TwinNode;
				// Joins the node's Path and Text with a backslash. For example, Path "proj" and
				// Text "a.cs" give "proj\a.cs".
				string theFile = node.Path + "\\" + node.Text;
				_filesToUndoCheckOut.Add( theFile );

				// Add subprojects
				if (item.ChildFiles != null)
				{
					// ChildFiles entries are added as given, without joining them to a path.
					foreach (string childFile in item.ChildFiles)
					{
						_filesToUndoCheckOut.Add( childFile );
					}
				}
			}
		}

		#endregion


		public List<string> FilesToUndoCheckOut
		{
			get
			{
				return _filesToUndoCheckOut;
			}
		}


		#region Designer Generated Code

		/// <summary>
		/// Disposes the components container only on explicit disposal, then disposes the base
		/// form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private IContainer components;

		protected void InitializeComponentLocal()
		{
		  
			_listView.Size = new System.Drawing.Size( 675, 130 );
			_treeView.Size = new System.Drawing.Size( 675, 124 );
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.ClientSize = new System.Drawing.Size( 703, 432 );
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Name = "SSCMVSIPCheckInDialog";
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion
	}
}

/*
 * Builds the options panel, whose check boxes and drop-downs mirror the settings held in
 * SSCMVSIPProvider.UserOptions. SetOptions copies those settings into the controls when the panel
 * is built, and SaveOptions copies the controls back and then writes the settings to the registry.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Windows.Forms;
	using System.Drawing;

	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.OLE.Interop;
	using System.Windows.Forms.Design;


    /// <summary>
    /// Summary description for SSCMVSIPToolsOptionsControl.
    /// </summary>
    public class SSCMVSIPToolsOptionsControl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Each check box corresponds one-to-one with a boolean on SSCMVSIPProvider.UserOptions
        /// with the matching name.
        /// </summary>
        private CheckBox checkBoxPerformBackground;
        private CheckBox checkBoxGetEverythingOnOpen;
        private CheckBox checkBoxCheckInEverythingOnClose;
        private CheckBox checkBoxNoShowCheckOut;
        private CheckBox checkBoxNoShowCheckIn;
        private CheckBox checkBoxKeepItemsCheckedOut;
        private Label labelOnSave;
        private Label labelOnEdit;
        /// <summary>
        /// Each drop-down's selected index is stored as an int in UserOptions. For OnSave, 0 is
        /// "Prompt for check out", 1 is "Check out automatically" and 2 is "Save As". For OnEdit, 0
        /// through 3 follow the order of its items.
        /// </summary>
        private ComboBox comboBoxOnSave;
        private ComboBox comboBoxOnEdit;
        private CheckBox checkBoxAllowItemsToBeEdited;
        private GroupBox groupBox1;
        private GroupBox groupBox2;

        /// <summary>
        /// public constructor for this control
        /// </summary>
        public SSCMVSIPToolsOptionsControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Must run after InitializeComponent has created the combo boxes. Each selection is
            // set to the first item and then replaced by SetOptions. A stored index outside the
            // item range makes the SelectedIndex setter throw ArgumentOutOfRangeException.
            comboBoxOnSave.SelectedIndex = 0;
            comboBoxOnEdit.SelectedIndex = 0;
            SetOptions();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Runs only on an explicit Dispose, not from the finalizer path.
                GC.SuppressFinalize(this);
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.checkBoxPerformBackground = new System.Windows.Forms.CheckBox();
			this.checkBoxGetEverythingOnOpen = new System.Windows.Forms.CheckBox();
			this.checkBoxCheckInEverythingOnClose = new System.Windows.Forms.CheckBox();
			this.checkBoxNoShowCheckOut = new System.Windows.Forms.CheckBox();
			this.checkBoxNoShowCheckIn = new System.Windows.Forms.CheckBox();
			this.checkBoxKeepItemsCheckedOut = new System.Windows.Forms.CheckBox();
			this.labelOnSave = new System.Windows.Forms.Label();
			this.labelOnEdit = new System.Windows.Forms.Label();
			this.comboBoxOnSave = new System.Windows.Forms.ComboBox();
			this.comboBoxOnEdit = new System.Windows.Forms.ComboBox();
			this.checkBoxAllowItemsToBeEdited = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkBoxPerformBackground
			// 
			this.checkBoxPerformBackground.AutoSize = true;
			this.checkBoxPerformBackground.Location = new System.Drawing.Point(13, 28);
			this.checkBoxPerformBackground.Name = "checkBoxPerformBackground";
			this.checkBoxPerformBackground.Size = new System.Drawing.Size(194, 17);
			this.checkBoxPerformBackground.TabIndex = 3;
			this.checkBoxPerformBackground.Text = "Perform background status updates";
			this.checkBoxPerformBackground.UseVisualStyleBackColor = true;
			// 
			// checkBoxGetEverythingOnOpen
			// 
			this.checkBoxGetEverythingOnOpen.AutoSize = true;
			this.checkBoxGetEverythingOnOpen.Location = new System.Drawing.Point(13, 46);
			this.checkBoxGetEverythingOnOpen.Name = "checkBoxGetEverythingOnOpen";
			this.checkBoxGetEverythingOnOpen.Size = new System.Drawing.Size(260, 17);
			this.checkBoxGetEverythingOnOpen.TabIndex = 4;
			this.checkBoxGetEverythingOnOpen.Text = "Get everything when opening a solution or project";
			this.checkBoxGetEverythingOnOpen.UseVisualStyleBackColor = true;
			// 
			// checkBoxCheckInEverythingOnClose
			// 
			this.checkBoxCheckInEverythingOnClose.AutoSize = true;
			this.checkBoxCheckInEverythingOnClose.Location = new System.Drawing.Point(13, 64);
			this.checkBoxCheckInEverythingOnClose.Name = "checkBoxCheckInEverythingOnClose";
			this.checkBoxCheckInEverythingOnClose.Size = new System.Drawing.Size(281, 17);
			this.checkBoxCheckInEverythingOnClose.TabIndex = 5;
			this.checkBoxCheckInEverythingOnClose.Text = "Check In everything when closing a solution or project";
			this.checkBoxCheckInEverythingOnClose.UseVisualStyleBackColor = true;
			// 
			// checkBoxNoShowCheckOut
			// 
			this.checkBoxNoShowCheckOut.AutoSize = true;
			this.checkBoxNoShowCheckOut.Location = new System.Drawing.Point(13, 82);
			this.checkBoxNoShowCheckOut.Name = "checkBoxNoShowCheckOut";
			this.checkBoxNoShowCheckOut.Size = new System.Drawing.Size(305, 17);
			this.checkBoxNoShowCheckOut.TabIndex = 6;
			this.checkBoxNoShowCheckOut.Text = "Don\'t show Check Out dialog box when checking out items";
			this.checkBoxNoShowCheckOut.UseVisualStyleBackColor = true;
			// 
			// checkBoxNoShowCheckIn
			// 
			this.checkBoxNoShowCheckIn.AutoSize = true;
			this.checkBoxNoShowCheckIn.Location = new System.Drawing.Point(13, 100);
			this.checkBoxNoShowCheckIn.Name = "checkBoxNoShowCheckIn";
			this.checkBoxNoShowCheckIn.Size = new System.Drawing.Size(290, 17);
			this.checkBoxNoShowCheckIn.TabIndex = 7;
			this.checkBoxNoShowCheckIn.Text = "Don\'t show Check In dialog box when checking in items";
			this.checkBoxNoShowCheckIn.UseVisualStyleBackColor = true;
			// 
			// checkBoxKeepItemsCheckedOut
			// 
			this.checkBoxKeepItemsCheckedOut.AutoSize = true;
			this.checkBoxKeepItemsCheckedOut.Location = new System.Drawing.Point(13, 119);
			this.checkBoxKeepItemsCheckedOut.Name = "checkBoxKeepItemsCheckedOut";
			this.checkBoxKeepItemsCheckedOut.Size = new System.Drawing.Size(228, 17);
			this.checkBoxKeepItemsCheckedOut.TabIndex = 8;
			this.checkBoxKeepItemsCheckedOut.Text = "Keep items checked out when checking in";
			this.checkBoxKeepItemsCheckedOut.UseVisualStyleBackColor = true;
			// 
			// labelOnSave
			// 
			this.labelOnSave.AutoSize = true;
			this.labelOnSave.Location = new System.Drawing.Point(10, 37);
			this.labelOnSave.Name = "labelOnSave";
			this.labelOnSave.Size = new System.Drawing.Size(52, 13);
			this.labelOnSave.TabIndex = 10;
			this.labelOnSave.Text = "On Save:";
			// 
			// labelOnEdit
			// 
			this.labelOnEdit.AutoSize = true;
			this.labelOnEdit.Location = new System.Drawing.Point(10, 64);
			this.labelOnEdit.Name = "labelOnEdit";
			this.labelOnEdit.Size = new System.Drawing.Size(45, 13);
			this.labelOnEdit.TabIndex = 11;
			this.labelOnEdit.Text = "On Edit:";
			// 
			// comboBoxOnSave
			// 
			this.comboBoxOnSave.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxOnSave.FormattingEnabled = true;
			this.comboBoxOnSave.Items.AddRange(new object[] {
			"Prompt for check out",
			"Check out automatically",
			"Save As"});
			this.comboBoxOnSave.Location = new System.Drawing.Point(68, 29);
			this.comboBoxOnSave.Name = "comboBoxOnSave";
			this.comboBoxOnSave.Size = new System.Drawing.Size(245, 21);
			this.comboBoxOnSave.TabIndex = 12;
			// 
			// comboBoxOnEdit
			// 
			this.comboBoxOnEdit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxOnEdit.FormattingEnabled = true;
			this.comboBoxOnEdit.Items.AddRange(new object[] {
			"Prompt for check out",
			"Prompt for exclusive check outs",
			"Check Out automatically",
			"Do Nothing"});
			this.comboBoxOnEdit.Location = new System.Drawing.Point(69, 56);
			this.comboBoxOnEdit.Name = "comboBoxOnEdit";
			this.comboBoxOnEdit.Size = new System.Drawing.Size(245, 21);
			this.comboBoxOnEdit.TabIndex = 13;
			// 
			// checkBoxAllowItemsToBeEdited
			// 
			this.checkBoxAllowItemsToBeEdited.AutoSize = true;
			this.checkBoxAllowItemsToBeEdited.Location = new System.Drawing.Point(69, 83);
			this.checkBoxAllowItemsToBeEdited.Name = "checkBoxAllowItemsToBeEdited";
			this.checkBoxAllowItemsToBeEdited.Size = new System.Drawing.Size(193, 17);
			this.checkBoxAllowItemsToBeEdited.TabIndex = 14;
			this.checkBoxAllowItemsToBeEdited.Text = "Allow checked in items to be edited";
			this.checkBoxAllowItemsToBeEdited.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.AutoSize = true;
			this.groupBox1.Controls.Add(this.labelOnSave);
			this.groupBox1.Controls.Add(this.labelOnEdit);
			this.groupBox1.Controls.Add(this.checkBoxAllowItemsToBeEdited);
			this.groupBox1.Controls.Add(this.comboBoxOnSave);
			this.groupBox1.Controls.Add(this.comboBoxOnEdit);
			this.groupBox1.Location = new System.Drawing.Point(6, 168);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(352, 119);
			this.groupBox1.TabIndex = 15;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Checked in item behavior";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.AutoSize = true;
			this.groupBox2.Controls.Add(this.checkBoxPerformBackground);
			this.groupBox2.Controls.Add(this.checkBoxNoShowCheckOut);
			this.groupBox2.Controls.Add(this.checkBoxGetEverythingOnOpen);
			this.groupBox2.Controls.Add(this.checkBoxCheckInEverythingOnClose);
			this.groupBox2.Controls.Add(this.checkBoxNoShowCheckIn);
			this.groupBox2.Controls.Add(this.checkBoxKeepItemsCheckedOut);
			this.groupBox2.Location = new System.Drawing.Point(6, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(352, 155);
			this.groupBox2.TabIndex = 16;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Surround SCM environment settings";
			this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
			// 
			// SSCMVSIPToolsOptionsControl
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "SSCMVSIPToolsOptionsControl";
			this.Size = new System.Drawing.Size(369, 301);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// must be called by package so the control can store the parent page
        /// </summary>
        public SSCMVSIPToolsOptions OptionsPage
        {
			
            set
            {
				_customPage = value;
            }
        }

        SSCMVSIPToolsOptions _customPage;

        /// <summary>
        /// this is called by the parent page to save the settings in this
        /// control
        /// </summary>
        public void SaveOptions()
        {
            // Every field is assigned before WriteSettingsToRegistry, so the stored settings match
            // the whole panel as it was when Apply was pressed.
            SSCMVSIPProvider.UserOptions.PerformBackground = checkBoxPerformBackground.Checked;
            SSCMVSIPProvider.UserOptions.GetEverythingOnOpen = checkBoxGetEverythingOnOpen.Checked;
            SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose = checkBoxCheckInEverythingOnClose.Checked;
            SSCMVSIPProvider.UserOptions.NoShowCheckOut = checkBoxNoShowCheckOut.Checked;
            SSCMVSIPProvider.UserOptions.NoShowCheckIn = checkBoxNoShowCheckIn.Checked;
            SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut = checkBoxKeepItemsCheckedOut.Checked;
            SSCMVSIPProvider.UserOptions.OnSave = comboBoxOnSave.SelectedIndex;
            SSCMVSIPProvider.UserOptions.OnEdit = comboBoxOnEdit.SelectedIndex;
            SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited = checkBoxAllowItemsToBeEdited.Checked;
            SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
        }

        /// <summary>
        /// Sets the UI from the internal values in the options 
        /// </summary>
        private void SetOptions()
        {
            checkBoxPerformBackground.Checked = SSCMVSIPProvider.UserOptions.PerformBackground;
            checkBoxGetEverythingOnOpen.Checked = SSCMVSIPProvider.UserOptions.GetEverythingOnOpen;
            checkBoxCheckInEverythingOnClose.Checked = SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose;
            checkBoxNoShowCheckOut.Checked = SSCMVSIPProvider.UserOptions.NoShowCheckOut;
            checkBoxNoShowCheckIn.Checked = SSCMVSIPProvider.UserOptions.NoShowCheckIn;
            checkBoxKeepItemsCheckedOut.Checked = SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut;
            comboBoxOnSave.SelectedIndex = SSCMVSIPProvider.UserOptions.OnSave;
            comboBoxOnEdit.SelectedIndex = SSCMVSIPProvider.UserOptions.OnEdit;
            checkBoxAllowItemsToBeEdited.Checked = SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited;
        }

		private void groupBox2_Enter(object sender, EventArgs e)
		{

		}
    }
}

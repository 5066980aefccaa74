namespace Alrelia.SurroundSCM.VSIPAdapter
{
  partial class SSCMVSIPPendingCheckinsAddsToolWindowControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose (bool disposing)
    {
      if( disposing && (components != null) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent ()
    {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SSCMVSIPPendingCheckinsAddsToolWindowControl));
        this.toolStripCommands = new System.Windows.Forms.ToolStrip();
        this.buttonCommitChanges = new System.Windows.Forms.ToolStripButton();
        this.toolStripButtonComments = new System.Windows.Forms.ToolStripButton();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.toolStripOptionsButton = new System.Windows.Forms.ToolStripSplitButton();
        this.keepAllCheckedOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.buttonShowTreeView = new System.Windows.Forms.ToolStripButton();
        this.buttonShowFlatView = new System.Windows.Forms.ToolStripButton();
        this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
        this.buttonDifferences = new System.Windows.Forms.ToolStripButton();
        this.buttonUndoCheckOut = new System.Windows.Forms.ToolStripButton();
        this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
        this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
        this.nodeCheckBox1 = new Aga.Controls.Tree.NodeControls.NodeCheckBox();
        this.nodeIcon1 = new Aga.Controls.Tree.NodeControls.NodeIcon();
        this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
        this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
        this.labelComments = new System.Windows.Forms.Label();
        this.textBoxComments = new System.Windows.Forms.TextBox();
        this._treeView = new Aga.Controls.Tree.TreeViewAdv();
        this.treeColumn3 = new Aga.Controls.Tree.TreeColumn();
        this.treeColumn4 = new Aga.Controls.Tree.TreeColumn();
        this.nodeTextBox3 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
        this.nodeTextBox4 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.panel1 = new System.Windows.Forms.Panel();
        this._listView = new Alrelia.SurroundSCM.VSIPAdapter.SSCMVSIPListView();
        this.columnName = new System.Windows.Forms.ColumnHeader();
        this.columnChangeType = new System.Windows.Forms.ColumnHeader();
        this.columnFolder = new System.Windows.Forms.ColumnHeader();
        this.columnModifyTime = new System.Windows.Forms.ColumnHeader();
        this.stateImageList = new System.Windows.Forms.ImageList(this.components);
        this.textBoxUpdate = new System.Windows.Forms.TextBox();
        this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.toolStripMenuItemDifferences = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItemUndoCheckOut = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripCommands.SuspendLayout();
        this.tableLayoutPanel1.SuspendLayout();
        this.panel1.SuspendLayout();
        this.contextMenu.SuspendLayout();
        this.SuspendLayout();
        // 
        // toolStripCommands
        // 
        this.toolStripCommands.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.toolStripCommands.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonCommitChanges,
            this.toolStripButtonComments,
            this.toolStripSeparator1,
            this.toolStripOptionsButton,
            this.toolStripSeparator2,
            this.buttonShowTreeView,
            this.buttonShowFlatView,
            this.toolStripSeparator4,
            this.buttonDifferences,
            this.buttonUndoCheckOut});
        this.toolStripCommands.Location = new System.Drawing.Point(0, 0);
        this.toolStripCommands.Name = "toolStripCommands";
        this.toolStripCommands.Size = new System.Drawing.Size(667, 25);
        this.toolStripCommands.TabIndex = 1;
        this.toolStripCommands.Text = "toolStrip1";
        // 
        // buttonCommitChanges
        // 
        this.buttonCommitChanges.Image = ((System.Drawing.Image)(resources.GetObject("buttonCommitChanges.Image")));
        this.buttonCommitChanges.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.buttonCommitChanges.Name = "buttonCommitChanges";
        this.buttonCommitChanges.Size = new System.Drawing.Size(73, 22);
        this.buttonCommitChanges.Text = "Check In";
        this.buttonCommitChanges.Click += new System.EventHandler(this.buttonCheckIn_Click);
        // 
        // toolStripButtonComments
        // 
        this.toolStripButtonComments.CheckOnClick = true;
        this.toolStripButtonComments.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonComments.Image")));
        this.toolStripButtonComments.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripButtonComments.Name = "toolStripButtonComments";
        this.toolStripButtonComments.Size = new System.Drawing.Size(86, 22);
        this.toolStripButtonComments.Text = "Comments";
        this.toolStripButtonComments.Click += new System.EventHandler(this.toolStripButtonComments_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
        // 
        // toolStripOptionsButton
        // 
        this.toolStripOptionsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripOptionsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepAllCheckedOutToolStripMenuItem,
            this.toolStripSeparator3,
            this.advancedToolStripMenuItem});
        this.toolStripOptionsButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripOptionsButton.Image")));
        this.toolStripOptionsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripOptionsButton.Name = "toolStripOptionsButton";
        this.toolStripOptionsButton.Size = new System.Drawing.Size(32, 22);
        this.toolStripOptionsButton.Text = "Options";
        // 
        // keepAllCheckedOutToolStripMenuItem
        // 
        this.keepAllCheckedOutToolStripMenuItem.AutoToolTip = true;
        this.keepAllCheckedOutToolStripMenuItem.CheckOnClick = true;
        this.keepAllCheckedOutToolStripMenuItem.Name = "keepAllCheckedOutToolStripMenuItem";
        this.keepAllCheckedOutToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
        this.keepAllCheckedOutToolStripMenuItem.Text = "Keep all checked out";
        this.keepAllCheckedOutToolStripMenuItem.Click += new System.EventHandler(this.keepAllCheckedOutToolStripMenuItem_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new System.Drawing.Size(180, 6);
        // 
        // advancedToolStripMenuItem
        // 
        this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
        this.advancedToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
        this.advancedToolStripMenuItem.Text = "Advanced...";
        this.advancedToolStripMenuItem.Click += new System.EventHandler(this.advancedToolStripMenuItem_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
        // 
        // buttonShowTreeView
        // 
        this.buttonShowTreeView.CheckOnClick = true;
        this.buttonShowTreeView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.buttonShowTreeView.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowTreeView.Image")));
        this.buttonShowTreeView.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.buttonShowTreeView.Name = "buttonShowTreeView";
        this.buttonShowTreeView.Size = new System.Drawing.Size(23, 22);
        this.buttonShowTreeView.Text = "Tree View";
        this.buttonShowTreeView.Click += new System.EventHandler(this.buttonShowTreeView_Click);
        // 
        // buttonShowFlatView
        // 
        this.buttonShowFlatView.CheckOnClick = true;
        this.buttonShowFlatView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.buttonShowFlatView.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowFlatView.Image")));
        this.buttonShowFlatView.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.buttonShowFlatView.Name = "buttonShowFlatView";
        this.buttonShowFlatView.Size = new System.Drawing.Size(23, 22);
        this.buttonShowFlatView.Text = "Flat View";
        this.buttonShowFlatView.Click += new System.EventHandler(this.buttonShowFlatView_Click);
        // 
        // toolStripSeparator4
        // 
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
        // 
        // buttonDifferences
        // 
        this.buttonDifferences.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.buttonDifferences.Image = ((System.Drawing.Image)(resources.GetObject("buttonDifferences.Image")));
        this.buttonDifferences.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.buttonDifferences.Name = "buttonDifferences";
        this.buttonDifferences.Size = new System.Drawing.Size(23, 22);
        this.buttonDifferences.Text = "Differences";
        this.buttonDifferences.Click += new System.EventHandler(this.buttonDifferences_Click);
        // 
        // buttonUndoCheckOut
        // 
        this.buttonUndoCheckOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.buttonUndoCheckOut.Image = ((System.Drawing.Image)(resources.GetObject("buttonUndoCheckOut.Image")));
        this.buttonUndoCheckOut.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.buttonUndoCheckOut.Name = "buttonUndoCheckOut";
        this.buttonUndoCheckOut.Size = new System.Drawing.Size(23, 22);
        this.buttonUndoCheckOut.Text = "Undo Check Out";
        this.buttonUndoCheckOut.Click += new System.EventHandler(this.buttonUndoCheckOut_Click);
        // 
        // treeColumn1
        // 
        this.treeColumn1.Header = "Name";
        this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.None;
        this.treeColumn1.TooltipText = null;
        this.treeColumn1.Width = 300;
        // 
        // treeColumn2
        // 
        this.treeColumn2.Header = "Change Type";
        this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
        this.treeColumn2.TooltipText = null;
        this.treeColumn2.Width = 150;
        // 
        // nodeCheckBox1
        // 
        this.nodeCheckBox1.DataPropertyName = "CheckState";
        this.nodeCheckBox1.LeftMargin = 0;
        this.nodeCheckBox1.ParentColumn = this.treeColumn1;
        this.nodeCheckBox1.ThreeState = true;
        this.nodeCheckBox1.CheckStateChanged += new System.EventHandler<Aga.Controls.Tree.TreePathEventArgs>(this._treeView_NodeChecked);
        // 
        // nodeIcon1
        // 
        this.nodeIcon1.DataPropertyName = "Image";
        this.nodeIcon1.LeftMargin = 1;
        this.nodeIcon1.ParentColumn = this.treeColumn1;
        // 
        // nodeTextBox1
        // 
        this.nodeTextBox1.DataPropertyName = "Text";
        this.nodeTextBox1.EditEnabled = false;
        this.nodeTextBox1.IncrementalSearchEnabled = true;
        this.nodeTextBox1.LeftMargin = 3;
        this.nodeTextBox1.ParentColumn = this.treeColumn1;
        // 
        // nodeTextBox2
        // 
        this.nodeTextBox2.DataPropertyName = "Text2";
        this.nodeTextBox2.EditEnabled = false;
        this.nodeTextBox2.IncrementalSearchEnabled = true;
        this.nodeTextBox2.LeftMargin = 3;
        this.nodeTextBox2.ParentColumn = this.treeColumn2;
        // 
        // labelComments
        // 
        this.labelComments.AutoSize = true;
        this.labelComments.Dock = System.Windows.Forms.DockStyle.Left;
        this.labelComments.Location = new System.Drawing.Point(3, 0);
        this.labelComments.Name = "labelComments";
        this.labelComments.Size = new System.Drawing.Size(59, 13);
        this.labelComments.TabIndex = 2;
        this.labelComments.Text = "Comments:";
        // 
        // textBoxComments
        // 
        this.textBoxComments.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxComments.Location = new System.Drawing.Point(3, 86);
        this.textBoxComments.Multiline = true;
        this.textBoxComments.Name = "textBoxComments";
        this.textBoxComments.Size = new System.Drawing.Size(662, 54);
        this.textBoxComments.TabIndex = 3;
        // 
        // _treeView
        // 
        this._treeView.BackColor = System.Drawing.SystemColors.Window;
        this._treeView.Columns.Add(this.treeColumn1);
        this._treeView.Columns.Add(this.treeColumn2);
        this._treeView.Columns.Add(this.treeColumn3);
        this._treeView.Columns.Add(this.treeColumn4);
        this._treeView.DefaultToolTipProvider = null;
        this._treeView.DragDropMarkColor = System.Drawing.Color.Black;
        this._treeView.LineColor = System.Drawing.SystemColors.ControlDark;
        this._treeView.Location = new System.Drawing.Point(1, 3);
        this._treeView.Model = null;
        this._treeView.Name = "_treeView";
        this._treeView.NodeControls.Add(this.nodeCheckBox1);
        this._treeView.NodeControls.Add(this.nodeIcon1);
        this._treeView.NodeControls.Add(this.nodeTextBox1);
        this._treeView.NodeControls.Add(this.nodeTextBox2);
        this._treeView.NodeControls.Add(this.nodeTextBox3);
        this._treeView.NodeControls.Add(this.nodeTextBox4);
        this._treeView.SelectedNode = null;
        this._treeView.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
        this._treeView.Size = new System.Drawing.Size(658, 145);
        this._treeView.TabIndex = 6;
        this._treeView.Text = "treeViewAdv1";
        this._treeView.UseColumns = true;
        this._treeView.SelectionChanged += new System.EventHandler(this._treeView_SelectionChanged);
        // 
        // treeColumn3
        // 
        this.treeColumn3.Header = "Folder";
        this.treeColumn3.SortOrder = System.Windows.Forms.SortOrder.None;
        this.treeColumn3.TooltipText = null;
        this.treeColumn3.Width = 500;
        // 
        // treeColumn4
        // 
        this.treeColumn4.Header = "Modified Time";
        this.treeColumn4.SortOrder = System.Windows.Forms.SortOrder.None;
        this.treeColumn4.TooltipText = null;
        this.treeColumn4.Width = 150;
        // 
        // nodeTextBox3
        // 
        this.nodeTextBox3.DataPropertyName = "Text3";
        this.nodeTextBox3.EditEnabled = false;
        this.nodeTextBox3.IncrementalSearchEnabled = true;
        this.nodeTextBox3.LeftMargin = 3;
        this.nodeTextBox3.ParentColumn = this.treeColumn3;
        // 
        // nodeTextBox4
        // 
        this.nodeTextBox4.DataPropertyName = "Text4";
        this.nodeTextBox4.EditEnabled = false;
        this.nodeTextBox4.IncrementalSearchEnabled = true;
        this.nodeTextBox4.LeftMargin = 3;
        this.nodeTextBox4.ParentColumn = this.treeColumn4;
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 1;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel1.Controls.Add(this.labelComments, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.textBoxComments, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 3);
        this.tableLayoutPanel1.Controls.Add(this.textBoxUpdate, 0, 1);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 25);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 4;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.Size = new System.Drawing.Size(667, 399);
        this.tableLayoutPanel1.TabIndex = 8;
        // 
        // panel1
        // 
        this.panel1.AutoSize = true;
        this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.panel1.Controls.Add(this._listView);
        this.panel1.Controls.Add(this._treeView);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel1.Location = new System.Drawing.Point(3, 146);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(662, 318);
        this.panel1.TabIndex = 4;
        // 
        // _listView
        // 
        this._listView.AllowColumnReorder = true;
        this._listView.CheckBoxes = true;
        this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnChangeType,
            this.columnFolder,
            this.columnModifyTime});
        this._listView.FullRowSelect = true;
        this._listView.Location = new System.Drawing.Point(0, 154);
        this._listView.Name = "_listView";
        this._listView.Size = new System.Drawing.Size(659, 161);
        this._listView.StateImageList = this.stateImageList;
        this._listView.TabIndex = 8;
        this._listView.UseCompatibleStateImageBehavior = false;
        this._listView.View = System.Windows.Forms.View.Details;
        this._listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._listView_ItemChecked);
        this._listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this._listView_ItemSelectionChanged);
        // 
        // columnName
        // 
        this.columnName.Tag = "";
        this.columnName.Text = "Name";
        this.columnName.Width = 250;
        // 
        // columnChangeType
        // 
        this.columnChangeType.Text = "Change Type";
        this.columnChangeType.Width = 120;
        // 
        // columnFolder
        // 
        this.columnFolder.Text = "Folder";
        this.columnFolder.Width = 280;
        // 
        // columnModifyTime
        // 
        this.columnModifyTime.Text = "Modified Time";
        this.columnModifyTime.Width = 150;
        // 
        // stateImageList
        //       
        this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
        this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
        this.stateImageList.Images.SetKeyName(0, "uncheck.bmp");
        this.stateImageList.Images.SetKeyName(1, "check.bmp");
        // 
        // textBoxUpdate
        // 
        this.textBoxUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxUpdate.Location = new System.Drawing.Point(3, 16);
        this.textBoxUpdate.Multiline = true;
        this.textBoxUpdate.Name = "textBoxUpdate";
        this.textBoxUpdate.ReadOnly = true;
        this.textBoxUpdate.Size = new System.Drawing.Size(662, 64);
        this.textBoxUpdate.TabIndex = 5;
        this.textBoxUpdate.Visible = false;
        // 
        // contextMenu
        // 
        this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDifferences,
            this.toolStripMenuItemUndoCheckOut,
            this.toolStripMenuItemOpen});
        this.contextMenu.Name = "contextMenuStrip1";
        this.contextMenu.Size = new System.Drawing.Size(163, 70);
        this.contextMenu.Opened += new System.EventHandler(this._contextMenu_Opened);
        // 
        // toolStripMenuItemDifferences
        // 
        this.toolStripMenuItemDifferences.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemDifferences.Image")));
        this.toolStripMenuItemDifferences.Name = "toolStripMenuItemDifferences";
        this.toolStripMenuItemDifferences.Size = new System.Drawing.Size(162, 22);
        this.toolStripMenuItemDifferences.Text = "Differences";
        this.toolStripMenuItemDifferences.Click += new System.EventHandler(this.toolStripMenuItemDifferences_Click);
        // 
        // toolStripMenuItemUndoCheckOut
        // 
        this.toolStripMenuItemUndoCheckOut.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemUndoCheckOut.Image")));
        this.toolStripMenuItemUndoCheckOut.Name = "toolStripMenuItemUndoCheckOut";
        this.toolStripMenuItemUndoCheckOut.Size = new System.Drawing.Size(162, 22);
        this.toolStripMenuItemUndoCheckOut.Text = "Undo Check Out";
        this.toolStripMenuItemUndoCheckOut.Click += new System.EventHandler(this.toolStripMenuItemUndoCheckOut_Click);
        // 
        // toolStripMenuItemOpen
        // 
        this.toolStripMenuItemOpen.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemOpen.Image")));
        this.toolStripMenuItemOpen.Name = "toolStripMenuItemOpen";
        this.toolStripMenuItemOpen.Size = new System.Drawing.Size(162, 22);
        this.toolStripMenuItemOpen.Text = "Open";
        this.toolStripMenuItemOpen.Click += new System.EventHandler(this.toolStripMenuItemOpen_Click);
        // 
        // SSCMVSIPPendingCheckinsAddsToolWindowControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.ContextMenuStrip = this.contextMenu;
        this.Controls.Add(this.tableLayoutPanel1);
        this.Controls.Add(this.toolStripCommands);
        this.Name = "SSCMVSIPPendingCheckinsAddsToolWindowControl";
        this.Size = new System.Drawing.Size(667, 424);
        this.toolStripCommands.ResumeLayout(false);
        this.toolStripCommands.PerformLayout();
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.panel1.ResumeLayout(false);
        this.contextMenu.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ToolStrip toolStripCommands;
    private System.Windows.Forms.ToolStripButton buttonCommitChanges;
    private System.Windows.Forms.ToolStripButton buttonUndoCheckOut;
    private System.Windows.Forms.ToolStripButton buttonDifferences;
    private System.Windows.Forms.ToolStripButton buttonShowTreeView;
    private System.Windows.Forms.ToolStripButton buttonShowFlatView;
    private Aga.Controls.Tree.TreeColumn treeColumn1;
    private Aga.Controls.Tree.TreeColumn treeColumn2;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
    private Aga.Controls.Tree.NodeControls.NodeIcon nodeIcon1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeCheckBox1;
    private System.Windows.Forms.ToolStripButton toolStripButtonComments;
    private System.Windows.Forms.ToolStripSplitButton toolStripOptionsButton;
    private System.Windows.Forms.ToolStripMenuItem keepAllCheckedOutToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    private System.Windows.Forms.Label labelComments;
    private System.Windows.Forms.TextBox textBoxComments;
    private Aga.Controls.Tree.TreeViewAdv _treeView;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private SSCMVSIPListView _listView;
    private System.Windows.Forms.ColumnHeader columnName;
    private System.Windows.Forms.ColumnHeader columnChangeType;
    private System.Windows.Forms.ColumnHeader columnFolder;
    private System.Windows.Forms.ColumnHeader columnModifyTime;
    private System.Windows.Forms.Panel panel1;
    private Aga.Controls.Tree.TreeColumn treeColumn3;
    private Aga.Controls.Tree.TreeColumn treeColumn4;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox3;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox4;
    private System.Windows.Forms.ContextMenuStrip contextMenu;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDifferences;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemUndoCheckOut;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpen;
    private System.Windows.Forms.ImageList stateImageList;
    private System.Windows.Forms.TextBox textBoxUpdate;
  }
}

/*
 * Builds a dialog that lists a solution's selected files, filtered by the source-control command
 * being run, in two linked views: a checkable ListView and a three-state checkable TreeViewAdv.
 * Callers call SetProvider, set DialogType and then call Initialize. Initialize reads each
 * project's files and control status from the cache and makes one list row and one tree node per
 * file, joined through TwinItem and TwinNode. A check change on either side goes down to children
 * and up to parents. Derived dialogs override DoUpdateButtonsEnabled and read CheckedFiles and the
 * option properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Microsoft.VisualStudio.Shell.Interop; using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using System.Collections.Generic;
using System.Diagnostics;

using Aga.Controls;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;


namespace Alrelia.SurroundSCM.VSIPAdapter {
    // Base class for all provider dialogs
    public class SSCMVSIPBaseDialog : System.Windows.Forms.Form {
        /// <summary>
        /// Compares list rows for the list view. It is installed as ListViewItemSorter in the
        /// constructor, and _listViewColumn_Click changes its column and order.
        /// </summary>
        protected SSCMVSIPListViewColumnSorter _columnSorter = null;
        /// <summary>
        /// Sorted wrapper around the tree data. It is not assigned in this class, so it must be
        /// set, with a TreeModel as its InnerModel, before Initialize builds the tree or a node
        /// check event arrives.
        /// </summary>
        protected SortedTreeModel _model = null;

        protected SSCMVSIPProvider _provider = null;
        protected SSCMVSIPCache _solutionCache = null;
        protected IVsSolution _solution = null;
        protected SSCMVSIPCommandType _dialogType = SSCMVSIPCommandType.cmdInvalid;
        /// <summary>
        /// Keyed by project hierarchy. Each value is read as a List of VSITEMSELECTION giving the
        /// items chosen in that project, including VSITEMID_ROOT when the whole project was picked.
        /// </summary>
        protected Hashtable _nodes = null;
        /// <summary>
        /// Set while the tree view is being filled or switched, so that check events raised by that
        /// work can be told apart from user clicks.
        /// </summary>
        protected bool _updatingTreeView = false;
        /// <summary>
        /// Set while the list view is filled; _listView_ItemChecked ignores check events while this
        /// is true.
        /// </summary>
        protected bool _updatingListView = false;
        protected bool _isSolutionSelected = false;

        protected List<string> _filenames = new List<string>();

        /// <summary>
        /// Index of the ascending arrow in the list's small image list. It stays -1, meaning no
        /// image, until Initialize appends the arrows.
        /// </summary>
        protected int _upArrowImageIndex = -1;
        /// <summary>
        /// Index of the descending arrow, set by Initialize to the last image in the list.
        /// </summary>
        protected int _downArrowImageIndex = -1;

        System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Label _labelSelectItems;
        protected System.Windows.Forms.ToolStrip _toolStripCommands;
        protected System.Windows.Forms.Label _labelComments;
        protected System.Windows.Forms.TextBox _textBoxComments;
        protected System.Windows.Forms.Button _buttonCancel;
        protected System.Windows.Forms.Button _buttonOK;
        protected System.Windows.Forms.ToolStripMenuItem _menuAdvanced;
        protected System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        protected System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonShowTreeView;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonShowFlatView;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonDifferences;
        protected System.Windows.Forms.ListView _listView;
        protected System.Windows.Forms.ColumnHeader _listColumnName;
        protected System.Windows.Forms.ColumnHeader _listColumnChangeType;
        protected System.Windows.Forms.ColumnHeader _listColumnFolder;
        protected Aga.Controls.Tree.TreeViewAdv _treeView;
        protected System.Windows.Forms.ToolStripDropDownButton _toolstripButtonOptions;
        protected Aga.Controls.Tree.TreeColumn treeColumn1;
        protected Aga.Controls.Tree.TreeColumn treeColumn2;
        protected Aga.Controls.Tree.TreeColumn treeColumn3;
        protected Aga.Controls.Tree.TreeColumn treeColumn4;
        protected System.Windows.Forms.CheckBox _checkBoxSilent;
        protected System.Windows.Forms.ColumnHeader _listColumnModifiedTime;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItemExtra;
        private NodeIcon nodeIcon1;
        private NodeTextBox nodeTextBox1;
        private NodeTextBox nodeTextBox2;
        private NodeTextBox nodeTextBox3;
        private NodeTextBox nodeTextBox4;
        private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeCheckBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.ContextMenuStrip contextMenu;
        protected System.Windows.Forms.ToolStripMenuItem contextMenuItemDifferences;
        protected System.Windows.Forms.ToolStripMenuItem contextMenuItemRefresh;
        protected System.Windows.Forms.ImageList columnImageList;
        private System.Windows.Forms.ImageList stateImageList;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// Hooks the column-click handlers after the designer code has created the controls, and
        /// gives the list view its own sorter so header clicks can re-sort rows.
        /// </summary>
        public SSCMVSIPBaseDialog() {
            InitializeComponent();

            // Setup column sorters
            _listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(_listViewColumn_Click);
            // The tree's header clicks change the SortedTreeModel comparer instead of a list
            // sorter.
            _treeView.ColumnClicked += new EventHandler<TreeColumnEventArgs>(_treeViewColumn_Click);
            _columnSorter = new SSCMVSIPListViewColumnSorter();
            _listView.ListViewItemSorter = _columnSorter;
        }

        /// <summary>
        /// Fills both views for the current DialogType. When bRefresh is true the stored cache,
        /// solution, node table and selection flag are kept. The loops below still read the nodes
        /// and isSolutionSelected arguments, so a refresh must pass them again.
        /// </summary>
        public void Initialize(SSCMVSIPCache cache, IVsSolution solution, Hashtable nodes, bool isSolutionSelected, bool bRefresh) {
            if (!bRefresh) {
                SolutionCache = cache;
                Solution = solution;
                Nodes = nodes;
                IsSolutionSelected = isSolutionSelected;
            }
            // Raised before any rows are made, so ItemChecked events fired when checked rows are
            // added to the list are ignored rather than copied into the tree.
            UpdatingListView = true;
            UpdatingTreeView = true;

            // Rows for the flat view, gathered here and handed to DoAddItemsToListView at the end.
            List<SSCMVSIPListViewItem> listItems = new List<SSCMVSIPListViewItem>();
            // Holds only one list, containing the solution node; DoBuildTreeView takes that node
            // as the tree root.
            List<List<SSCMVSIPNode>> treeNodes = new List<List<SSCMVSIPNode>>();
            // One image list shared by rows, tree nodes and column headers. Index 0 is the
            // solution file icon, then each project's own icons follow, then fallback file icons,
            // and finally the two sort arrows.
            ImageList imageList = new ImageList();

            string solutionDir = "";
            string solutionFile = "";
            string solutionFileOptions = "";

            // Dereferences _provider, so SetProvider must be called before Initialize.
            string relativeSolutionPath = this._provider.GetSolutionName(false);

            // Fills the solution's directory and file path; the file path is used for the icon,
            // control status, timestamp and row text.
            this.Solution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionFileOptions);

            // Put the solution-level file first
            Icon fileIcon = SystemIconManager.GetFileIcon(solutionFile, SystemIconManager.IconSize.Small, false);
            imageList.Images.Add(fileIcon);

            // Top of the tree. Every project parent and the solution-file folder hang below it.
            SSCMVSIPNode solutionNode = new SSCMVSIPNode("Items below solution '" + relativeSolutionPath + "'");
            solutionNode.Image = fileIcon.ToBitmap();

            solutionNode.IsChecked = true;

            // Read even when the solution itself is not selected, but only used inside the branch
            // that follows.
            SSCMVSIPControlStatus solutionControlStatus = SolutionCache.GetControlStatusForFile(solutionFile);
            // Shows the solution file only when its status fits the command. Check-in needs any
            // status except scsControlled, check-out any except scsCheckedOut, get any except
            // scsUncontrolled, and undo needs exactly scsCheckedOut.
            if (isSolutionSelected) {
                if ((DialogType == SSCMVSIPCommandType.cmdCheckIn && solutionControlStatus != SSCMVSIPControlStatus.scsControlled) ||
                   (DialogType == SSCMVSIPCommandType.cmdCheckOut && solutionControlStatus != SSCMVSIPControlStatus.scsCheckedOut) ||
                   (DialogType == SSCMVSIPCommandType.cmdGet && solutionControlStatus != SSCMVSIPControlStatus.scsUncontrolled) ||
                   (DialogType == SSCMVSIPCommandType.cmdUndoCheckOut && solutionControlStatus == SSCMVSIPControlStatus.scsCheckedOut)) {
                    String directoryPart = "";
                    String filePart = "";

                    _provider.GetDirectoryAndFileFromFilePathString(solutionFile, out directoryPart, out filePart);
                    SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();
                    item.Checked = true;
                    item.Text = filePart;
                    // The solution icon is the only image so far, so Count - 1 is 0.
                    item.ImageIndex = imageList.Images.Count - 1;
                    // The solution object stands in as the row's project.
                    item.Project = solution as IVsHierarchy;
                    System.Windows.Forms.ListViewItem.ListViewSubItem subItem1 = new System.Windows.Forms.ListViewItem.ListViewSubItem();

                    // A check-out row gets no change-type sub-item. Its folder and time therefore
                    // become its first and second sub-items instead of its second and third.
                    if (DialogType != SSCMVSIPCommandType.cmdCheckOut) {
                        switch (DialogType) {
                            case SSCMVSIPCommandType.cmdCheckIn:
                            case SSCMVSIPCommandType.cmdUndoCheckOut:
                                // An uncontrolled solution file is marked as new so that later
                                // code can treat it as an add.
                                if (solutionControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
                                    subItem1.Text = "Newly added file";
                                    item.FileIsNew = true;
                                } else {
                                    subItem1.Text = "Content";
                                }
                                break;
                            case SSCMVSIPCommandType.cmdGet:
                                subItem1.Text = "Get latest version of file";
                                break;
                        }
                        item.SubItems.Add(subItem1);
                    }
                    System.Windows.Forms.ListViewItem.ListViewSubItem subItem2 = new System.Windows.Forms.ListViewItem.ListViewSubItem();
                    subItem2.Text = solutionDir;
                    // FileInfo does not throw for a missing file. LastWriteTime then holds a
                    // placeholder value, which the not-available branch below blanks out.
                    FileInfo info = new FileInfo(solutionFile);
                    System.Windows.Forms.ListViewItem.ListViewSubItem subItem3 = new System.Windows.Forms.ListViewItem.ListViewSubItem();
                    subItem3.Text = info.LastWriteTime.ToString();

                    item.SubItems.Add(subItem2);
                    item.SubItems.Add(subItem3);
                    listItems.Add(item);

                    // Puts the solution file inside its own folder node under the root, instead of
                    // placing it directly beside the project parents.
                    SSCMVSIPNode parentNode = new SSCMVSIPNode("Solution File");
                    parentNode.Image = VSPackage.Folder.ToBitmap();
                    parentNode.IsChecked = true;
                    // The tree shows the relative solution name with ".sln" appended, while the
                    // list row shows the file part split from the full path.
                    SSCMVSIPNode node = new SSCMVSIPNode(relativeSolutionPath + ".sln");
                    node.IsChecked = true;
                    // Same icon as the list row, at index 0.
                    node.Image = imageList.Images[0];

                    // Mirrors the list row's change-type text. Check-out leaves Text2 unset, just
                    // as the row has no change-type sub-item.
                    switch (DialogType) {
                        case SSCMVSIPCommandType.cmdCheckIn:
                        case SSCMVSIPCommandType.cmdUndoCheckOut:
                            if (solutionControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
                                node.Text2 = "Newly added file";
                            } else {
                                node.Text2 = "Content";
                            }
                            break;
                        case SSCMVSIPCommandType.cmdGet:
                            node.Text2 = "Get latest version of file";
                            break;
                    }

                    // Path is the directory that CheckedFiles joins with Text to rebuild the full
                    // file path.
                    node.Path = directoryPart;
                    node.Text3 = solutionDir;
                    node.Text4 = subItem3.Text;

                    // Add it to the root node. The root node is stored first in treeNodes.
                    solutionNode.Nodes.Add(parentNode);
                    parentNode.Nodes.Add(node);

                    // Linked both ways, so a check on the row can find the node and a check on the
                    // node can set the row.
                    item.TwinNode = node;
                    node.TwinItem = item;

                    // NOTE: VSS needs to be special-cased when dealing with new files because files that are not checked out are no where to be seen because they are not on disk. In this
                    // scenario, we want to show the file not available stuff. Since Add only works with controlled items in VSS, there is no needed special case for it.
                    if (DialogType == SSCMVSIPCommandType.cmdCheckIn && item.FileIsNew && !info.Exists) {
                        subItem1.Text = "File not available";
                        node.Text2 = "File not available";
                        subItem3.Text = "";
                    }
                }
            }

            // Registers the root for DoBuildTreeView. Project parents are attached to solutionNode
            // directly, not through this list.
            List<SSCMVSIPNode> rootNodes = new List<SSCMVSIPNode>();
            rootNodes.Add(solutionNode);
            treeNodes.Add(rootNodes);

            int rootNodeImageIndex = 0;

            // True once the current project's parent node has been labelled. It is reset after
            // each project so the next project's first item labels a new parent.
            bool bFirstNonSolutionFileProcessed = false;
            // Set when a project parent was already added under the root because its root item had
            // no files.
            bool aNodeWasAdded = false;

            // Nodes that started unchecked because of ignore rules. Their ancestors' three-state
            // marks are worked out after the whole tree exists.
            List<SSCMVSIPNode> initiallyUncheckedNodes = new List<SSCMVSIPNode>();
            // The ignore-file session is set up at most once per Initialize call, and only when
            // the solution directory is known.
            bool ignoreFileSessionSetup = false;

            // One pass per project that has selected items; each pass may add one parent node
            // under the solution node.
            foreach (IVsHierarchy project in nodes.Keys) {
                aNodeWasAdded = false;
                // Projects without a cached object are skipped entirely.
                SSCMVSIPCachedProjectObject cachedProjectObject = SolutionCache.ProjectObjects[project] as SSCMVSIPCachedProjectObject;
                if (cachedProjectObject != null) {
                    // Admits every project except web projects that are not local ones.
                    if (cachedProjectObject == null || !cachedProjectObject.IsWebProject || cachedProjectObject.IsLocalWebProject) {
                        // Used as the Path of the project parent and as the starting point when
                        // folder nodes are built for a file's directory.
                        String projectRootAsString = _provider.DetermineRelativeProjectRoot(project);

                        // We want the parent to be the project name.
                        SSCMVSIPNode parent = new SSCMVSIPNode("");
                        object projectProperty = null;
                        object fileProperty = null;
                        object projectIconProperty = null;
                        // The cast yields null if the value is not a List of VSITEMSELECTION.
                        IList<VSITEMSELECTION> items = nodes[project] as List<VSITEMSELECTION>;

                        // Determine if the "All files in this project" item was selected.
                        bool itemIdIsAllFilesInProject = false;
                        // Stops at the first VSITEMID_ROOT, which means the whole project was
                        // selected. That relaxes the check-in filter below in the same way a
                        // solution selection does.
                        for (int j = 0; j < items.Count && !itemIdIsAllFilesInProject; j++) {
                            if (items[j].itemid == VSConstants.VSITEMID_ROOT)
                                itemIdIsAllFilesInProject = true;
                        }

                        // Count before the project's icons are appended. The project reports icon
                        // indexes within its own list, so this base turns them into indexes in the
                        // shared list.
                        int projectImageListIndex = imageList.Images.Count;

                        // Get the image list from the project and append it to the image list for this dialog.
                        if (project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out projectProperty) == VSConstants.S_OK) {
                            SSCMVSIPUtils.GetImageListFromHandle(projectProperty, imageList);
                        }

                        // Get the index of the image list for the project from its hierarchy node.
                        if (project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconIndex, out projectIconProperty) == VSConstants.S_OK) {
                            int imageIndex = (int)projectIconProperty;
                            imageIndex += projectImageListIndex;
                            projectIconProperty = imageIndex;
                        }

                        for (int i = 0; i < items.Count; i++) {
                            bool nodeIsLazyLock = false;

                            // Files behind one selected item. A count above one produces one row
                            // with extra child files.
                            IList<string> files = this._provider.GetNodeFiles(project, items[i].itemid);

                            // Items with no files are dropped, except the project root, which is
                            // still needed to create the project's parent node.
                            if (files.Count > 0 || items[i].itemid == VSConstants.VSITEMID_ROOT) {
                                // Determine if the control status of the file
                                // is something we want to show.
                                SSCMVSIPControlStatus controlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                                SSCMVSIPFileStatus fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                                if (files.Count > 0) {
                                    controlStatus = SolutionCache.GetControlStatusForFile(files[0]);
                                    fileStatus = SolutionCache.GetFileStatusForFile(files[0]);

                                    if (DialogType == SSCMVSIPCommandType.cmdCheckIn) {
                                        // During check-in, a controlled file is hidden when the
                                        // solution, the whole project or no lazy locking applies,
                                        // and lazy locking is off or the file is unmodified. For
                                        // example, with lazy locking on and an unmodified
                                        // controlled file, only the first and last conditions must
                                        // hold. A root item matching this is not skipped but only
                                        // suppresses its own row.
                                        if ((isSolutionSelected || itemIdIsAllFilesInProject || !SolutionCache.AllowLazyLocking) && controlStatus == SSCMVSIPControlStatus.scsControlled && (!SolutionCache.AllowLazyLocking || (fileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0)) {
                                            if (items[i].itemid != VSConstants.VSITEMID_ROOT)
                                                continue;
                                            else
                                                nodeIsLazyLock = true;
                                        }
                                    } else if (DialogType == SSCMVSIPCommandType.cmdGet) {
                                        // Get hides uncontrolled files, undo check-out shows only
                                        // checked-out files, and check-out hides files that are
                                        // checked out or uncontrolled.
                                        if (controlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                            continue;
                                    } else if (DialogType == SSCMVSIPCommandType.cmdUndoCheckOut) {
                                        if (controlStatus != SSCMVSIPControlStatus.scsCheckedOut)
                                            continue;
                                    } else if (DialogType == SSCMVSIPCommandType.cmdCheckOut) {
                                        if (controlStatus == SSCMVSIPControlStatus.scsCheckedOut || controlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                            continue;
                                    }
                                }

                                // Determine the file icon here.
                                if (project.GetProperty(items[i].itemid, (int)__VSHPROPID.VSHPROPID_IconIndex, out fileProperty) != VSConstants.S_OK) {
                                    Icon itemIcon = null;
                                    if (files == null || files.Count < 1) {
                                        itemIcon = new Icon(SystemIcons.Information, 16, 16);
                                    } else {
                                        itemIcon = SystemIconManager.GetFileIcon(files[0], SystemIconManager.IconSize.Small, false);
                                    }
                                    imageList.Images.Add(itemIcon);
                                    fileProperty = imageList.Images.Count - 1;
                                } else {
                                    // This is an index, so add the base to the image.
                                    int imageIndex = (int)fileProperty;
                                    imageIndex += projectImageListIndex;
                                    fileProperty = imageIndex;
                                }


                                // Runs for the root item and for the first item of each project,
                                // labelling and setting up the project parent from the project's
                                // root properties.
                                if (items[i].itemid == VSConstants.VSITEMID_ROOT || !bFirstNonSolutionFileProcessed) {
                                    // First non-solution file starts a new project.
                                    object itemStringProperty = null;
                                    if (project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out itemStringProperty) == VSConstants.S_OK) {
                                        parent.Text = "Files below '" + (string)itemStringProperty + "'";
                                    }

                                    parent.Type = SSCMVSIPNode.NodeType.Root;
                                    parent.IsChecked = true;
                                    parent.Path = projectRootAsString;

                                    // The project's icon index may point past the images actually
                                    // appended; a failure is only traced and the parent simply has
                                    // no image.
                                    try {
                                        if (projectIconProperty != null) {
                                            parent.Image = imageList.Images[(int)projectIconProperty];
                                        }
                                    } catch (Exception e) {
                                        Trace.WriteLine(e.ToString());
                                    }

                                    bFirstNonSolutionFileProcessed = true;

                                    // Some projects can't actually get files out of them, so
                                    // we want to make sure that they aren't added to the tree.
                                    // Web services is a good example.
                                    if (files.Count == 0 && items[i].itemid == VSConstants.VSITEMID_ROOT) {
                                        solutionNode.Nodes.Add(parent);
                                        aNodeWasAdded = true;
                                    }
                                }

                                // A root item marked by the lazy-locking check contributes only
                                // its parent node, not a row.
                                if (!nodeIsLazyLock) {
                                    SSCMVSIPListViewItem fileItem = new SSCMVSIPListViewItem();

                                    SSCMVSIPNode node = new SSCMVSIPNode("");
                                    for (int fileCount = 0; fileCount < files.Count; fileCount++) {
                                        String file = files[fileCount];

                                        // Files with the ".MySCMServerInfo" ending and files the
                                        // provider excludes are skipped. The first kept file, at
                                        // index 0, fills the row and node; later ones are attached
                                        // as child files of both.
                                        if (!file.EndsWith(".MySCMServerInfo") && !_provider.isFileExcluded(file)) {
                                            if (fileCount > 0) {
                                                fileItem.AddChildFile(file);
                                                node.AddChildFile(file);
                                            } else {
                                                String directoryPart = "";
                                                String filePart = "";
                                                _provider.GetDirectoryAndFileFromFilePathString(file, out directoryPart, out filePart);

                                                fileItem.Checked = true;
                                                fileItem.Text = filePart;
                                                fileItem.ImageIndex = (int)fileProperty;

                                                // Set when the ignore rules match, so both the row
                                                // and its twin node start unchecked.
                                                bool initiallyUnchecked = false;

                                                System.Windows.Forms.ListViewItem.ListViewSubItem subItem1 = new System.Windows.Forms.ListViewItem.ListViewSubItem();

                                                if (DialogType != SSCMVSIPCommandType.cmdCheckOut) {
                                                    switch (DialogType) {
                                                        case SSCMVSIPCommandType.cmdCheckIn:
                                                        case SSCMVSIPCommandType.cmdUndoCheckOut:
                                                            if (controlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
                                                                subItem1.Text = "Newly added file";
                                                                fileItem.FileIsNew = true;

                                                                if (this.SolutionCache != null) {
                                                                    // The session is created lazily from the solution
                                                                    // directory, before the first ShouldIgnorePath check
                                                                    // that depends on it.
                                                                    if (!ignoreFileSessionSetup && !solutionDir.Equals("")) {
                                                                        this.SolutionCache.SetupIgnoreFileSession(solutionDir);
                                                                        ignoreFileSessionSetup = true;
                                                                    }

                                                                    // A new file starts unchecked if its name or path is
                                                                    // on the ignore lists, or if the session says to
                                                                    // ignore the file or its directory.
                                                                    if (this.SolutionCache.IgnoredFileManager.IsIgnoredName(filePart) || this.SolutionCache.IgnoredFileManager.IsIgnoredPath(directoryPart, projectRootAsString) || (ignoreFileSessionSetup && (this.SolutionCache.ShouldIgnorePath(file) || this.SolutionCache.ShouldIgnorePath(directoryPart)))) {
                                                                        fileItem.Checked = false;
                                                                        initiallyUnchecked = true;
                                                                    }
                                                                }
                                                            } else {
                                                                subItem1.Text = "Content";
                                                            }
                                                            break;
                                                        case SSCMVSIPCommandType.cmdGet:
                                                            subItem1.Text = "Get latest version of file";
                                                            break;
                                                    }
                                                    fileItem.SubItems.Add(subItem1);
                                                }
                                                System.Windows.Forms.ListViewItem.ListViewSubItem subItem2 = new System.Windows.Forms.ListViewItem.ListViewSubItem();
                                                subItem2.Text = directoryPart;

                                                FileInfo info = new FileInfo(file);

                                                System.Windows.Forms.ListViewItem.ListViewSubItem subItem3 = new System.Windows.Forms.ListViewItem.ListViewSubItem();
                                                subItem3.Text = info.LastWriteTime.ToString();

                                                fileItem.SubItems.Add(subItem2);
                                                fileItem.SubItems.Add(subItem3);
                                                fileItem.Project = project;

                                                // Rows matched by CheckIfEqual against an existing
                                                // entry are dropped, and then no tree node is built
                                                // for them either.
                                                if (!listItems.Exists(fileItem.CheckIfEqual)) {
                                                    listItems.Add(fileItem);

                                                    node.CheckState = CheckState.Checked;
                                                    node.Text = filePart;
                                                    node.Path = directoryPart;
                                                    node.Type = SSCMVSIPNode.NodeType.Leaf;
                                                    // Add is the default. Only a controlled file in
                                                    // check-in or undo check-out switches to CheckedOut,
                                                    // so get and check-out nodes keep Add.
                                                    node.Property = NodeProperty.Add;

                                                    switch (DialogType) {
                                                        case SSCMVSIPCommandType.cmdCheckIn:
                                                        case SSCMVSIPCommandType.cmdUndoCheckOut:
                                                            if (controlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
                                                                node.Text2 = "Newly added file";
                                                                node.Property = NodeProperty.Add;
                                                                // Only this case starts a tree node unchecked; its
                                                                // parents are settled after the loop.
                                                                if (initiallyUnchecked) {
                                                                    node.CheckState = CheckState.Unchecked;
                                                                    initiallyUncheckedNodes.Add(node);
                                                                }
                                                            } else {
                                                                node.Text2 = "Content";
                                                                node.Property = NodeProperty.CheckedOut;
                                                            }
                                                            break;
                                                        case SSCMVSIPCommandType.cmdGet:
                                                            node.Text2 = "Get latest version of file";
                                                            break;
                                                    }
                                                    node.Text3 = directoryPart;
                                                    node.Text4 = info.LastWriteTime.ToString();
                                                    try {
                                                        // Guards against a project icon index outside the
                                                        // shared list; the try also catches other failures
                                                        // reading the image.
                                                        if (((int)fileProperty) < imageList.Images.Count) {
                                                            node.Image = imageList.Images[(int)fileProperty];
                                                        }
                                                    } catch (Exception e) {
                                                        Trace.WriteLine(e.ToString());
                                                    }

                                                    fileItem.TwinNode = node;
                                                    node.TwinItem = fileItem;

                                                    // NOTE: VSS needs to be special-cased when dealing with new files because files that are not checked out are no where to be seen because they are not on disk. In this
                                                    // scenario, we want to show the file not available stuff. Since Add only works with controlled items in VSS, there is no needed special case for it.
                                                    if (node.Property == NodeProperty.Add) {
                                                        if (!info.Exists) {
                                                            node.Text2 = "File not available";
                                                            subItem1.Text = "File not available";
                                                            node.Text4 = "";
                                                            subItem3.Text = "";
                                                        }
                                                    }
                                                    // Attaches the project parent under the solution
                                                    // node unless the empty-root branch already did.
                                                    if (!aNodeWasAdded) {
                                                        solutionNode.Nodes.Add(parent);
                                                    }

                                                    // If no existing node matches the file's directory,
                                                    // folder nodes are made for each path part below the
                                                    // project root, and the insert is tried again.
                                                    if (!parent.AddNodeIfParentExists(ref node)) {
                                                        // For example, root "C:\src\App" splits into 3 parts
                                                        // and a path "C:\src\App\Views\Shared" into 5. The
                                                        // loop then starts at part 3, making "Views" with
                                                        // Path "C:\src\App" and "Shared" with Path
                                                        // "C:\src\App\Views".
                                                        string[] projStrings = projectRootAsString.Split(new char[] { '\\' });
                                                        string[] parentStrings = node.Path.Split(new char[] { '\\' });
                                                        int stringRootCount = projStrings.Length;
                                                        int totalCount = parentStrings.Length;
                                                        String path = projectRootAsString;

                                                        // The start value works out to the root's part
                                                        // count. A file path with no more parts than the
                                                        // root makes no folders.
                                                        for (int z = totalCount - (totalCount - stringRootCount); z < totalCount; z++) {
                                                            SSCMVSIPNode newPart = new SSCMVSIPNode(parentStrings[z]);
                                                            newPart.Path = path;
                                                            path = path + "\\" + newPart.Text;
                                                            newPart.Type = SSCMVSIPNode.NodeType.Folder;
                                                            newPart.Image = VSPackage.Folder.ToBitmap();
                                                            newPart.IsChecked = true;
                                                            parent.AddNodeIfParentExists(ref newPart);
                                                        }

                                                        // If the parent still cannot be found, the node is
                                                        // left out of the tree and only a trace line is
                                                        // written. The list row is still shown.
                                                        if (!parent.AddNodeIfParentExists(ref node)) {
                                                            Trace.WriteLine("Unable to find parent for " + node.Path + "\\" + node.Text);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        rootNodeImageIndex++;
                        // Reset here so the next project's first item labels a new parent.
                        bFirstNonSolutionFileProcessed = false;
                    }
                }
            }

            // Update the check states of the parents of items that start unchecked.
            foreach (SSCMVSIPNode node in initiallyUncheckedNodes) {
                SetCheckBoxStateOfParentNodes(node, node.CheckState);
            }

            // The arrows are appended last because column header images come from the list view's
            // small image list, the same list that holds the file icons.
            imageList.Images.Add(VSPackage.sortascend);
            imageList.Images.Add(VSPackage.sortdescend);
            _upArrowImageIndex = imageList.Images.Count - 2;
            _downArrowImageIndex = imageList.Images.Count - 1;

            // An empty root gives no tree rebuild, so the model keeps whatever it last showed.
            if (solutionNode.Nodes.Count > 0) {
                DoBuildTreeView(treeNodes);
            }
            // Assigned before the rows are added. Every row ImageIndex and header ImageIndex
            // points into this one list.
            DoAssignImageListToListView(imageList);
            DoAddItemsToListView(listItems);

            // Cleared only after the rows are in, so check events from adding already checked rows
            // were ignored.
            UpdatingListView = false;
            UpdatingTreeView = false;

            // Lets the derived dialog enable OK and other buttons from the new checks.
            DoUpdateButtonsEnabled();
        }

        // Fill the list view with the items collected in Initialize().
        protected void DoAddItemsToListView(List<SSCMVSIPListViewItem> list) {
            // Replaces all rows; BeginUpdate and SuspendLayout keep the view from redrawing during
            // the adds.
            _listView.BeginUpdate();
            _listView.Items.Clear();
            _listView.CheckBoxes = true;
            _listView.SuspendLayout();
            // The list stays hidden until ShowFlatView shows it.
            _listView.Visible = false;
            foreach (SSCMVSIPListViewItem item in list) {
                _listView.Items.Add(item);
            }
            _listView.ResumeLayout();
            _listView.EndUpdate();
        }

        // Assign an image list to the list view for icons.
        protected void DoAssignImageListToListView(ImageList list) {
            _listView.SmallImageList = list;
        }

        // Set up the tree view using the information collected in Initialize().
        protected void DoBuildTreeView(List<List<SSCMVSIPNode>> list) {
            // The first list's first node becomes the root. Nodes in later lists that have leaf
            // children are checked, given a folder image and attached under the root.
            int nodeLists = 0;
            SSCMVSIPNode root = null;
            foreach (List<SSCMVSIPNode> nodeList in list) {
                if (nodeLists == 0) {
                    root = nodeList[0];
                } else {
                    for (int i = 0; i < nodeList.Count; i++) {
                        SSCMVSIPNode node = nodeList[i];
                        if (node.HasChildLeafs()) {
                            node.IsChecked = true;
                            node.Image = VSPackage.Folder.ToBitmap();
                            root.Nodes.Add(node);
                        }
                    }
                }
                nodeLists++;
            }
            _treeView.BeginUpdate();
            // Throws if _model is null or its inner model is not a TreeModel, which is why _model
            // must be set first.
            TreeModel model = this._model.InnerModel as TreeModel;
            // The old nodes are cleared so a refresh replaces the tree instead of adding a second
            // root.
            model.Nodes.Clear();
            model.Nodes.Add(root);
            // The whole tree opens expanded so every file and its check box can be seen.
            _treeView.ExpandAll();
            _treeView.EndUpdate();
        }

        // Recursively set the check box state on a specific node in the tree view.
        protected void SetCheckBoxStateOfNodeRecursively(SSCMVSIPNode node, CheckState state) {
            // A node without children is a leaf. It copies the state to its twin row, where
            // Checked becomes true and both Unchecked and Indeterminate become false.
            if (node.Nodes.Count < 1) {
                node.CheckState = state;
                if (node.TwinItem != null) {
                    node.TwinItem.Checked = (node.CheckState == CheckState.Checked) ? true : false;
                }
            } else {
                // Folder and root nodes take the same state and pass it to every child, so
                // checking a folder checks every file beneath it.
                node.CheckState = state;
                foreach (SSCMVSIPNode child in node.Nodes) {
                    SetCheckBoxStateOfNodeRecursively(child, state);
                }
            }
        }

        // Recursively determine the state of the check boxes of parent
        // nodes when a child node's check box state has been set.
        protected void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state) {
            // Climbs from the node's parent to the top, recomputing each ancestor from its
            // descendants. A parent whose descendants are neither checked nor unchecked, such as
            // all Indeterminate, keeps its old state.
            for (SSCMVSIPNode parent = node.Parent as SSCMVSIPNode; parent != null; parent = parent.Parent as SSCMVSIPNode) {
                bool hasUncheckedChildren = DoesParentHaveUnCheckedChildren(parent);
                bool hasCheckedChildren = DoesParentHaveCheckedChildren(parent);
                if (hasUncheckedChildren && hasCheckedChildren) {
                    parent.CheckState = CheckState.Indeterminate;
                } else if (hasUncheckedChildren && !hasCheckedChildren) {
                    parent.CheckState = CheckState.Unchecked;
                } else if (!hasUncheckedChildren && hasCheckedChildren) {
                    parent.CheckState = CheckState.Checked;
                }
            }
        }

        // Check to see if a parent node has any child nodes that are checked.
        protected bool DoesParentHaveCheckedChildren(SSCMVSIPNode parent) {
            // Depth-first search that stops at the first checked child. It looks inside only
            // Folder and Root children that are not checked themselves, and a node with no
            // children returns false.
            bool checkChildNodes = false;
            if (parent.Nodes.Count < 1) {
                return false;
            } else {
                foreach (SSCMVSIPNode node in parent.Nodes) {
                    if (node.CheckState == CheckState.Checked) {
                        return true;
                    } else {
                        if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root) {
                            checkChildNodes = DoesParentHaveCheckedChildren(node);
                        }
                        if (checkChildNodes) {
                            return checkChildNodes;
                        }
                    }
                }
            }
            return checkChildNodes;
        }

        // Check to see if a parent node has any child nodes that are unchecked.
        protected bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent) {
            // The same search as DoesParentHaveCheckedChildren, but it stops at the first
            // Unchecked descendant.
            bool checkChildNodes = false;
            if (parent.Nodes.Count < 1) {
                return false;
            } else {
                foreach (SSCMVSIPNode node in parent.Nodes) {
                    if (node.CheckState == CheckState.Unchecked) {
                        return true;
                    } else {
                        if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root) {
                            checkChildNodes = DoesParentHaveUnCheckedChildren(node);
                        }
                        if (checkChildNodes) {
                            return checkChildNodes;
                        }
                    }
                }
            }
            return checkChildNodes;
        }

        // This is used to restrict OK based on whether a VS "Item" (in the
        // tree or list view) is checked, so it must be implemented in derived
        // classes.
        protected virtual void DoUpdateButtonsEnabled() {
        }

        // Tree view column "header" click event.
        protected void _treeViewColumn_Click(object sender, TreeColumnEventArgs e) {
            // Flips the clicked column between ascending and descending. A column with no order,
            // SortOrder.None, goes to ascending.
            TreeColumn column = e.Column;

            if (column.SortOrder == SortOrder.Ascending) {
                column.SortOrder = SortOrder.Descending;
            } else {
                column.SortOrder = SortOrder.Ascending;
            }

            SortedTreeModel model = this._treeView.Model as SortedTreeModel;
            // Gives the model a new comparer built from the column's header text and its new
            // order.
            model.Comparer = new SSCMVSIPTreeViewColumnSorter(column.Header, column.SortOrder);
        }

        // List view column "header" click event.
        protected void _listViewColumn_Click(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == _columnSorter.SortColumn) {
                // Reverse the current sort direction for this column.
                if (_columnSorter.Order == System.Windows.Forms.SortOrder.Ascending) {
                    // A repeat click on the sorted column reverses the order.
                    _columnSorter.Order = System.Windows.Forms.SortOrder.Descending;
                } else {
                    _columnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
                }
            } else {
                // Set the column number that is to be sorted; default to ascending.
                _columnSorter.SortColumn = e.Column;
                // A new column always starts ascending.
                _columnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
            }

            // Only the sorted column shows an arrow; every other header's image is cleared with
            // -1.
            if (_columnSorter.Order == System.Windows.Forms.SortOrder.Ascending) {
                foreach (System.Windows.Forms.ColumnHeader header in _listView.Columns) {
                    if (header.Index == this._columnSorter.SortColumn) {
                        header.ImageIndex = this._upArrowImageIndex;
                    } else {
                        header.ImageIndex = -1;
                    }
                }
            } else if (_columnSorter.Order == System.Windows.Forms.SortOrder.Descending) {
                foreach (System.Windows.Forms.ColumnHeader header in _listView.Columns) {
                    if (header.Index == this._columnSorter.SortColumn) {
                        header.ImageIndex = this._downArrowImageIndex;
                    } else {
                        header.ImageIndex = -1;
                    }
                }
            }
            // Perform the sort with these new sort options.
            _listView.Sort();
        }

        // Button event to set the selected method of showing a particular dialog.
        protected void _buttonShowTreeView_Click(System.Object sender, System.EventArgs e) {
            // The flag is held while the views are swapped.
            UpdatingTreeView = true;
            ShowTreeView();
            UpdatingTreeView = false;
        }

        // Button event to set the selected method of showing a particular dialog.
        protected void _buttonShowFlatView_Click(System.Object sender, System.EventArgs e) {
            // Held while the list is shown, so check events raised by showing it are ignored by
            // _listView_ItemChecked.
            UpdatingListView = true;
            ShowFlatView();
            UpdatingListView = false;
        }

        // Event to set the tree and list views to the proper check state.
        protected void _treeView_NodeChecked(object sender, TreePathEventArgs e) {
            // The event path is looked up in the inner TreeModel, not the sorted wrapper, to get
            // the node object itself.
            SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(e.Path) as SSCMVSIPNode;
            if (node != null) {
                // The node already holds the state the check box gave it. Indeterminate is turned
                // into Unchecked and Unchecked into Checked, while Checked is kept.
                CheckState nextState = node.CheckState;

                if (nextState == CheckState.Indeterminate) {
                    nextState = CheckState.Unchecked;
                } else if (nextState == CheckState.Unchecked) {
                    nextState = CheckState.Checked;
                }
                _treeView.BeginUpdate();
                _listView.BeginUpdate();
                // Detached so that setting the twin rows' Checked does not call back into the list
                // handler and start a second tree update. Removing a new delegate for the same
                // method and target works because delegates compare equal by target and method.
                _listView.ItemChecked -= new ItemCheckedEventHandler(_listView_ItemChecked);
                // Pushes the state down to every descendant and their rows first, then recomputes
                // the ancestors.
                SetCheckBoxStateOfNodeRecursively(node, nextState);
                SetCheckBoxStateOfParentNodes(node, nextState);
                _listView.ItemChecked += new ItemCheckedEventHandler(_listView_ItemChecked);
                _listView.EndUpdate();
                _treeView.EndUpdate();
            }
            // Called even when the path matched no node.
            DoUpdateButtonsEnabled();
        }

        // Event to set the tree and list views to the proper check state.
        protected void _listView_ItemChecked(object sender, ItemCheckedEventArgs e) {
            // Events raised while Initialize or the flat-view switch fills the list are ignored,
            // so they cannot overwrite the tree.
            if (UpdatingListView == false) {
                SSCMVSIPListViewItem item = e.Item as SSCMVSIPListViewItem;
                if (item != null) {
                    // The row's two states map to Checked or Unchecked; a row never sends
                    // Indeterminate.
                    CheckState newState = CheckState.Checked;

                    if (item.Checked == false) {
                        newState = CheckState.Unchecked;
                    }

                    // A row without a twin node changes only itself.
                    SSCMVSIPNode node = item.TwinNode;
                    if (node != null) {
                        _treeView.BeginUpdate();
                        _listView.BeginUpdate();
                        // Detached for the same reason as in the tree handler: the leaf update
                        // writes back to this row's Checked.
                        _listView.ItemChecked -= new ItemCheckedEventHandler(_listView_ItemChecked);
                        SetCheckBoxStateOfNodeRecursively(node, newState);
                        SetCheckBoxStateOfParentNodes(node, newState);
                        _listView.ItemChecked += new ItemCheckedEventHandler(_listView_ItemChecked);
                        _listView.EndUpdate();
                        _treeView.EndUpdate();
                    }
                }
            }
            DoUpdateButtonsEnabled();
        }

        protected void _listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            DoUpdateButtonsEnabled();
        }

        protected void _treeView_SelectionChanged(object sender, EventArgs e) {
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Must be called before Initialize, which uses the provider for names, paths and file
        /// lists.
        /// </summary>
        public void SetProvider(SSCMVSIPProvider provider) {
            _provider = provider;
        }

        // The full paths of the checked items, with their child files.
        protected List<string> CheckedFiles() {
            // Full paths of the checked rows. Each is rebuilt from the twin node's Path and Text,
            // such as "C:\src\App" and "Form1.cs" giving "C:\src\App\Form1.cs", followed by the
            // row's child files.
            List<string> files = new List<string>();
            foreach (SSCMVSIPListViewItem item in _listView.CheckedItems) {
                SSCMVSIPNode node = item.TwinNode;
                // Each row built by Initialize has a twin node, so this relies on rows coming only
                // from Initialize.
                files.Add(node.Path + "\\" + node.Text);

                if (item.ChildFiles != null) {
                    files.AddRange(item.ChildFiles);
                }
            }
            return files;
        }

        // Show the dialog using a tree view.
        protected void ShowTreeView() {
            // Only one view is visible and docked to fill the panel at a time; the toolbar buttons
            // are kept as a pair, one checked.
            this._listView.Hide();
            this._treeView.Show();
            this._listView.Dock = System.Windows.Forms.DockStyle.None;
            this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolstripButtonShowTreeView.Checked = true;
            this._toolstripButtonShowFlatView.Checked = false;
        }

        // Show the dialog using a flat list. A flat list requires less space,
        // but cannot figure out parents for folders or files.
        protected void ShowFlatView() {
            // The reverse of ShowTreeView. The list is docked to fill, and the flat-view button is
            // checked.
            this._treeView.Hide();
            this._listView.Show();
            this._treeView.Dock = System.Windows.Forms.DockStyle.None;
            this._listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolstripButtonShowFlatView.Checked = true;
            this._toolstripButtonShowTreeView.Checked = false;
        }

        // Get/set the state of the silent check box.
        public bool SilentOption {
            // Backed by the check box in the bottom panel.
            get { return _checkBoxSilent.Checked; }
            set { _checkBoxSilent.Checked = value; }
        }

        // Get/set the text for the comments field.
        public string Comments {
            get { return _textBoxComments.Text; }
            set { _textBoxComments.Text = value; }
        }

        // Get/set whether there should be keep checked out status.
        public bool KeepCheckedOut {
            // Backed by the "Keep all checked out" menu item, which toggles itself on click.
            get { return _toolStripMenuItemExtra.Checked; }
            set { _toolStripMenuItemExtra.Checked = value; }
        }

        // Determine if the tree view is updated with SetCheckState, that way
        // and events that may be fired can be ignored.
        public bool UpdatingTreeView {
            get { return _updatingTreeView; }
            set { _updatingTreeView = value; }
        }

        // Determine if the list view is updated with SetCheckState, that way
        // and events that may be fired can be ignored.
        public bool UpdatingListView {
            get { return _updatingListView; }
            set { _updatingListView = value; }
        }

        /// <summary>
        /// Must be set before Initialize; it chooses which files pass the status filters and which
        /// change-type text they show.
        /// </summary>
        public SSCMVSIPCommandType DialogType {
            get { return _dialogType; }
            set { _dialogType = value; }
        }

        public SSCMVSIPCache SolutionCache {
            get { return _solutionCache; }
            set { _solutionCache = value; }
        }

        public IVsSolution Solution {
            get { return _solution; }
            set { _solution = value; }
        }

        public Hashtable Nodes {
            get { return _nodes; }
            set { _nodes = value; }
        }

        public bool IsSolutionSelected {
            get { return _isSolutionSelected; }
            set { _isSolutionSelected = value; }
        }

        /// <summary>
        /// Clears the list view's rows and columns before the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) _listView.Clear();
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out six table rows: a label, the toolbar, a panel holding both views stacked, a
        /// comments label, the comments box, and a panel with the silent box, OK and Cancel. Tree
        /// node controls bind to node properties by name: CheckState, Image and Text in the first
        /// column, and Text2 to Text4 in the rest. The three-state check box sends
        /// CheckStateChanged to _treeView_NodeChecked.
        /// </summary>
        protected void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(SSCMVSIPBaseDialog));
            this._labelSelectItems = new System.Windows.Forms.Label();
            this._listView = new System.Windows.Forms.ListView();
            this._listColumnName = new System.Windows.Forms.ColumnHeader();
            this._listColumnChangeType = new System.Windows.Forms.ColumnHeader();
            this._listColumnFolder = new System.Windows.Forms.ColumnHeader();
            this._listColumnModifiedTime = new System.Windows.Forms.ColumnHeader();
            this.stateImageList = new System.Windows.Forms.ImageList(this.components);
            this._toolStripCommands = new System.Windows.Forms.ToolStrip();
            this._toolstripButtonOptions = new System.Windows.Forms.ToolStripDropDownButton();
            this._toolStripMenuItemExtra = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._menuAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripButtonShowTreeView = new System.Windows.Forms.ToolStripButton();
            this._toolstripButtonShowFlatView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripButtonDifferences = new System.Windows.Forms.ToolStripButton();
            this._toolstripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this._labelComments = new System.Windows.Forms.Label();
            this._textBoxComments = new System.Windows.Forms.TextBox();
            this._buttonCancel = new System.Windows.Forms.Button();
            this._buttonOK = new System.Windows.Forms.Button();
            this._checkBoxSilent = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuItemDifferences = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.columnImageList = new System.Windows.Forms.ImageList(this.components);
            this._treeView = new Aga.Controls.Tree.TreeViewAdv();
            this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn3 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn4 = new Aga.Controls.Tree.TreeColumn();
            this.nodeCheckBox1 = new Aga.Controls.Tree.NodeControls.NodeCheckBox();
            this.nodeIcon1 = new Aga.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox3 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox4 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this._toolStripCommands.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _labelSelectItems
            // 
            this._labelSelectItems.AutoSize = true;
            this._labelSelectItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelSelectItems.Location = new System.Drawing.Point(6, 0);
            this._labelSelectItems.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this._labelSelectItems.Name = "_labelSelectItems";
            this._labelSelectItems.Size = new System.Drawing.Size(1243, 25);
            this._labelSelectItems.TabIndex = 0;
            this._labelSelectItems.Text = "<Some Label>:";
            // 
            // _listView
            // 
            this._listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this._listView.AllowColumnReorder = true;
            this._listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listView.CheckBoxes = true;
            this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._listColumnName,
            this._listColumnChangeType,
            this._listColumnFolder,
            this._listColumnModifiedTime});
            this._listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listView.FullRowSelect = true;
            this._listView.Location = new System.Drawing.Point(0, 0);
            this._listView.Margin = new System.Windows.Forms.Padding(6);
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(1243, 541);
            this._listView.StateImageList = this.stateImageList;
            this._listView.TabIndex = 5;
            this._listView.UseCompatibleStateImageBehavior = false;
            this._listView.View = System.Windows.Forms.View.Details;
            this._listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._listView_ItemChecked);
            this._listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this._listView_ItemSelectionChanged);
            // 
            // _listColumnName
            // 
            this._listColumnName.Tag = "";
            this._listColumnName.Text = "Name";
            this._listColumnName.Width = 250;
            // 
            // _listColumnChangeType
            // 
            this._listColumnChangeType.Text = "Change Type";
            this._listColumnChangeType.Width = 100;
            // 
            // _listColumnFolder
            // 
            this._listColumnFolder.Text = "Folder";
            this._listColumnFolder.Width = 250;
            // 
            // _listColumnModifiedTime
            // 
            this._listColumnModifiedTime.Text = "Modified Time";
            this._listColumnModifiedTime.Width = 100;
            // 
            // stateImageList
            // 
            this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImageList.Images.SetKeyName(0, "uncheck.bmp");
            this.stateImageList.Images.SetKeyName(1, "check.bmp");
            // 
            // _toolStripCommands
            // 
            this._toolStripCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolStripCommands.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._toolStripCommands.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolstripButtonOptions,
            this.toolStripSeparator1,
            this._toolstripButtonShowTreeView,
            this._toolstripButtonShowFlatView,
            this.toolStripSeparator2,
            this._toolstripButtonDifferences,
            this._toolstripButtonRefresh});
            this._toolStripCommands.Location = new System.Drawing.Point(0, 25);
            this._toolStripCommands.Name = "_toolStripCommands";
            this._toolStripCommands.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this._toolStripCommands.Size = new System.Drawing.Size(1255, 48);
            this._toolStripCommands.Stretch = true;
            this._toolStripCommands.TabIndex = 0;
            // 
            // _toolstripButtonOptions
            // 
            this._toolstripButtonOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripMenuItemExtra,
            this.toolStripSeparator3,
            this._menuAdvanced});
            this._toolstripButtonOptions.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonOptions.Image")));
            this._toolstripButtonOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonOptions.Name = "_toolstripButtonOptions";
            this._toolstripButtonOptions.Size = new System.Drawing.Size(54, 45);
            this._toolstripButtonOptions.Text = "Options";
            this._toolstripButtonOptions.ToolTipText = "Options";
            // 
            // _toolStripMenuItemExtra
            // 
            this._toolStripMenuItemExtra.AutoToolTip = true;
            this._toolStripMenuItemExtra.CheckOnClick = true;
            this._toolStripMenuItemExtra.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._toolStripMenuItemExtra.Name = "_toolStripMenuItemExtra";
            this._toolStripMenuItemExtra.Size = new System.Drawing.Size(338, 38);
            this._toolStripMenuItemExtra.Text = "Keep all checked out";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(335, 6);
            // 
            // _menuAdvanced
            // 
            this._menuAdvanced.Name = "_menuAdvanced";
            this._menuAdvanced.Size = new System.Drawing.Size(338, 38);
            this._menuAdvanced.Text = "Advanced...";
            this._menuAdvanced.ToolTipText = "Advanced Options";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 48);
            // 
            // _toolstripButtonShowTreeView
            // 
            this._toolstripButtonShowTreeView.CheckOnClick = true;
            this._toolstripButtonShowTreeView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonShowTreeView.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonShowTreeView.Image")));
            this._toolstripButtonShowTreeView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonShowTreeView.Name = "_toolstripButtonShowTreeView";
            this._toolstripButtonShowTreeView.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonShowTreeView.Text = "Tree View";
            this._toolstripButtonShowTreeView.Click += new System.EventHandler(this._buttonShowTreeView_Click);
            // 
            // _toolstripButtonShowFlatView
            // 
            this._toolstripButtonShowFlatView.CheckOnClick = true;
            this._toolstripButtonShowFlatView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonShowFlatView.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonShowFlatView.Image")));
            this._toolstripButtonShowFlatView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonShowFlatView.Name = "_toolstripButtonShowFlatView";
            this._toolstripButtonShowFlatView.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonShowFlatView.Text = "Flat View";
            this._toolstripButtonShowFlatView.Click += new System.EventHandler(this._buttonShowFlatView_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 48);
            // 
            // _toolstripButtonDifferences
            // 
            this._toolstripButtonDifferences.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonDifferences.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonDifferences.Image")));
            this._toolstripButtonDifferences.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonDifferences.Name = "_toolstripButtonDifferences";
            this._toolstripButtonDifferences.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonDifferences.Text = "Differences";
            // 
            // _toolstripButtonRefresh
            // 
            this._toolstripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonRefresh.Image")));
            this._toolstripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonRefresh.Name = "_toolstripButtonRefresh";
            this._toolstripButtonRefresh.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonRefresh.Text = "Refresh";
            // 
            // _labelComments
            // 
            this._labelComments.AutoSize = true;
            this._labelComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelComments.Location = new System.Drawing.Point(6, 626);
            this._labelComments.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this._labelComments.Name = "_labelComments";
            this._labelComments.Size = new System.Drawing.Size(1243, 25);
            this._labelComments.TabIndex = 0;
            this._labelComments.Text = "Comments:";
            // 
            // _textBoxComments
            // 
            this._textBoxComments.AcceptsReturn = true;
            this._textBoxComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxComments.Location = new System.Drawing.Point(6, 657);
            this._textBoxComments.Margin = new System.Windows.Forms.Padding(6);
            this._textBoxComments.Multiline = true;
            this._textBoxComments.Name = "_textBoxComments";
            this._textBoxComments.Size = new System.Drawing.Size(1243, 223);
            this._textBoxComments.TabIndex = 2;
            // 
            // _buttonCancel
            // 
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this._buttonCancel.Location = new System.Drawing.Point(1069, 0);
            this._buttonCancel.Margin = new System.Windows.Forms.Padding(6);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new System.Drawing.Size(180, 54);
            this._buttonCancel.TabIndex = 1;
            this._buttonCancel.Text = "Cancel";
            this._buttonCancel.UseVisualStyleBackColor = true;
            // 
            // _buttonOK
            // 
            this._buttonOK.AutoSize = true;
            this._buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._buttonOK.Dock = System.Windows.Forms.DockStyle.Right;
            this._buttonOK.Location = new System.Drawing.Point(884, 0);
            this._buttonOK.Margin = new System.Windows.Forms.Padding(6);
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.Size = new System.Drawing.Size(185, 54);
            this._buttonOK.TabIndex = 0;
            this._buttonOK.Text = "OK";
            this._buttonOK.UseVisualStyleBackColor = true;
            // 
            // _checkBoxSilent
            // 
            this._checkBoxSilent.AutoSize = true;
            this._checkBoxSilent.Dock = System.Windows.Forms.DockStyle.Left;
            this._checkBoxSilent.Location = new System.Drawing.Point(0, 0);
            this._checkBoxSilent.Margin = new System.Windows.Forms.Padding(6);
            this._checkBoxSilent.Name = "_checkBoxSilent";
            this._checkBoxSilent.Size = new System.Drawing.Size(202, 54);
            this._checkBoxSilent.TabIndex = 3;
            this._checkBoxSilent.Text = "<Another Label>";
            this._checkBoxSilent.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._toolStripCommands, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._labelSelectItems, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._labelComments, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this._textBoxComments, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1255, 946);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this._listView);
            this.panel1.Controls.Add(this._treeView);
            this.panel1.Location = new System.Drawing.Point(6, 79);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1243, 541);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._buttonOK);
            this.panel2.Controls.Add(this._checkBoxSilent);
            this.panel2.Controls.Add(this._buttonCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 889);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1249, 54);
            this.panel2.TabIndex = 3;
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuItemDifferences,
            this.contextMenuItemRefresh});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(237, 80);
            // 
            // contextMenuItemDifferences
            // 
            this.contextMenuItemDifferences.Image = ((System.Drawing.Image)(resources.GetObject("contextMenuItemDifferences.Image")));
            this.contextMenuItemDifferences.Name = "contextMenuItemDifferences";
            this.contextMenuItemDifferences.Size = new System.Drawing.Size(236, 38);
            this.contextMenuItemDifferences.Text = "Differences";
            // 
            // contextMenuItemRefresh
            // 
            this.contextMenuItemRefresh.Image = ((System.Drawing.Image)(resources.GetObject("contextMenuItemRefresh.Image")));
            this.contextMenuItemRefresh.Name = "contextMenuItemRefresh";
            this.contextMenuItemRefresh.Size = new System.Drawing.Size(236, 38);
            this.contextMenuItemRefresh.Text = "Refresh";
            // 
            // columnImageList
            // 
            this.columnImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("columnImageList.ImageStream")));
            this.columnImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.columnImageList.Images.SetKeyName(0, "sortdescend.png");
            this.columnImageList.Images.SetKeyName(1, "sortascend.png");
            // 
            // _treeView
            // 
            this._treeView.BackColor = System.Drawing.SystemColors.Window;
            this._treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._treeView.Columns.Add(this.treeColumn1);
            this._treeView.Columns.Add(this.treeColumn2);
            this._treeView.Columns.Add(this.treeColumn3);
            this._treeView.Columns.Add(this.treeColumn4);
            this._treeView.DefaultToolTipProvider = null;
            this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._treeView.DragDropMarkColor = System.Drawing.Color.Black;
            this._treeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._treeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this._treeView.Location = new System.Drawing.Point(0, 0);
            this._treeView.Margin = new System.Windows.Forms.Padding(6);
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
            this._treeView.Size = new System.Drawing.Size(1243, 541);
            this._treeView.TabIndex = 4;
            this._treeView.Text = "treeViewAdv1";
            this._treeView.UseColumns = true;
            this._treeView.SelectionChanged += new System.EventHandler(this._treeView_SelectionChanged);
            // 
            // treeColumn1
            // 
            this.treeColumn1.Header = "Name";
            this.treeColumn1.Sortable = true;
            this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.treeColumn1.TooltipText = null;
            this.treeColumn1.Width = 300;
            // 
            // treeColumn2
            // 
            this.treeColumn2.Header = "Change Type";
            this.treeColumn2.Sortable = true;
            this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn2.TooltipText = null;
            this.treeColumn2.Width = 150;
            // 
            // treeColumn3
            // 
            this.treeColumn3.Header = "Folder";
            this.treeColumn3.Sortable = true;
            this.treeColumn3.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn3.TooltipText = null;
            this.treeColumn3.Width = 250;
            // 
            // treeColumn4
            // 
            this.treeColumn4.Header = "Modified Time";
            this.treeColumn4.Sortable = true;
            this.treeColumn4.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn4.TooltipText = null;
            this.treeColumn4.Width = 100;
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
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.treeColumn1;
            // 
            // nodeTextBox2
            // 
            this.nodeTextBox2.DataPropertyName = "Text2";
            this.nodeTextBox2.IncrementalSearchEnabled = true;
            this.nodeTextBox2.LeftMargin = 3;
            this.nodeTextBox2.ParentColumn = this.treeColumn2;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "Text3";
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.treeColumn3;
            // 
            // nodeTextBox4
            // 
            this.nodeTextBox4.DataPropertyName = "Text4";
            this.nodeTextBox4.IncrementalSearchEnabled = true;
            this.nodeTextBox4.LeftMargin = 3;
            this.nodeTextBox4.ParentColumn = this.treeColumn4;
            // 
            // SSCMVSIPBaseDialog
            // 
            this.AcceptButton = this._buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this._buttonCancel;
            this.ClientSize = new System.Drawing.Size(1255, 946);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(1174, 704);
            this.Name = "SSCMVSIPBaseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<Base Dialog>";
            this._toolStripCommands.ResumeLayout(false);
            this._toolStripCommands.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}

/*
 * A check-in panel lists files waiting to be checked in or added in two views that mirror each
 * other: a TreeViewAdv over a SortedTreeModel that wraps a plain TreeModel, and a flat
 * SSCMVSIPListView. Each SSCMVSIPNode and SSCMVSIPListViewItem point at each other through
 * TwinItem and TwinNode, so a check-box change in either view is copied onto the other. Init must
 * run before anything that reads _model, and SetProvider before the first refresh, because the
 * lazily created SSCMVSIPUpdatePendingChangesThread takes the provider and this control at
 * creation. The Do* methods hop onto the UI thread with Invoke when InvokeRequired, so callers on
 * other threads can use them. Toolbar and context-menu actions turn the checked or selected
 * entries into Path + "\\" + Text file paths and pass them to the provider's Exec methods.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Aga.Controls;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace Alrelia.SurroundSCM.VSIPAdapter {
   public partial class SSCMVSIPPendingCheckinsAddsToolWindowControl : UserControl {
      /// <summary>
      /// Installed as the list's ListViewItemSorter in the constructor; _listViewColumn_Click
      /// changes its SortColumn and Order in place and then calls Sort.
      /// </summary>
      SSCMVSIPListViewColumnSorter _columnSorter;
      /// <summary>
      /// Null until Init runs. Code reaches the raw nodes through InnerModel cast to TreeModel, and
      /// by convention Nodes[0] is the single root built by DoBuildTreeView.
      /// </summary>
      SortedTreeModel _model;
      SSCMVSIPProvider _provider;
      /// <summary>
      /// Created on the first RefreshThread or RefreshThreadPartial call with whatever _provider
      /// holds at that moment. Later SetProvider calls do not reach a thread that already exists.
      /// </summary>
      SSCMVSIPUpdatePendingChangesThread _updateThread;
      bool _updatingTreeView;
      /// <summary>
      /// While true, _listView_ItemChecked skips copying list checks into the tree.
      /// buttonShowFlatView_Click sets it around the view switch.
      /// </summary>
      bool _updatingListView;
      /// <summary>
      /// Flipped by the "Keep all checked out" menu item and passed to ExecCommitChanges on
      /// check-in.
      /// </summary>
      bool _keepAllCheckedOut;
      bool _initialized;
      /// <summary>
      /// Both indexes are used as ColumnHeader.ImageIndex, so they refer to images in the list
      /// view's SmallImageList. Both are set from outside through the properties below.
      /// </summary>
      int _upArrowImageIndex;
      int _downArrowImageIndex;

      /// <summary>
      /// These three flags are snapshots taken by DoMarkAsUpdating(true) and restored by
      /// DoMarkAsUpdating(false). Until the first snapshot they are all false.
      /// </summary>
      bool _treeViewShowing;
      bool _listViewShowing;
      bool _commentShowing;

      /// <summary>
      /// The designer sets up the controls. The constructor adds the column-click sorting and the
      /// double-click-to-open handlers. It does not create _model, so Init must still be called
      /// before any tree work.
      /// </summary>
      public SSCMVSIPPendingCheckinsAddsToolWindowControl () {
         InitializeComponent();

         _listView.ColumnClick += new ColumnClickEventHandler( _listViewColumn_Click );

         _treeView.ColumnClicked += new EventHandler<TreeColumnEventArgs>( _treeViewColumn_Click );
         // The list view sorts through this comparer from now on. Each Sort call in
         // _listViewColumn_Click uses the comparer's current column and order.
         _columnSorter = new SSCMVSIPListViewColumnSorter();
         _listView.ListViewItemSorter = _columnSorter;

         _listView.DoubleClick += new EventHandler( DoubleClickedItem );
         _treeView.DoubleClick += new EventHandler( DoubleClickedItem );
      }

      #region Properties
      public bool KeepAllCheckedOut {
         get { return _keepAllCheckedOut; }
         set { _keepAllCheckedOut = value; }
      }

      public bool UpdatingTreeView {
         get { return _updatingTreeView; }
         set { _updatingTreeView = value; }
      }

      public bool UpdatingListView {
         get { return _updatingListView; }
         set { _updatingListView = value; }
      }

      public bool Initialized {
         get { return _initialized; }
         set { _initialized = value; }
      }

      /// <summary>
      /// Exposes the flat view as a plain ListView, so callers outside this control can reach items
      /// and columns without the SSCMVSIPListView type.
      /// </summary>
      public ListView ListView {
         get { return _listView; }
      }

      public int UpArrowImageIndex {
         get { return _upArrowImageIndex; }
         set { _upArrowImageIndex = value; }
      }

      public int DownArrowImageIndex {
         get { return _downArrowImageIndex; }
         set { _downArrowImageIndex = value; }
      }
      #endregion

      #region Form Helper Methods
      internal delegate void AssignImageListToListView (ImageList list);

      /// <summary>
      /// Replaces the list's SmallImageList. Item icons come from it, DoAddIconToListViewImageList
      /// adds to it, and the column-header sort arrows index into it. On a worker thread, Invoke
      /// re-runs this same method synchronously on the UI thread.
      /// </summary>
      internal void DoAssignImageListToListView (ImageList list) {
         if (this.InvokeRequired) {
            Invoke(new AssignImageListToListView(DoAssignImageListToListView), new object[] { list });
         }
         else {
            _listView.SmallImageList = list;
         }
      }

      delegate void AddItemToListView (SSCMVSIPListViewItem item);

      /// <summary>
      /// Adds one item and wraps it in its own BeginUpdate/EndUpdate pair. Use DoAddItemsToListView
      /// or DoAppendItemsToListView for batches.
      /// </summary>
      void DoAddItemToListView (SSCMVSIPListViewItem item) {
         if (this.InvokeRequired) {
            Invoke(new AddItemToListView(DoAddItemToListView), new object[] { item });
         }
         else {
            _listView.BeginUpdate();
            _listView.Items.Add(item);
            _listView.EndUpdate();
         }
      }

      /// <summary>
      /// Not marshalled, so it must be called on the UI thread. It disables the commands first,
      /// then appends a bare placeholder item that has no TwinNode.
      /// </summary>
      public void AddUpdatingToListView () {
         DisableAll();
         _listView.BeginUpdate();
         SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();
         item.Text = "Updating...";
         _listView.Items.Add(item);
         _listView.EndUpdate();
      }

      /// <summary>
      /// Needs Init to have created _model. The placeholder node is added at the top level of the
      /// inner model next to any nodes already there, and Refresh repaints it at once.
      /// </summary>
      public void AddUpdatingToTreeView () {
         DisableAll();
         SSCMVSIPNode node = new SSCMVSIPNode("Updating...");
         _treeView.BeginUpdate();
         (_model.InnerModel as TreeModel).Nodes.Add(node);
         _treeView.EndUpdate();
         _treeView.Refresh();
      }

      /// <summary>
      /// Turns off every command and both view switches. DoUpdateButtonsEnabled is what turns the
      /// view switches back on and works out the other commands again.
      /// </summary>
      void DisableAll () {
         buttonCommitChanges.Enabled = false;
         buttonDifferences.Enabled = false;
         buttonUndoCheckOut.Enabled = false;
         
         toolStripMenuItemDifferences.Enabled = false;
         toolStripMenuItemUndoCheckOut.Enabled = false;
         toolStripMenuItemOpen.Enabled = false;

         buttonShowFlatView.Enabled = false;
         buttonShowTreeView.Enabled = false;
      }

      delegate void AddNodeToTreeView (SSCMVSIPNode node);

      /// <summary>
      /// Appends the node at the top level of the inner model without clearing it, unlike
      /// DoBuildTreeView.
      /// </summary>
      void DoAddNodeToTreeView (SSCMVSIPNode node) {
         if (this.InvokeRequired) {
            Invoke(new AddNodeToTreeView(DoAddNodeToTreeView), new object[] { node });
         }
         else {
            _treeView.BeginUpdate();
            (_model.InnerModel as TreeModel).Nodes.Add(node);
            _treeView.EndUpdate();
         }
      }

      internal delegate void AddItemsToListView (List<SSCMVSIPListViewItem> list);

      /// <summary>
      /// Replaces the whole list: it clears it, then adds items in the given order. It leaves the
      /// list hidden (Visible = false), so something else, such as ShowFlatView or
      /// DoMarkAsUpdating(false), must show it again.
      /// </summary>
      internal void DoAddItemsToListView (List<SSCMVSIPListViewItem> list) {
         if (this.InvokeRequired) {
            Invoke(new AddItemsToListView(DoAddItemsToListView), new object[] { list });
         }
         else {
            _listView.BeginUpdate();

            _listView.Items.Clear();
            _listView.CheckBoxes = true;
            _listView.SuspendLayout();
            _listView.Visible = false;
            foreach (SSCMVSIPListViewItem item in list) {
               _listView.Items.Add(item);
            }

            _listView.ResumeLayout();
            _listView.EndUpdate();
         }
      }

      delegate void AddIconToListViewImageList (Icon icon);

      /// <summary>
      /// Needs a SmallImageList already assigned, for example through DoAssignImageListToListView;
      /// otherwise reading Images on null throws.
      /// </summary>
      void DoAddIconToListViewImageList (Icon icon) {
         if (this.InvokeRequired) {
            Invoke(new AddIconToListViewImageList(DoAddIconToListViewImageList), new object[] { icon });
         }
         else {
            _listView.SmallImageList.Images.Add(icon);
         }
      }

      internal delegate void ClearListView ();

      /// <summary>
      /// Removes every item. Tree nodes whose TwinItem pointed at these items keep those
      /// references.
      /// </summary>
      internal void DoClearListView () {
         if(this.InvokeRequired) 
            Invoke(new ClearListView(DoClearListView), new object[] {});
         else {
            _listView.BeginUpdate();
            _listView.Items.Clear();
            _listView.EndUpdate();
         }
      }

      internal delegate void ClearTreeView ();
      /// <summary>
      /// Needs Init. It empties the inner model, so GetRootNode returns null afterwards until a new
      /// tree is built.
      /// </summary>
      internal void DoClearTreeView () {
         if(this.InvokeRequired) 
            Invoke(new ClearTreeView(DoClearTreeView), new object[]{});
         else {
            _treeView.BeginUpdate();
            (_model.InnerModel as TreeModel).Nodes.Clear();
            _treeView.EndUpdate();
         }
      }

      internal delegate void BuildTreeView (List<List<SSCMVSIPNode>> list);

      /// <summary>
      /// Precondition: the outer list and its first inner list are not empty, because list[0][0]
      /// becomes the root and any other entries in list[0] are ignored. Each later inner list
      /// contributes only the nodes for which HasChildLeafs is true; those are checked, given the
      /// folder image and attached directly under the root. Example: [[R],[A,B],[C]] with A and C
      /// holding leaves gives R -&gt; A, C, and B is dropped.
      /// </summary>
      internal void DoBuildTreeView (List<List<SSCMVSIPNode>> list) {
         if (this.InvokeRequired) {
            Invoke(new BuildTreeView(DoBuildTreeView), new object[] { list });
         }
         else {
            int i = 0;
            SSCMVSIPNode root = null;
            foreach (List<SSCMVSIPNode> treeViewList in list) {

               if (i == 0) {
                  root = treeViewList[0];
               }
               else {
                  for (int j = 0; j < treeViewList.Count; j++) {
                     SSCMVSIPNode node = treeViewList[j];
                     if (node.HasChildLeafs()) {
                        node.IsChecked = true;
                        node.Image = VSPackage.Folder.ToBitmap();
                        root.Nodes.Add(node);
                     }
                  }
               }
               i++;
            }

            // Clearing first leaves exactly one top-level node, which is the Nodes[0] that
            // GetRootNode, FindNodeForProject and DoUpdateButtonsEnabled read as the root.
            _treeView.BeginUpdate();
            (_model.InnerModel as TreeModel).Nodes.Clear();
            (_model.InnerModel as TreeModel).Nodes.Add(root);

            _treeView.ExpandAll();
            _treeView.EndUpdate();
         }
      }

      internal delegate void ShowTreeViewDelegate ();

      internal void DoShowTreeView () {
         if (this.InvokeRequired) {
            Invoke(new ShowTreeViewDelegate(DoShowTreeView));
         }
         else {
            ShowTreeView();
         }
      }

      internal delegate void ShowFlatViewDelegate ();

      /// <summary>
      /// Reuses ShowTreeViewDelegate because it has the same empty signature; the delegate only
      /// carries the method to call back.
      /// </summary>
      internal void DoShowFlatView () {
         if (this.InvokeRequired) {
            Invoke(new ShowTreeViewDelegate(DoShowFlatView));
         }
         else {
            ShowFlatView();
         }
      }

      internal delegate void UpdateButtonsEnabled ();

      /// <summary>
      /// Recomputes every command from the current view mode, check states and selection. It runs
      /// after each check change, each selection change and each time the context menu opens. The
      /// mode is taken from buttonShowTreeView.Checked, not from which control is visible.
      /// </summary>
      internal void DoUpdateButtonsEnabled () {
         if (this.InvokeRequired) {
            Invoke(new UpdateButtonsEnabled(DoUpdateButtonsEnabled));
         }
         else {
            // Always enable when done updated
            buttonShowFlatView.Enabled = true;
            buttonShowTreeView.Enabled = true;

            if (this.buttonShowTreeView.Checked) {

               // Check In + Difference + Undo Check Out
               if ((_model.InnerModel as TreeModel).Nodes.Count > 0) {
                  buttonCommitChanges.Enabled = false;
                  SSCMVSIPNode root = (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
                  if (root != null) {
                     if (root.HasCheckedChildren()) {
                        buttonCommitChanges.Enabled = true;
                     }
                  }

                  buttonUndoCheckOut.Enabled = false;
                  toolStripMenuItemUndoCheckOut.Enabled = false;
                  if (_treeView.SelectedNodes.Count > 0) {
                     for (int i = 0; i < _treeView.SelectedNodes.Count; i++) {
                        // Selected entries are TreeNodeAdv view nodes; GetPath plus FindNode maps
                        // each one back to its SSCMVSIPNode in the model.
                        SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[i])) as SSCMVSIPNode;
                        if (node != null && node.Property == NodeProperty.CheckedOut) {
                           buttonUndoCheckOut.Enabled = true;
                           toolStripMenuItemUndoCheckOut.Enabled = true;
                           break;
                        }
                     }
                  }

                  // difference dialog
                  buttonDifferences.Enabled = false;
                  toolStripMenuItemDifferences.Enabled = false;
                  toolStripMenuItemOpen.Enabled = false;
                  if (_treeView.SelectedNodes.Count == 1) {
                     SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
                     if (node != null) {
                        if (node.Type == SSCMVSIPNode.NodeType.Leaf) {
                           if (node.Property == NodeProperty.CheckedOut) {
                              buttonDifferences.Enabled = true;
                              toolStripMenuItemDifferences.Enabled = true;
                           }

                           // Open only needs a single selected leaf, whether it is an add or a
                           // checkout.
                           toolStripMenuItemOpen.Enabled = true; // to open either add or checkout needs to be opened
                        }
                     }
                  }
               }
               else {// Differences + Open
                  // With an empty model, Differences and Open are switched on, while Check In and
                  // Undo keep whatever state they had before.
                  buttonDifferences.Enabled = true;
                  toolStripMenuItemDifferences.Enabled = true;
                  toolStripMenuItemOpen.Enabled = true; // to open either add or checkout needs to be opened
               }
            }
            else {
               // Check In + Difference + Undo Check Out
               bool checkInEnabled = false;
               // Check In is enabled as soon as one list item is checked; the loop stops at the
               // first one.
               foreach (SSCMVSIPListViewItem item in _listView.Items) {
                  if (item.Checked) {
                     checkInEnabled = true;
                     break;
                  }
               }
               buttonCommitChanges.Enabled = checkInEnabled;

               buttonUndoCheckOut.Enabled = false;
               toolStripMenuItemUndoCheckOut.Enabled = false;
               if (_listView.SelectedItems.Count > 0) {
                  foreach (SSCMVSIPListViewItem item in _listView.SelectedItems) {
                     // Items with FileIsNew are adds, which have no checkout to undo, so one
                     // selected item that is not new is enough.
                     if (!item.FileIsNew) {
                        buttonUndoCheckOut.Enabled = true;
                        toolStripMenuItemUndoCheckOut.Enabled = true;
                        break;
                     }
                  }
               }

               // difference dialog
               buttonDifferences.Enabled = false;
               toolStripMenuItemDifferences.Enabled = false;
               if (_listView.SelectedItems.Count == 1) {
                  // Differences and Open are enabled only for a single selected item that is not a
                  // new file.
                  SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
                  if (item != null) {
                     if (!item.FileIsNew) {
                        buttonDifferences.Enabled = true;
                        toolStripMenuItemDifferences.Enabled = true;
                        toolStripMenuItemOpen.Enabled = true; // to open either add or checkout needs to be opened
                     }
                  }
               }
            }
         }
      }
      #endregion

      #region Public methods
      public void SetProvider (SSCMVSIPProvider provider) {
         _provider = provider;
      }

      /// <summary>
      /// Each call builds a fresh, empty model and discards any current tree. It also hides the
      /// comment area, turns off the commands and puts the control into tree mode.
      /// </summary>
      public void Init () {
         _model = new SortedTreeModel(new TreeModel());
         _treeView.Model = _model;

         toolStripButtonComments.Checked = false;
         labelComments.Hide();
         textBoxComments.Hide();

         buttonCommitChanges.Enabled = false;
         buttonDifferences.Enabled = false;
         buttonUndoCheckOut.Enabled = false;

         ShowTreeView();
      }

      /// <summary>
      /// Clears both views before recomputing the buttons, so the tree branch sees an empty model.
      /// </summary>
      public void ResetControl () {
         DoClearTreeView();
         DoClearListView();
         DoUpdateButtonsEnabled();
      }

      /// <summary>
      /// Creates the background thread if needed, then queues an update. The only difference from
      /// RefreshThreadPartial is the true passed as the last argument of QueuePendingChangesUpdate.
      /// </summary>
      public void RefreshThread (IVsSolution sol, Hashtable prj, SSCMVSIPCache cache) {
         if (_updateThread == null) {
            CreateBackgroundUpdateThread();
         }

         if (_updateThread != null) {
            _updateThread.QueuePendingChangesUpdate(sol, prj, cache, true);
         }
      }

      public void RefreshThreadPartial (IVsSolution sol, Hashtable prj, SSCMVSIPCache cache) {
         if (_updateThread == null) {
            CreateBackgroundUpdateThread();
         }

         if (_updateThread != null) {
            _updateThread.QueuePendingChangesUpdate(sol, prj, cache, false);
         }
      }

      void CreateBackgroundUpdateThread () {
         _updateThread = new SSCMVSIPUpdatePendingChangesThread(_provider, this);
      }

      public bool IsShowingTreeView () {
         return buttonShowTreeView.Checked;
      }

      /// <summary>
      /// Docking only the visible control as Fill makes it take all of panel1. Setting both Checked
      /// values keeps exactly one view button checked, which undoes the toggle that CheckOnClick
      /// makes when the already-checked button is clicked.
      /// </summary>
      void ShowTreeView () {
         _listView.Hide();
         _treeView.Visible = true;
         _listView.Dock = DockStyle.None;
         _treeView.Dock = DockStyle.Fill;

         buttonShowTreeView.Checked = true;
         buttonShowFlatView.Checked = false;
      }

      void ShowFlatView () {
         _treeView.Hide();
         _listView.Visible = true;
         _treeView.Dock = DockStyle.None;
         _listView.Dock = DockStyle.Fill;

         buttonShowFlatView.Checked = true;
         buttonShowTreeView.Checked = false;
      }

      /// <summary>
      /// Pushes one state to the whole subtree. Leaves also copy it onto their TwinItem, where only
      /// Checked gives true. Setting TwinItem.Checked raises ItemChecked, which is why both callers
      /// unhook _listView_ItemChecked first.
      /// </summary>
      void SetCheckBoxStateOfNodeRecursively (SSCMVSIPNode node, CheckState state) {
         if (node.Nodes.Count < 1) {
            node.CheckState = state;
            if (node.TwinItem != null) {
               node.TwinItem.Checked = node.CheckState == CheckState.Checked;
            }
         }
         else {
            node.CheckState = state;
            foreach (SSCMVSIPNode treeNode in node.Nodes) {
               SetCheckBoxStateOfNodeRecursively(treeNode, state);
            }
         }
         return;
      }

      /// <summary>
      /// Walks from the node's parent up to the top and recomputes each ancestor. A node with any
      /// unchecked descendant becomes Indeterminate if HasCheckedChildren is true, or Unchecked if
      /// not; otherwise it becomes Checked. Example: a folder with leaf A checked and leaf B
      /// unchecked becomes Indeterminate, assuming HasCheckedChildren reports A.
      /// </summary>
      void SetCheckBoxStateOfParentNodes (SSCMVSIPNode node, CheckState state) {
         SSCMVSIPNode parent = node.Parent as SSCMVSIPNode;
         while (parent != null) {
            if (DoesParentHaveUnCheckedChildren(parent)) {
               parent.CheckState = parent.HasCheckedChildren() ? CheckState.Indeterminate : CheckState.Unchecked;
            }
            else {
               parent.CheckState = CheckState.Checked;
            }

            parent = parent.Parent as SSCMVSIPNode;
         }
      }

      /// <summary>
      /// Depth-first search that stops at the first Unchecked node at any depth, descending only
      /// into Folder and Root children. An Indeterminate child does not count by itself, but its
      /// subtree is still searched. A node with no children returns false.
      /// </summary>
      bool DoesParentHaveUnCheckedChildren (SSCMVSIPNode parent) {
         bool result = false;

         if (parent.Nodes.Count < 1)
            return false;

         foreach (SSCMVSIPNode node in parent.Nodes) {
            if (node.CheckState == CheckState.Unchecked)
               return true;

            if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root) {
               result = DoesParentHaveUnCheckedChildren(node);
            }

            if (result)
               return result;
         }

         return result;
      }

      /// <summary>
      /// Collects only childless Leaf nodes in the Checked state. CheckedOut leaves go to
      /// listOfCheckins and all other leaves go to listOfAdds, each as Path + "\\" + Text. The
      /// caller must create both lists, because they are only appended to, and a null root adds
      /// nothing.
      /// </summary>
      public void GetListOfSelectedFiles (SSCMVSIPNode rootNode,
         ref List<string> listOfCheckins,
         ref List<string> listOfAdds) {

         if (rootNode == null)
            return;

         if (rootNode.Nodes.Count < 1) {
            if (rootNode.Type == SSCMVSIPNode.NodeType.Leaf) {
               if (rootNode.CheckState == CheckState.Checked) {
                  if (rootNode.Property == NodeProperty.CheckedOut) {
                     listOfCheckins.Add(rootNode.Path + "\\" + rootNode.Text);
                  }
                  else {
                     listOfAdds.Add(rootNode.Path + "\\" + rootNode.Text);
                  }
               }
            }
         }
         else {
            foreach (SSCMVSIPNode node in rootNode.Nodes) {
               GetListOfSelectedFiles(node, ref listOfCheckins, ref listOfAdds);
            }
         }

         return;
      }
      #endregion

      #region Event handlers
      /// <summary>
      /// The flag is raised only for the length of the switch.
      /// </summary>
      private void buttonShowTreeView_Click (object sender, EventArgs e) {
         UpdatingTreeView = true;

         ShowTreeView();

         UpdatingTreeView = false;
      }

      /// <summary>
      /// While the flag is up, any ItemChecked raised during the switch does not touch the tree.
      /// </summary>
      private void buttonShowFlatView_Click (object sender, EventArgs e) {
         UpdatingListView = true;

         ShowFlatView();

         UpdatingListView = false;
      }

      /// <summary>
      /// Works from the list view's CheckedItems whatever view is showing, because tree checks
      /// reach the list through TwinItem. Paths are grouped by item.Project into two Hashtables
      /// that map a project to a list of paths. Example: a checked file dir\a.cs that is not new,
      /// with an uncontrolled child dir\a.designer.cs, gives checkins[P] = [dir\a.cs] and adds[P] =
      /// [dir\a.designer.cs].
      /// </summary>
      private void buttonCheckIn_Click (object sender, EventArgs e) {
         Hashtable projectCheckinItems = new Hashtable();
         Hashtable projectAddItems = new Hashtable();

         bool somethingMissing = false; // alert if true to let user know that some items will not be checked in/added because they don't exist on disk
         foreach (SSCMVSIPListViewItem item in _listView.CheckedItems) {
            SSCMVSIPNode node = item.TwinNode;
            string path = node.Path + "\\" + node.Text;

            // A file missing from disk is skipped together with all its children, and one message
            // after the loop reports that something was left out.
            if (!(new FileInfo(path)).Exists) {
               somethingMissing = true;
               continue;
            }

            // A new file and every child that exists on disk are all added.
            if (item.FileIsNew) {
               List<string> projectList = null;
               if (projectAddItems.Contains(item.Project)) {
                  projectList = projectAddItems[item.Project] as List<string>;
               }
               else {
                  projectList = new List<string>();
                  projectAddItems.Add(item.Project, projectList);
               }

               projectList.Add(path);

               // add children
               if (item.ChildFiles != null) {
                  foreach (string childPath in item.ChildFiles) {
                     if ((new FileInfo(childPath)).Exists) {
                        projectList.Add(childPath);
                     }
                  }
               }
            }
            else {
               // Item is not new, use the correct commit method
               List<string> projectList = null;
               if (projectCheckinItems.Contains(item.Project)) {
                  projectList = projectCheckinItems[item.Project] as List<string>;
               }
               else {
                  projectList = new List<string>();
                  projectCheckinItems.Add(item.Project, projectList);
               }

               // child items may be something to add or checkin, need to build a secondary list to store, and then checkin from that list
               List<string> projectAddList = null;
               // Even when the entry is not new, its project gets an add list here, because
               // children not under source control are added rather than checked in.
               if (projectAddItems.Contains(item.Project)) {
                  projectAddList = projectAddItems[item.Project] as List<string>;
               }
               else {
                  projectAddList = new List<string>();
                  projectAddItems.Add(item.Project, projectAddList);
               }

               projectList.Add(path);

               // add children 
               if (item.ChildFiles != null) {
                  foreach (string childPath in item.ChildFiles) {
                     if ((new FileInfo(childPath)).Exists) {
                        // Child items not under source control are added, the rest are checked in
                        if (_provider.ProviderService.SolutionCache.GetControlStatusForFile(childPath) == SSCMVSIPControlStatus.scsUncontrolled) {
                           projectAddList.Add(childPath);
                        }
                        else {
                           projectList.Add(childPath);
                        }
                     }
                  }
               }
            }
         }

         if (somethingMissing) {
            MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.",
               "Surround SCM", MessageBoxButtons.OK, MessageBoxIcon.Information);
         }

         // The provider is called only when at least one project list was created. The comment
         // text and the keep-checked-out flag go with it.
         if (projectAddItems.Count > 0 || projectCheckinItems.Count > 0) {
            _provider.ExecCommitChanges(
                                this.Handle,
                                projectCheckinItems,
                                projectAddItems,
                                KeepAllCheckedOut,
                                this.textBoxComments.Text, true);
         }

         // Always reset
         this.textBoxComments.Clear();
         projectAddItems.Clear();
         projectCheckinItems.Clear();

         // Re-applies the current view mode, which re-docks the visible control and resets the
         // view button checks.
         if (this.buttonShowTreeView.Checked) {
            ShowTreeView();
         }
         else {
            ShowFlatView();
         }
      }

      /// <summary>
      /// Tree mode takes the selected nodes whose TwinItem exists and is not new; flat mode takes
      /// the selected items that are not new. Child files are added without checking whether they
      /// exist on disk.
      /// </summary>
      private void buttonUndoCheckOut_Click (object sender, EventArgs e) {
         List<string> filesToUndoCheckOut = new List<string>();
         if (this.buttonShowTreeView.Checked) {
            for (int i = 0; i < _treeView.SelectedNodes.Count; i++) {
               SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[i])) as SSCMVSIPNode;
               if (node != null) {
                  SSCMVSIPListViewItem item = node.TwinItem;

                  if (item != null && !item.FileIsNew) {
                     filesToUndoCheckOut.Add(node.Path + "\\" + node.Text);
                     if (item.ChildFiles != null) {
                        foreach (string childPath in item.ChildFiles) {
                           filesToUndoCheckOut.Add(childPath);
                        }
                     }
                  }
               }
            }
         }
         else {
            foreach (SSCMVSIPListViewItem item in this._listView.SelectedItems) {
               if (!item.FileIsNew) {
                  SSCMVSIPNode node = item.TwinNode;
                  filesToUndoCheckOut.Add(node.Path + "\\" + node.Text);

                  if (item.ChildFiles != null) {
                     foreach (string childPath in item.ChildFiles) {
                        filesToUndoCheckOut.Add(childPath);
                     }
                  }
               }
            }
         }

         _provider.ExecUndoCheckOut(this.Handle, filesToUndoCheckOut);
         filesToUndoCheckOut.Clear();
      }

      /// <summary>
      /// Runs only for exactly one selected entry that is not a new file, which matches the rule
      /// DoUpdateButtonsEnabled uses to enable the button.
      /// </summary>
      private void buttonDifferences_Click (object sender, EventArgs e) { 
         if (this.buttonShowTreeView.Checked) {
            if (_treeView.SelectedNodes.Count == 1) {
               SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
               if (node != null) {
                  if (node.TwinItem != null && !node.TwinItem.FileIsNew) {
                     _provider.ExecDifferences(node.Path + "\\" + node.Text);
                  }
               }
            }
         }
         else {
            if (_listView.SelectedItems.Count == 1) {
               SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
               if (item != null) {
                  SSCMVSIPNode node = item.TwinNode;
                  if (node != null && !item.FileIsNew) {
                     _provider.ExecDifferences(node.Path + "\\" + node.Text);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Shared by double-click and the context menu Open item. The file opens through the project
      /// in the primary logical view, and a frame is shown only if one comes back. In tree mode
      /// only nodes with a TwinItem open. Any exception, including one from GetUIShellOpenDocument,
      /// ends in a generic line in the output window.
      /// </summary>
      private void buttonOpen_Click (object sender, EventArgs e) {
         try {
            IVsUIShellOpenDocument openDoc = _provider.GetUIShellOpenDocument();

            IVsWindowFrame frame;
            Guid rguidLogicalView = VSConstants.LOGVIEWID_Primary;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider;
            IVsUIHierarchy hierarchy;
            uint itemIdImageFile;

            if (this.buttonShowTreeView.Checked) {
               if (_treeView.SelectedNodes.Count == 1) {
                  SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
                  if (node != null) {
                     if (node.TwinItem != null) {
                        StringBuilder sb = new StringBuilder(node.Path);
                        sb.Append("\\");
                        sb.Append(node.Text);

                        openDoc.OpenDocumentViaProject(sb.ToString(), ref rguidLogicalView, out serviceProvider, out hierarchy, out itemIdImageFile, out frame);
                        if (frame != null) {
                           frame.Show();
                        }
                     }
                  }
               }
            }
            else {
               if (_listView.SelectedItems.Count == 1) {
                  SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
                  if (item != null) {
                     SSCMVSIPNode node = item.TwinNode;
                     if (node != null) {
                        StringBuilder sb = new StringBuilder(node.Path);
                        sb.Append("\\");
                        sb.Append(node.Text);

                        openDoc.OpenDocumentViaProject(sb.ToString(), ref rguidLogicalView, out serviceProvider, out hierarchy, out itemIdImageFile, out frame);
                        if (frame != null) {
                           frame.Show();
                        }
                     }
                  }
               }
            }
         }
         catch {
            SSCMVSIPOutputToolWindow output = _provider.OutputWindow;
            output.AppendMessage("Unable to open file in editor: unknown error");
            output.AppendNewLine();
         }
      }

      /// <summary>
      /// CheckOnClick has already flipped Checked before this runs, so the label and text box
      /// simply follow the new value.
      /// </summary>
      private void toolStripButtonComments_Click (object sender, EventArgs e) {
         if (this.toolStripButtonComments.Checked) {
            labelComments.Show();
            textBoxComments.Show();
         }
         else {
            labelComments.Hide();
            textBoxComments.Hide();
         }
      }

      /// <summary>
      /// The new state left by the check box is folded into two values: Indeterminate becomes
      /// Unchecked, Unchecked becomes Checked, and Checked stays Checked. That state is pushed down
      /// the subtree, and then the ancestors are recomputed from their children.
      /// </summary>
      private void _treeView_NodeChecked (object sender, TreePathEventArgs e) {
         SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(e.Path) as SSCMVSIPNode;
         if (node != null) {
            CheckState state = node.CheckState;
            if (state == CheckState.Indeterminate) {
               state = CheckState.Unchecked;
            }
            else if (state == CheckState.Unchecked) {
               state = CheckState.Checked;
            }

            _treeView.BeginUpdate();
            _listView.BeginUpdate();

            // Without unhooking, each TwinItem.Checked change would raise _listView_ItemChecked,
            // which would run the tree propagation again for every leaf.
            _listView.ItemChecked -= _listView_ItemChecked;

            SetCheckBoxStateOfNodeRecursively(node, state);
            SetCheckBoxStateOfParentNodes(node, state);

            _listView.ItemChecked += _listView_ItemChecked;

            _listView.EndUpdate();
            _treeView.EndUpdate();

         }
         DoUpdateButtonsEnabled();
      }

      /// <summary>
      /// Copies an item's new check onto its TwinNode subtree and ancestors, unhooking itself for
      /// the same reason as _treeView_NodeChecked. The buttons are recomputed even when the sync is
      /// skipped.
      /// </summary>
      private void _listView_ItemChecked (object sender, ItemCheckedEventArgs e) {
         if (!UpdatingListView) {
            SSCMVSIPListViewItem item = e.Item as SSCMVSIPListViewItem;
            if (item != null) {
               CheckState state = CheckState.Checked;
               if (!item.Checked)
                  state = CheckState.Unchecked;

               SSCMVSIPNode node = item.TwinNode;
               if (node != null) {
                  _treeView.BeginUpdate();
                  _listView.BeginUpdate();

                  _listView.ItemChecked -= _listView_ItemChecked;

                  SetCheckBoxStateOfNodeRecursively(node, state);
                  SetCheckBoxStateOfParentNodes(node, state);

                  _listView.ItemChecked += _listView_ItemChecked;

                  _listView.EndUpdate();
                  _treeView.EndUpdate();
               }
            }
         }
         DoUpdateButtonsEnabled();
      }

      private void keepAllCheckedOutToolStripMenuItem_Click (object sender, EventArgs e) {
         this.KeepAllCheckedOut = !this.KeepAllCheckedOut;
      }

      private void _listView_ItemSelectionChanged (object sender, ListViewItemSelectionChangedEventArgs e) {
         DoUpdateButtonsEnabled();
      }

      private void _treeView_SelectionChanged (object sender, EventArgs e) {
         DoUpdateButtonsEnabled();
      }

      private void advancedToolStripMenuItem_Click (object sender, EventArgs e) {
         if (_provider != null) {
            _provider.ExecDisplayAdvancedDialog(this.Handle, SSCMVSIPCommandType.cmdCheckIn);
         }
      }

      /// <summary>
      /// Clicking a column header toggles its order: Ascending becomes Descending, and None or
      /// Descending becomes Ascending. A new SSCMVSIPTreeViewColumnSorter is built from the header
      /// text and that order and set as the model's Comparer.
      /// </summary>
      protected void _treeViewColumn_Click (object sender, TreeColumnEventArgs e) {
         TreeColumn column = e.Column;

         if (column.SortOrder == SortOrder.Ascending) {
            column.SortOrder = SortOrder.Descending;
         }
         else {
            column.SortOrder = SortOrder.Ascending;
         }

         (_treeView.Model as SortedTreeModel).Comparer = new SSCMVSIPTreeViewColumnSorter(column.Header, column.SortOrder);
      }

      /// <summary>
      /// Clicking the sorted column again reverses its order; clicking another column sorts it
      /// Ascending. Only the sorted column shows an arrow, and ImageIndex -1 clears it on the
      /// others. Example: two clicks on Folder (index 2) give Ascending with the up arrow, then
      /// Descending with the down arrow.
      /// </summary>
      protected void _listViewColumn_Click (object sender, ColumnClickEventArgs e) {
         if (e.Column == _columnSorter.SortColumn) {
            // Reverse the current sort direction for this column.
            if (_columnSorter.Order == SortOrder.Ascending) {
               _columnSorter.Order = SortOrder.Descending;
            }
            else {
               _columnSorter.Order = SortOrder.Ascending;
            }
         }
         else {
            // Set the column number that is to be sorted; default to ascending.
            _columnSorter.SortColumn = e.Column;
            _columnSorter.Order = SortOrder.Ascending;
         }

         if (_columnSorter.Order == SortOrder.Ascending) {
            foreach (ColumnHeader column in _listView.Columns) {
               if (column.Index == _columnSorter.SortColumn) {
                  column.ImageIndex = _upArrowImageIndex;
               }
               else {
                  column.ImageIndex = -1;
               }
            }
         }
         else if (_columnSorter.Order == SortOrder.Descending) {
            foreach (ColumnHeader column in _listView.Columns) {
               if (column.Index == _columnSorter.SortColumn) {
                  column.ImageIndex = _downArrowImageIndex;
               }
               else {
                  column.ImageIndex = -1;
               }
            }
         }

         _listView.Sort();
      }

      /// <summary>
      /// Double-click in either view runs the same open logic as the Open button.
      /// </summary>
      private void DoubleClickedItem (object sender, EventArgs e) {
         this.buttonOpen_Click(sender, e);
      }

      private void toolStripMenuItemDifferences_Click (object sender, EventArgs e) {
         this.buttonDifferences_Click(sender, e);
      }

      private void toolStripMenuItemUndoCheckOut_Click (object sender, EventArgs e) {
         this.buttonUndoCheckOut_Click(sender, e);
      }

      private void toolStripMenuItemOpen_Click (object sender, EventArgs e) {
         this.buttonOpen_Click(sender, e);
      }

      /// <summary>
      /// Refreshing on open keeps the context menu items in step with the selection at the moment
      /// the menu appears.
      /// </summary>
      private void _contextMenu_Opened (object sender, EventArgs e) {
         DoUpdateButtonsEnabled();
      }
      #endregion

      /// <summary>
      /// Searches only the direct children of the root for Root-type nodes whose Path and Text both
      /// match. If several match, the last one wins. It returns null for an empty model or no
      /// match, and needs Init.
      /// </summary>
      public SSCMVSIPNode FindNodeForProject (IVsHierarchy project, string projectText, string projectRoot) {
         SSCMVSIPNode projectNode = null;
         if ((_model.InnerModel as TreeModel).Nodes != null) {
            if ((_model.InnerModel as TreeModel).Nodes.Count > 0) {
               SSCMVSIPNode root = (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
               if (root != null) {
                  foreach (SSCMVSIPNode node in root.Nodes) {
                     if (node.Type == SSCMVSIPNode.NodeType.Root && node.Path.Equals(projectRoot) && node.Text.Equals(projectText)) {
                        projectNode = node;
                     }
                  }
               }
            }
         }
         return projectNode;
      }

      /// <summary>
      /// Returns the first top-level node, which DoBuildTreeView makes the single root. It returns
      /// null when the model is empty and needs Init.
      /// </summary>
      public SSCMVSIPNode GetRootNode () {
         SSCMVSIPNode node = null;
         if ((_model.InnerModel as TreeModel).Nodes != null) {
            if ((_model.InnerModel as TreeModel).Nodes.Count > 0) {
               node = (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
            }
         }
         return node;
      }

      /// <summary>
      /// Removes from the list the TwinItem of every childless node in the subtree, including the
      /// given node if it has no children. The tree nodes themselves are left in place.
      /// </summary>
      void RemoveListViewItemsForNodeRecursively (SSCMVSIPNode node) {
         if (node == null)
            return;

         if (node.Nodes == null)
            return;

         if (node.Nodes.Count < 1) {
            SSCMVSIPListViewItem item = node.TwinItem;
            _listView.Items.Remove(item);
         }
         else {
            foreach (SSCMVSIPNode subNode in node.Nodes) {
               RemoveListViewItemsForNodeRecursively(subNode);
            }
         }
      }

      internal delegate void RemoveListViewItemsForNode (SSCMVSIPNode rootNode);

      internal void DoRemoveListViewItemsForNode (SSCMVSIPNode rootNode) {
         if (this.InvokeRequired) {
            Invoke(new RemoveListViewItemsForNode(DoRemoveListViewItemsForNode), new object[] { rootNode });
         }
         else {
            RemoveListViewItemsForNodeRecursively(rootNode);
         }
      }

      internal delegate void AppendItemsToListView (List<SSCMVSIPListViewItem> list, ImageList imageList);

      /// <summary>
      /// Unlike DoAddItemsToListView it keeps the existing items, and it finishes with the list
      /// visible.
      /// </summary>
      internal void DoAppendItemsToListView (List<SSCMVSIPListViewItem> list, ImageList imageList) {
         if (this.InvokeRequired) {
            Invoke(new AppendItemsToListView(DoAppendItemsToListView), new object[] { list, imageList });
         }
         else {
            _listView.BeginUpdate();
            _listView.CheckBoxes = true;
            _listView.SuspendLayout();
            _listView.Visible = false;
            foreach (SSCMVSIPListViewItem item in list) {
               _listView.Items.Add(item);
            }

            _listView.ResumeLayout();
            _listView.EndUpdate();
            _listView.Visible = true;
         }
      }

      internal delegate void MarkAsUpdating (bool updating);

      /// <summary>
      /// Calls must pair true then false. true saves which of the tree, list and comments were
      /// visible, hides them and the toolbar, and shows the read-only status box. false restores
      /// them. A second true before false would save the already-hidden state.
      /// </summary>
      internal void DoMarkAsUpdating (bool updating) {
         if (this.InvokeRequired) {
            Invoke(new MarkAsUpdating(DoMarkAsUpdating), new object[] { updating });
         }
         else {
            if (updating) {
               _treeViewShowing = _treeView.Visible;
               _listViewShowing = _listView.Visible;
               _commentShowing = textBoxComments.Visible;

               _listView.Visible = false;
               _treeView.Visible = false;
               textBoxComments.Visible = false;
               toolStripCommands.Visible = false;
               textBoxUpdate.Text = "Updating...";
               textBoxUpdate.Visible = true;
             }
            else {
               _listView.Visible = _listViewShowing;
               _treeView.Visible = _treeViewShowing;
               textBoxComments.Visible = _commentShowing;
               toolStripCommands.Visible = true;
               textBoxUpdate.Text = "";
               textBoxUpdate.Visible = false;
            }
         }
      }

      internal delegate void SetUpdateText (string text);

      /// <summary>
      /// Changes the status box text while the control is marked as updating;
      /// DoMarkAsUpdating(false) clears it again.
      /// </summary>
      internal void DoSetUpdateText (string text) {
         if (this.InvokeRequired) {
            Invoke(new SetUpdateText(DoSetUpdateText), new object[] { text });
         }
         else {
            textBoxUpdate.Text = text;
         }
      }

      internal delegate void ExpandTreeView ();

      internal void DoExpandTreeView () {
         if (this.InvokeRequired) {
            Invoke(new ExpandTreeView(DoExpandTreeView), new object[] { });
         }
         else {
            _treeView.BeginUpdate();
            _treeView.ExpandAll();
            _treeView.EndUpdate();
         }
      }

      /// <summary>
      /// Returns the list's current SmallImageList, which is null until one is assigned.
      /// </summary>
      public ImageList GetImageListForListView () {
         return _listView.SmallImageList;
      }
   }
}

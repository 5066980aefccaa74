/*
 * Builds the pending-changes tool window's list rows and tree nodes on a background worker.
 * QueuePendingChangesUpdate wraps a solution, its project table and a cache into a job and puts it
 * on a static queue, and it starts the worker only when the provider is active and connected.
 * OnDoWork takes jobs one at a time, sets the shared _solutionCache, and then runs either
 * PerformFullRefresh, which builds the views from an empty root, or PerformPartialRefresh, which
 * edits the tree the window already shows, one project at a time. Both paths filter each item's
 * files by cache status, uncheck uncontrolled files that match the ignore rules, and link each row
 * to its tree node. SetCheckBoxStateOfParentNodes then recomputes the tri-state check boxes of
 * those nodes' ancestors. Calls that mark the window as updating are marshalled onto the window's
 * UI thread.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Aga.Controls;
    using Aga.Controls.Tree;


    /// <summary>
    /// Summary description for SSCMVSIPUpdatePendingChangesThread.
    /// </summary>
    public class SSCMVSIPUpdatePendingChangesThread : SSCMVSIPQueuedBackgroundThread
    {
        /// <summary>
        /// Static, so every instance shares one queue. QueuePendingChangesUpdate adds jobs to it,
        /// and OnDoWork takes them in order until Dequeue returns null. A job queued while no
        /// worker is started stays here until some loop drains the queue.
        /// </summary>
        private static readonly SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob> _queue =
            new SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob>();

        // This class used to have member variables for the allowLazyCheckout and allowLazyCheckin.
        // These were removed because it is better to read the current settings from
        // _provider because we might have changed our lazy locking settings, while the provider doesn't
        // reset its lazy locking settings vars like it would do on an IDE close event.
        private SSCMVSIPProvider _provider;
        /// <summary>
        /// Cache of the job being processed. OnDoWork replaces it at the start of every job. Both
        /// refresh methods read control status, file status, lazy-locking and ignore rules through
        /// it, so its value only matches the current job while that job runs.
        /// </summary>
        private SSCMVSIPCache _solutionCache;

        private SSCMVSIPCache SolutionCache
        {
            get { return _solutionCache; }
        }
        /// <summary>
        /// Small shell icon of the solution file, loaded by the first QueuePendingChangesUpdate
        /// call. Both refresh methods add it to an image list and call ToBitmap on it, so they rely
        /// on it being set first. That holds because jobs only enter the queue through that method.
        /// </summary>
        private Icon _solutionIcon;
        /// <summary>
        /// Window whose list and tree views are filled. It is also the control used for the
        /// InvokeRequired checks and Invoke calls, so marshalled calls run on its UI thread.
        /// </summary>
        private SSCMVSIPPendingCheckinsAddsToolWindowControl _pendingWindow;
        /// <summary>
        /// Set by OnDoWork when its loop starts. QueuePendingChangesUpdate starts a worker only
        /// while this is false, so once a loop has begun, later jobs are just enqueued for it.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Only stores the provider and the window. No work starts until QueuePendingChangesUpdate
        /// queues a job.
        /// </summary>
        public SSCMVSIPUpdatePendingChangesThread(SSCMVSIPProvider provider,
            SSCMVSIPPendingCheckinsAddsToolWindowControl pendingWindow)
            : base()
        {
            _provider = provider;
            _pendingWindow = pendingWindow;
        }

        /// <summary>
        /// Delegate type that lets DoMarkPendingChangesToolWindowAsUpdatingAsync be passed to
        /// Control.Invoke, which needs a concrete delegate instance.
        /// </summary>
        internal delegate void MarkPendingChangesToolWindowAsUpdatingAsync();

        /// <summary>
        /// Runs the provider's updating marker on the window's UI thread. When called from another
        /// thread, it re-enters itself through Invoke, which blocks until the UI thread has run it,
        /// and then returns. When InvokeRequired is false, it calls the provider directly.
        /// </summary>
        internal void DoMarkPendingChangesToolWindowAsUpdatingAsync()
        {
            if (_pendingWindow.InvokeRequired)
            {
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
                return;
            }
            _provider.MarkPendingChangesToolWindowAsUpdating();
        }

        internal delegate void MarkPendingChangesToolWindowDoneUpdatingAsync();

        /// <summary>
        /// Counterpart for the done marker. It uses the same re-entry through Invoke, so a call
        /// from the worker reaches the provider on the window's thread.
        /// </summary>
        internal void DoMarkPendingChangesToolWindowDoneUpdatingAsync()
        {
            if (_pendingWindow.InvokeRequired)
            {
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
                return;
            }
            _provider.MarkPendingChangesToolWindowDoneUpdating();
        }

        /// <summary>
        /// Worker loop that handles one job at a time from the shared queue. For each job it swaps
        /// in the job's cache, marks the window as updating, and runs a full or partial refresh. It
        /// then marks the window as done.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _running = true;
            SSCMVSIPUpdatePendingChangeJob job;
            // The loop ends only when Dequeue returns null. Each job is handled completely before
            // the next one is taken, so refreshes never overlap within this loop.
            while ((job = _queue.Dequeue()) != null)
            {
                // This must be assigned before either refresh method runs, because both read file
                // status through _solutionCache and SolutionCache.
                _solutionCache = job.Cache;
                // The markers are sent only when this code runs off the window's thread. If
                // InvokeRequired is false, both marker calls are skipped for the job.
                if (_pendingWindow.InvokeRequired)
                {
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
                }

                // FullRefresh chooses between rebuilding both views from an empty root and editing
                // the tree the window already holds.
                if (job.FullRefresh)
                {
                    PerformFullRefresh(job);
                }
                else
                {
                    PerformPartialRefresh(job);
                }

                if (_pendingWindow.InvokeRequired)
                {
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
                }
            }
        }

        /// <summary>
        /// Updates the views in place. It starts from the window's current image list and root
        /// node. With no root, it builds a new solution root (the unmanaged case) and hands it to
        /// DoBuildTreeView at the end; otherwise it edits the existing root's solution-file folder.
        /// Then, for each project in the job, it clears that project's node and rows, rebuilds them
        /// from the cache, and prunes empty project nodes. Finally it appends the new rows to the
        /// list.
        /// </summary>
        protected void PerformPartialRefresh(SSCMVSIPUpdatePendingChangeJob job)
        {
            IVsSolution solution = job.Solution;
            // The table's keys are the projects revisited in this pass. Its values hold fallback
            // name and directory data for projects the cache does not yet know.
            Hashtable projects = job.Projects;

            // get the pending changes window's image list
            ImageList imageList = _pendingWindow.GetImageListForListView();

            // Collects the rows created in this pass. They are appended to the window's list only
            // at the end, after the tree has been edited.
            List<SSCMVSIPListViewItem> listViewItems =
                new List<SSCMVSIPListViewItem>();
            // Handed to DoBuildTreeView. In this method it only ever holds one list, which
            // contains just the solution root.
            List<List<SSCMVSIPNode>> breadCrumbNodesForProjects =
                new List<List<SSCMVSIPNode>>();

            // Both flags stay true until the end of this method and are cleared again in
            // OnRunWorkerCompleted.
            _pendingWindow.UpdatingListView = true;
            _pendingWindow.UpdatingTreeView = true;

            // determine if the solution is currently unmanaged
            //set some vars
            bool unmanagedSolution = false;
            // Counts every project visited, including skipped ones, so the progress text shows the
            // position within the whole table.
            int count = 0;

            // A window with no image list yet gets a fresh one. Images added below go into this
            // list, which DoAppendItemsToListView receives at the end, so row image indices refer
            // to it.
            if (imageList == null)
            {
                imageList = new ImageList();
            }

            // if we found no root node for the tree view then the solution is not currently managed
            //get the root node of the pereceived tree view
            SSCMVSIPNode rootNodeForSolution = _pendingWindow.GetRootNode();
            // A null root means the window shows no tree yet. The whole solution subtree is then
            // created here, and unmanagedSolution is set, which later triggers DoBuildTreeView.
            if (rootNodeForSolution == null)
            {
                unmanagedSolution = true;
                // this is true if not rooted from a managed project

                //do some node initialization
                string solutionName = "";
                string solutionFile = "";
                string solutionUserFile = "";
                // The provider's solution name captions the new root. With ".sln" appended, it
                // also becomes the text of the solution file node.
                string solutionDirectoryName = _provider.GetSolutionName(false);
                rootNodeForSolution = new SSCMVSIPNode("Items below solution '" + solutionDirectoryName + "'");

                //more node stuff
                solution.GetSolutionInfo(
                    out solutionName,
                    out solutionFile,
                    out solutionUserFile);

                // The solution icon is appended as the newest image, so the row below can use
                // Images.Count - 1 as its index. The tree node instead takes image 0.
                imageList.Images.Add(_solutionIcon);
                rootNodeForSolution.Image = _solutionIcon.ToBitmap();
                rootNodeForSolution.IsChecked = true;

                // add the root node for the solution and project
                SSCMVSIPControlStatus currentFileStatus =
                    _solutionCache.GetControlStatusForFile(solutionFile);

                //main if
                if ((currentFileStatus == SSCMVSIPControlStatus.scsCheckedOut) ||
                    (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled))
                {
                    //if statement to get the directory and file
                    string solutionFileOnly = "";
                    // Only a checked-out or uncontrolled solution file gets a folder, a row and a
                    // tree node. For a controlled file, or any other status, the new root has no
                    // solution folder.
                    string solutionDirectoryOnly = "";
                    // Splits the .sln path into directory and file. Only the file part is used, as
                    // the row's text.
                    _provider.GetDirectoryAndFileFromFilePathString(
                        solutionFile,
                        out solutionDirectoryOnly,
                        out solutionFileOnly);

                    //get solution list view item
                    SSCMVSIPListViewItem newProjectItemSol = new SSCMVSIPListViewItem();
                    newProjectItemSol.Checked = true;
                    newProjectItemSol.Text = solutionFileOnly;
                    newProjectItemSol.ImageIndex =
                        imageList.Images.Count - 1;
                    newProjectItemSol.Project =
                        solution as IVsHierarchy;

                    //here
                    ListViewItem.ListViewSubItem statusField1Sol =
                       new ListViewItem.ListViewSubItem();

                    // An uncontrolled solution file is shown as newly added and flagged FileIsNew.
                    // Only that flag enables the missing-file check further down.
                    if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        statusField1Sol.Text = "Newly added file";
                        newProjectItemSol.FileIsNew = true;
                    }
                    else
                    {
                        statusField1Sol.Text = "Content"; // content
                    }

                    //projStatField
                    ListViewItem.ListViewSubItem projectDirectoryFieldSol =
                        new ListViewItem.ListViewSubItem();
                    // GetSolutionInfo's first output is the solution directory, so this column
                    // shows the folder that holds the .sln.
                    projectDirectoryFieldSol.Text = solutionName;

                    //solutionFileInfo
                    FileInfo fileInfoSol = new FileInfo(solutionFile);

                    //dateInfo
                    ListViewItem.ListViewSubItem lastChangeDateFieldSol =
                        new ListViewItem.ListViewSubItem();
                    // LastWriteTime is read from disk now. For a missing file, FileInfo reports a
                    // fixed default time rather than throwing, which is why the text is blanked
                    // below when a new file does not exist.
                    lastChangeDateFieldSol.Text =
                        fileInfoSol.LastWriteTime.ToString();

                    // add the sub items for the project item
                    newProjectItemSol.SubItems.Add(statusField1Sol);
                    newProjectItemSol.SubItems.Add(projectDirectoryFieldSol);
                    newProjectItemSol.SubItems.Add(lastChangeDateFieldSol);

                    // add the list view item
                    listViewItems.Add(newProjectItemSol);

                    // add the tree node
                    SSCMVSIPNode nodeOne = new SSCMVSIPNode("Solution File"); //node type = folder
                    // This caption matters: the existing-root branch of later partial refreshes
                    // recognises the solution folder by the exact text "Solution File" on the
                    // root's first child.
                    nodeOne.Image = VSPackage.Folder.ToBitmap();
                    nodeOne.IsChecked = true;

                    SSCMVSIPNode firstNode = new SSCMVSIPNode(solutionDirectoryName + ".sln");
                    firstNode.IsChecked = true;
                    firstNode.Image = imageList.Images[0];
                    // The node mirrors the row: NodeProperty.Add for an uncontrolled file and
                    // CheckedOut otherwise.
                    if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        firstNode.Text2 = "Newly added file";
                        firstNode.Property = NodeProperty.Add;
                    }
                    else
                    {
                        firstNode.Text2 = "Content";
                        firstNode.Property = NodeProperty.CheckedOut;
                    }

                    // does this file actually exist?
                    if (newProjectItemSol.FileIsNew && !fileInfoSol.Exists)
                    {
                        // Only a new file is tested for existence. A checked-out solution file
                        // keeps its status and date even when missing from disk.
                        statusField1Sol.Text = "File not available";
                        firstNode.Text2 = "File not available";
                        lastChangeDateFieldSol.Text = "";
                    }

                    //set the text of node 3 and 4
                    firstNode.Text3 = solutionName.TrimEnd("\\".ToCharArray());
                    // Trimming trailing backslashes lets a later partial refresh rebuild the full
                    // path as Path + "\\" + Text. For example, a directory "C:\work\App\" becomes
                    // Path "C:\work\App", and with Text "App.sln" that yields
                    // "C:\work\App\App.sln".
                    firstNode.Path = firstNode.Text3;
                    firstNode.Text4 = lastChangeDateFieldSol.Text;

                    //add the node
                    rootNodeForSolution.Nodes.Add(nodeOne);
                    nodeOne.Nodes.Add(firstNode);

                    // Row and tree node point at each other through TwinNode and TwinItem.
                    newProjectItemSol.TwinNode = firstNode;
                    firstNode.TwinItem = newProjectItemSol;

                }

            }
            else //current root not null
            {
                // An existing root is edited in place, and only its first child is examined. When
                // a solution folder exists, it sits first: full refresh adds it before any
                // project, and the branch below inserts it at index 0.
                if ((rootNodeForSolution.Nodes != null) &&
                    (rootNodeForSolution.Nodes.Count > 0) &&
                (rootNodeForSolution.Nodes[0] != null)) // we have at least one project
                {
                    SSCMVSIPNode nodeOne = rootNodeForSolution.Nodes[0] as SSCMVSIPNode;
                    if ((nodeOne.Nodes != null) &&
                    (nodeOne.Nodes.Count > 0) &&
                    (nodeOne.Nodes[0] != null))
                    {
                        if (nodeOne.Text.Equals("Solution File"))
                        {
                            //do some stuff
                            SSCMVSIPNode nodeWithSln = (nodeOne.Nodes[0] as SSCMVSIPNode);
                            // Rebuilds the .sln path from the stored node (Path is the trimmed
                            // directory and Text is the file name), so the cache can report the
                            // file's current status.
                            string slnFileAndLocation = nodeWithSln.Path + "\\" + nodeWithSln.Text;
                            SSCMVSIPControlStatus currentFileStatus =
                                _solutionCache.GetControlStatusForFile(slnFileAndLocation);

                            // Once the cache reports the solution file as controlled, its folder
                            // node and rows leave both views. If nothing remains under the root,
                            // both views are cleared entirely.
                            if (currentFileStatus == SSCMVSIPControlStatus.scsControlled)
                            {
                                //node has been checked in so lets remove the node(s) that point to the solution
                                _pendingWindow.DoRemoveListViewItemsForNode(nodeOne);
                                rootNodeForSolution.Nodes.Remove(nodeOne);

                                if (rootNodeForSolution.Nodes.Count == 0)
                                {
                                    _pendingWindow.DoClearListView();
                                    _pendingWindow.DoClearTreeView();
                                }

                            }

                        }

                        else //no sln file yet in list
                        {
                            // The first child is a project rather than the solution folder. If the
                            // solution file is now checked out or uncontrolled, a solution folder
                            // is built the same way as for a new root and inserted first.
                            string solutionName = "";
                            string solutionFile = "";
                            string solutionUserFile = "";
                            string solutionDirectoryName = _provider.GetSolutionName(false);
                            nodeOne = new SSCMVSIPNode("Items below solution '" + solutionDirectoryName + "'");

                            solution.GetSolutionInfo(
                                out solutionName,
                                out solutionFile,
                                out solutionUserFile);

                            // Appended so that the row's ImageIndex of Images.Count - 1, set
                            // below, points at this solution icon.
                            imageList.Images.Add(_solutionIcon);
                            nodeOne.Image = _solutionIcon.ToBitmap();
                            nodeOne.IsChecked = true;

                            SSCMVSIPControlStatus currentFileStatus =
                                _solutionCache.GetControlStatusForFile(solutionFile);

                            //main if
                            if ((currentFileStatus == SSCMVSIPControlStatus.scsCheckedOut) ||
                                (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled))
                            {
                                //if statement to get the directory and file
                                string solutionFileOnly = "";
                                string solutionDirectoryOnly = "";
                                _provider.GetDirectoryAndFileFromFilePathString(
                                    solutionFile,
                                    out solutionDirectoryOnly,
                                    out solutionFileOnly);

                                //get solution list view item
                                SSCMVSIPListViewItem newProjectItemSol = new SSCMVSIPListViewItem();
                                newProjectItemSol.Checked = true;
                                newProjectItemSol.Text = solutionFileOnly;

                                newProjectItemSol.ImageIndex = imageList.Images.Count - 1;

                                newProjectItemSol.Project = solution as IVsHierarchy;

                                //here
                                ListViewItem.ListViewSubItem statusField1Sol =
                                  new ListViewItem.ListViewSubItem();

                                if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    statusField1Sol.Text = "Newly added file";
                                    newProjectItemSol.FileIsNew = true;
                                }
                                else
                                {
                                    statusField1Sol.Text = "Content"; // content
                                }

                                //projStatField
                                ListViewItem.ListViewSubItem projectDirectoryFieldSol =
                                    new ListViewItem.ListViewSubItem();
                                projectDirectoryFieldSol.Text = solutionName;

                                //solutionFileInfo
                                FileInfo fileInfoSol = new FileInfo(solutionFile);

                                //dateInfo
                                ListViewItem.ListViewSubItem lastChangeDateFieldSol =
                                    new ListViewItem.ListViewSubItem();
                                lastChangeDateFieldSol.Text =
                                    fileInfoSol.LastWriteTime.ToString();

                                // add the sub items for the project item
                                newProjectItemSol.SubItems.Add(statusField1Sol);
                                newProjectItemSol.SubItems.Add(projectDirectoryFieldSol);
                                newProjectItemSol.SubItems.Add(lastChangeDateFieldSol);

                                // add the list view item
                                listViewItems.Add(newProjectItemSol);

                                // add the tree node
                                SSCMVSIPNode nodeOneSol = new SSCMVSIPNode("Solution File"); //node type = folder
                                nodeOneSol.Image = VSPackage.Folder.ToBitmap();
                                nodeOneSol.IsChecked = true;

                                SSCMVSIPNode firstNodeSol = new SSCMVSIPNode(solutionDirectoryName + ".sln");
                                firstNodeSol.IsChecked = true;
                                firstNodeSol.Image = imageList.Images[0];
                                if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    firstNodeSol.Text2 = "Newly added file";
                                    firstNodeSol.Property = NodeProperty.Add;
                                }
                                else
                                {
                                    firstNodeSol.Text2 = "Content";
                                    firstNodeSol.Property = NodeProperty.CheckedOut;
                                }

                                // does this file actually exist?
                                if (newProjectItemSol.FileIsNew && !fileInfoSol.Exists)
                                {
                                    statusField1Sol.Text = "File not available";
                                    firstNodeSol.Text2 = "File not available";
                                    lastChangeDateFieldSol.Text = "";
                                }

                                //set the text of node 3 and 4
                                firstNodeSol.Text3 = solutionName.TrimEnd("\\".ToCharArray());
                                firstNodeSol.Path = firstNodeSol.Text3;
                                firstNodeSol.Text4 = lastChangeDateFieldSol.Text;

                                //add the node
                                rootNodeForSolution.Nodes.Insert(0, nodeOneSol);
                                nodeOneSol.Nodes.Add(firstNodeSol);

                                newProjectItemSol.TwinNode = firstNodeSol;
                                firstNodeSol.TwinItem = newProjectItemSol;

                            }
                        }

                    }

                }
            }

            // breadcrumb to determine which nodes need update
            List<SSCMVSIPNode> uncheckedToBeDeletedNodes = new List<SSCMVSIPNode>();

            // create a list of what nodes we want to alter. At the minimum there will still be the solution node
            List<SSCMVSIPNode> projectNodes = new List<SSCMVSIPNode>();
            // Leaves unchecked by the ignore rules gather in uncheckedToBeDeletedNodes, so their
            // ancestors' check state can be recomputed. The breadcrumb list passed to
            // DoBuildTreeView holds only the solution root.
            projectNodes.Add(rootNodeForSolution);
            breadCrumbNodesForProjects.Add(projectNodes);

            // Each key is a project hierarchy. Its value is read only when the cache does not hold
            // the project.
            foreach (IVsHierarchy project in projects.Keys)
            {
                #region bleh
                // update our status label
                string statusFeedback = "Updating project " + (count + 1) +
                    "/" + projects.Count + " .";
                // Adds 0 to 6 dots after the base " ." so the text changes from project to
                // project. For the third of ten projects, count + 1 is 3, giving "Updating project
                // 3/10 ....", and the seventh gets no extra dot.
                for (int x = 0; x < ((count + 1) % 7); x++)
                {
                    statusFeedback += ".";
                }

                _pendingWindow.DoSetUpdateText(statusFeedback);
                count++;

                bool doFullRefresh = false;
                // A project missing from ProjectObjects takes the fallback path below. Its item
                // list then stays null, so none of its items are read in this pass.
                if (!_solutionCache.ProjectObjects.Contains(project))
                {
                    doFullRefresh = true;
                }

                #endregion

                #region declare vars

                // get the root item of the project
                IList<uint> projectItems = null;
                object projectIcon = null;
                object projectName = null;
                string projectDirectoryName = null;
                string projectTreeRootName = "";

                #endregion

                if (!doFullRefresh)
                {
                    // we can do optimized refresh for this project because everything we need should be cached
                    projectItems = _provider.GetProjectItems(project);
                    if (project.GetProperty(projectItems[0],
                        (int)__VSHPROPID.VSHPROPID_Name,
                        out projectName) == VSConstants.S_OK)
                    {
                        // NOTE: added name to project so we can differentiate between the two incase they are located in the same directory but have different names
                        projectTreeRootName = "Files below '" + (string)projectName + "'";
                    }

                    // The relative project root becomes the project node's Path and the base for
                    // the ignore-file session that the ignore checks below consult.
                    projectDirectoryName =
                        _provider.DetermineRelativeProjectRoot(project);

                    SolutionCache.SetupIgnoreFileSession(projectDirectoryName);
                }
                else
                {
                    // we have found a new project so lets do this the long way to update the pending changes window
                    // We should only have to do this once per solution (used to be once per project).
                    // This speeds up the pending changes tool window a lot.
                    List<string> projectData = projects[project] as List<string>;
                    // For an uncached project, the table value is either a list holding the name
                    // at index 0 and the directory at index 1, or the string "solution", which
                    // skips the entry. Any other value leaves all three names empty.
                    if (projectData != null)
                    {
                        projectName = projectData[0];
                        projectDirectoryName = projectData[1];
                        projectTreeRootName = "Files below '" + (string)projectName + "'";
                    }
                    else
                    {
                        string projectDataAsString = projects[project] as string;
                        if ((projectDataAsString != null) &&
                            (projectDataAsString.Equals("solution")))
                        {
                            // Skipped entries have already advanced count, so the progress numbers
                            // still match the table size.
                            continue;
                        }
                        else
                        {
                            // initialize the variables to avoid compile errors
                            projectName = "";
                            projectDirectoryName = "";
                            projectTreeRootName = "";
                        }
                    }

                    // Uncached projects get an ignore-file session rooted at the solution
                    // directory instead of a project directory.
                    SolutionCache.SetupIgnoreFileSession(_provider.DetermineSolutionRootDirectory());
                }

                // try to find the node by project
                SSCMVSIPNode nodeOnProject = _pendingWindow.FindNodeForProject(project,
                    projectTreeRootName, projectDirectoryName);
                // FindNodeForProject looks up the project's existing node by hierarchy, caption
                // and directory. When there is none, a detached Root node is made, and it is
                // attached to the solution root only when an item with remaining files is
                // processed below.
                if (nodeOnProject == null)
                {
                    // ok last try for the good case... huh?
                    nodeOnProject = new SSCMVSIPNode("");
                    nodeOnProject.Text = projectTreeRootName;
                    nodeOnProject.Type = SSCMVSIPNode.NodeType.Root;
                    nodeOnProject.IsChecked = true;
                    nodeOnProject.Path = projectDirectoryName;
                }

                if (nodeOnProject != null)
                {
                    // solutionFileUpdated is reset for every item. projectFileUpdated turns true
                    // once the root item has attached the project node; until then, each leaf that
                    // is added attaches it itself.
                    bool solutionFileUpdated = false;
                    bool projectFileUpdated = false;

                    // purge all references in the list view for this project first
                    _pendingWindow.DoRemoveListViewItemsForNode(nodeOnProject);

                    // remove all nodes for whatever project we have
                    nodeOnProject.Nodes.Clear();

                    object imgIndex = null;
                    // Images from this project's hierarchy are appended after the current count,
                    // so hierarchy icon indices are shifted by startImgIndex. With 5 images
                    // already present, hierarchy index 2 becomes 7.
                    int startImgIndex = imageList.Images.Count;

                    #region project file processing

                    // projectItems is null for an uncached project, so its node, cleared above,
                    // gets no children here. The cleanup below then drops it if it sits under the
                    // root.
                    for (int i = 0; (projectItems != null && i < projectItems.Count); i++)
                    {
                        solutionFileUpdated = false;

                        // Items without files are skipped, except the project root item, whose
                        // first file decides solutionFileUpdated below.
                        IList<string> nodeFiles = _provider.GetNodeFiles(project, projectItems[i]);
                        if ((nodeFiles.Count > 0) || (projectItems[i] == VSConstants.VSITEMID_ROOT))
                        {
                            // remove already checked in files because ccm - GetFileStatusForFile(nodeFiles[x]) will return a status of edited 
                            // while the file is still checked in if file time modified on server is different than the workspace file.  
                            // For example, lock a file in Surround using the web interface, then update pending changes.  
                            // ccm - GetFileStatusForFile(nodeFiles[x]) will return a status of edited while in reality the file is checked in.
                            SSCMVSIPControlStatus status = SSCMVSIPControlStatus.scsUncontrolled;
                            SSCMVSIPFileStatus csfstatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                            // Walks backwards, so RemoveAt does not shift files not yet visited. A
                            // file leaves the list when it is excluded, or, for a non-root item,
                            // when it is controlled and either lazy locking is off or its status
                            // lacks the modified bit. For example, with lazy locking on, a
                            // controlled file whose status has the modified bit stays listed.
                            for (int x = nodeFiles.Count - 1; x >= 0; x--)
                            {
                                status = _solutionCache.GetControlStatusForFile(nodeFiles[x]);
                                csfstatus = _solutionCache.GetFileStatusForFile(nodeFiles[x]);
                                if (status == SSCMVSIPControlStatus.scsControlled)
                                {
                                    if (!_solutionCache.AllowLazyLocking || // We don't allow for lazy locking set in the connection settings OR
                                        (csfstatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0) // we allow for lazy locking and the status of the file is not edited
                                    {
                                        // see if this is the solution
                                        if (projectItems[i] != VSConstants.VSITEMID_ROOT)
                                        {
                                            nodeFiles.RemoveAt(x);
                                            continue;
                                        }
                                        else
                                        {
                                            // For the root item, a controlled, unmodified first
                                            // file stays in the list but sets solutionFileUpdated.
                                            // That stops a row and leaf from being created for the
                                            // item, while the project node can still be attached.
                                            if (x == 0)
                                            {
                                                solutionFileUpdated = true;
                                            }
                                        }
                                    }
                                }

                                // An excluded file is dropped for any item, root included.
                                if (status == SSCMVSIPControlStatus.scsExcluded)
                                {
                                    nodeFiles.RemoveAt(x);
                                }
                            }

                            // If filtering left no files, the item adds nothing: no image, no row,
                            // and it does not attach the project node.
                            if (nodeFiles.Count > 0)
                            {
                                // try to get the list view badge
                                if ((projectItems[i] == VSConstants.VSITEMID_ROOT) &&
                                    (project.GetProperty(projectItems[i],
                                        (int)__VSHPROPID.VSHPROPID_IconImgList,
                                        out projectIcon) == VSConstants.S_OK))
                                {
                                    // The root item's image-list handle is handed to
                                    // GetImageListFromHandle together with imageList. Icon indices
                                    // read from the hierarchy are then shifted by startImgIndex.
                                    SSCMVSIPUtils.GetImageListFromHandle(projectIcon, imageList);
                                }

                                // When the hierarchy gives no icon index, the shell's small icon
                                // for the item's first file is appended, and its position becomes
                                // imgIndex. With 9 images present, it lands at index 9.
                                if ((nodeFiles != null) && (nodeFiles.Count > 0) &&
                                    (project.GetProperty(projectItems[i],
                                    (int)__VSHPROPID.VSHPROPID_IconIndex, out imgIndex) !=
                                        VSConstants.S_OK))
                                {
                                    Icon projectIconFromFile = SystemIconManager.GetFileIcon(
                                        nodeFiles[0], SystemIconManager.IconSize.Small, false);

                                    imageList.Images.Add(projectIconFromFile);
                                    imgIndex = imageList.Images.Count - 1;
                                }
                                else if (imgIndex != null)
                                {
                                    // A hierarchy index is moved past the images that were in the
                                    // list before this project began.
                                    imgIndex = (int)imgIndex + startImgIndex;
                                }

                                // do whole bunch of stuff with project if necessary
                                if (projectItems[i] == VSConstants.VSITEMID_ROOT)
                                {
                                    // setup project node name
                                    object nodeText = null;
                                    // The root item recaptions the project node from the
                                    // hierarchy's current name, in the same "Files below" form
                                    // used to look the node up.
                                    if (project.GetProperty(projectItems[i],
                                       (int)__VSHPROPID.VSHPROPID_Name, out nodeText) == VSConstants.S_OK)
                                    {
                                        nodeOnProject.Text =
                                            "Files below '" + (string)nodeText + "'";
                                    }

                                    nodeOnProject.Type = SSCMVSIPNode.NodeType.Root;
                                    nodeOnProject.IsChecked = true;
                                    nodeOnProject.Path = projectDirectoryName;

                                    // A null or out-of-range imgIndex throws here. The exception
                                    // is only traced, so the node keeps no image and processing
                                    // continues.
                                    try
                                    {
                                        nodeOnProject.Image = imageList.Images[(int)imgIndex];
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine(ex.ToString());
                                    }

                                    // add the node without a parent
                                    if ((nodeFiles.Count == 0) || (nodeFiles.Count > 0))
                                    {
                                        // Attaching here and setting projectFileUpdated stops
                                        // leaves of this item and later items of the same project
                                        // from attaching the project node.
                                        rootNodeForSolution.Nodes.Add(nodeOnProject);
                                        projectFileUpdated = true;
                                    }
                                }

                                // Rows and leaves are built unless the root item's first file
                                // turned out controlled and unmodified. Other items never set
                                // solutionFileUpdated.
                                if (!solutionFileUpdated)
                                {
                                    // create the list view data
                                    SSCMVSIPListViewItem item =
                                        new SSCMVSIPListViewItem();

                                    // create the tree node data
                                    SSCMVSIPNode node = new SSCMVSIPNode("");

                                    // One row and one leaf cover the whole item. The first file
                                    // supplies the text, columns and tree position, and later
                                    // files are attached to both as child files. For example,
                                    // files [Form1.cs, Form1.Designer.cs] give one row for
                                    // Form1.cs carrying Form1.Designer.cs as a child.
                                    for (int filesIndex = 0; filesIndex < nodeFiles.Count; filesIndex++)
                                    {
                                        string nodeFile = nodeFiles[filesIndex];
                                        // initialize vars for cache check
                                        status = _solutionCache.GetControlStatusForFile(nodeFile);
                                        csfstatus = _solutionCache.GetFileStatusForFile(nodeFile);

                                        if (!nodeFile.StartsWith("http://") &&
                                           !nodeFile.StartsWith("ftp://"))
                                        {
                                            // work around for web projects
                                            if (_provider.IsSolutionFolderProject(project))
                                            {
                                                // For a solution-folder project, a file equal to the
                                                // project file name of any project in the job is
                                                // skipped, so that file gets no entry under the
                                                // folder.
                                                bool solutionFolderSkip = false;
                                                // go through the project objects
                                                foreach (IVsHierarchy ivshierarchy in projects.Keys)
                                                {
                                                    if (_provider.GetProjectFileName((IVsSccProject2)ivshierarchy, false).Equals(nodeFile))
                                                    {
                                                        solutionFolderSkip = true;
                                                        break;
                                                    }
                                                }

                                                if (solutionFolderSkip)
                                                {
                                                    continue;
                                                }
                                            }

                                            // Index 0 builds the row and the leaf; higher indices
                                            // only become child files.
                                            if (filesIndex > 0)
                                            {
                                                item.AddChildFile(nodeFile);
                                                node.AddChildFile(nodeFile);
                                            }
                                            else
                                            {
                                                // project and projectRoot are two different things.. lets call this directory
                                                // because that is what it actually is.. projectDirectory might be a more
                                                // apporpriate name
                                                string directory = "";
                                                string file = "";
                                                // The directory part becomes the list column, the
                                                // leaf's Path and the basis for its tree position.
                                                // The file part becomes the text of both.
                                                _provider.GetDirectoryAndFileFromFilePathString(nodeFile,
                                                        out directory, out file);

                                                bool ignoreItems = false;

                                                item.Checked = true;
                                                item.Text = file;

                                                item.ImageIndex =
                                                    (int)imgIndex;

                                                ListViewItem.ListViewSubItem statusField1 =
                                                    new ListViewItem.ListViewSubItem();

                                                // An uncontrolled file is shown as newly added. If
                                                // its name or directory matches the ignore manager,
                                                // or the cache says to ignore the file or its
                                                // directory, it stays listed but unchecked, and
                                                // ignoreItems carries that to its leaf.
                                                if (status == SSCMVSIPControlStatus.scsUncontrolled)
                                                {
                                                    statusField1.Text = "Newly added file";
                                                    item.FileIsNew = true;
                                                    if (SolutionCache != null &&
                                                        (SolutionCache.IgnoredFileManager.IsIgnoredName(file) ||
                                                        SolutionCache.IgnoredFileManager.IsIgnoredPath(directory, projectDirectoryName) ||
                                                        SolutionCache.ShouldIgnorePath(nodeFile) ||
                                                        SolutionCache.ShouldIgnorePath(directory)))
                                                    {
                                                        item.Checked = false;
                                                        ignoreItems = true;
                                                    }
                                                }
                                                else
                                                {
                                                    statusField1.Text = "Content"; // content
                                                }

                                                ListViewItem.ListViewSubItem projectDirectoryField =
                                                    new ListViewItem.ListViewSubItem();
                                                projectDirectoryField.Text = directory;

                                                // Its LastWriteTime fills the date column, and
                                                // Exists decides the "File not available" case
                                                // below.
                                                FileInfo fileInfo = new FileInfo(nodeFile);
                                                ListViewItem.ListViewSubItem lastChangeDateField =
                                                    new ListViewItem.ListViewSubItem();
                                                lastChangeDateField.Text = fileInfo.LastWriteTime.ToString();

                                                item.SubItems.Add(statusField1);
                                                item.SubItems.Add(projectDirectoryField);
                                                item.SubItems.Add(lastChangeDateField);
                                                item.Project = project;

                                                // CheckIfEqual keeps duplicate rows out. When an
                                                // equal row is already collected, neither this row
                                                // nor its leaf is added, and the tree is not touched
                                                // for this file.
                                                if (!listViewItems.Exists(item.CheckIfEqual))
                                                {
                                                    listViewItems.Add(item);

                                                    // create the leaf node
                                                    node.CheckState = CheckState.Checked;
                                                    node.Text = file;
                                                    node.Path = directory;
                                                    node.Type = SSCMVSIPNode.NodeType.Leaf; // file
                                                    // The leaf's status text and NodeProperty follow the
                                                    // row: Add for uncontrolled, CheckedOut for anything
                                                    // else that survived filtering.
                                                    if (status == SSCMVSIPControlStatus.scsUncontrolled)
                                                    {
                                                        node.Text2 = "Newly added file";
                                                        node.Property = NodeProperty.Add;
                                                        // An ignored leaf is unchecked and remembered, so
                                                        // its ancestors can be recomputed once this
                                                        // project's items are done.
                                                        if (ignoreItems)
                                                        {
                                                            node.CheckState = CheckState.Unchecked; // set the checkbox accordingly
                                                            uncheckedToBeDeletedNodes.Add(node);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        node.Text2 = "Content"; // content
                                                        node.Property = NodeProperty.CheckedOut;
                                                    }

                                                    node.Text3 = directory;
                                                    node.Text4 = fileInfo.LastWriteTime.ToString();

                                                    // does this file actually exist?
                                                    // if file exist in Raven fileinfo.Exists is false when it shouldn't be
                                                    if (node.Type == SSCMVSIPNode.NodeType.Leaf && !fileInfo.Exists)
                                                    {
                                                        // Unlike the solution entry, this check applies
                                                        // whatever the file's status. A missing file keeps
                                                        // its row, but both views show "File not available"
                                                        // with blank dates.
                                                        node.Text2 = "File not available";
                                                        statusField1.Text = "File not available";
                                                        node.Text4 = "";
                                                        lastChangeDateField.Text = "";
                                                    }
                                                    try
                                                    {
                                                        node.Image = imageList.Images[(int)imgIndex];
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Trace.WriteLine(ex.ToString());
                                                    }

                                                    // Links the row and the leaf to each other.
                                                    item.TwinNode = node;
                                                    node.TwinItem = item;

                                                    // Until the root item has attached the project node,
                                                    // each leaf added here attaches it. A project whose
                                                    // root item produced nothing therefore still appears
                                                    // when other items have pending files.
                                                    if (!projectFileUpdated)
                                                    {
                                                        // we assume that the root node has been already added.
                                                        // we do this inside the loop so we don't add blank project nodes
                                                        rootNodeForSolution.Nodes.Add(nodeOnProject);
                                                    }

                                                    // try to add it if the parent already exists
                                                    if (!nodeOnProject.AddNodeIfParentExists(ref node))
                                                    {
                                                        string[] directories = projectDirectoryName.Split('\\');
                                                        string[] childDirectories = node.Path.Split('\\');
                                                        int loopIndex = directories.Length;
                                                        int loopMax = childDirectories.Length;

                                                        string folderPath = projectDirectoryName;

                                                        // The start index reduces to loopIndex, the number
                                                        // of parts in the project directory, so creation
                                                        // begins one level below it. A leaf sitting directly
                                                        // in the project directory makes the loop run zero
                                                        // times.
                                                        for (int folderIndex = (loopMax - (loopMax - loopIndex));
                                                                 folderIndex < loopMax; folderIndex++)
                                                        {
                                                            SSCMVSIPNode folderNode =
                                                                new SSCMVSIPNode(childDirectories[folderIndex]);
                                                            folderNode.Path = folderPath;
                                                            // folderPath moves down one level per folder, so
                                                            // each folder's Path is the full path of its parent.
                                                            folderPath = folderPath + "\\" + folderNode.Text;
                                                            folderNode.Type = SSCMVSIPNode.NodeType.Folder; // type folder
                                                            folderNode.Image = VSPackage.Folder.ToBitmap();
                                                            folderNode.IsChecked = true;
                                                            nodeOnProject.AddNodeIfParentExists(ref folderNode);
                                                        }

                                                        // A second failure is only traced. The row stays in
                                                        // the list, but the tree has no leaf for it.
                                                        if (!nodeOnProject.AddNodeIfParentExists(ref node))
                                                        {
                                                            Trace.WriteLine("Unable to find parent for " + node.Path +
                                                                "\\" + node.Text);
                                                        }
                                                    }

                                                    // The project node is removed from the root if it
                                                    // still has no children; otherwise the window's tree
                                                    // is expanded.
                                                    if (nodeOnProject.Nodes == null || nodeOnProject.Nodes.Count < 1)
                                                    {
                                                        rootNodeForSolution.Nodes.Remove(nodeOnProject);
                                                    }
                                                    else
                                                    {
                                                        // expand the tree view
                                                        _pendingWindow.DoExpandTreeView();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    // Recomputes the ancestors of every ignored leaf collected so far. A folder
                    // holding both an ignored file and a normal file ends up Indeterminate.
                    foreach (SSCMVSIPNode node in uncheckedToBeDeletedNodes)
                    {
                        SetCheckBoxStateOfParentNodes(node,
                            node.CheckState);
                    }

                    // do some cleanup on the tree nodes
                    if (rootNodeForSolution.Nodes != null)
                    {
                        // Walks the root's children backwards, so removals do not skip entries.
                        // Any project node left without children is removed along with its rows,
                        // and an emptied root resets the whole control.
                        for (int projectNodeIndex = rootNodeForSolution.Nodes.Count - 1;
                            projectNodeIndex >= 0; projectNodeIndex--)
                        {
                            SSCMVSIPNode projectNode =
                                rootNodeForSolution.Nodes[projectNodeIndex] as SSCMVSIPNode;
                            if ((projectNode.Nodes == null) ||
                               (projectNode.Nodes.Count == 0))
                            {
                                // remove this one
                                rootNodeForSolution.Nodes.Remove(projectNode);

                                // remove this from the list view as well
                                _pendingWindow.DoRemoveListViewItemsForNode(projectNode);
                            }
                        }

                        if (rootNodeForSolution.Nodes.Count < 1)
                        {
                            _pendingWindow.ResetControl();
                        }
                    }
                }
            }

            // do some processing on the root node
            if ((unmanagedSolution) && (rootNodeForSolution != null) && 
                (rootNodeForSolution.Nodes != null) && 
                (rootNodeForSolution.Nodes.Count > 0))
            {
                // Only a root created in this pass goes to DoBuildTreeView. A root obtained from
                // the window was edited in place.
                _pendingWindow.DoBuildTreeView(breadCrumbNodesForProjects);
            }

            // update the UI
            if (listViewItems.Count > 0)
            {
                // Rows are appended to what the window already lists, together with the image list
                // their ImageIndex values refer to.
                _pendingWindow.DoAppendItemsToListView(listViewItems, imageList);
            }

            // Cleared here for the normal path, and again in OnRunWorkerCompleted.
            _pendingWindow.UpdatingListView = false;
            _pendingWindow.UpdatingTreeView = false;
        }

        /// <summary>
        /// Builds both views starting from an empty image list and a new root. It adds the solution
        /// folder when the .sln is checked out or uncontrolled, then a project node for each cached
        /// project. At the end it assigns the image list and adds the rows to the window, then
        /// shows the current view mode. It never reads the window's existing tree, and projects
        /// absent from the cache are skipped.
        /// </summary>
        protected void PerformFullRefresh(SSCMVSIPUpdatePendingChangeJob job)
        {
            IVsSolution solution = job.Solution;
            Hashtable projects = job.Projects;

            _pendingWindow.UpdatingListView = true;
            _pendingWindow.UpdatingTreeView = true;

            // new code
            Trace.WriteLine("start: " + DateTime.Now.ToLongTimeString());
            List<SSCMVSIPListViewItem> listViewItems =
                new List<SSCMVSIPListViewItem>();
            List<List<SSCMVSIPNode>> breadCrumbNodesForProjects =
                new List<List<SSCMVSIPNode>>();
            // Starts empty, so the solution icon added next is image 0, which both the solution
            // row and the solution leaf use.
            ImageList imageList = new ImageList();
            
            #region SolutionNode

            string solutionName = "";
            string solutionFile = "";
            string solutionUserFile = "";
            // The result captions the root and, with ".sln" appended, the solution file node.
            string solutionDirectoryName = _provider.GetSolutionName(true);
            solution.GetSolutionInfo(out solutionName, out solutionFile, out solutionUserFile);

            imageList.Images.Add(_solutionIcon);
            SSCMVSIPNode rootNodeForSolution =
                (new SSCMVSIPNode("Items below solution '" + solutionDirectoryName + "'"));
            rootNodeForSolution.Image = _solutionIcon.ToBitmap();
            rootNodeForSolution.IsChecked = true;

            SSCMVSIPControlStatus currentFileStatus =
                _solutionCache.GetControlStatusForFile(solutionFile);
            // The solution file gets a folder, a row and a leaf only when it is checked out or
            // uncontrolled. Any other status leaves the root with project nodes only.
            if ((currentFileStatus == SSCMVSIPControlStatus.scsCheckedOut) ||
                (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled))
            {
                // fixed bug where solution file wouldn't show if checked out and solution was in the 
                // "undecided" state
                string solutionFileOnly = "";
                string solutionDirectoryOnly = "";
                _provider.GetDirectoryAndFileFromFilePathString(solutionFile, out solutionDirectoryOnly, out solutionFileOnly);

                SSCMVSIPListViewItem newProjectItem = new SSCMVSIPListViewItem();
                newProjectItem.Checked = true;
                newProjectItem.Text = solutionFileOnly;

                newProjectItem.ImageIndex = imageList.Images.Count - 1;

                newProjectItem.Project = solution as IVsHierarchy;

                ListViewItem.ListViewSubItem statusField1 = new ListViewItem.ListViewSubItem();
                // Uncontrolled marks the row as new. Only that flag enables the missing-file check
                // further down.
                if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    statusField1.Text = "Newly added file";
                    newProjectItem.FileIsNew = true;

                }
                else
                {
                    statusField1.Text = "Content"; // content
                }

                ListViewItem.ListViewSubItem projectDirectoryField = new ListViewItem.ListViewSubItem();
                projectDirectoryField.Text = solutionName;

                FileInfo fileInfo = new FileInfo(solutionFile);
                ListViewItem.ListViewSubItem lastChangeDateField = new ListViewItem.ListViewSubItem();
                lastChangeDateField.Text = fileInfo.LastWriteTime.ToString();

                newProjectItem.SubItems.Add(statusField1);
                newProjectItem.SubItems.Add(projectDirectoryField);
                newProjectItem.SubItems.Add(lastChangeDateField);

                listViewItems.Add(newProjectItem);

                SSCMVSIPNode nodeOne = new SSCMVSIPNode("Solution File"); //node type = folder
                nodeOne.Image = VSPackage.Folder.ToBitmap();
                nodeOne.IsChecked = true;

                SSCMVSIPNode firstNode = new SSCMVSIPNode(solutionDirectoryName + ".sln");
                firstNode.IsChecked = true;
                firstNode.Image = imageList.Images[0];
                if (currentFileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    firstNode.Text2 = "Newly added file";
                    firstNode.Property = NodeProperty.Add;
                }
                else
                {
                    firstNode.Text2 = "Content"; // content
                    firstNode.Property = NodeProperty.CheckedOut;
                }
                // does this file actually exist?
                if (newProjectItem.FileIsNew && !fileInfo.Exists)
                {
                    // Only a new solution file can show "File not available"; a checked-out one is
                    // never tested for existence.
                    statusField1.Text = "File not available";
                    firstNode.Text2 = "File not available";
                    lastChangeDateField.Text = "";
                }

                // Text3 and Path hold the solution directory without a trailing backslash, which
                // matches how a partial refresh rebuilds the .sln location from Path and Text.
                firstNode.Text3 = solutionName.TrimEnd("\\".ToCharArray());
                firstNode.Path = firstNode.Text3;
                firstNode.Text4 = lastChangeDateField.Text;

                // The solution folder is added before any project, so it is the root's first
                // child, which the partial path checks for.
                rootNodeForSolution.Nodes.Add(nodeOne);

                nodeOne.Nodes.Add(firstNode);

                newProjectItem.TwinNode = firstNode;
                firstNode.TwinItem = newProjectItem;
            }

            #endregion

            // breadcrumb to determine which nodes need update
            List<SSCMVSIPNode> projectNodes = new List<SSCMVSIPNode>();
            // The breadcrumb holds only the root, and DoBuildTreeView receives it at the end when
            // the root has children.
            projectNodes.Add(rootNodeForSolution);
            breadCrumbNodesForProjects.Add(projectNodes);
            int count = 0;

            // breadcrumb to determine which nodes need update
            bool projectFileUpdated = false;
            // Both flags are declared outside the project loop. projectFileUpdated stays true for
            // the rest of the pass once any project's root item has attached its node.
            bool solutionFileUpdated = false;
            List<SSCMVSIPNode> uncheckedToBeDeletedNodes = new List<SSCMVSIPNode>();

            foreach (IVsHierarchy project in projects.Keys)
            {
                #region msgupdating
                // update our status label
                string msg = "Updating project " + (count + 1) +
                    "/" + projects.Count + " .";
                for (int x = 0; x < ((count + 1) % 7); x++)
                {
                    msg += ".";
                }

                _pendingWindow.DoSetUpdateText(msg);
                count++;

                // Only projects the cache already holds are shown. Others are skipped after the
                // progress text moves on, whereas the partial path falls back to the table's data.
                if (!_solutionCache.ProjectObjects.Contains(project))
                {
                    continue;
                }

                #endregion

                #region ProjectNodeDefn

                // Each cached project gets a new detached node and its own ignore-file session
                // rooted at its relative directory.
                string projectDirectoryName = _provider.DetermineRelativeProjectRoot(project);

                SSCMVSIPNode nodeOnProject = new SSCMVSIPNode("");

                SolutionCache.SetupIgnoreFileSession(projectDirectoryName);

                #endregion

                #region declareVars

                object projectIcon = null;

                IList<uint> projectItems = _provider.GetProjectItems(project);

                // Records how many images precede this project's hierarchy images; its icon
                // indices are shifted by this value.
                int startImgIndex = imageList.Images.Count;

                #endregion


                #region ProjectItemsForEach

                // Same per-item steps as the partial path: filter files by cache status, resolve
                // an icon, attach the project node for the root item, then build one row and one
                // leaf per item.
                for (int i = 0; i < projectItems.Count; i++)
                {
                    solutionFileUpdated = false;

                    IList<string> nodeFiles = _provider.GetNodeFiles(project, projectItems[i]);
                    if ((nodeFiles.Count > 0) || (projectItems[i] == VSConstants.VSITEMID_ROOT))
                    {
                        SSCMVSIPControlStatus status = SSCMVSIPControlStatus.scsUncontrolled;
                        SSCMVSIPFileStatus csfstatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                        // Walks backwards, so RemoveAt keeps unvisited indices stable. For
                        // example, with files [a, b, c] in a non-root item where b is controlled
                        // and unmodified, b is removed and a is examined next at index 0.
                        for (int x = nodeFiles.Count - 1; x >= 0; x--)
                        {
                            status = _solutionCache.GetControlStatusForFile(nodeFiles[x]);
                            csfstatus = _solutionCache.GetFileStatusForFile(nodeFiles[x]);
                            if (status == SSCMVSIPControlStatus.scsControlled)
                            {
                                if (!_solutionCache.AllowLazyLocking || // We don't allow for lazy locking set in the connection settings OR
                                     (csfstatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0) // we allow for lazy locking and the status of the file is not edited
                                {
                                    // see if this is the solution
                                    if (projectItems[i] != VSConstants.VSITEMID_ROOT)
                                    {
                                        nodeFiles.RemoveAt(x);
                                        continue;
                                    }
                                    else
                                    {
                                        if (x == 0)
                                        {
                                            solutionFileUpdated = true;
                                        }
                                    }
                                }
                            }

                            if (status == SSCMVSIPControlStatus.scsExcluded)
                            {
                                nodeFiles.RemoveAt(x);
                            }
                        }

                        if (nodeFiles.Count > 0)
                        {
                            // try to get the list view badge
                            if ((projectItems[i] == VSConstants.VSITEMID_ROOT) &&
                                (project.GetProperty(projectItems[i],
                                    (int)__VSHPROPID.VSHPROPID_IconImgList,
                                    out projectIcon) == VSConstants.S_OK))
                            {
                                SSCMVSIPUtils.GetImageListFromHandle(projectIcon, imageList);
                            }

                            // we have a project node
                            object imgIndex;
                            // Without a hierarchy icon index, the first file's small shell icon is
                            // appended and used. Otherwise the index is shifted by startImgIndex.
                            if (project.GetProperty(projectItems[i],
                                (int)__VSHPROPID.VSHPROPID_IconIndex, out imgIndex) != VSConstants.S_OK)
                            {
                                // should not be null. Let's default to the file icon
                                Icon projectIconFromFile = null;
                                if ((nodeFiles == null) || (nodeFiles.Count < 1))
                                {
                                    projectIconFromFile = new Icon(
                                        SystemIcons.Information, 16, 16);
                                }
                                else
                                {
                                    projectIconFromFile = SystemIconManager.GetFileIcon(
                                        nodeFiles[0], SystemIconManager.IconSize.Small, false);
                                }

                                imageList.Images.Add(projectIconFromFile);
                                imgIndex = imageList.Images.Count - 1;
                            }
                            else
                            {
                                imgIndex = (int)imgIndex + startImgIndex;
                            }

                            // The root item captions the project node from the hierarchy name,
                            // sets its Path and image, and attaches it to the root.
                            if (projectItems[i] == VSConstants.VSITEMID_ROOT)
                            {
                                // setup project node name
                                object nodeText = null;
                                if (project.GetProperty(projectItems[i],
                                   (int)__VSHPROPID.VSHPROPID_Name, out nodeText) == VSConstants.S_OK)
                                {
                                    nodeOnProject.Text = "Files below '" + (string)nodeText + "'";
                                }

                                nodeOnProject.Type = SSCMVSIPNode.NodeType.Root;
                                nodeOnProject.IsChecked = true;
                                nodeOnProject.Path = projectDirectoryName;

                                try
                                {
                                    nodeOnProject.Image = imageList.Images[(int)imgIndex];
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.ToString());
                                }

                                // add the node without a parent
                                if ((nodeFiles.Count == 0) || (nodeFiles.Count > 0))
                                {
                                    rootNodeForSolution.Nodes.Add(nodeOnProject);
                                    projectFileUpdated = true;
                                }
                            }

                            if (!solutionFileUpdated)
                            {
                                // create the list view data
                                SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();

                                // create the tree node data
                                SSCMVSIPNode node = new SSCMVSIPNode("");
                                // File 0 supplies the row and the leaf; later files become child
                                // files of both.
                                for (int j = 0; j < nodeFiles.Count; j++)
                                {
                                    string nodeFile = nodeFiles[j];
                                    status = _solutionCache.GetControlStatusForFile(nodeFile);
                                    csfstatus = _solutionCache.GetFileStatusForFile(nodeFile);
                                    if (!nodeFile.StartsWith("http://") && !nodeFile.StartsWith("ftp://"))
                                    {
                                        // work around for web projects
                                        if (_provider.IsSolutionFolderProject(project))
                                        {
                                            // A solution-folder project skips any file that
                                            // matches the project file name of a project in the
                                            // job.
                                            bool solutionFolderSkip = false;
                                            // go through the project objects
                                            foreach (IVsHierarchy ivshierarchy in projects.Keys)
                                            {
                                                if (_provider.GetProjectFileName((IVsSccProject2)ivshierarchy, true).Equals(nodeFile))
                                                {
                                                    solutionFolderSkip = true;
                                                    break;
                                                }
                                            }

                                            if (solutionFolderSkip)
                                            {
                                                continue;
                                            }
                                        }

                                        if (j > 0)
                                        {
                                            item.AddChildFile(nodeFile);
                                            node.AddChildFile(nodeFile);
                                        }
                                        else
                                        {
                                            // project and projectRoot are two different things.. lets call this directory
                                            // because that is what it actually is.. projectDirectory might be a more
                                            // apporpriate name
                                            string directory = "";
                                            string file = "";
                                            _provider.GetDirectoryAndFileFromFilePathString(nodeFile,
                                                    out directory, out file);

                                            bool ignoreItems = false;

                                            item.Checked = true;
                                            item.Text = file;

                                            item.ImageIndex = (int)imgIndex;

                                            ListViewItem.ListViewSubItem statusField1 =
                                                new ListViewItem.ListViewSubItem();

                                            if (status == SSCMVSIPControlStatus.scsUncontrolled)
                                            {
                                                statusField1.Text = "Newly added file";
                                                item.FileIsNew = true;
                                                // An uncontrolled file that matches the ignore
                                                // manager, or a path the cache says to ignore, stays
                                                // listed but unchecked, and ignoreItems carries that
                                                // to its leaf.
                                                if (SolutionCache != null &&
                                                    (SolutionCache.IgnoredFileManager.IsIgnoredName(file) ||
                                                    SolutionCache.IgnoredFileManager.IsIgnoredPath(directory, projectDirectoryName) ||
                                                    SolutionCache.ShouldIgnorePath(nodeFile) ||
                                                    SolutionCache.ShouldIgnorePath(directory)))
                                                {
                                                    item.Checked = false;
                                                    ignoreItems = true;
                                                }
                                            }
                                            else
                                            {
                                                statusField1.Text = "Content"; // content
                                            }

                                            ListViewItem.ListViewSubItem projectDirectoryField =
                                                new ListViewItem.ListViewSubItem();
                                            projectDirectoryField.Text = directory;

                                            FileInfo fileInfo = new FileInfo(nodeFile);
                                            ListViewItem.ListViewSubItem lastChangeDateField =
                                                new ListViewItem.ListViewSubItem();
                                            lastChangeDateField.Text = fileInfo.LastWriteTime.ToString();

                                            item.SubItems.Add(statusField1);
                                            item.SubItems.Add(projectDirectoryField);
                                            item.SubItems.Add(lastChangeDateField);
                                            item.Project = project;

                                            // Rows equal to one already collected are dropped
                                            // together with their leaf.
                                            if (!listViewItems.Exists(item.CheckIfEqual))
                                            {
                                                listViewItems.Add(item);

                                                // create the leaf node
                                                node.CheckState = CheckState.Checked;
                                                node.Text = file;
                                                node.Path = directory;
                                                node.Type = SSCMVSIPNode.NodeType.Leaf; // file
                                                if (status == SSCMVSIPControlStatus.scsUncontrolled)
                                                {
                                                    node.Text2 = "Newly added file";
                                                    node.Property = NodeProperty.Add;
                                                    if (ignoreItems)
                                                    {
                                                        node.CheckState = CheckState.Unchecked; // set check box accordingly
                                                        uncheckedToBeDeletedNodes.Add(node);
                                                    }
                                                }
                                                else
                                                {
                                                    node.Text2 = "Content"; // content
                                                    node.Property = NodeProperty.CheckedOut;
                                                }
                                                node.Text3 = directory;
                                                node.Text4 = fileInfo.LastWriteTime.ToString();

                                                // does this file actually exist?
                                                // if file exist in Raven fileinfo.Exists is false when it shouldn't be
                                                if (node.Type == SSCMVSIPNode.NodeType.Leaf && !fileInfo.Exists)
                                                {
                                                    // A file missing from disk keeps its row but shows
                                                    // "File not available" with blank dates, whatever
                                                    // its status.
                                                    node.Text2 = "File not available";
                                                    statusField1.Text = "File not available";
                                                    node.Text4 = "";
                                                    lastChangeDateField.Text = "";
                                                }

                                                try
                                                {
                                                    node.Image = imageList.Images[(int)imgIndex];
                                                }
                                                catch (Exception ex)
                                                {
                                                    Trace.WriteLine(ex.ToString());
                                                }

                                                item.TwinNode = node;
                                                node.TwinItem = item;

                                                // Attaches the project node from a leaf only while
                                                // no root item has done so in this pass.
                                                if (!projectFileUpdated)
                                                {
                                                    // we assume that the root node has been already added.
                                                    // we do this inside the loop so we don't add blank project nodes
                                                    rootNodeForSolution.Nodes.Add(nodeOnProject);
                                                }

                                                // try to add it if the parent already exists
                                                if (!nodeOnProject.AddNodeIfParentExists(ref node))
                                                {
                                                    // Creates folder nodes for each directory level
                                                    // between the project directory and the leaf's
                                                    // directory, then places the leaf again. With
                                                    // project directory "D:\p" (2 parts) and leaf Path
                                                    // "D:\p\a" (3 parts), a single folder "a" with Path
                                                    // "D:\p" is created.
                                                    string[] directories = projectDirectoryName.Split('\\');
                                                    string[] childDirectories = node.Path.Split('\\');
                                                    int loopIndex = directories.Length;
                                                    int loopMax = childDirectories.Length;

                                                    string folderPath = projectDirectoryName;

                                                    // The start index equals loopIndex, so the loop
                                                    // covers only the levels below the project
                                                    // directory.
                                                    for (int folderIndex = (loopMax - (loopMax - loopIndex));
                                                        folderIndex < loopMax; folderIndex++)
                                                    {
                                                        SSCMVSIPNode folderNode = new SSCMVSIPNode(childDirectories[folderIndex]);
                                                        folderNode.Path = folderPath;
                                                        folderPath = folderPath + "\\" + folderNode.Text;
                                                        folderNode.Type = SSCMVSIPNode.NodeType.Folder; // type folder
                                                        folderNode.Image = VSPackage.Folder.ToBitmap();
                                                        folderNode.IsChecked = true;
                                                        nodeOnProject.AddNodeIfParentExists(ref folderNode);
                                                    }

                                                    if (!nodeOnProject.AddNodeIfParentExists(ref node))
                                                    {
                                                        Trace.WriteLine("Unable to find parent for " + node.Path +
                                                            "\\" + node.Text);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                #endregion
            }

            // Recomputed once after all projects, since unchecked leaves are collected across the
            // whole pass.
            foreach (SSCMVSIPNode node in uncheckedToBeDeletedNodes)
            {
                SetCheckBoxStateOfParentNodes(node,
                    node.CheckState);
            }

            if ((rootNodeForSolution != null) && (rootNodeForSolution.Nodes != null) && (rootNodeForSolution.Nodes.Count > 0))
            {
                // Walks backwards, so RemoveAt does not skip children. Project nodes with no
                // children are removed from the root, and no rows are removed here.
                for (int loopIndex = rootNodeForSolution.Nodes.Count - 1;
                    loopIndex >= 0; loopIndex--)
                {
                    SSCMVSIPNode node = rootNodeForSolution.Nodes[loopIndex] as SSCMVSIPNode;
                    if ((node != null) && (node.Nodes != null) && (node.Nodes.Count <= 0))
                    {
                        // remove it
                        rootNodeForSolution.Nodes.RemoveAt(loopIndex);
                    }
                }
            }

            // update the UI
            if (listViewItems.Count > 0)
            {
                // set some image list data for the views .. arrow and arrow down signs
                imageList.Images.Add(VSPackage.sortascend);
                imageList.Images.Add(VSPackage.sortdescend);
                // The sort arrows are the last two images. With 12 images before them, the
                // ascending arrow sits at 12 and the descending one at 13, which Count - 2 and
                // Count - 1 yield.
                _pendingWindow.UpArrowImageIndex = imageList.Images.Count - 2;
                _pendingWindow.DownArrowImageIndex = (imageList.Images.Count - 1);

                // The tree is built only when the root has children, but the list is filled
                // whenever there are rows.
                if (rootNodeForSolution.Nodes.Count > 0)
                {
                    _pendingWindow.DoBuildTreeView(breadCrumbNodesForProjects);
                }
                Trace.WriteLine("stop: " + DateTime.Now.ToLongTimeString());
                // TimeCounter brackets assigning the image list and adding the rows, and its
                // Finish result is traced.
                TimeCounter.Start();
                _pendingWindow.DoAssignImageListToListView(imageList);
                _pendingWindow.DoAddItemsToListView(listViewItems);
                Trace.WriteLine("stop list view: " + TimeCounter.Finish());
                // The window's current mode decides whether the tree or the flat list is shown
                // after the reload.
                if (_pendingWindow.IsShowingTreeView())
                {
                    _pendingWindow.DoShowTreeView();
                }
                else
                {
                    _pendingWindow.DoShowFlatView();
                }
            }

            // at the end of a full refresh let's enable/disable our buttons
            _pendingWindow.DoUpdateButtonsEnabled();
            // Buttons are re-evaluated and the progress text cleared even when no rows were found;
            // the partial path does neither.
            _pendingWindow.DoSetUpdateText(""); // removed status label text
        }

        /// <summary>
        /// Runs when the worker finishes. It clears both updating flags and calls the provider's
        /// done marker directly, without the Invoke used during jobs, before the base handler runs.
        /// </summary>
        protected override void OnRunWorkerCompleted(
            RunWorkerCompletedEventArgs e)
        {
            _pendingWindow.UpdatingListView = false;
            _pendingWindow.UpdatingTreeView = false;
            _provider.MarkPendingChangesToolWindowDoneUpdating();

            base.OnRunWorkerCompleted(e);
        }

        /// <summary>
        /// Entry point for callers. It loads the solution icon on first use, wraps the arguments
        /// into a job, and enqueues it unconditionally. A worker is started only when the provider
        /// service is active, the cache reports a valid connection, and no loop has started;
        /// otherwise the job waits in the static queue.
        /// </summary>
        public void QueuePendingChangesUpdate(IVsSolution solution,
            Hashtable projects, SSCMVSIPCache cache, bool fullRefresh)
        {
            // The icon comes from the .sln path given by GetSolutionInfo's second output. It is
            // loaded only while the field is still null.
            if (_solutionIcon == null)
            {
                string name = "";
                string file = "";
                string userFile = "";
                solution.GetSolutionInfo(out name, out file, out userFile);
                _solutionIcon = SystemIconManager.GetFileIcon(file, SystemIconManager.IconSize.Small, false);
            }

            SSCMVSIPUpdatePendingChangeJob job =
                new SSCMVSIPUpdatePendingChangeJob(solution, projects, cache, fullRefresh);

            // Enqueued before the start check, so a job queued while disconnected stays in the
            // queue for a later loop.
            _queue.Enqueue(job);

            // For bug #677480 : SSCMVSIPUpdatePendingChangesThread will not be instantiated for disconnected
            //                   workspaces
            if ((_provider.ProviderService.Active) &&
                (cache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection) &&
                (!_running))
            {
                // Starts the background worker, whose OnDoWork drains the queue.
                QueueRunWorkerAsync(solution, projects);
            }
        }

        /// <summary>
        /// Walks from the node's parent up to the top and sets each ancestor by scanning its
        /// descendants. Checked and unchecked below gives Indeterminate, only unchecked gives
        /// Unchecked, only checked gives Checked, and neither leaves it unchanged. For a folder
        /// holding one ignored leaf and one checked leaf, the folder becomes Indeterminate, and so
        /// do ancestors whose scans reach both leaves through Folder and Root nodes.
        /// </summary>
        protected void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node,
            CheckState state)
        {

            for (SSCMVSIPNode parent = node.Parent as SSCMVSIPNode; (parent != null);
                parent = parent.Parent as SSCMVSIPNode)

            {

                // Each level rescans its whole subtree, so the work grows with the tree depth
                // times the size of the subtrees scanned.
                bool parentHasUnCheckedChildren = DoesParentHaveUnCheckedChildren(parent);
                bool parentHasCheckedChildren = DoesParentHaveCheckedChildren(parent);

                if (parentHasUnCheckedChildren && parentHasCheckedChildren)
                {
                    parent.CheckState = CheckState.Indeterminate;
                }

                else if (parentHasUnCheckedChildren && !parentHasCheckedChildren)
                {
                    parent.CheckState = CheckState.Unchecked;
                }
                else if (!parentHasUnCheckedChildren && parentHasCheckedChildren)
                {
                    parent.CheckState = CheckState.Checked;
                }

            }
        }

        /// <summary>
        /// Depth-first search for a Checked descendant. A Checked child returns true at once,
        /// Folder and Root children are searched recursively, and other children of other states
        /// are passed over.
        /// </summary>
        protected bool DoesParentHaveCheckedChildren(SSCMVSIPNode parent)
        {
            bool hasCheckedChild = false;
            // A node without children answers false.
            if (parent.Nodes.Count < 1) return false;

            foreach (SSCMVSIPNode node in parent.Nodes) //go through the list of child nodes and see if any are checked
            {
                if (node.CheckState == CheckState.Checked)
                {
                    return true;
                }
                // Only Folder and Root children are descended into; other child types are judged
                // by their own CheckState alone.
                if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                {
                    hasCheckedChild = DoesParentHaveCheckedChildren(node);
                }
                if (hasCheckedChild)
                {
                    return hasCheckedChild;
                }
            }

            return hasCheckedChild;
        }

        /// <summary>
        /// Mirror of the checked search. It looks for an Unchecked descendant with the same
        /// recursion through Folder and Root nodes and the same false result for a childless node.
        /// </summary>
        protected bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
        {
            bool hasUnCheckedChild = false;
            if (parent.Nodes.Count < 1) return false;

            foreach (SSCMVSIPNode node in parent.Nodes) //go through the list of child nodes and see if any are unchecked
            {
                if (node.CheckState == CheckState.Unchecked)
                {
                    return true;
                }
                if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                {
                    hasUnCheckedChild = DoesParentHaveUnCheckedChildren(node);
                }
                if (hasUnCheckedChild)
                {
                    return hasUnCheckedChild;
                }
            }

            return hasUnCheckedChild;
        }
    }
}

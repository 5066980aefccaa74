using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPProviderService : IVsSccProvider, IVsSccManager2, IVsSccManagerTooltip,
                                        IVsSolutionEvents, IVsSolutionEvents2, IVsSolutionEvents3, IVsSolutionEvents4,
                                        IVsQueryEditQuerySave2, IVsTrackProjectDocumentsEvents2, IVsTrackProjectDocumentsEvents3,
                                        IVsSccAddWebProjectFromSourceControl, IVsSccControlNewSolution, IVsSccEnlistmentPathTranslation,
                                        IVsSccGlyphs, IVsSccOpenFromSourceControl, IVsSccProjectEnlistmentChoice,
                                        IVsSccProjectEnlistmentFactory, IVsSccProjectProviderBinding, IVsSccToolsOptions, IVsToolWindowFactory, IVsSccVirtualFolders

    {
        #region Private Members
        /// <summary>
        /// Set only by SetActive and SetInactive. While false, AnyItemsUnderSourceControl always
        /// answers 0.
        /// </summary>
        bool _active = false;
        SSCMVSIPProvider _provider;

        uint _vsSolutionEventsCookie = 0;
        uint _tpdTrackProjectDocumentsCookie = 0;

        SSCMVSIPCache _solutionCache;
        /// <summary>
        /// True from OnBeforeCloseSolution until OnAfterCloseSolution. While set, per-project close
        /// handling and the window updates on unregistration are skipped.
        /// </summary>
        bool _solutionIsClosing;
        /// <summary>
        /// True while OnAfterOpenSolution runs. A re-entrant call finds it set and treats itself as
        /// nested.
        /// </summary>
        bool _solutionIsOpening;

        /// <summary>
        /// Repository location of the solution being loaded; an empty string means the solution
        /// opens as uncontrolled. It is cleared after each open, each merge and each close.
        /// </summary>
        string _loadingControlledSolutionLocation = "";
        /// <summary>
        /// The three loading lists are filled through the public accessors and must stay aligned by
        /// index: entry i of each list describes the same project.
        /// </summary>
        List<string> _loadingControlledProjectNames = new List<string>();
        List<string> _loadingControlledProjectUniqueNames = new List<string>();
        List<string> _loadingControlledProjectPaths = new List<string>();
        /// <summary>
        /// Keys are lowercased file paths approved for in-memory editing, and every value is true.
        /// The table is cleared when the solution closes.
        /// </summary>
        Hashtable _approvedForInMemoryEdit = new Hashtable();

        // properties for files being removed from the project / solution
        private bool _bulkOperation_IsAllowed = false;
        /// <summary>
        /// Holds the last answer from the removal warning as an SSCMMessageBoxResult value, with -1
        /// meaning no answer yet. Inside a HandsOffFiles/HandsOnFiles bracket a Yes to All, No or
        /// Cancel carries over to every later query of the same bulk operation.
        /// </summary>
        private int _bulkOperation_PromptResult = -1;
        /// <summary>
        /// Removals approved by OnQueryRemoveFiles, keyed by project hierarchy, each value a
        /// List&lt;string&gt; of paths. The actual repository removal runs in OnAfterRemoveFiles
        /// for a single operation, or in HandsOnFiles for a bulk one, and the table is emptied
        /// afterwards.
        /// </summary>
        private Hashtable _bulkOperation_RemoveFiles = new Hashtable();

        SSCMVSIPSolutionCloseManager _solutionManager;

        /// <summary>
        /// Looked up on the first use of Logger.
        /// </summary>
        IVsActivityLog _log;
        #endregion

        // constructor
        public SSCMVSIPProviderService(SSCMVSIPProvider provider)
        {
            _provider = provider;
            // The cache and the close manager are created before the event subscriptions below,
            // because solution and document events may start arriving as soon as they are advised.
            _solutionCache = new SSCMVSIPCache(this);

            _solutionManager = new SSCMVSIPSolutionCloseManager(this);

            // register for project events
            _provider.GetSolution().AdviseSolutionEvents(this as IVsSolutionEvents, out _vsSolutionEventsCookie);
            // Both cookies must be handed back in Dispose. A cookie of zero means there is no
            // subscription.
            _provider.GetTrackProjectDocuments().AdviseTrackProjectDocumentsEvents(this as IVsTrackProjectDocumentsEvents2, out _tpdTrackProjectDocumentsCookie);
        }

        #region Interface
        /************************************************** Cache Accessors *************************************************/
        public SSCMVSIPCache GetSolutionCache()
        {
            // Returns the same object as SolutionCache and Cache.
            return SolutionCache;
        }

        public SSCMVSIPCache SolutionCache
        {
            get
            {
                return _solutionCache;
            }
        }
        /********************************************************************************************************************/
        
        #region IDisposable Members

        public void Dispose()
        {
            // Each cookie is zeroed after unadvising, so calling Dispose a second time does
            // nothing.
            if (_vsSolutionEventsCookie != 0)
            {
                _provider.GetSolution().UnadviseSolutionEvents(_vsSolutionEventsCookie);
                _vsSolutionEventsCookie = 0;
            }

            if (_tpdTrackProjectDocumentsCookie != 0)
            {
                _provider.GetTrackProjectDocuments().UnadviseTrackProjectDocumentsEvents(_tpdTrackProjectDocumentsCookie);
                _tpdTrackProjectDocumentsCookie = 0;
            }
        }

        #endregion

        #region IVsSccProvider Members

        /// <summary>
        /// Called to determine if there are items under controlled status
        /// </summary>
        /// <param name="pfResult">flag to determine if items are under source control</param>
        /// <returns>0 if success</returns>
        public int AnyItemsUnderSourceControl(out int pfResult)
        {
            // An inactive provider reports nothing under source control, whatever the cache holds.
            if (_active)
            {
                if (_solutionCache.AnyItemsUnderSourceControl())
                    pfResult = 1;
                else
                    pfResult = 0;
            }
            else
                pfResult = 0;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when the provider is made active by the user.
        /// </summary>
        /// <returns>0 if success</returns>
        public int SetActive()
        {
            // _active is set before the cache is rebuilt and command enabling is updated, so both
            // already see the provider as active.
            _active = true;
            
            IVsHierarchy solutionHierarchy = _provider.GetSolutionHierarchy();
            // if no solution hierarchy, no solution is open
            if (solutionHierarchy != null)
            {
                // The hierarchy is stored only when a solution is open; otherwise the cached one
                // is kept.
                _solutionCache.SolutionObject.SolutionHierarchy = solutionHierarchy;
            }

            AddProjectsToCache();

            Provider.UpdateCommandEnabling();

            LoadPendingChangesWindowSettings();

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when the provider is made inactive (i.e., a different provider is selected).
        /// </summary>
        /// <returns>0 if success</returns>
        public int SetInactive()
        {
            _active = false;
            
            Provider.UpdateCommandEnabling();

            HidePendingChangesToolWindow();

            return VSConstants.S_OK;
        }

        #endregion

        #region IVsSccManager2 Members

        /// <summary>
        /// Called if the source control need to browse project.
        /// </summary>
        /// <param name="pbstrDirectory">current directory</param>
        /// <param name="pfOK">flag if user dismissed the dialog box</param>
        /// <returns>0 if success</returns>
        public int BrowseForProject(out string pbstrDirectory, out int pfOK)
        {
            pbstrDirectory = null;
            pfOK = 0;

            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called to cancel the browse for project
        /// </summary>
        /// <returns>0 if success</returns>
        public int CancelAfterBrowseForProject()
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called to determine if the source control plugin looks installed.
        /// </summary>
        /// <param name="pbInstalled">returns 1 if installed</param>
        /// <returns>0 if success</returns>
        public int IsInstalled(out int pbInstalled)
        {
            pbInstalled = 1;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to get the source control status glyphs for the files in the Solution Explorer.
        /// </summary>
        /// <param name="cFiles">number of files</param>
        /// <param name="rgpszFullPaths">file names</param>
        /// <param name="rgsiGlyphs">out variable for status icons</param>
        /// <param name="rgdwSccStatus">out variable for source control status flags</param>
        /// <returns>0 if success</returns>
        public int GetSccGlyph([InAttribute] int cFiles, [InAttribute] string[] rgpszFullPaths, [Out] VsStateIcon[] rgsiGlyphs, [Out] uint[] rgdwSccStatus)
        {
            // The checks run in this order for each file: an uncontrolled solution shows every
            // file as invalid, a lost connection uses the disconnected glyph, and otherwise the
            // cached status decides.
            for (int i = 0; i < cFiles; i++)
            {
                if (!SolutionCache.IsSolutionControlled())
                {
                    rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID);
                }
                else if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
                {
                    rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileInDisconnectedMode(rgpszFullPaths[i]);
                }
                else
                {
                    SSCMVSIPFileStatus fileStatus = _solutionCache.GetFileStatusForFile(rgpszFullPaths[i]);
                    // this file has been added to the list of web projects
                    if (SolutionCache.IsSolutionControlled() && fileStatus == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
                    {
                        // A file with an invalid status that belongs to a remote web project keeps
                        // the invalid glyph. Any other file with an invalid status gets the glyph
                        // at BaseIndex.
                        bool bFound = false;
                        foreach (SSCMVSIPCachedProjectObject project in _solutionCache.ProjectObjects.Values)
                        {
                            if (project.IsWebProject && !project.IsLocalWebProject)
                            {
                                if (project.ProjectFileObjects.ContainsKey(rgpszFullPaths[i]))
                                {
                                    rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID);
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                        if (!bFound)
                        {
                            // BaseIndex is set in GetCustomGlyphList and marks where the custom
                            // glyphs begin after the common ones.
                            rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.BaseIndex;
                        }
                    }
                    else
                    {
                        rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(fileStatus);
                    }
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when converting icons.
        /// </summary>
        /// <param name="dwSccStatus">integer flag for status</param>
        /// <param name="psiGlyph">out variable for the icon</param>
        /// <returns>0 if success</returns>
        public int GetSccGlyphFromStatus([InAttribute] uint dwSccStatus, [Out] VsStateIcon[] psiGlyph)
        {
            // The switch compares whole values, so a status with more than one flag set falls
            // through to the blank icon.
            switch (dwSccStatus)
            {
                case (uint) __SccStatus.SCC_STATUS_NOTCONTROLLED:
                {
                    psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
                    break;
                }
                case (uint) __SccStatus.SCC_STATUS_CHECKEDOUT:
                {
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
                    break;
                }
                case (uint) __SccStatus.SCC_STATUS_CONTROLLED:
                {
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
                    break;
                }
                default:
                {
                    psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
                    break;
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after a project registers with the source control client.
        /// </summary>
        /// <param name="pscp2Project">pointer to the project</param>
        /// <param name="pszSccProjectName">solution item name</param>
        /// <param name="pszSccAuxPath">provider-specific auxiliary path (null if no path)</param>
        /// <param name="pszSccLocalPath">provider-specific local path (null if no path)</param>
        /// <param name="pszProvider">provider name</param>
        /// <returns>0 if success</returns>
        public int RegisterSccProject([In] IVsSccProject2 pscp2Project, [In] string pszSccProjectName, [In] string pszSccAuxPath, [In] string pszSccLocalPath, [In] string pszProvider)
        {
            // if the provider is not equal to our provider's name, return error code
            if (pszProvider.CompareTo(_provider.ProviderName) != 0)
                return VSConstants.E_FAIL;

            // if the passed in project is null, then this is the solution
            if (pscp2Project == null)
            {
                // The solution keeps pszSccProjectName as its repository path. Its file status
                // stays invalid until the next refresh fills it in.
                _solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
                _solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
                _solutionCache.SolutionObject.SolutionRepoPath = pszSccProjectName;
                _solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
            }
            // otherwise, this is a project
            else
            {
                IVsHierarchy hier = pscp2Project as IVsHierarchy;

                // Dropping the old entry first means that a re-registration replaces the project's
                // file list instead of adding to it.
                _solutionCache.RemoveProjectFromSolution(hier);

                _solutionCache.AddProjectToCache(hier, pszSccProjectName, _provider.GetProjectFileName(pscp2Project, false), SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);

                IList<string> projectFiles = _provider.GetProjectFiles(pscp2Project);
                foreach (string file in projectFiles)
                {
                    // Every file is marked controlled with an invalid status. The real status
                    // arrives with the next refresh.
                    _solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
                }

                // Project mappings are reset after each project registration, but not after
                // registering the solution.
                _solutionCache.ExecResetProjectMappings();
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a project unregisters with the source control client.
        /// </summary>
        /// <param name="pscp2Project">pointer to the project</param>
        /// <returns>0 if success</returns>
        public int UnregisterSccProject([In] IVsSccProject2 pscp2Project)
        {
            int returnValue = VSConstants.S_OK;

            if (pscp2Project == null)
            {
                // A null project stands for the solution. Only the solution's own status changes;
                // the project entries stay in the cache.
                _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                _solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
            }
            else
            {
                IVsHierarchy projectHierarchy = pscp2Project as IVsHierarchy;

                returnValue = _solutionCache.RemoveProjectFromSolution(projectHierarchy);
            }

            // While the solution is closing, the pending changes window is left alone;
            // OnAfterCloseSolution clears it in a single step.
            if (!_solutionIsClosing)
            {
                UpdatePendingChangesToolWindow(pscp2Project as IVsProject2);
            }

            return returnValue;
        }

        /// <summary>
        /// Called to get the tool-tip contextual help when mouse hovers on the glyph for the specified file
        /// </summary>
        /// <param name="phierHierarchy">the hiearchy object</param>
        /// <param name="itemidNode">id for the item of interest</param>
        /// <param name="pbstrTooltipText">out variable to store the tool tip</param>
        /// <returns>0 if success</returns>
        public int GetGlyphTipText([In] IVsHierarchy phierHierarchy, [In] uint itemidNode, out string pbstrTooltipText)
        {
            pbstrTooltipText = "";

            IList<string> fileNames = _provider.GetNodeFiles(phierHierarchy, itemidNode);

            // A node that has no files gets an empty tooltip.
            if (fileNames.Count == 0)
            {
                return VSConstants.S_OK;
            }

            // get the file corresponding to the tooltip from the 1st node in the list
            SSCMVSIPFileStatus fileStatus = _solutionCache.GetFileStatusForFile(fileNames[0]);

            // use the shared SSCMVSIPToolTipManager to get the proper tool tip                          
            pbstrTooltipText = SSCMVSIPToolTipManager.GetToolTipForFileStatus(fileStatus);

            return VSConstants.S_OK;
        }

        #endregion

        #region Solution Event Handing
        /// <summary>
        /// Called after the solution has been closed.
        /// </summary>
        /// <param name="pUnkReserved">reserved</param>
        /// <returns>0 if success</returns>
        public int OnAfterCloseSolution([In] object pUnkReserved)
        {
            _provider.SolutionHasDirtyProps = false;

            _loadingControlledSolutionLocation = "";
            // In-memory edit approvals belong to one solution and are dropped with it.
            _approvedForInMemoryEdit.Clear();
            // The closing flag stays set from OnBeforeCloseSolution until this point, even when
            // that handler failed. Clearing it here lets later project events be handled normally
            // again.
            _solutionIsClosing = false;

            ClearCache();
            ClearPendingChangesToolWindow();

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after a project has been loaded
        /// </summary>
        /// <param name="pStubHierarchy">the project hierarchy</param>
        /// <param name="pRealHierarchy">if a stub "unavailable project", the real hierarchy</param>
        /// <returns></returns>
        public int OnAfterLoadProject([In] IVsHierarchy pStubHierarchy, [In] IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after a project has been opened
        /// </summary>
        /// <param name="pHierarchy">the hierarchy to track cached objects</param>
        /// <param name="fAdded">Tells the scc manager whether a new item has been added (1=TRUE), or an item has been opened (0=FALSE)</param>
        /// <returns>0 if success</returns>
        public int OnAfterOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
        {
            try
            {
                // A solution folder that has just been added to a controlled solution is
                // registered under the solution file path rather than a path of its own.
                if(_provider.IsSolutionFolderProject(pHierarchy) && fAdded == 1)
                {
                    _provider.GetSolutionHierarchy();

                    // adding a solution folder
                    if (IsProjectControlled(null))
                    {
                        IVsSccProject2 proj = pHierarchy as IVsSccProject2;
                        RegisterSccProject(proj, _solutionCache.SolutionObject.SolutionFilePath, "", "", _provider.ProviderName);
                        ExecRefresh();
                    }
                    
                }
                else if (fAdded == 1)
                {
                    string sName = _provider.GetProjectName(pHierarchy);
                    IVsSccProject2 proj = pHierarchy as IVsSccProject2;
                    if (proj != null)
                    {
                        String sFile = _provider.GetProjectFileName(proj, false);
                        _solutionCache.AddProjectToCache(pHierarchy, sName, sFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                        _solutionCache.ExecRefreshBindingInfo();
                    }
                }

                // Whether opened or added, the project's files are refreshed only with a live
                // connection and something controllable in the solution.
                if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && _solutionCache.DoesControllableObjectExist())
                {
                    List<string> projectFiles = _provider.GetProjectFiles(pHierarchy as IVsSccProject2) as List<string>;
                    IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();
                    VSITEMSELECTION vt;
                    vt.pHier = pHierarchy;
                    vt.itemid = 0;
                    nodeList.Add(vt);

                    ExecRefresh(projectFiles, ref nodeList);
                }
            }
            catch (Exception e)
            {
                // The failure is logged before it is passed on to the caller.
                LogException(e);
                throw e;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Rebuilds the cache entry of every loaded controllable project. A project counts as
        /// controlled when its path relative to the solution is in
        /// _loadingControlledProjectUniqueNames. The entry at the same index of
        /// _loadingControlledProjectPaths gives its repository path, so the two lists must stay
        /// aligned. When the lists are empty, as after OnAfterOpenSolution clears them, every
        /// project is cached as uncontrolled.
        /// </summary>
        public void AddProjectsToCache()
        {
            Hashtable projectHierarchies = _provider.GetLoadedControllableProjectsEnum();
            foreach (IVsHierarchy hier in projectHierarchies.Keys)
            {
                string relativeProjectPath = _provider.GetRelativeProjectFileNameToSolution(hier);

                bool isControllable = _loadingControlledProjectUniqueNames.Contains(relativeProjectPath);
                string projNameHier = _provider.GetProjectName(hier);
                // The direct cast throws for a hierarchy without IVsSccProject2, so every project
                // in the enumeration must implement it.
                string projFileHier = _provider.GetProjectFileName((IVsSccProject2)hier, false);

                SSCMVSIPCachedProjectObject projObject = null;
                if (isControllable)
                {
                    // The old entry is dropped first, so the project is rebuilt with only the
                    // files listed now.
                    _solutionCache.RemoveProjectFromSolution(hier);
                    _solutionCache.AddProjectToCache(hier, projNameHier, projFileHier, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
                    projObject = _solutionCache.ProjectObjects[hier] as SSCMVSIPCachedProjectObject;
                    if (projObject != null)
                    {
                        string repoPath = _loadingControlledProjectPaths[_loadingControlledProjectUniqueNames.IndexOf(relativeProjectPath)];
                        projObject.ProjectRepoPath = repoPath;
                    }
                }
                else
                {
                    _solutionCache.RemoveProjectFromSolution(hier);
                    _solutionCache.AddProjectToCache(hier, projNameHier, projFileHier, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
                }

                // Files are cached only for controlled projects. Uncontrolled projects keep a bare
                // entry with no files.
                if (!IsProjectControlled(hier))
                    continue;

                IList<string> projectFiles = _provider.GetProjectFiles((IVsSccProject2)hier);
                foreach (string file in projectFiles)
                {
                    _solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
                }
            }
        }

        /// <summary>
        /// Called after the solution has been opened
        /// </summary>
        /// <param name="pUnkReserved">reserved</param>
        /// <param name="fNewSolution">true if new solution, false otherwise</param>
        /// <returns>0 if success</returns>
        public int OnAfterOpenSolution([In] object pUnkReserved, [In] int fNewSolution)
        {
            // An OnAfterOpenSolution that arrives while another one is still running counts as
            // nested. It still rebuilds the cache and registers the solution, but it skips the
            // get-everything-on-open step.
            bool bNestedSolutionIsOpening = false;

            if (_solutionIsOpening == true)
            {
                bNestedSolutionIsOpening = true;
            }
            else
            {
                _solutionIsOpening = true;
            }

            try
            {
                // add in the uncontrolled projects that were loaded
                AddProjectsToCache();

                // A non-empty location was recorded while the solution loaded and marks the
                // solution as controlled. The solution and every solution folder that implements
                // IVsSccProject2 are registered under that same location.
                if (_loadingControlledSolutionLocation.Length > 0)
                {
                    RegisterSccProject(null, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);

                    Hashtable hashTableOfFolders = _provider.GetSolutionFoldersEnum();

                    foreach (IVsHierarchy folder in hashTableOfFolders.Keys)
                    {
                        IVsSccProject2 proj = folder as IVsSccProject2;
                        if (proj != null)
                        {
                            RegisterSccProject(proj, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);
                        }
                    }
                }
                else
                {
                    // Otherwise the solution is cached as uncontrolled, but its name and file path
                    // are still recorded.
                    _solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
                    _solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
                    _solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                    _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                }

                IVsHierarchy solutionHierarchy = _provider.GetSolutionHierarchy();
                if (solutionHierarchy != null)
                {
                    _solutionCache.SolutionObject.SolutionHierarchy = solutionHierarchy;
                }

                if (_solutionCache.DoesControllableObjectExist())
                {
                    _solutionCache.ExecRefresh();

                    LoadPendingChangesWindowSettings();
                    ShowPendingChangesToolWindow(true);

                    // The automatic get runs only for an open that is not nested, so a nested open
                    // never starts a second get.
                    if (SSCMVSIPProvider.UserOptions.GetEverythingOnOpen && !bNestedSolutionIsOpening)
                    {
                        bool bControlledWebProject = false;
                        List<string> filesToGet = new List<string>();

                        // The get list holds the solution file, each project file and every cached
                        // file whose status is not uncontrolled. Uncontrolled items are never
                        // included.
                        if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            filesToGet.Add(_solutionCache.SolutionObject.SolutionFilePath);
                        }

                        foreach (SSCMVSIPCachedProjectObject project in _solutionCache.ProjectObjects.Values)
                        {
                            if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                filesToGet.Add(project.ProjectFilePath);
                                foreach (string file in project.ProjectFileObjects.Keys)
                                {
                                    SSCMVSIPLockableCachedObject currentFile = project.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                                    if (currentFile != null && currentFile.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                                    {
                                        filesToGet.Add(file);
                                    }
                                }

                                if (project.IsWebProject || project.IsLocalWebProject)
                                {
                                    bControlledWebProject = true;
                                }
                            }
                        }
                        IntPtr pWindow = _provider.GetMainWindowPtr();
                        IList<VSITEMSELECTION> emptyNodeList = new List<VSITEMSELECTION>();
                        ExecGet(pWindow, filesToGet, true, ref emptyNodeList);

                        // Folders are refreshed only when a controlled web project, remote or
                        // local, took part in the get.
                        if (bControlledWebProject)
                        {
                            _provider.RefreshFolders();
                        }
                    }

                    ExecRefreshBindingInfo(_provider.GetMainWindowPtr());
                }
                else
                {
                    _provider.RefreshNodesGlyphs(_provider.GetAllMajorNodes());
                    UpdatePendingChangesToolWindow();
                }

                // The loading lists serve a single open and are cleared afterwards, so they never
                // feed the AddProjectsToCache of a later solution.
                _loadingControlledSolutionLocation = "";
                _loadingControlledProjectUniqueNames.Clear();
                _loadingControlledProjectPaths.Clear();
                _loadingControlledProjectNames.Clear();

                if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
                {
                    _solutionCache.ExecResetProjectMappings();
                }
            }
            catch (Exception e)
            {
                // The flag is reset on failure as well. Otherwise the next open would be taken as
                // nested and would skip the get.
                _solutionIsOpening = false;
                LogException(e);
                throw e;
            }

            _solutionIsOpening = false;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project is closed.
        /// </summary>
        /// <param name="projectHier">the project object</param>
        /// <param name="fRemoved">True if removing, False if closing.</param>
        /// <returns></returns>
        public int OnBeforeCloseProject([In] IVsHierarchy projectHier, [In] int fRemoved)
        {
            // During a solution close this handler does nothing, because OnBeforeCloseSolution
            // handles every project.
            if (!_solutionIsClosing)
            {
                // Check-in on close applies only to projects the cache holds as controlled. When
                // it applies, a removed project is not dropped from the cache here, since the
                // removal branch below is an else.
                if (SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose && _solutionCache.IsProjectControlled(projectHier))
                {
                    string commentText = "";
                    Hashtable projectHierarchiesCheckedOut = new Hashtable();
                    Hashtable projectHierarchiesAdded = new Hashtable();
                    List<string> allFileStrings = new List<string>();

                    SSCMVSIPCachedProjectObject projectObject = _solutionCache.ProjectObjects[projectHier] as SSCMVSIPCachedProjectObject;
                    if (projectObject != null)
                    {
                        List<string> addedFileStrings = new List<string>();
                        List<string> checkedOutFileStrings = new List<string>();
                        
                        // An uncontrolled project inside a controlled solution is offered as a
                        // whole addition. Inside an uncontrolled solution there is nothing to
                        // check in, and the method returns at once.
                        if (projectObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                addedFileStrings.Add(projectObject.ProjectFilePath);

                                IList<string> fileStrings = _provider.GetProjectFiles((IVsSccProject2)projectHier);
                                addedFileStrings.AddRange(fileStrings);
                            }
                            else
                            {
                                return VSConstants.S_OK;
                            }
                        }
                        else
                        {
                            if (projectObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
                            {
                                checkedOutFileStrings.Add(projectObject.ProjectFilePath);
                            }

                            foreach (string file in projectObject.ProjectFileObjects.Keys)
                            {
                                SSCMVSIPLockableCachedObject fileObject = projectObject.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                                if (fileObject != null)
                                {
                                    if (fileObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
                                    {
                                        checkedOutFileStrings.Add(file);
                                    }
                                    else if (fileObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                    {
                                        addedFileStrings.Add(file);
                                    }
                                }
                            }
                        }

                        if (checkedOutFileStrings.Count > 0)
                        {
                            projectHierarchiesCheckedOut.Add(projectHier, checkedOutFileStrings);
                            allFileStrings.AddRange(checkedOutFileStrings);
                        }

                        if (addedFileStrings.Count > 0)
                        {
                            projectHierarchiesAdded.Add(projectHier, addedFileStrings);
                            allFileStrings.AddRange(addedFileStrings);
                        }
                    }

                    if (allFileStrings.Count > 0)
                    {
                        bool bCheckIn = true;
                        if (!SSCMVSIPProvider.UserOptions.NoShowCheckIn)
                        {
                            Hashtable hashNodes = _provider.GetTableOfNodesFromStringList(allFileStrings);

                            IVsSolution solution = _provider.GetSolution();

                            SSCMVSIPCheckInDialog dialog = new SSCMVSIPCheckInDialog();
                            dialog.SetProvider(_provider);
                            dialog.Initialize(_solutionCache, solution, hashNodes, false, false);

                            dialog.ShowDialog();

                            if (dialog.DialogResult.Equals(System.Windows.Forms.DialogResult.OK))
                            {
                                commentText = dialog.Comments;
                                if (dialog.SilentOption)
                                {
                                    SSCMVSIPProvider.UserOptions.NoShowCheckIn = dialog.SilentOption;
                                    SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
                                }
                                // The dialog returns the final selection, which replaces the sets
                                // gathered above.
                                projectHierarchiesCheckedOut = dialog.FilesCheckedOut;
                                projectHierarchiesAdded = dialog.FilesAdded;
                            }
                            else
                            {
                                bCheckIn = false;
                            }
                        }
                        if (bCheckIn)
                        {
                            IntPtr hWindow = _provider.GetMainWindowPtr();
                            IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();
                            ExecCommitChanges(hWindow, projectHierarchiesCheckedOut, projectHierarchiesAdded, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, commentText, ref returnedNodes);
                        }
                    }
                }
                else if (fRemoved == 1)
                {
                    // The file list of a removed project is read before it leaves the cache, and
                    // its root node is refreshed afterwards.
                    List<string> projectFiles = _provider.GetProjectFiles(projectHier as IVsSccProject2) as List<string>;
                    IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();
                    VSITEMSELECTION vt;
                    vt.pHier = projectHier;
                    vt.itemid = 0;
                    nodeList.Add(vt);

                    _solutionCache.RemoveProjectFromSolution(projectHier);

                    ExecRefresh(projectFiles, ref nodeList);

                    UpdatePendingChangesToolWindow(projectHier as IVsProject2);
                }
            }            
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a solution is closed.
        /// </summary>
        /// <param name="pUnkReserved">reserved</param>
        /// <returns>0 if success</returns>
        public int OnBeforeCloseSolution([In] object pUnkReserved)
        {
            // This is set before anything else, so that OnBeforeCloseProject and
            // UnregisterSccProject, when called during the solution close, skip their per-project
            // work. This handler checks in all projects at once instead.
            _solutionIsClosing = true;

            try
            {
                _provider.SavePendingChangesWindowSettings();

                if (SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose && _solutionCache.DoesControllableObjectExist())
                {
                    string commentText = "";
                    Hashtable projectHierarchiesCheckedOut = new Hashtable();
                    Hashtable projectHierarchiesAdded = new Hashtable();
                    List<string> allFileStrings = new List<string>();

                    // check in the solution file if it is checked out
                    if (_solutionCache.SolutionObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
                    {
                        List<string> solutionFile = new List<string>();
                        solutionFile.Add(_solutionCache.SolutionObject.SolutionFilePath);

                        IVsHierarchy solutionHier = Provider.GetSolutionHierarchy();
                        projectHierarchiesCheckedOut.Add(solutionHier, solutionFile);

                        allFileStrings.AddRange(solutionFile);
                    }

                    // parse out all of the files that are checked out or added to the cache
                    foreach (IVsHierarchy key in _solutionCache.ProjectObjects.Keys)
                    {
                        SSCMVSIPCachedProjectObject projectObject = _solutionCache.ProjectObjects[key] as SSCMVSIPCachedProjectObject;
                        if (projectObject != null)
                        {
                            List<string> addedFileStrings = new List<string>();
                            List<string> checkedOutFileStrings = new List<string>();
                            
                            if (projectObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                // An uncontrolled project only matters inside a controlled
                                // solution. In that case its project file and all its files are
                                // offered as new additions.
                                if (_solutionCache.SolutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    continue;
                                }
                                addedFileStrings.Add(projectObject.ProjectFilePath);

                                IList<string> fileStrings = _provider.GetProjectFiles((IVsSccProject2)key);
                                addedFileStrings.AddRange(fileStrings);
                            }
                            else
                            {
                                if (projectObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
                                {
                                    checkedOutFileStrings.Add(projectObject.ProjectFilePath);
                                }
                                
                                foreach (string file in projectObject.ProjectFileObjects.Keys)
                                {
                                    SSCMVSIPLockableCachedObject fileObject = projectObject.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                                    if (fileObject != null)
                                    {
                                        if (fileObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
                                        {
                                            checkedOutFileStrings.Add(file);
                                        }
                                        else if (fileObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                                        {
                                            addedFileStrings.Add(file);
                                        }
                                    }
                                }
                            }

                            if (checkedOutFileStrings.Count > 0)
                            {
                                projectHierarchiesCheckedOut.Add(key, checkedOutFileStrings);
                                allFileStrings.AddRange(checkedOutFileStrings);
                            }

                            if (addedFileStrings.Count > 0)
                            {
                                projectHierarchiesAdded.Add(key, addedFileStrings);
                                allFileStrings.AddRange(addedFileStrings);
                            }
                        }
                    }

                    // display a check-in dialog that contains the files that need to be checked in
                    if (allFileStrings.Count > 0)
                    {
                        bool bCheckIn = true;
                        if (!SSCMVSIPProvider.UserOptions.NoShowCheckIn)
                        {
                            // The dialog is given the root node of every cached project, including
                            // projects with nothing pending.
                            IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                            foreach (IVsHierarchy key in SolutionCache.ProjectObjects.Keys)
                            {
                                VSITEMSELECTION vt;
                                vt.itemid = VSConstants.VSITEMID_ROOT;
                                vt.pHier = key;
                                selectedNodes.Add(vt);
                            }

                            Hashtable hashNodes = Provider.GetTableOfNodesFromNodes(selectedNodes);
                            IVsSolution solution = _provider.GetSolution();

                            SSCMVSIPCheckInDialog dialog = new SSCMVSIPCheckInDialog();
                            dialog.SetProvider(_provider);
                            dialog.Initialize(_solutionCache, solution, hashNodes, true, false);

                            dialog.ShowDialog();

                            if (dialog.DialogResult.Equals(System.Windows.Forms.DialogResult.OK))
                            {
                                commentText = dialog.Comments;
                                if (dialog.SilentOption)
                                {
                                    SSCMVSIPProvider.UserOptions.NoShowCheckIn = dialog.SilentOption;
                                    SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
                                }
                                projectHierarchiesCheckedOut = dialog.FilesCheckedOut;
                                projectHierarchiesAdded = dialog.FilesAdded;
                            }
                            else
                            {
                                bCheckIn = false;
                            }
                        }
                        if (bCheckIn)
                        {
                            IntPtr hWindow = _provider.GetMainWindowPtr();
                            IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();
                            ExecCommitChanges(hWindow, projectHierarchiesCheckedOut, projectHierarchiesAdded, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, commentText, ref returnedNodes);
                        }
                    }
                }

                // Solution folders are unregistered before the solution itself, the reverse of the
                // order used by OnAfterOpenSolution.
                Hashtable hashTableOfFolders = _provider.GetSolutionFoldersEnum();
                foreach (IVsHierarchy folder in hashTableOfFolders.Keys)
                {
                    IVsSccProject2 proj = folder as IVsSccProject2;
                    if (proj != null)
                    {
                        UnregisterSccProject(proj);
                    }
                }

                UnregisterSccProject(null);

            }
            catch(Exception e)
            {
                // The error is handed to the provider, and S_FALSE is returned, which is still a
                // success code.
                _provider.HandleException(e);
                return VSConstants.S_FALSE;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project is unloaded
        /// </summary>
        /// <param name="pRealHierarchy">the project hierarchy</param>
        /// <param name="pStubHierarchy">if a stub "unavailable project", the stub hierarchy</param>
        /// <returns></returns>
        public int OnBeforeUnloadProject([In] IVsHierarchy pRealHierarchy, [In] IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project is closed.  Indicates if the project can be closed.
        /// </summary>
        /// <param name="pHierarchy">the solution object</param>
        /// <param name="fRemoving">boolean True if it the project is being removed, False if it is being closed.</param>
        /// <param name="pfCancel">boolean to veto</param>
        /// <returns></returns>
        public int OnQueryCloseProject([In] IVsHierarchy pHierarchy, [In] int fRemoving, [In, Out] ref int pfCancel)
        {
            // While the close manager is blocking, every project close is vetoed, and the manager
            // records that a cancel took place.
            if (_solutionManager.ClosingBlocked())
            {
                _solutionManager.SetCanceled();
                pfCancel = 1;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called as the solution is about to close (allows for the solution to be cancelled).
        /// </summary>
        /// <param name="pUnkReserved">reserved</param>
        /// <param name="pfCancel">boolean to veto</param>
        /// <returns>0 if success</returns>
        public int OnQueryCloseSolution([In] object pUnkReserved, [In, Out] ref int pfCancel)
        {
            // While the close manager is blocking, the solution close is vetoed and the cancel is
            // recorded.
            if (_solutionManager.ClosingBlocked())
            {
                _solutionManager.SetCanceled();
                pfCancel = 1;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project is unloaded.  Indicates if the project can be unloaded.
        /// </summary>
        /// <param name="pRealHierarchy">the IVsHierarchy</param>
        /// <param name="pfCancel">boolean to veto</param>
        /// <returns>0 if success</returns>
        public int OnQueryUnloadProject([In] IVsHierarchy pRealHierarchy, [In, Out] ref int pfCancel)
        {
            // While the close manager is blocking, a project unload is vetoed in the same way as a
            // close.
            if (_solutionManager.ClosingBlocked())
            {
                _solutionManager.SetCanceled();
                pfCancel = 1;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// called after the solution has been merged    
        /// </summary>
        /// <param name="pUnkReserved">reserved, unused</param>
        /// <returns>0 if success</returns>
        public int OnAfterMergeSolution([In] object pUnkReserved)
        {
            // Clearing the location keeps a later OnAfterOpenSolution from registering the
            // solution under a location left over from before the merge.
            _loadingControlledSolutionLocation = "";
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after the project has closed all its children (solution files).
        /// </summary>
        /// <param name="pHierarchy">the project</param>
        /// <returns>0 if success</returns>
        public int OnAfterClosingChildren([In] IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after the project has opened all its children (solution files).
        /// </summary>
        /// <param name="pHierarchy">the project</param>
        /// <returns>0 if success</returns>
        public int OnAfterOpeningChildren([In] IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before the project is about to close all its children (solution files).
        /// </summary>
        /// <param name="pHierarchy">the project</param>
        /// <returns>0 if success</returns>
        public int OnBeforeClosingChildren([In] IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before the project is about to open all its children (solution files).
        /// </summary>
        /// <param name="pHierarchy">the project</param>
        /// <returns>0 if success</returns>
        public int OnBeforeOpeningChildren([In] IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after a project has been opened asynchronously.
        /// </summary>
        /// <param name="pHierarchy">IVsHierarchy project object</param>
        /// <param name="fAdded">True if the project has been added, false if it has been opened</param>
        /// <returns>0 if success</returns>
        public int OnAfterAsynchOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after the project was moved to another parent.
        /// </summary>
        /// <param name="pHierarchy">IVsHierarchy project object</param>
        /// <returns>0 if success</returns>
        public int OnAfterChangeProjectParent([In] IVsHierarchy pHierarchy)
        {
           return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after the project was renamed.
        /// </summary>
        /// <param name="pHierarchy">IVsHierarchy project object</param>
        /// <returns>0 if success</returns>
        public int OnAfterRenameProject([In] IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when the project is being moved to a new parent, and the parent can allow or veto the move.
        /// </summary>
        /// <param name="pHierarchy">IVsHierarchy project object</param>
        /// <param name="pNewParentHier">New proeject parent hierarchy</param>
        /// <param name="pfCancel">Out boolean to indicate if the project move is vetoed or not</param>
        /// <returns>0 if success</returns>
        public int OnQueryChangeProjectParent([In] IVsHierarchy pHierarchy, [In] IVsHierarchy pNewParentHier, ref int pfCancel)
        {
            // do nothing (just being here will allow the file to moved)
            pfCancel = 0;

            return VSConstants.S_OK;
        }
        #endregion

        #region Document Events Handing
        /*************************** Functions for IVsTrackProjectDocumentsEvents3  ***************************/
        /// <summary>
        /// Called at the beginning of a batch of querysave events (AfterSave events come in between Begin and End).  This event avoids repeated serial check for files selected in the Solution Explorer.
        /// </summary>
        /// <returns>0 if success</returns>
        public int BeginQuerySaveBatch()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called at the end of a batch of querysave events.  This event avoids repeated serial check for files selected in the Solution Explorer.
        /// </summary>
        /// <returns>0 if success</returns>
        public int EndQuerySaveBatch()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a file becomes relodable.  A file becomes relodable if it was previously marked unrelodable by DeclareUnrelodableFile.
        /// </summary>
        /// <param name="pszMkDocument">the filename</param>
        /// <param name="rgf">VSQUERYSAVEFLAGS</param>
        /// <param name="pFileInfo">File information</param>
        /// <returns>0 if success</returns>
        public int DeclareReloadableFile([In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when the project system determines that a file is not reloadable.  A file becomes reloadable again when DeclareReloadableFile is called.
        /// </summary>
        /// <param name="pszMkDocument">the filename</param>
        /// <param name="rgf">VSQUERYSAVEFLAGS</param>
        /// <param name="pFileInfo">File information</param>
        /// <returns>0 if success</returns>
        public int DeclareUnreloadableFile([In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Will always indicate that the file is reloadable.
        /// Provides a way for the source control provider to declare that a file is not reloadable if it is one that  is under source control and needs special checkout and query save privileges to modify.
        /// </summary>
        /// <param name="pszMkDocument">the file name</param>
        /// <param name="pbResult">out Boolean indicating if a file is reloadable or not</param>
        /// <returns>0 if success</returns>
        public int IsReloadable([In] string pszMkDocument, out int pbResult)
        {
            pbResult = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when the environment does an in-memory save of a file after it was determined to be unreloadable (see DeclareUnreloadableFile).
        /// </summary>
        /// <param name="pszMkDocument">the new file name</param>
        /// <param name="rgf">rgf</param>
        /// <param name="pFileInfo">pFileInfo</param>
        /// <returns>0 if success</returns>
        public int OnAfterSaveUnreloadableFile([In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            return VSConstants.S_OK;
        }
        /**********************************************************************************************************/

        /*************************** Functions for IVsTrackProjectDocumentsEvents2 ********************************/
        /// <summary>
        /// Queries if files can be modified and reports the source control check-out status of files.  For each file in the array, the source control client checks for check-out, and prompts to check out
        /// </summary>
        /// <param name="rgfQueryEdit">preference; usually VSQUERYEDIT_AllowInMemoryEdit</param>
        /// <param name="cFiles">number of files</param>
        /// <param name="rgpszMkDocuments">array of full file names</param>
        /// <param name="rgrgf">unused; should hold 0</param>
        /// <param name="rgFileInfo">unused; should hold tagVSQUERYEDITFILEINFO structures whose fields are all zero</param>
        /// <param name="pfEditVerdict">one of the tagVSQUERYEDITRESULTS constants</param>
        /// <param name="prgfMoreInfo">exception to edit verdict; combine the tagVSQUERYEDITRESULTS_MoreInfo constants  with a bitwise OR operation (|) to create one value</param>
        /// <returns>0 if success</returns>
        public int QueryEditFiles([InAttribute] uint rgfQueryEdit, [InAttribute] int cFiles, [InAttribute] string[] rgpszMkDocuments, [InAttribute] uint[] rgrgf, [InAttribute] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo, out uint pfEditVerdict, out uint prgfMoreInfo)
        {
            // Both outputs start at zero so that the per-file results below can be ORed together.
            // With cFiles of zero the loop never runs, and the call reports EditOK with no extra
            // flags.
            pfEditVerdict = 0;
            prgfMoreInfo = 0;

            try
            {
                for (int i = 0; i < cFiles; i++)
                {
                    // Each file starts as refused. Only the branches below that decide to allow it
                    // set EditOK. The default branch of the switch, for a status that is neither
                    // controlled, uncontrolled nor checked out, leaves the file refused with no
                    // extra flags.
                    uint sscmVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                    uint sscmMoreInfo = 0;

                    SSCMVSIPControlStatus fileStatus = GetFileStatus(rgpszMkDocuments[i]);

                    bool bFileExists = System.IO.File.Exists(rgpszMkDocuments[i]);
                    bool bFileIsReadOnly = false;

                    if (bFileExists)
                    {
                        bFileIsReadOnly = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
                    }

                    // incase the user is using Snapshotter and just checked the document out before the query, 
                    // update the cache if below conditions are satisfied
                    if (bFileIsReadOnly && fileStatus == SSCMVSIPControlStatus.scsCheckedOut)
                    {
                        // The file is read-only on disk but the cache still lists it as checked
                        // out, so the cached status is stale. The status of this one file is
                        // queried again before the verdict is chosen, and the switch below works
                        // from the fresh value.
                        List<string> filenames = new List<string>();
                        filenames.Add(rgpszMkDocuments[i]);
                        _solutionCache.QueryInfo(filenames);
                        fileStatus = GetFileStatus(rgpszMkDocuments[i]);
                    }

                    // A path that does not exist yet is a new file. No repository copy can block
                    // it, so it is allowed without looking at its cached status.
                    if (!bFileExists)
                    {
                        sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                    }
                    else if (_approvedForInMemoryEdit.ContainsKey(rgpszMkDocuments[i].ToLower()))
                    {
                        sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                        sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit;
                    }
                    else
                    {
                        switch (fileStatus)
                        {
                            case SSCMVSIPControlStatus.scsControlled:
                                {
                                    // In silent mode no UI may be shown, so the file stays
                                    // refused. The caller is told that a noisy checkout is
                                    // required and can ask again without the silent flag.
                                    if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_SilentMode) != 0)
                                    {
                                        sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc | (uint)tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired;
                                        break;
                                    }

                                    int userChoice = SSCMVSIPProvider.UserOptions.OnEdit;
                                    // Edit-in-memory never checks the file out. The edit is
                                    // allowed only while AllowItemsToBeEdited is set, and the
                                    // approval is then stored in _approvedForInMemoryEdit so the
                                    // next query for this file does not ask again.
                                    if (userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_EditInMemory))
                                    {
                                        if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
                                        {
                                            sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                            sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit;
                                            _approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
                                        }
                                        else
                                        {
                                            sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc | (uint)tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired;
                                            sscmVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // Without a server connection no real check-out can take
                                        // place. A read-only file can only be made writable
                                        // locally, either automatically or after the user agrees,
                                        // and a refresh follows so the cache picks up the new
                                        // state.
                                        if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
                                        {
                                            if (bFileIsReadOnly)
                                            {
                                                if ((userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_AutoCheckOut)) || (!userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_DoNothing) && System.Windows.Forms.MessageBox.Show("The file is read only.\n\nWould you like to check out the file for edit?", "Disconnected check out", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes))
                                                {
                                                    List<string> filenames = new List<string>();
                                                    IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();
                                                    foreach (string file in rgpszMkDocuments)
                                                    {
                                                        System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                                                        filenames.Add(file);
                                                    }

                                                    ExecRefresh(filenames, ref nodeList);

                                                    sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                                }
                                                else
                                                {
                                                    sscmVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                                                }
                                            }
                                            else
                                            {
                                                // A controlled file that is already writable needs
                                                // nothing further while disconnected.
                                                sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                            }
                                            break;
                                        }

                                        List<string> fileList = new List<string>();
                                        fileList.Add(rgpszMkDocuments[i]);

                                        string comments = "";
                                        // Any choice other than DoNothing tries a check-out. The
                                        // two prompting choices show the check-out dialog first,
                                        // and cancelling the dialog turns the attempt off, which
                                        // leads to the in-memory branch further down.
                                        bool bCheckOut = !userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_DoNothing);
                                        if (userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_PromptForCheckOut) || userChoice.Equals((int)SSCMVSIPOnEditType.SSCM_Option_PromptForExclusiveCheckOut))
                                        {
                                            Hashtable hashNodes = _provider.GetTableOfNodesFromStringList(fileList);
                                            IVsSolution solution = _provider.GetSolution();
                                            string strSolutionPath = Provider.GetSolutionFileName();
                                            bool bContainsSLN = false;
                                            if (fileList.Contains(strSolutionPath))
                                            {
                                                bContainsSLN = true;
                                            }

                                            SSCMVSIPCheckOutDialog dialog = new SSCMVSIPCheckOutDialog();
                                            dialog.SetProvider(_provider);
                                            dialog.Initialize(_solutionCache, solution, hashNodes, bContainsSLN, false);

                                            dialog.ShowDialog();

                                            if (dialog.DialogResult.Equals(System.Windows.Forms.DialogResult.OK))
                                            {
                                                comments = dialog.Comments;
                                                if (dialog.SilentOption)
                                                {
                                                    SSCMVSIPProvider.UserOptions.NoShowCheckOut = dialog.SilentOption;
                                                    SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
                                                }
                                                // The dialog can change which files are checked out,
                                                // so its selection replaces the single queried file.
                                                fileList = dialog.FilesToCheckOut;
                                            }
                                            else
                                            {
                                                bCheckOut = false;
                                            }
                                        }

                                        if (bCheckOut)
                                        {
                                            IList<VSITEMSELECTION> emptyNodeList = new List<VSITEMSELECTION>();
                                            // QER_MaybeCheckedout tells the environment that the
                                            // check-out may have changed the file on disk.
                                            if (_solutionCache.ExecCheckOut(_provider.GetMainWindowPtr(), fileList, comments, ref emptyNodeList).Equals(SSCMVSIPErrorCode.cmdStat_OK))
                                            {
                                                sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                                sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_MaybeCheckedout;
                                            }
                                            else
                                            {
                                                // When check-out fails, the user may still edit in
                                                // memory. That choice is remembered like any other
                                                // in-memory approval, so later edits of the file do
                                                // not ask again.
                                                if (System.Windows.Forms.MessageBox.Show("The check out operation failed.\n\nWould you like to edit the file without checking it out?", "Edit Local File", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                                {
                                                    sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                                    sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit;
                                                    _approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
                                                }
                                                else
                                                {
                                                    sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc | (uint)tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed;
                                                    sscmVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This branch is reached with DoNothing or after the
                                            // check-out dialog was cancelled. Editing is then
                                            // allowed only in memory, and only when
                                            // AllowItemsToBeEdited is set.
                                            if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
                                            {
                                                sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                                sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit;
                                                _approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
                                            }
                                            else
                                            {
                                                sscmMoreInfo = (uint)tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc | (uint)tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed;
                                                sscmVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                                            }
                                        }
                                    }
                                }
                                break;
                            case SSCMVSIPControlStatus.scsUncontrolled:
                            case SSCMVSIPControlStatus.scsCheckedOut:
                                {
                                    // Uncontrolled and already checked-out files are always
                                    // editable without further action.
                                    sscmVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                                    break;
                                }
                            // default for no access (SHOULDNT HAPPEN)
                            default:
                                {
                                    break;
                                }
                        }
                    }

                    // switch bit on for the given tag
                    prgfMoreInfo = prgfMoreInfo | sscmMoreInfo;
                    // pfEditVerdict starts at zero, which is QER_EditOK, and each file's verdict
                    // is ORed in. One refused file therefore refuses the whole batch. The MoreInfo
                    // flags of every file also build up in prgfMoreInfo, so the caller sees one
                    // combined answer for all files of the query.
                    pfEditVerdict = pfEditVerdict | sscmVerdict;
                }
            }
            catch (Exception)
            {
                // Any exception replaces the combined answer with a user cancel, dropping whatever
                // verdicts were already gathered for earlier files in the batch.
                pfEditVerdict = (uint)tagVSQueryEditResult.QER_NoEdit_UserCanceled;
                prgfMoreInfo = (uint)tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired;
            }
  
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Calls QuerySaveFiles and provides a way for the source control provider to prompt the user to save or checkout a single file.
        /// </summary>
        /// <param name="pszMkDocument">full file path</param>
        /// <param name="rgf">flags</param>
        /// <param name="pFileInfo">information about the file</param>
        /// <param name="pdwQSResult">Inidication how the operation was performed.</param>
        /// <returns>0 if success</returns>
        public int QuerySaveFile([In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQSResult)
        {
            string[] names = new string[1];
            uint[] flags = new uint[1];

            names[0] = pszMkDocument;
            flags[0] = rgf;            
            
            // A single file is forwarded as a one-element batch. rgf serves both as the batch flag
            // and as the flag of that one file.
            return QuerySaveFiles(rgf, 1, names, flags, pFileInfo, out pdwQSResult);
        }

        /// <summary>
        /// Called before saving a file.
        /// </summary>
        /// <param name="rgfQuerySave">preference; usually SaveIfDirty</param>
        /// <param name="cFiles">number of files</param>
        /// <param name="rgpszMkDocuments">array of full file names</param>
        /// <param name="rgrgf">unused; should hold 0</param>
        /// <param name="rgFileInfo">unused; should hold tagVSQEQSFileInfo structures whose fields are all zero</param>
        /// <param name="pdwQSResult">number</param>
        /// <returns>Whether to save </returns>
        public int QuerySaveFiles([InAttribute] uint rgfQuerySave, [InAttribute] int cFiles, [InAttribute] string[] rgpszMkDocuments, [InAttribute] uint[] rgrgf, [InAttribute] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo, out uint pdwQSResult)
        {
            // pdwQSResult is overwritten file by file, so the value returned is the one set for
            // the last file that reached an assignment. A file whose status matches none of the
            // cases, or a controlled file while disconnected, leaves the value from the previous
            // file untouched.
            pdwQSResult = 0;
            try
            {
                for (int i = 0; i < cFiles; i++)
                {
                    SSCMVSIPControlStatus fileStatus = GetFileStatus(rgpszMkDocuments[i]);

                    bool bFileExists = System.IO.File.Exists(rgpszMkDocuments[i]);
                    bool bFileIsReadOnly = false;
                    if (bFileExists)
                    {
                        bFileIsReadOnly = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
                    }

                    switch (fileStatus)
                    {
                        case SSCMVSIPControlStatus.scsControlled:
                            {
                                int userChoice = SSCMVSIPProvider.UserOptions.OnSave;
                                if (userChoice.Equals((int)SSCMVSIPOnSaveType.SSCM_Option_AllowDiskSave))
                                {
                                    // Allowing disk saves of a controlled file answers
                                    // ForceSaveAs, so the environment performs a Save As. continue
                                    // moves on to the next file without any check-out.
                                    pdwQSResult = (uint) tagVSQuerySaveResult.QSR_ForceSaveAs;
                                    continue;
                                }
                                else
                                {
                                    // While disconnected, a controlled file gets no assignment
                                    // here and keeps whatever result an earlier file produced.
                                    if (_solutionCache.ConnectionStatus != SSCMVSIPConnectionStatus.invalidConnection)
                                    {
                                        // The check-out request covers every file of the query,
                                        // not only the file of this iteration.
                                        List<string> fileList = new List<string>();
                                        foreach (string file in rgpszMkDocuments)
                                        {
                                            fileList.Add(file);
                                        }

                                        string comments = "";
                                        bool bCheckOut = true;
                                        if (!userChoice.Equals((int)SSCMVSIPOnSaveType.SSCM_Option_DoNothing) && userChoice.Equals((int)SSCMVSIPOnSaveType.SSCM_Option_AutoCheckOut))
                                        {
                                            Hashtable hashNodes = _provider.GetTableOfNodesFromStringList(fileList);
                                            IVsSolution solution = _provider.GetSolution();
                                            string strSolutionPath = Provider.GetSolutionFileName();
                                            bool bContainsSLN = false;
                                            if (fileList.Contains(strSolutionPath))
                                            {
                                                bContainsSLN = true;
                                            }

                                            SSCMVSIPCheckOutDialog dialog = new SSCMVSIPCheckOutDialog();
                                            dialog.SetProvider(_provider);
                                            dialog.Initialize(_solutionCache, solution, hashNodes, bContainsSLN, false);

                                            dialog.ShowDialog();
                                            
                                            if (dialog.DialogResult.Equals(System.Windows.Forms.DialogResult.OK))
                                            {
                                                comments = dialog.Comments;
                                                if (dialog.SilentOption)
                                                {
                                                    SSCMVSIPProvider.UserOptions.NoShowCheckOut = dialog.SilentOption;
                                                    SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
                                                }
                                                fileList = dialog.FilesToCheckOut;
                                            }
                                            else
                                            {
                                                bCheckOut = false;
                                            }
                                        }
                                        else
                                        {
                                            // Without the dialog, the list is widened with every
                                            // file that belongs to the same hierarchy nodes, so
                                            // that all files of a node are checked out together.
                                            // Projects that are remote web projects are skipped.
                                            // Contains keeps each path in the list only once.
                                            Hashtable hashNodes = _provider.GetTableOfNodesFromStringList(fileList);
                                            SSCMVSIPCachedProjectObject projectObjectOfFiles = null;
                                            IList<VSITEMSELECTION> filesHierarchies = null;
                                            IList<string> filesInProject = null;
                                            foreach (IVsHierarchy hier in hashNodes.Keys)
                                            {
                                                projectObjectOfFiles = SolutionCache.ProjectObjects[hier] as SSCMVSIPCachedProjectObject;
                                                if (projectObjectOfFiles != null)
                                                {
                                                    if (projectObjectOfFiles == null || !projectObjectOfFiles.IsWebProject || projectObjectOfFiles.IsLocalWebProject)
                                                    {
                                                        filesHierarchies = hashNodes[hier] as List<VSITEMSELECTION>;
                                                        if (filesHierarchies != null)
                                                        {
                                                            for (int j = 0; j < filesHierarchies.Count; j++)
                                                            {
                                                                filesInProject = _provider.GetNodeFiles(hier, filesHierarchies[j].itemid);
                                                                if (filesInProject != null)
                                                                {
                                                                    foreach (string projectFile in filesInProject)
                                                                    {
                                                                        if (!fileList.Contains(projectFile))
                                                                        {
                                                                            fileList.Add(projectFile);
                                                                        }
                                                                    }
                                                                }
                                                                filesInProject = null;
                                                            }
                                                        }
                                                        filesHierarchies = null;
                                                    }
                                                }                                                
                                            }
                                        }

                                        if (bCheckOut)
                                        {
                                            IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();
                                            if (_solutionCache.ExecCheckOut(_provider.GetMainWindowPtr(), fileList, comments, ref returnedNodes).Equals(SSCMVSIPErrorCode.cmdStat_OK))
                                            {
                                                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;
                                            }
                                            else
                                            {
                                                // Yes saves anyway. The break leaves the switch for
                                                // this file only, and the loop goes on with the next
                                                // file.
                                                if (System.Windows.Forms.MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutFailed, VSPackage.Title_SaveFiles, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                                {
                                                    pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;
                                                    break;
                                                }
                                                else
                                                {
                                                    pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The check-out was cancelled. Yes saves anyway, and
                                            // any read-only flag is cleared first so that the
                                            // write to disk can succeed.
                                            if (System.Windows.Forms.MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutCancelled, VSPackage.Title_SaveFiles, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                // determine whether file exists on disk and is read-only.  If so, unset read-only and return ok to save
                                                if (bFileExists && bFileIsReadOnly)
                                                {
                                                    System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
                                                }

                                                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;
                                            }
                                            else
                                            {
                                                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case SSCMVSIPControlStatus.scsUncontrolled:
                        case SSCMVSIPControlStatus.scsCheckedOut:
                            {
                                // VS sometimes does not prompt the user when replacing READ ONLY snapshot temp files
                                // determine whether file exists on disk and is read-only.  If so, unset read-only and return ok to save
                                if (bFileExists && bFileIsReadOnly)
                                {
                                    System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
                                }

                                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends with no save, but the operation as a whole is not cancelled.
                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
            }

            return VSConstants.S_OK;
        }
        /**********************************************************************************************************/

        /// <summary>
        /// Call the source control client to ask whether new files can be added to a project.
        /// </summary>
        /// <param name="pProject">IVsProject object (solution)</param>
        /// <param name="cFiles">number of files to be added</param>
        /// <param name="rgpszMkDocuments">array of the files to be added</param>
        /// <param name="rgFlags">flags that determine source-control track behavior</param>
        /// <param name="pSummaryResult">summary of all results</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnQueryAddFiles([In] IVsProject pProject, [In] int cFiles, [In] string[] rgpszMkDocuments, [In] VSQUERYADDFILEFLAGS[] rgFlags, [Out] VSQUERYADDFILERESULTS[] pSummaryResult, [Out] VSQUERYADDFILERESULTS[] rgResults)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Queries if files can be added to a project under source control and  reports the checkout status of the files.
        /// </summary>
        /// <param name="pProject">IVsProject</param>
        /// <param name="cDirectories">Count of directories in the rgpszMkDocuments</param>
        /// <param name="rgpszMkDocuments">Array of full paths to files that will be added to the project</param>
        /// <param name="rgFlags">VSQUERYADDDIRECTORYFLAGS_NoDirectoryAddFilesRecursively</param>
        /// <param name="pSummaryResult">summary of all results</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnQueryAddDirectories([In] IVsProject pProject, [In] int cDirectories, [In] string[] rgpszMkDocuments, [In] VSQUERYADDDIRECTORYFLAGS[] rgFlags, [Out] VSQUERYADDDIRECTORYRESULTS[] pSummaryResult, [Out] VSQUERYADDDIRECTORYRESULTS[] rgResults)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called after new directories have been added to the project.
        /// </summary>
        /// <param name="cProjects">Count of Projects</param>
        /// <param name="cDirectories">Count of directories in the rgpszMkDocuments</param>
        /// <param name="rgpProjects">Array of IVsProject objects</param>
        /// <param name="rgFirstIndices">Array of offsets into the rgpszMkDocuments array of each directory's starting point</param>
        /// <param name="rgpszMkDocuments">Array of full paths to files that will be added to the project</param>
        /// <param name="rgFlags">VSADDDIRECTORIESFORMFLAGS_NoDirectoryAddFilesRecursively</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnAfterAddDirectoriesEx([In] int cProjects, [In] int cDirectories, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgpszMkDocuments, [In] VSADDDIRECTORYFLAGS[] rgFlags)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Asks the source control client if the following files can be removed from the project.
        /// </summary>
        /// <param name="pProject">IVsProject object</param>
        /// <param name="cFiles">number of files to be removed</param>
        /// <param name="rgpszMkDocuments">array of full paths to the files that will be removed from the project</param>
        /// <param name="rgFlags">zero; no significant flags</param>
        /// <param name="pSummaryResult">VSQUERYREMOVEFILERESULTS</param>
        /// <param name="rgResults">array of results; should be set to zero on output VSQUERYREMOVEFILERESULTS</param>
        /// <returns>0 if success</returns>
        public int OnQueryRemoveFiles([In] IVsProject pProject, [In] int cFiles, [In] string[] rgpszMkDocuments, [In] VSQUERYREMOVEFILEFLAGS[] rgFlags, [Out] VSQUERYREMOVEFILERESULTS[] pSummaryResult, [Out] VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            // assume S_OK
            pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
            // Outside a bulk operation no earlier answer is remembered, so every query call
            // prompts afresh.
            if (!_bulkOperation_IsAllowed)
            {
                _bulkOperation_PromptResult = -1;
            }
            // rgResults may be null. Every file starts as removable, and only a refusal below
            // changes that.
            if (rgResults != null)
            {
                for (int i = 0; i < cFiles; i++)
                {
                    rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
                }
            }

            try
            {
                IVsSccProject2 project = pProject as IVsSccProject2;
                IVsHierarchy projectHierarchy = pProject as IVsHierarchy;

                string relativeProjectPath = null;

                // A project that does not implement IVsSccProject2 is treated as the solution. The
                // solution hierarchy then becomes the key for the cache lookups and for the queued
                // removal list.
                if (project == null)
                {
                    projectHierarchy = _provider.GetSolutionHierarchy();
                    relativeProjectPath = _provider.GetSolutionFileName();
                }
                else if (project != null)
                {
                    relativeProjectPath = _provider.GetProjectFileName(project, false);
                }
                
                if (relativeProjectPath != null)
                {
                    List<string> fileList = new List<string>();
                    for (int i = 0; i < cFiles; i++)
                    {
                        // bulk file deletion with delete dialog display
                        if (!isFileExcluded(rgpszMkDocuments[i]) && _solutionCache.GetControlStatusForFileInProject(projectHierarchy, rgpszMkDocuments[i]) != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            // Only files that are not excluded and are not uncontrolled in this
                            // project are prompted for or queued. All others stay removable and
                            // get no repository action. A remembered Yes to All queues the file
                            // without asking again.
                            if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.YesAll))
                            {
                                fileList.Add(rgpszMkDocuments[i]);
                            }
                            else if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.No)
                                  || _bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.Cancel))
                            {
                                // A remembered No or Cancel refuses the file without asking again.
                                // Only Cancel also refuses the request as a whole.
                                if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.Cancel))
                                {
                                    pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                                }
                                if (rgResults != null)
                                    rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;

                            }
                            else
                            {
                                _provider.GetService<SVsUIShell, IVsUIShell>();

                                string message = VSPackage.Warning_DeleteFiles_ErrorMessage;
                                // Yes to All and Cancel are offered only during a bulk operation.
                                // A single removal gets a plain Yes/No question.
                                if (_bulkOperation_IsAllowed)
                                {
                                    SSCMVSIPErrorWarningDialog warningDialog = new SSCMVSIPErrorWarningDialog(String.Format(System.Globalization.CultureInfo.CurrentUICulture, message, rgpszMkDocuments[i]), SSCMButtonGroup.YesYesAllNoCancel, SSCMMessageIcon.Warning);
                                    _bulkOperation_PromptResult = (int)warningDialog.ShowMessageBox();
                                }
                                else
                                {
                                    SSCMVSIPErrorWarningDialog warningDialog = new SSCMVSIPErrorWarningDialog(String.Format(System.Globalization.CultureInfo.CurrentUICulture, message, rgpszMkDocuments[i]), SSCMButtonGroup.YesNo, SSCMMessageIcon.Warning);
                                    _bulkOperation_PromptResult = (int)warningDialog.ShowMessageBox();
                                }

                                if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.Yes) || _bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.YesAll))
                                {
                                    fileList.Add(rgpszMkDocuments[i]);
                                }
                                else
                                {
                                    // set the controlling parameters for how to handle
                                    // situation in after remove function IE: user choice
                                    if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.Cancel))
                                    {
                                        pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                                    }

                                    // rgResults may be null
                                    if (rgResults != null)
                                    {
                                        rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                                        // No or Cancel also refuses every later file in this call
                                        // and ends the loop, so the user is not asked about the
                                        // remaining files.
                                        if (_bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.No) || _bulkOperation_PromptResult.Equals((int)SSCMMessageBoxResult.Cancel))
                                        {
                                            for (int j = i + 1; j < cFiles; j++)
                                            {
                                                rgResults[j] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    } // for

                    // Several query calls can queue files for the same project within one bulk
                    // operation. The new list is merged with the one already queued rather than
                    // replacing it.
                    if(_bulkOperation_RemoveFiles.Contains(projectHierarchy))
                    {
                        fileList.AddRange(_bulkOperation_RemoveFiles[projectHierarchy] as List<string>);
                        _bulkOperation_RemoveFiles[projectHierarchy] = fileList;
                    }
                    else
                    {
                        _bulkOperation_RemoveFiles.Add(projectHierarchy, fileList);
                    }
                    
                }
            }
            catch (Exception)
            {
                // On any exception the request as a whole and every single file are refused.
                pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                if (rgResults != null)
                {
                    for (int i = 0; i < cFiles; i++)
                    {
                        rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                    }
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after removing files from a project, with source control integration.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cFiles">number of files to be removed</param>
        /// <param name="rgpProjects">array of project files in solution</param>
        /// <param name="rgFirstIndices">size cProjects</param>
        /// <param name="rgpszMkDocuments">array of new file names to remove</param>
        /// <param name="rgFlags">zero; no significant flags</param>
        /// <returns>0 if success</returns>
        public int OnAfterRemoveFiles([In] int cProjects, [In] int cFiles, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgpszMkDocuments, [In] VSREMOVEFILEFLAGS[] rgFlags)
        {
            // Inside a bulk operation the queued removals wait for HandsOnFiles. Only a single,
            // non-bulk removal is carried out here.
            if (!_bulkOperation_IsAllowed)
            {
                if (_bulkOperation_RemoveFiles.Count > 0)
                {
                    foreach(IVsHierarchy hierarchy in _bulkOperation_RemoveFiles.Keys)
                    {
                        List<string> filesToRemove = _bulkOperation_RemoveFiles[hierarchy] as List<string>;
                        if(filesToRemove != null && filesToRemove.Count > 0)
                        {
                            IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();
                            _solutionCache.ExecRemove(_provider.GetMainWindowPtr(), hierarchy, filesToRemove, ref returnedNodes);                            
                        }
                    }
                    _bulkOperation_RemoveFiles.Clear();
                }
                else
                {
                    // Nothing was queued, either because no removed file was controlled or because
                    // the user refused. The removed files are still passed to the pending changes
                    // window so it can refresh.
                    List<string> filesToRefresh = new List<string>();
                    for (int i = 0; i < cFiles; i++)
                    {
                        filesToRefresh.Add(rgpszMkDocuments[i]);
                    }
                    _solutionCache.UpdatePendingChangesToolWindow(filesToRefresh, rgpProjects);
                }

                // Clears the remembered answer so that the next single removal prompts again.
                _bulkOperation_PromptResult = -1;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Asks the source control client if a directory can be removed  from a project.	
        /// </summary>
        /// <param name="pProject">IVsProject object</param>
        /// <param name="cDirectories">number of files to be removed</param>
        /// <param name="rgpszMkDocuments">array of full paths to the files that will be removed from the project</param>
        /// <param name="rgFlags">zero; no significant flags</param>
        /// <param name="pSummaryResult">VSQUERYREMOVEFILERESULTS</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnQueryRemoveDirectories([In] IVsProject pProject, [In] int cDirectories, [In] string[] rgpszMkDocuments, [In] VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags, [Out] VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult, [Out] VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called after removing directories from a project, with source control integration.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cDirectories">number of files to be removed</param>
        /// <param name="rgpProjects">array of project files in solution</param>
        /// <param name="rgFirstIndices">size cProjects</param>
        /// <param name="rgpszMkDocuments">array of new file names to remove</param>
        /// <param name="rgFlags">zero; no significant flags</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnAfterRemoveDirectories([In] int cProjects, [In] int cDirectories, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgpszMkDocuments, [In] VSREMOVEDIRECTORYFLAGS[] rgFlags)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Queries the client on renaming files.
        /// </summary>
        /// <param name="pProject">IVsProject object</param>
        /// <param name="cFiles">number of files to be removed</param>
        /// <param name="rgszMkOldNames">array of full paths to the files that will be removed from the project</param>
        /// <param name="rgszMkNewNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgFlags">zero; no significant flags</param>
        /// <param name="pSummaryResult">VSQUERYRENAMEFILERESULTS</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>0 if success</returns>
        public int OnQueryRenameFiles([In] IVsProject pProject, [In] int cFiles, [InAttribute] string[] rgszMkOldNames, [InAttribute] string[] rgszMkNewNames, [In] VSQUERYRENAMEFILEFLAGS[] rgFlags, [Out] VSQUERYRENAMEFILERESULTS[] pSummaryResult, [Out] VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            // assume S_OK
            pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
            if (rgResults != null)
            {
                for (int i = 0; i < cFiles; i++)
                {
                    rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
                }
            }

            try
            {
                IVsSccProject2 project = pProject as IVsSccProject2;
                IVsHierarchy projectHierarchy = pProject as IVsHierarchy;

                string relativeProjectPath = null;

                if (project == null)
                {
                    projectHierarchy = _provider.GetSolutionHierarchy();
                    relativeProjectPath = _provider.GetSolutionFileName();
                }
                else if (project != null)
                {
                    relativeProjectPath = _provider.GetProjectFileName(project, false);
                }
                
                if (relativeProjectPath != null)
                {
                    bool bFilesAreCheckedoutPopulated = false;
                    for (int i = 0; i < cFiles; i++)
                    {
                        if (!isFileExcluded(rgszMkOldNames[i]) && _solutionCache.GetControlStatusForFileInProject(projectHierarchy, rgszMkOldNames[i]) == SSCMVSIPControlStatus.scsCheckedOut)
                        {
                            // Renaming a checked-out controlled file is refused. All other files,
                            // excluded ones included, may be renamed.
                            if (rgResults != null)
                                rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
                            pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;

                            // The error dialog names only the first refused file and appears at
                            // most once per call.
                            if (!bFilesAreCheckedoutPopulated)
                            {
                                string message = VSPackage.Error_RenameFiles_FilesCheckedOut;
                                SSCMVSIPErrorWarningDialog warningDialog = new SSCMVSIPErrorWarningDialog(String.Format(System.Globalization.CultureInfo.CurrentUICulture, message, rgszMkOldNames[i]), SSCMButtonGroup.OK, SSCMMessageIcon.Error);
                                warningDialog.ShowMessageBox();

                                bFilesAreCheckedoutPopulated = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
                if (rgResults != null)
                {
                    for (int i = 0; i < cFiles; i++)
                    {
                        rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
                    }
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after renaming files in a project, with source control integration.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cFiles">number of files to be renamed</param>
        /// <param name="rgpProjects">array of project files in solution</param>
        /// <param name="rgFirstIndices">size cProjects</param>
        /// <param name="rgszMkOldNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgszMkNewNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgFlags">VSQUERYRENAMEFILEFLAGS</param>
        /// <returns></returns>
        public int OnAfterRenameFiles([In] int cProjects, [In] int cFiles, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgszMkOldNames, [In] string[] rgszMkNewNames, [In] VSRENAMEFILEFLAGS[] rgFlags)
        {
            for (int i = 0; i < cProjects; i++)
            {
                IVsSccProject2 project = rgpProjects[i] as IVsSccProject2;
                IVsHierarchy projectHierarchy = rgpProjects[i] as IVsHierarchy;

                string relativeProjectPath = null;
                
                // A project that does not implement IVsSccProject2 is treated as the solution, and
                // its renames are run against the solution hierarchy.
                if (project == null)
                {
                    projectHierarchy = _provider.GetSolutionHierarchy();
                    relativeProjectPath = _provider.GetSolutionFileName();
                }
                else if (project != null)
                {
                    relativeProjectPath = _provider.GetProjectFileName(project, false);
                }
                else
                {
                    continue;
                }

                // Project i owns the files from rgFirstIndices[i] up to the first index of the
                // next project; the last project runs up to cFiles. With cProjects 2, cFiles 5 and
                // rgFirstIndices {0, 3}, the first project gets files 0 to 2 and the second gets
                // files 3 and 4.
                int first = rgFirstIndices[i];
                int length = cFiles;
                if (i < cProjects - 1)
                    length = rgFirstIndices[i + 1];

                for (int j = first; j < length; ++j)
                {
                    // Excluded files are renamed in the project only; no repository rename is
                    // issued for them.
                    if (!isFileExcluded(rgszMkOldNames[j]))
                    {
                        IList<VSITEMSELECTION> nodeList = GetControlledProjectsContainingFile(rgszMkNewNames[j]);
                        _solutionCache.ExecRename(_provider.GetMainWindowPtr(), projectHierarchy, rgszMkOldNames[j], rgszMkNewNames[j], ref nodeList);
                    }
                }
            }

            return VSConstants.S_OK;
        }
        
        /// <summary>
        /// Asks the source control client if the given directories can be renamed.
        /// </summary>
        /// <param name="pProject">IVsProject object</param>
        /// <param name="cDirs">number of files to be renamed</param>
        /// <param name="rgszMkOldNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgszMkNewNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgFlags">flag for querying renaming directories</param>
        /// <param name="pSummaryResult">VSQUERYRENAMEDIRECTORYRESULTS</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>E_NOTIMPL</returns>
        public int  OnQueryRenameDirectories([In] IVsProject pProject, [In] int cDirs, [In] string[] rgszMkOldNames, [In] string[] rgszMkNewNames, [In] VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags, [Out] VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult, [Out] VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called after renaming directories in a project, with source control integration.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cDirs">number of directories</param>
        /// <param name="rgpProjects">array of project files in solution</param>
        /// <param name="rgFirstIndices">size cProjects</param>
        /// <param name="rgszMkOldNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgszMkNewNames">array of full paths to the files that will be renamed</param>
        /// <param name="rgFlags">flag for renaming directories</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnAfterRenameDirectories([In] int cProjects, [In] int cDirs, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgszMkOldNames, [In] string[] rgszMkNewNames, [In] VSRENAMEDIRECTORYFLAGS[] rgFlags)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Called after changes have been made to source-code status.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cFiles">number of files in the rgpszMkDocuments array</param>
        /// <param name="rgpProjects">array; corresponding projects of files</param>
        /// <param name="rgFirstIndices">size cProjects; gives offset into cProjects at which files of new project occur</param>
        /// <param name="rgpszMkDocuments">array of files</param>
        /// <param name="rgdwSccStatus">array of tagVsSccStatus values</param>
        /// <returns>E_NOTIMPL</returns>
        public int OnAfterSccStatusChanged([In] int cProjects, [In] int cFiles, [In] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In] string[] rgpszMkDocuments, [In] uint[] rgdwSccStatus)
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region Bulk File Handing Functions  *** NON VSIP API ***

        /// <summary>
        /// Called before doing mass File Operations
        /// </summary>
        /// <param name="grfRequiredAccess">action ie: Save, Add, Move</param>
        /// <param name="cFiles"></param>
        /// <param name="rgpszMkDocuments"></param>
        /// <returns>0 as success</returns>
        public int HandsOffFiles([In] uint grfRequiredAccess, [In] int cFiles, [In] string[] rgpszMkDocuments)
        {
            // Marks the start of a bulk file operation. Until HandsOnFiles, removal prompts offer
            // Yes to All and Cancel, remembered answers carry across calls, and approved removals
            // are held back in _bulkOperation_RemoveFiles.
            _bulkOperation_IsAllowed = true;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after doing mass File Operations
        /// </summary>
        /// <param name="cFiles"></param>
        /// <param name="rgpszMkDocuments"></param>
        /// <returns>0 as success</returns>
        public int HandsOnFiles([In] int cFiles, [In] string[] rgpszMkDocuments)
        {
            // execute the pending bulk removals
            if (_bulkOperation_RemoveFiles.Count > 0)
            {
                foreach (IVsHierarchy hier in _bulkOperation_RemoveFiles.Keys)
                {
                    List<string> filesToRemove = _bulkOperation_RemoveFiles[hier] as List<string>;
                    if (filesToRemove != null && filesToRemove.Count > 0)
                    {
                        IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();
                        _solutionCache.ExecRemove(_provider.GetMainWindowPtr(), hier, filesToRemove, ref returnedNodes);
                    }
                }
                _bulkOperation_RemoveFiles.Clear();
            }

            // The answer and the bulk flag are reset together, so the next removal outside a bulk
            // operation starts with no remembered answer.
            _bulkOperation_PromptResult = -1;
            _bulkOperation_IsAllowed = false;

            return VSConstants.S_OK;
        }
        #endregion

        #region Batch Add File Handling Functions   *** NON VSIP API ***
        /// <summary>
        /// Called at the beginning of a batch of query events.
        /// </summary>
        /// <returns></returns>
        public int OnBeginQueryBatch()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a batch of query events is cancelled.
        /// </summary>
        /// <returns></returns>
        public int OnCancelQueryBatch()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called at the end of a batch of query events.
        /// </summary>
        /// <param name="pfActionOK">always 1</param>
        /// <returns></returns>
        public int OnEndQueryBatch([Out] out int pfActionOK)
        {   
            pfActionOK = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Call the source control client to ask whether new files can be added to a project.
        /// </summary>
        /// <param name="pProject">IVsProject object (solution)</param>
        /// <param name="cFiles">number of files to be added</param>
        /// <param name="rgpszNewMkDocuments">array of the files to be added</param>
        /// <param name="rgpszSrcMkDocuments">array of source files to be added</param>
        /// <param name="rgFlags">flags that determine source-control track behavior</param>
        /// <param name="pSummaryResult">summary of all results</param>
        /// <param name="rgResults">array of results</param>
        /// <returns>0 if success</returns>
        public int OnQueryAddFilesEx([In]IVsProject pProject, [In] int cFiles, [In, Out] string[] rgpszNewMkDocuments, [In, Out] string[] rgpszSrcMkDocuments, [In, Out] VSQUERYADDFILEFLAGS[] rgFlags, [Out] VSQUERYADDFILERESULTS[] pSummaryResult, [Out] VSQUERYADDFILERESULTS[] rgResults)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after a new file has been added to the solution, with source control integration.
        /// </summary>
        /// <param name="cProjects">number of projects</param>
        /// <param name="cFiles">number of files to be added</param>
        /// <param name="rgpProjects">Array of project files in solution</param>
        /// <param name="rgFirstIndices">size cProjects</param>
        /// <param name="rgpszMkDocuments">array of new file names to add</param>
        /// <param name="rgFlags">flags that determine source-control track behavior</param>
        /// <returns>0 if success</returns>
        public int OnAfterAddFilesEx([In] int cProjects, [In] int cFiles, [In, Out] IVsProject[] rgpProjects, [In] int[] rgFirstIndices, [In, Out] string[] rgpszMkDocuments, [In, Out] VSADDFILEFLAGS[] rgFlags)
        {
            // The node list is shared by all projects of the call, so each refresh also carries
            // the nodes gathered for earlier projects.
            IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();

            for (int i = 0; i < cProjects; i++)
            {
                IVsSccProject2 project = rgpProjects[i] as IVsSccProject2;
                IVsHierarchy projectHierarchy = rgpProjects[i] as IVsHierarchy;
                // Projects that do not implement IVsSccProject2 are skipped, and their added files
                // are not cached.
                if (project != null)
                {
                    // Files are split per project exactly as in OnAfterRenameFiles. With cProjects
                    // 2, cFiles 4 and rgFirstIndices {0, 1}, the first project gets file 0 and the
                    // second gets files 1 to 3.
                    int first = rgFirstIndices[i];
                    int length = cFiles;
                    if (i < cProjects - 1)
                        length = rgFirstIndices[i + 1];

                    List<string> filesToRefresh = new List<string>();

                    for (int j = first; j < length; j++)
                    {
                        // get the added file name and add the file to the cache
                        string addedFile = rgpszMkDocuments[j];

                        // New files enter the cache as uncontrolled until the refresh below
                        // reports their real status.
                        _solutionCache.AddFileToProjectCache(projectHierarchy, addedFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);

                        filesToRefresh.Add(addedFile);

                        foreach (VSITEMSELECTION node in GetControlledProjectsContainingFile(addedFile))
                        {
                            nodeList.Add(node);
                        }
                    }

                    // refresh the added files so their status is up to date
                    if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && _solutionCache.DoesControllableObjectExist())
                    {
                        _solutionCache.ExecRefresh(filesToRefresh, ref nodeList);
                    }

                    IntPtr pWindow = _provider.GetMainWindowPtr();
                    IList<VSITEMSELECTION> returnedNodes = new List<VSITEMSELECTION>();

                    List<string> filesToCheckOut = new List<string>();

                    // added files that are already controlled get checked out
                    foreach (string file in filesToRefresh)
                    {
                        // Status is read after the refresh. While disconnected no refresh runs,
                        // the files stay uncontrolled, and nothing is checked out.
                        if (GetFileStatus(file) == SSCMVSIPControlStatus.scsControlled)
                        {
                            filesToCheckOut.Add(file);
                        }
                    }

                    if(filesToCheckOut.Count > 0)
                    {
                        _solutionCache.ExecCheckOut(pWindow, filesToCheckOut, "", ref returnedNodes);
                    }
                }
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region Web Site Support Functions    *** NON VSIP API ***
        /// <summary>
        /// Called when adding a web project from source control client (see IVsSccControlNewSolution).
        /// </summary>
        /// <param name="bstrLocalPath">local directory path</param>
        /// <param name="bstrDatabasePath">resolved database location</param>
        /// <param name="bstrAuxiliarPath">auxiliary source control path</param>
        /// <param name="bstrProviderName">provider name</param>
        /// <param name="bstrDebuggingPath">URL for debug server</param>
        /// <returns>0 if success</returns>
        public int AddWebProjectFromSourceControl([In] string bstrLocalPath, [In] string bstrDatabasePath, [In] string bstrAuxiliarPath, [In] string bstrProviderName, [In] string bstrDebuggingPath)
        {
            // bstrLocalPath is the complete path to the location we need to open
            _solutionCache.OpenControlledProjectsInLocalDirectory(bstrLocalPath, _provider.GetMainWindowPtr());

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when browsing for location
        /// </summary>
        /// <param name="pbstrLocationDescription">string outlining location browsing</param>
        /// <param name="pbstrLocalPath">local directory path</param>
        /// <param name="pbstrDatabasePath">resolved database location</param>
        /// <param name="pbstrAuxiliarPath">auxiliary source control path</param>
        /// <param name="pbstrProviderName">provider name</param>
        /// <returns>0 if success</returns>
        public int BrowseForServerLocation(out string pbstrLocationDescription, out string pbstrLocalPath, out string pbstrDatabasePath, out string pbstrAuxiliarPath, out string pbstrProviderName)
        {
            pbstrLocalPath = "";
            _solutionCache.BrowseRepositoriesForWebProject(_provider.GetMainWindowPtr(), ref pbstrLocalPath);
            pbstrLocationDescription = "The project sucks.";
            pbstrDatabasePath = "";
            pbstrAuxiliarPath = "";
            pbstrProviderName = "";
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when checking if IsAddWebProjectSupported.
        /// </summary>
        /// <param name="pfResult">out argument for bool</param>
        /// <returns>0 if success</returns>
        public int IsAddWebProjectSupported(out bool pfResult)
        {
            // return true always...
            pfResult = true;

            return VSConstants.S_OK;
        }
        #endregion

        #region Add To Surround  *** NON VSIP API ***
        /// <summary>
        /// Called when IVsSccControlNewSolution's Add to Surround is clicked.
        /// </summary>
        /// <returns>0 if success</returns>
        public int AddNewSolutionToSourceControl()
        {
            // add the projects then call to Surround to handle the adding

            Hashtable hashUncontrolledProjects = _provider.GetLoadedControllableProjectsEnum();
            foreach (IVsHierarchy hier in hashUncontrolledProjects.Keys)
            {
                string relativeProjectPath = _provider.GetRelativeProjectFileNameToSolution(hier);                

                string projNameHier = _provider.GetProjectName(hier);
                string projFileHier = _provider.GetProjectFileName((IVsSccProject2)hier, false);

                // Projects enter the cache as controlled and their files as uncontrolled before
                // ExecAddSolutionToSurround runs.
                _solutionCache.AddProjectToCache(hier, projNameHier, projFileHier, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);

                IList<string> projectFiles = _provider.GetProjectFiles((IVsSccProject2)hier);
                foreach (string file in projectFiles)
                {
                    _solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
                }
            }

            ExecAddSolutionToSurround(_provider.GetMainWindowPtr());

            LoadPendingChangesWindowSettings();
            ShowPendingChangesToolWindow(false);

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to get the display text for the add action.
        /// </summary>
        /// <returns>0 if success</returns>
        public int GetDisplayStringForAction(out string pbstrActionName)
        {
            pbstrActionName = "Add to Surround SCM";
            return VSConstants.S_OK;
        }
        #endregion

        #region File/network interfaces (mostly not implemented)
        /// <summary>
        /// Called when IVsSccEnlistmentPathTranslation.TranslateEnlistmentPathToProjectPath
        /// </summary>
        /// <param name="lpszEnlistmentPath">Path to the enlistment area is clicked</param>
        /// <param name="pbstrProjectPath">Path to the enlistment area no UI</param>
        /// <returns>0 if success</returns>
        public int TranslateEnlistmentPathToProjectPath([In] string lpszEnlistmentPath, out string pbstrProjectPath)
        {
            // Paths are returned unchanged in both directions, and the UNC form equals the plain
            // path.
            pbstrProjectPath = lpszEnlistmentPath;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when IVsSccEnlistmentPathTranslation.TranslateProjectPathToEnlistmentPath
        /// </summary>
        /// <param name="lpszProjectPath">Path to the enlistment area is clicked</param>
        /// <param name="pbstrEnlistmentPath">Path to the network</param>
        /// <param name="pbstrEnlistmentPathUNC">UNC path</param>
        /// <returns>0 if success</returns>
        public int TranslateProjectPathToEnlistmentPath([In] string lpszProjectPath, out string pbstrEnlistmentPath, out string pbstrEnlistmentPathUNC)
        {
            pbstrEnlistmentPath = lpszProjectPath;
            pbstrEnlistmentPathUNC = lpszProjectPath;

            return VSConstants.S_OK;
        }
        #endregion

        #region Glyph functions

        /// <summary>
        /// Called when IVsSccGlyphs.GetCustomGlyphList
        /// </summary>
        /// <param name="BaseIndex">index base on total of the number of common glyphs</param>
        /// <param name="pdwImageListHandle">new modified image handle</param>
        /// <returns>0 if success</returns>
        public int GetCustomGlyphList([In] uint BaseIndex, out IntPtr pdwImageListHandle)
        {
            // get the custom list from the provider which holds them
            System.Windows.Forms.ImageList imageList = SSCMVSIPGlyphManager.GetImageList();
            pdwImageListHandle = imageList.Handle;

            // set the custom base index to be copied into the preexisting ID mapping
            // the index base begins with the total count of the common glyphs
            SSCMVSIPGlyphManager.BaseIndex = BaseIndex;

            return VSConstants.S_OK;
        }

        #endregion

        #region Control Add File Support  *** NON VSIP API ***
        /// <summary>
        /// Called when adding items from source control.
        /// </summary>
        /// <param name="pProject">Project</param>
        /// <param name="itemidLoc">Item Id</param>
        /// <param name="cFilesToAdd">Files</param>
        /// <param name="rgpszFilesToAdd">names of files</param>
        /// <param name="hwndDlgOwner"></param>
        /// <param name="grfEditorFlags"></param>
        /// <param name="rguidEditorType"></param>
        /// <param name="pszPhysicalView"></param>
        /// <param name="rguidLogicalView"></param>
        /// <param name="pResult"></param>
        /// <returns>Return code on success 0</returns>
        public int AddItemFromSourceControl([In] IVsProject pProject, [In] uint itemidLoc, [In] uint cFilesToAdd, [In] string[] rgpszFilesToAdd, [In] IntPtr hwndDlgOwner, [In] uint grfEditorFlags, [In] ref Guid rguidEditorType, [In] string pszPhysicalView, [In] ref Guid rguidLogicalView, [Out] VSADDRESULT[] pResult)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when trying to add a project from source control.
        /// </summary>
        /// <param name="pszProjectStoreUrl"></param>
        /// <returns>Returns 0</returns>
        public int AddProjectFromSourceControl([In] string pszProjectStoreUrl)
        {
            // this will call to the Surround Client and open the proper add project function
            ExecAddProjectFromSurround(_provider.GetMainWindowPtr());
            return VSConstants.S_OK;
        }

        /// <summary>
        /// called when trying to add a project from source control.
        /// </summary>
        /// <param name="vsofsdDlg">UI Dialog type choice</param>
        /// <param name="pbstrNamespaceGUID">GUID for namespace - we don't need one</param>
        /// <param name="pbstrTrayDisplayName">Display name for the tray</param>
        /// <param name="pbstrProtocolPrefix">Prefix for the protocol on the tray item</param>
        /// <returns>Returns 0</returns>
        public int GetNamespaceExtensionInformation([In] int vsofsdDlg, out string pbstrNamespaceGUID, out string pbstrTrayDisplayName, out string pbstrProtocolPrefix)
        {
            pbstrNamespaceGUID = "";

            pbstrProtocolPrefix = "";

            pbstrTrayDisplayName = "";

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Open a solution from source control, shown in the recent active solutions
        /// </summary>
        /// <param name="pszSolutionStoreUrl">path to solution</param>
        /// <returns>Returns 0</returns>
        public int OpenSolutionFromSourceControl([In] string pszSolutionStoreUrl)
        {
            // this will call to the Surround Client and open the proper open solution function
            ExecOpenSolutionFromSurround(_provider.GetMainWindowPtr());

            return VSConstants.S_OK;
        }
        #endregion

        #region Enlistment Functions

        /// <summary>
        /// Called when dealing with when a source control centralized project is sent
        /// </summary>
        /// <param name="pvscecEnlistmentChoice">Enlistment choice to take on</param>
        /// <returns>0 on success</returns>
        public int GetEnlistmentChoice([Out] VSSCCENLISTMENTCHOICE[] pvscecEnlistmentChoice)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when handling browsing for project enlistments (directories) from the IDE
        /// </summary>
        /// <param name="lpszProjectPath">Path onto the UI</param>
        /// <param name="lpszInitialEnlistment">Initial enlistment to store</param>
        /// <param name="pbstrChosenEnlistment">Chosen enlistment</param>
        /// <param name="pbstrChosenEnlistmentUNC">Chosen enlistment UNC</param>
        /// <returns>0 on success</returns>
        public int BrowseEnlistment([In] string lpszProjectPath, [In] string lpszInitialEnlistment, out string pbstrChosenEnlistment, out string pbstrChosenEnlistmentUNC)
        {
            // empty files...
            pbstrChosenEnlistment = "";
            pbstrChosenEnlistmentUNC = "";
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when starting or resuming a session - or activating the provider
        /// </summary>
        /// <param name="lpszProjectPath">Path onto the UI</param>
        /// <param name="pbstrDefaultEnlistment">Default enlistment place for the user</param>
        /// <param name="pbstrDefaultEnlistmentUNC">Default enlistment place for the user (UNC)</param>
        /// <returns>0 on success</returns>
        public int GetDefaultEnlistment([In] string lpszProjectPath, out string pbstrDefaultEnlistment, out string pbstrDefaultEnlistmentUNC)
        {
            pbstrDefaultEnlistment = "";
            pbstrDefaultEnlistmentUNC = "";
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to get enlistment options
        /// </summary>
        /// <param name="pvscefoOptions">options passed by the IDE</param>
        /// <returns>0 on success</returns>
        public int GetEnlistmentFactoryOptions(out uint pvscefoOptions)
        {
            // default it to this...
            pvscefoOptions = (uint)__VSSCCENLISTMENTFACTORYOPTIONS.VSSCC_EFO_CANBROWSEENLISTMENTPATH;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after an enlistment was created finishing the user interaction
        /// </summary>
        /// <param name="lpszProjectPath">Path onto the UI</param>
        /// <param name="lpszEnlistment">enlistment location</param>
        /// <param name="lpszEnlistmentUNC">enlistment location UNC translation</param>
        /// <returns>0 on success</returns>
        public int OnAfterEnlistmentCreate([In] string lpszProjectPath, [In] string lpszEnlistment, [In] string lpszEnlistmentUNC)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before an enlistment was created finishing the user interaction
        /// </summary>
        /// <param name="lpszProjectPath">Path onto the UI</param>
        /// <param name="lpszEnlistment">enlistment location</param>
        /// <param name="lpszEnlistmentUNC">enlistment location UNC translation</param>
        /// <returns>0 on success</returns>
        public int OnBeforeEnlistmentCreate([In] string lpszProjectPath, [In] string lpszEnlistment, [In] string lpszEnlistmentUNC)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Used to validate an enlistment from source control
        /// </summary>
        /// <param name="fQuick">flags</param>
        /// <param name="lpszProjectPath">Path onto the UI</param>
        /// <param name="lpszChosenEnlistment">enlistment location</param>
        /// <param name="pbstrChosenEnlistmentUNC">enlistment location UNC translation</param>
        /// <param name="pfValidEnlistment">valid</param>
        /// <returns>0 on success</returns>
        public int ValidateEnlistmentEdit([In] int fQuick, [In] string lpszProjectPath, [In] string lpszChosenEnlistment, out string pbstrChosenEnlistmentUNC, out int pfValidEnlistment)
        {                        
            // every enlistment is treated as valid
            pbstrChosenEnlistmentUNC = "";
            pfValidEnlistment = 1;
            return VSConstants.S_OK;
        }
        #endregion

        #region Server Path Handling Logic

        /// <summary>
        /// Called when browsing for a server path
        /// </summary>
        /// <param name="lpszServerPath">Server path to use is a UNC or full path UNC</param>
        /// <param name="pbstrNewServerPath">New Server path</param>
        /// <returns></returns>
        public int BrowseServerPath([In] string lpszServerPath, out string pbstrNewServerPath)
        {
            // null paths...
            pbstrNewServerPath = "";
            return VSConstants.S_OK;
        }
        #endregion

        /// <summary>
        /// Called when needing to get a binding
        /// </summary>
        /// <param name="pvscpbBinding">Binding</param>
        /// <returns>0 if success</returns>
        public int GetProviderBinding([Out] VSSCCPROVIDERBINDING[] pvscpbBinding)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when looking for GetProviderBindingOptions
        /// </summary>
        /// <param name="pvscpboOptions">Option type switches.</param>
        /// <returns>0 if success.</returns>
        public int GetProviderBindingOptions(out uint pvscpboOptions)
        {
            pvscpboOptions = (uint)__VSSCCPROVIDERBINDINGOPTIONS.VSSCC_PBO_CANBROWSESERVERPATH;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when determining if we have a service provider passed into the source control type
        /// </summary>
        /// <param name="pguidService">Service the UI wants to pass on...</param>
        /// <returns>0 if success</returns>
        public int GetProviderService(out Guid pguidService)
        {
            // we want to return null
            pguidService = Guid.Empty;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when getting the provider session
        /// </summary>
        /// <param name="punkSession">Session object</param>
        /// <returns>0 if success</returns>
        public int GetProviderSession(out object punkSession)
        {
            punkSession = new object();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to translate an enlistment path.
        /// </summary>
        /// <param name="lpszPath">string containing the path</param>
        /// <param name="pfAlternateIsDisplay">boolean</param>
        /// <param name="pbstrAlternatePath">new path for the project</param>
        /// <returns></returns>
        public int TranslateEnlistmentPath([In] string lpszPath, out int pfAlternateIsDisplay, out string pbstrAlternatePath)
        {
            pfAlternateIsDisplay = 0;
            pbstrAlternatePath = "";

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to validate a server path edit.
        /// </summary>
        /// <param name="fQuick">Flag indicating the accuracy of the validation</param>
        /// <param name="lpszServerPath">path to the server</param>
        /// <param name="pfValidServer">a bool (int here) indicating true or false on whether its valid or not</param>
        /// <returns></returns>
        public int ValidateServerPathEdit([In] int fQuick, [In] string lpszServerPath, out int pfValidServer)
        {
            // Every server path is accepted as valid.
            pfValidServer = 1;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when IVsSccToolsOptions.GetSccToolsOption
        /// </summary>
        /// <param name="sctoOptionToBeSet">integer indicating which tool option is to be set</param>
        /// <param name="pvarValueToGet">the parameter used to set the tool option!</param>
        /// <returns>returns 0 if successfull</returns>
        public int GetSccToolsOption([In] SccToolsOptionsEnum sctoOptionToBeSet, out object pvarValueToGet)
        {
            pvarValueToGet = new object();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when IVsSccToolsOptions.SetSccToolsOption
        /// </summary>
        /// <param name="sctoOptionToBeSet"></param>
        /// <param name="varValueToBeSet"></param>
        /// <returns>returns 0 if successfull)</returns>
        public int SetSccToolsOption([In] SccToolsOptionsEnum sctoOptionToBeSet, [In] object varValueToBeSet)
        {
            return VSConstants.S_OK;
        }

        #region IVsToolWindowFactory Member
        /// <summary>
        /// Called when IVsToolWindowFactory.CreateToolWindow
        /// </summary>
        /// <param name="rguidPersistenceSlot">GUID of the tool</param>
        /// <param name="dwToolWindowId">window to the tool instance</param>
        /// <returns>returns 0 if successfull</returns>
        public int CreateToolWindow([In] ref Guid rguidPersistenceSlot, [In] uint dwToolWindowId)
        {
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsSccVirtualFolders Member
        /// <summary>
        /// Called when IVsSccVirtualFolders.GetVirtualFolders
        /// </summary>
        /// <param name="itemid">item id key</param>
        /// <param name="pCaStringsOut">calpolestr converted strings</param>
        /// <returns>returns 0 if successfull</returns>
        public int GetVirtualFolders([In] uint itemid, [Out] Microsoft.VisualStudio.OLE.Interop.CALPOLESTR[] pCaStringsOut)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when IVsSccVirtualFolders.IsItemChildOfVirtualFolder
        /// </summary>
        /// <param name="pszItemName">file name</param>
        /// <param name="pfResult">out param about the boolean</param>
        /// <returns>returns 0 if successfull</returns>
        public int IsItemChildOfVirtualFolder([In] string pszItemName, out bool pfResult)
        {
            pfResult = false;
            return VSConstants.S_OK;
        }
        #endregion

        #region SSCM Specific Service Functions    *** NON VSIP API ***
        /// <summary>
        /// Called from the provider when toggling the offline mode.
        /// </summary>
        /// <param name="pHier">project hierarchy to toggle</param>
        public void ToggleOfflineStatus(IVsHierarchy pHier)
        {
            // solution level
            if (pHier == null)
            {
                this._solutionCache.ToggleSolutionControlStatus();
            }
            
            this._solutionCache.ToggleProjectControlStatus(pHier);
        }

        /// <summary>
        /// Used to place projects under the source control of the repository.
        /// </summary>
        /// <param name="hashUncontrolledProjects">projects to add</param>
        /// <param name="addSolutionToSourceControl">Whether the solution is also to be added</param>
        public void AddProjectsToSourceControl(ref Hashtable hashUncontrolledProjects, bool addSolutionToSourceControl)
        {
            foreach (IVsHierarchy hier in hashUncontrolledProjects.Keys)
            {
                IVsSccProject2 sccProject = hier as IVsSccProject2;
                // The project name doubles as the SCC project name, and the auxiliary and local
                // paths are left empty.
                sccProject.SetSccLocation(_provider.GetProjectName(hier), "", "", _provider.ProviderName);

                _solutionCache.AddProjectToCache(hier, _provider.GetProjectName(hier), _provider.GetProjectFileName(sccProject, false), SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, SSCMVSIPControlStatus.scsControlled);

                // a web site project is removed from the cache again
                bool bWebProject = false;
                IList<string> projectFiles = _provider.GetProjectFiles((IVsSccProject2)hier);
                foreach (string file in projectFiles)
                {
                    if (file.StartsWith("http://") || file.StartsWith("ftp://"))
                    {
                        bWebProject = true;
                        break;
                    }
                    _solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
                }
                if (bWebProject)
                {
                    _solutionCache.ProjectObjects.Remove(hier);
                }
            }

            IntPtr pWindow = _provider.GetMainWindowPtr();
            string solutionPath = _provider.GetSolutionFileName();

            _solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
            _solutionCache.SolutionObject.SolutionFilePath = solutionPath;

            if (addSolutionToSourceControl)
            {
                ExecAddSolutionToSurround(pWindow);
            }
            else
            {
                // Window settings are saved only when projects are added without the solution.
                // They are reloaded in both cases at the end.
                _provider.SavePendingChangesWindowSettings();
                ExecAddProjectsToSurround(hashUncontrolledProjects, pWindow);
            }

            IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
            foreach (IVsHierarchy hier in hashUncontrolledProjects.Keys)
            {
                VSITEMSELECTION vt;
                vt.itemid = VSConstants.VSITEMID_ROOT;
                vt.pHier = hier;
                selectedNodes.Add(vt);
            }
            if (addSolutionToSourceControl)
            {
                VSITEMSELECTION vt;
                vt.itemid = VSConstants.VSITEMID_ROOT;
                // A node with a null hierarchy at VSITEMID_ROOT stands for the solution, the same
                // form GetControlledProjectsContainingFile uses.
                vt.pHier = null;
                selectedNodes.Add(vt);
            }

            _provider.RefreshNodesGlyphs(selectedNodes);
            _provider.LoadPendingChangesWindowSettings();
            ShowPendingChangesToolWindow(false);
        }

        /// <summary>
        /// This function clears the solution cache.
        /// </summary>
        public void ClearCache()
        {
            _solutionCache.ExecUninitialize();
        }
        #endregion

        #region SSCM Specific Helper Functions    *** NON VSIP API ***
        public IList<VSITEMSELECTION> GetControlledProjectsContainingFile(string file)
        {
            IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();

            // need to handle adding a solution file before handling projects
            if (file.CompareTo(_provider.GetSolutionFileName()) == 0)
            {
                // The solution file is matched by a case-sensitive comparison with the solution
                // path and is returned as one node with a null hierarchy.
                VSITEMSELECTION vt;
                vt.pHier = null;
                vt.itemid = VSConstants.VSITEMID_ROOT;
                nodeList.Add(vt);
            }
            else
            {
                _solutionCache.GetControlledProjectsContainingFile(nodeList, file);
            }

            return nodeList;
        }

        /// <summary>
        /// GetFileStatus is used to return the source control status for a given file.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>the file Status (enum)</returns>
        public SSCMVSIPControlStatus GetFileStatus(string filename)
        {
            return _solutionCache.GetControlStatusForFile(filename);
        }

        /// <summary>
        /// IsProjectControlled is used to determine whether the project
        /// is in the source control client (repository) or not.
        /// </summary>
        /// <param name="pHier">project to check</param>
        /// <returns>is project in Surround</returns>
        public bool IsProjectControlled(IVsHierarchy pHier)
        {
            // if called with null, then it is the solution
            if (pHier == null)
            {
                return _solutionCache.IsSolutionControlled();
            }

            return _solutionCache.IsProjectControlled(pHier);
        }

        /// <summary>
        /// IsProjectWebProject is used to determine whether the project
        /// is in a web project.
        /// </summary>
        /// <param name="pHier">project to check</param>
        /// <returns>is project a web project</returns>
        public bool IsProjectWebProject(IVsHierarchy pHier)
        {
            // if called with null, cannot be a web project
            if (pHier == null)
            {
                return false;
            }

            return _solutionCache.IsProjectWebProject(pHier);
        }

        /// <summary>
        /// IsProjectOffline is used to determine whether the project
        /// is in offline mode or not.
        /// </summary>
        /// <param name="pHier">project to check</param>
        /// <returns>is project offline</returns>
        public bool IsProjectOffline(IVsHierarchy pHier)
        {
            // if called with null, then it is the solution
            if (pHier == null)
            {
                return _solutionCache.IsSolutionOffline();
            }

            return _solutionCache.IsProjectOffline(pHier);
        }

        /// <summary>
        /// Called when querying for a solution binding property - support for binding and unbinding a solution
        /// </summary>
        public string GetSolutionBindingProperty()
        {
            return _solutionCache.GetSolutionBindingProperty();
        }

        /// <summary>
        /// Called when querying for a project binding property - support for binding and unbinding a project
        /// </summary>
        /// <param name="pHier">The IVsHierarchy for the project</param>
        /// <returns>string</returns>
        public string GetProjectBindingProperty(IVsHierarchy pHier)
        {
            return _solutionCache.GetProjectBindingProperty(pHier);
        }
        #endregion

        #region SSCM Specific Execution Functions    *** NON VSIP API ***
        public void ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles, bool bKeepAllCheckedOut, string strComments, ref IList<VSITEMSELECTION> selectedNodes)
        {
            // need to save the solution when check-out commanding is used
            if (_provider.GetSolution().SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0) != VSConstants.S_OK)
            {
                // Any result other than S_OK from the solution save, a cancel included, ends the
                // commit without a message.
                return;
            }

            // Items stay checked out when either the user option or the caller asks for it.
            _solutionCache.ExecCommitChanges(pWindow, checkedOutFiles, newlyAddedFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut || bKeepAllCheckedOut, strComments, ref selectedNodes, false);
        }

        public void ExecCheckIn(IntPtr pWindow, List<string> checkedOutFiles, ref IList<VSITEMSELECTION> selectedNodes)
        {
            // need to save the solution when check-out commanding is used
            if (_provider.GetSolution().SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0) != VSConstants.S_OK)
            {
                // As in ExecCommitChanges, the check-in only goes ahead after the solution was
                // saved.
                return;
            }

            // Check-in from here always sends an empty comment.
            string comments = "";
            _solutionCache.ExecCheckIn(pWindow, checkedOutFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, comments, ref selectedNodes);
        }

        public void ExecCheckOut(IntPtr pWindow, List<string> filenames, string comments, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecCheckOut(pWindow, filenames, comments, ref selectedNodes);
        }

        public void ExecAttachToTTPro(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecAttachToTTPro(pWindow, filenames, ref selectedNodes);
        }

        public void ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecUndoCheckOut(pWindow, filenames, ref selectedNodes);
        }

        public void ExecGet(IntPtr pWindow, List<string> filenames, bool bGetCheckedOutVersion, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecGet(pWindow, filenames, ref selectedNodes);
        }

        public void ExecViewHistory(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecViewHistory(pWindow, filename, ref selectedNodes);
        }

        public void ExecLabel(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecLabel(pWindow, filenames, ref selectedNodes);
        }

        public void ExecMerge(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecMerge(pWindow, filename, ref selectedNodes);
        }

        public void ExecChangeState(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes, string stateName)
        {
            _solutionCache.ExecChangeState(pWindow, filenames, ref selectedNodes, stateName);
        }

        public string[] ExecGetStates()
        {
            return _solutionCache.ExecGetStates();
        }

        public void ExecRefresh()
        {
            _solutionCache.ExecRefresh();
        }

        public void ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecRefresh(filesToRefresh, ref selectedNodes);
        }

        public void ExecShowRefreshStartedMessage()
        {
            _solutionCache.ExecShowRefreshStartedMessage();
        }

        public void ExecShowRefreshCompleteMessage()
        {
            _solutionCache.ExecShowRefreshCompleteMessage();
        }

        public void ExecRefreshStates()
        {
            _solutionCache.QueryStateInfo(null);
        }
        
        public void ExecDiff(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecDiff(pWindow, filename, ref selectedNodes);
        }

        public void ExecAnnotate(IntPtr pWindow, string filename)
        {
            _solutionCache.ExecAnnotate(pWindow, filename);
        }

        public void ExecShowInSurround(string filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecShowInSurround(filename, ref selectedNodes);
        }

        public void ExecProperties(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExecProperties(pWindow, filename, ref selectedNodes);
        }

        public void ExecRunSurroundClient()
        {
            _solutionCache.ExecRunSurroundClient();
        }

        public SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
        {
            return _solutionCache.ExecOpenSolutionFromSurround(pWindow);
        }

        public SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
        {
            return _solutionCache.ExecAddProjectFromSurround(pWindow);
        }

        public void ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
        {
            _solutionCache.ExecAddProjectsToSurround(projectHierarchies, pWindow);
        }

        public void ExecAddSolutionToSurround(IntPtr pWindow)
        {
            _solutionCache.ExecAddSolutionToSurround(pWindow);
        }

        public void ExecViewChangelists(IntPtr pWindow)
        {
            _solutionCache.ExecViewChangelists(pWindow);
        }

        public void ExecConnect(IntPtr pWindow, bool bForcePrompt)
        {
            _solutionCache.ExecConnect(pWindow, bForcePrompt);
        }

        public void ExecDisconnect()
        {
            _solutionCache.ExecDisconnect();
        }

        public void ExecBind(IVsHierarchy pHier, IntPtr pWindow, out string strStatus, out string strBranch, out string strRepository)
        {
            _solutionCache.ExecBind(pHier, pWindow, out strStatus, out strBranch, out strRepository);
        }

        public void ExecUnbind(IVsHierarchy pHier, IntPtr pWindow)
        {
            _solutionCache.ExecUnbind(pHier);
        }

        public void ExecRefreshBindingInfo(IntPtr pWindow)
        {
            _solutionCache.ExecRefreshBindingInfo();
        }

        public void ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
        {
            _solutionCache.ExecDisplayAdvancedDialog(pWindow, commandType);
        }

        public void ExecCreateDirectoryForProject(string projectBranch, string projectRepo, string projectPath)
        {
            _solutionCache.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
        }
        #endregion

        #region SurroundSCM Store Functionality

        /// <summary>
        /// Clears the source control properties stored in the solution and marks
        /// the solution and its projects as uncontrolled.
        /// </summary>
        public void ClearSolutionProperties()
        {
            // The force flag is raised only for the duration of SetSolutionProperties and is
            // lowered again before the second save.
            _provider.ForceClearSolutionProperties = true;
            SetSolutionProperties();
            _provider.ForceClearSolutionProperties = false;
            _provider.GetSolution().SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

            // Statuses are set to uncontrolled last, because SetSolutionProperties has just marked
            // the solution and every project as checked out.
            _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
            foreach (SSCMVSIPCachedProjectObject project in _solutionCache.ProjectObjects.Values)
            {
                project.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
            }
        }

        /// <summary>
        /// Makes a modification to the solution to save the solutions properties as dirty,
        /// such that it can be checked in or out (applies to regular and web projects).
        /// </summary>
        public void SetSolutionProperties()
        {
            // The solution and every cached project are marked checked out before the save and
            // remain so afterwards.
            _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
            foreach (SSCMVSIPCachedProjectObject project in _solutionCache.ProjectObjects.Values)
            {
                project.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
            }
            _provider.SolutionHasDirtyProps = true;
            _provider.GetSolution().SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
        }

        public void SetSolutionProperties(List<SSCMVSIPCachedProjectObject> listProjects)
        {
            // Only the solution's status is restored after the save. The listed projects remain
            // checked out.
            SSCMVSIPControlStatus solutionStatus = _solutionCache.SolutionObject.ControlStatus;
            
            _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
            foreach (SSCMVSIPCachedProjectObject project in listProjects)
            {
                project.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
            }
            _provider.SolutionHasDirtyProps = true;
            _provider.GetSolution().SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

            _solutionCache.SolutionObject.ControlStatus = solutionStatus;
        }        

        #endregion

        #region Public Accessors/Mutators

        public bool Active
        {
            get
            {
                return _active;
            }
        }

        public string LoadingControlledSolutionLocation
        {
            get
            {
                return _loadingControlledSolutionLocation;
            }
            set
            {
                _loadingControlledSolutionLocation = value;
            }
        }

        public SSCMVSIPCache Cache
        {
            get
            {
                return _solutionCache;
            }
        }

        public List<string> LoadingControlledProjectNames
        {
            get
            {
                return _loadingControlledProjectNames;
            }
        }

        public List<string> LoadingControlledProjectUniqueNames
        {
            get
            {
                return _loadingControlledProjectUniqueNames;
            }
        }

        public List<string> LoadingControlledProjectPaths
        {
            get
            {
                return _loadingControlledProjectPaths;
            }
        }

        public SSCMVSIPProvider Provider
        {
            get
            {
                return _provider;
            }
        }
        
        public void StartBlockingSolutionClose()
        {
            _solutionManager.StartBlocking();
        }

        public void ReleaseSolutionCloseBlocking()
        {
            _solutionManager.ReleaseBlock();
        }

        public void ResetCloseBlocking()
        {
            _solutionManager.ResetBlocking();
        }
        #endregion

        #region SSCMVSIPIssueRelatedCommandHandler Interface

        public bool IsIssuePlugInActive()
        {
            return _solutionCache.IsIssuePlugInActive();
        }

        public bool IsTestTrackIntegrationEnabled()
        {
            return _solutionCache.IsTestTrackIntegrationEnabled();
        }

        #endregion
        #region SSCMVSIPSurroundExcludeRelatedCommandHandler Interface
        public bool isFileExcluded(string file)
        {
            return _solutionCache.isFileExcluded(file);
        }

        public void AddFileToExcludedList(string file)
        {
            _solutionCache.AddFileToExcludedList(file);
        }

        #endregion


        public void ExcludeFromSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.ExcludeFromSurround(filenames, ref selectedNodes);

        }

        public void BindToSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            _solutionCache.BindToSurround(filenames, ref selectedNodes);
        }


        public void getExcludedFilesList(ref List<string> filenames)
        {
            _solutionCache.getExcludedFilesList(ref filenames);
        }




        #region Logging and Tool Window Helpers

        public IVsActivityLog Logger
        {
            get
            {
                // A failed lookup leaves _log null, so the service is looked up again on the next
                // access.
                if (_log == null)
                {
                    try
                    {
                        _log = Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
                    }
                    catch
                    {
                        _log = null;
                    }
                }

                return _log;
            }
        }

        // logging messages
        public void LogMessage(string sMessage)
        {
            if (Logger != null)
            {
                // The source field of each log entry is this object's ToString().
                Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION, ToString(), sMessage);
            }
        }

        // logging errors
        public void LogError(string sError)
        {
            if (Logger != null)
            {
                Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR, ToString(), sError);
            }
        }

        public void LogException(Exception exception)
        {
            if (exception != null)
            {
                // Message and stack trace go into one error entry. A null exception writes
                // nothing.
                string sError = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
                LogError(sError);
            }
        }

        /// <summary>
        /// The pending changes window helpers below log any exception instead of passing it on, so
        /// a window failure never aborts the solution or provider event that called them.
        /// </summary>
        private void UpdatePendingChangesToolWindow()
        {
            try
            {
                _provider.UpdatePendingChangesToolWindow(false);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private void UpdatePendingChangesToolWindow(IVsProject2 project)
        {
            try
            {
                // The project is passed as a one-element array together with an empty file list.
                IVsProject[] projects = new IVsProject[1];
                projects[0] = project;
                _provider.UpdatePendingChangesToolWindow(new List<string>(), projects);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private void ClearPendingChangesToolWindow()
        {
            try
            {
                _provider.ClearPendingChangesToolWindow();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }        

        private void HidePendingChangesToolWindow()
        {
            try
            {
                _provider.HidePendingChangesToolWindow();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private void ShowPendingChangesToolWindow(bool bNoRefresh)
        {
            try
            {
                _provider.ShowPendingChangesToolWindow(bNoRefresh);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private void LoadPendingChangesWindowSettings()
        {
            try
            {
                _provider.LoadPendingChangesWindowSettings();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }
        #endregion
        #endregion
    }
}

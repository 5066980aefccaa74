using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Summary description for SSCMVSIPCache.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPCache
    {
        /// <summary>
        /// Supplies the Provider (output window, hierarchies, glyph refresh, main window handle)
        /// and the solution-close blocking calls. The one-argument constructor sets it; the
        /// parameterless one leaves it null.
        /// </summary>
        private SSCMVSIPProviderService _providerService = null;
        /// <summary>
        /// Opaque native pointer that VsipInitialize fills through its ref argument. The native
        /// calls that follow receive it, and the batch manager is handed the same value once
        /// initialization succeeds.
        /// </summary>
        private unsafe void * _connectionContext = null;
        /// <summary>
        /// Starts as invalidConnection, so the first ValidateConnectionStatus call runs
        /// initialization and connect. The idle timer moves it to idleConnection and ExecDisconnect
        /// to workingDisconnected.
        /// </summary>
        private SSCMVSIPConnectionStatus _connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
        /// <summary>
        /// Login name returned by VsipConnect; it is handed back to VsipDisconnect and cleared by
        /// ExecDisconnect and by a successful ExecUninitialize.
        /// </summary>
        private String _connectionName = "";
        /// <summary>
        /// Server text returned by VsipConnect and passed back to VsipDisconnect; ExecDisconnect
        /// keeps it, ExecUninitialize and ClearCache clear it.
        /// </summary>
        private String _connectionServer = "";
        /// <summary>
        /// Cached solution entry; besides binding and status it owns the excluded-file list used by
        /// isFileExcluded, so replacing it in ClearCache also replaces that list.
        /// </summary>
        private SSCMVSIPCachedSolutionObject _solutionObject = null;
        /// <summary>
        /// Maps each project's IVsHierarchy, compared by reference, to its
        /// SSCMVSIPCachedProjectObject. Hashtable enumeration order is unspecified, which matters
        /// wherever a loop below stops at the first match.
        /// </summary>
        private SSCMVSIPLockableHashtable _projectObjects = null;
        /// <summary>
        /// Set after VsipInitialize returns OK and cleared by ExecUninitialize and ClearCache.
        /// ValidateConnectionStatus and ExecConnect use it to decide whether initialization must
        /// run first, and ExecResetProjectMappings sends nothing without it.
        /// </summary>
        private bool _dllIsInitialized = false;
        /// <summary>
        /// Buffer with room for 256 characters that VsipShowAdvancedDlg fills;
        /// GetAdvancedOptionsStringForCommandType hands the text to one matching command and then
        /// empties it.
        /// </summary>
        private StringBuilder _lastAdvancedOptions = new StringBuilder(256);
        /// <summary>
        /// The command type the stored advanced options belong to; cmdInvalid means no options are
        /// pending.
        /// </summary>
        private SSCMVSIPCommandType _lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;
        /// <summary>
        /// Created on first use by CreateRefreshBackgroundThread when the background-refresh user
        /// option is on; stays null otherwise.
        /// </summary>
        private SSCMVSIPRefreshThread _threadRefresh;
        /// <summary>
        /// Holds the count from VsipGetStateCount, then the value VsipGetStates returns.
        /// </summary>
        private int _total_states = 0;
        /// <summary>
        /// Filled from the flag VsipConnect writes through its pointer argument on each connect
        /// attempt, successful or not.
        /// </summary>
        private bool _allowLazyLocking = false;
        /// <summary>
        /// Timer whose Elapsed handler marks the connection idle; ConnectionTimerReset restarts its
        /// full interval after successful server calls.
        /// </summary>
        private System.Timers.Timer _connectionTimer;
        /// <summary>
        /// 60 × 60 × 1000 = 3,600,000 milliseconds of quiet before the connection is flagged idle.
        /// </summary>
        private const int TIMEOUT_INTERVAL = (60 * 60 * 1000); // 1 hr.
        /// <summary>
        /// Per-file workflow state store, filled by QueryStateInfo and read by the state-list
        /// functions near the end of the class.
        /// </summary>
        private SSCMVSIPStateCache _stateCache;
        /// <summary>
        /// Groups adds and check-ins into batches for ExecCommitChanges and AddProjectsToSurround;
        /// it receives the native context and solution root after initialization.
        /// </summary>
        private SSCMVSIPBatchManager _batchManager;
        /// <summary>
        /// Holds ignore-list names and contents loaded by SetIgnoredFileSettings.
        /// </summary>
        private SSCMVSIPIgnoredFileManager _ignoredFileManager;
        /// <summary>
        /// Activity log service, fetched lazily by the Logger property.
        /// </summary>
        private IVsActivityLog _log;

        ///
        /// SSCMVSIPCache constructor
        ///
		public unsafe SSCMVSIPCache()
        {
			// Builds the same cache objects as the other constructor, but the provider service
			// stays null and the batch manager is created with null, so members that go through
			// _providerService need the one-argument constructor.
			_solutionObject = new SSCMVSIPCachedSolutionObject();
			_projectObjects = new SSCMVSIPLockableHashtable();
			// The state cache keeps a back-reference to this cache.
			_stateCache = new SSCMVSIPStateCache(this);
			_batchManager = new SSCMVSIPBatchManager(null);
            _ignoredFileManager = new SSCMVSIPIgnoredFileManager();
            // The idle countdown starts at construction, not at connect, so the status can turn
            // idle an hour later even if no server call has happened yet.
            InitializeConnectionTimer();
		}

        /// <summary>
        /// Main constructor; the batch manager is given the same provider service as this cache.
        /// </summary>
        public unsafe SSCMVSIPCache(SSCMVSIPProviderService providerService)
        {
			_providerService = providerService;
			_solutionObject = new SSCMVSIPCachedSolutionObject();
			_projectObjects = new SSCMVSIPLockableHashtable();
			_stateCache = new SSCMVSIPStateCache(this);
			_batchManager = new SSCMVSIPBatchManager(providerService);
            _ignoredFileManager = new SSCMVSIPIgnoredFileManager();
            InitializeConnectionTimer();
		}

        ///
        /// Resets cache, removing objects
        ///
		private void ClearCache()
		{
			// Dropping both references before GC.Collect makes the old solution and project
			// objects collectable if nothing else holds them, and WaitForPendingFinalizers blocks
			// until pending finalizers have run. Any exception from this step is swallowed.
			this._solutionObject = null;
			this._projectObjects = null;
			try
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			catch
			{
			}

			// Connection fields go back to their initial values, with _dllIsInitialized false, so
			// the next ValidateConnectionStatus starts over with ExecInitialize.
			this._connectionName = "";
			this._connectionServer = "";
			this._connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
			this._dllIsInitialized = false;
			// Pending advanced options from the previous session are dropped so they cannot reach
			// the next command.
			this._lastAdvancedOptions.Length = 0;
			this._lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;

            // A fresh solution object is attached to the solution hierarchy the provider currently
            // reports; with no hierarchy reported, it stays unset.
            this._solutionObject = new SSCMVSIPCachedSolutionObject();
			IVsHierarchy pHier = this._providerService.Provider.GetSolutionHierarchy();
			if (pHier != null)
			{
				this._solutionObject.SolutionHierarchy = pHier;
			}
			// The new project table starts empty; projects reappear as AddProjectToCache is called
			// for them again.
			this._projectObjects = new SSCMVSIPLockableHashtable();
		}

        /// <summary>
        /// Full Binding Info
        /// </summary>
        /// <param name="info"></param>
        public void PopulateBindingInfo(ref SSCMVSIPBindingInfo info)
        {
            // A null info is left untouched and nothing is returned to signal it.
            if (info == null)
            {
                return;
            }

            // Previous contents are cleared, so the info ends up describing just the solution and
            // the projects cached now.
            info.Clear();
            SSCMVSIPProjectBinding projBinding = null;

            String sSolutionPath = null;
            if (this.SolutionObject != null)
            {
                // The solution entry comes first, keyed by its file path, and that path is
                // remembered so the project loop below can skip a project whose file path is the
                // same.
                sSolutionPath = this.SolutionObject.SolutionFilePath;
                projBinding = new SSCMVSIPProjectBinding();
                projBinding.IsSolution = true;
                projBinding.LocalPath = this.SolutionObject.SolutionFilePath;
                projBinding.ShortName = this.SolutionObject.SolutionName;
                projBinding.Branch = this.SolutionObject.SolutionBranchName;
                projBinding.Repository = this.SolutionObject.SolutionRepoPath;
                // Bound and IsWorkingDirectory both mean a non-empty repository path: Repository
                // "" gives false for both, "Main/App" gives true for both.
                projBinding.Bound = projBinding.Repository.Length > 0;
                projBinding.IsWorkingDirectory = projBinding.Repository.Length > 0;
                info.SetProjectBinding(projBinding.LocalPath, projBinding);
            }

            SSCMVSIPCachedProjectObject cachedProject = null;
            IVsHierarchy hier = null;
            // Entries whose value is not a project object or whose key is not a hierarchy are
            // skipped along with the solution duplicate. When SolutionObject is null the
            // remembered path is null, Equals(null) is false, and no project is skipped for that
            // reason.
            IDictionaryEnumerator iter = ProjectObjects.GetEnumerator();
            while (iter.MoveNext())
            {
                cachedProject = iter.Value as SSCMVSIPCachedProjectObject;
                hier = iter.Key as IVsHierarchy;
                if (cachedProject != null && hier != null && !cachedProject.ProjectFilePath.Equals(sSolutionPath))
                {
                    projBinding = new SSCMVSIPProjectBinding();
                    projBinding.IsSolution = false;
                    projBinding.LocalPath = cachedProject.ProjectFilePath;
                    try
                    {
                        // Path.GetFileName keeps the last segment, so "C:\src\Lib\Lib.csproj"
                        // becomes "Lib.csproj"; a path the method rejects throws, which the catch
                        // handles.
                        projBinding.ShortName = Path.GetFileName(cachedProject.ProjectFilePath);
                    }
                    catch (Exception exception)
                    {
                        // Github Issue #30. If the local path is invalid, resulting in a not supported or argument exception, 
                        // just use the existing project name specified by the user
                        projBinding.ShortName = cachedProject.ProjectName;
                        // The exception text goes to the trace listeners and the binding is still
                        // added below.
                        Trace.WriteLine(exception.ToString());
                    }
                    projBinding.Branch = cachedProject.ProjectBranchName;
                    projBinding.Repository = cachedProject.ProjectRepoPath;
                    // Same non-empty repository rule as for the solution entry.
                    projBinding.Bound = projBinding.Repository.Length > 0;
                    projBinding.IsWorkingDirectory = projBinding.Repository.Length > 0;
                    // Each project binding is keyed by its local file path, the same key
                    // SetBindingInfo uses to look it up.
                    info.SetProjectBinding(projBinding.LocalPath, projBinding);
                }
            }
        }

        /// <summary>
        /// Sets working directory for projects/solution and binds the
        /// specified projects.  To unbind entirely, send the solution
        /// and projects in with an empty branch/repository.
        /// </summary>
        /// <param name="info"></param>
        public void SetBindingInfo(IntPtr pWindow, SSCMVSIPBindingInfo info)
        {
            // The info is expected to hold an entry for the solution file path and for every
            // cached project path, because the returned bindings are dereferenced without null
            // checks.
            SSCMVSIPProjectBinding binding = null;
            SSCMVSIPCachedProjectObject projObj = null;
            IVsHierarchy hier = null;

            binding = info.GetProjectBinding(SolutionObject.SolutionFilePath);

            // Projects are bound in the loop below only when the solution itself was bound here;
            // with an unbound solution every cached project goes through ExecUnbind.
            bool bLastSolutionWasBound = false;
            if (binding.Bound == true)
            {
                bLastSolutionWasBound = true;
                // Order matters: the server's working directory is set first,
                // RefreshSolutionBindingInfo then reloads branch and repository from the server,
                // and the two assignments after it overwrite those with the requested values, so
                // the cache ends up holding what the user chose even if the reload returned
                // something else or nothing.
                SetWorkingDirectory(pWindow, binding);
                RefreshSolutionBindingInfo();
                _solutionObject.SolutionBranchName = binding.Branch;
                _solutionObject.SolutionRepoPath = binding.Repository;
                // Marks the solution controlled; the binding's local path is what
                // SetStatusToCachedObject checks against the excluded list.
                SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);
            }
            else
            {
                // Unbinding clears branch, repository and both status fields of the solution
                // directly, then ClearBindingInfo blanks the branch and repository of the cached
                // projects as well.
                _solutionObject.SolutionBranchName = "";
                _solutionObject.SolutionRepoPath = "";

                // bugfix, see case 15555
                _solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                _solutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

                ClearBindingInfo(); //<-- this for the value propogation
            }

            IDictionaryEnumerator iter = ProjectObjects.GetEnumerator();
            while (iter.MoveNext())
            {
                // The value is cast with as but used without a null check, so the table is
                // expected to hold project objects only.
                projObj = iter.Value as SSCMVSIPCachedProjectObject;
                hier = iter.Key as IVsHierarchy;
                // The project's binding is looked up by its project file path.
                binding = info.GetProjectBinding(projObj.ProjectFilePath);
                if (bLastSolutionWasBound == true && binding.Bound == true)
                {
                    // Same sequence as for the solution: set working directory, reload from the
                    // server, then overwrite with the requested branch and repository and mark
                    // controlled.
                    SetWorkingDirectory(pWindow, binding);
                    RefreshProjectBindingInfo(projObj);
                    projObj.ProjectBranchName = binding.Branch;
                    projObj.ProjectRepoPath = binding.Repository;
                    SetStatusToCachedObject(projObj, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);

                    // A hierarchy that does not implement IVsSccProject2 gets no source-control
                    // location and no file entries here.
                    IVsSccProject2 pSccProject = hier as IVsSccProject2;
                    if (pSccProject != null)
                    {
                        // Tells Visual Studio the project is under this provider, using the
                        // project name and provider name; the two empty strings fill the remaining
                        // location fields.
                        pSccProject.SetSccLocation(projObj.ProjectName, "", "", _providerService.Provider.ProviderName);
                        // Files the provider lists for the project are cached as not controlled;
                        // AddFileToProjectCache skips the project file itself, and the real status
                        // arrives with the next refresh.
                        IList<string> filenames = _providerService.Provider.GetProjectFiles(pSccProject);
                        foreach (string filename in filenames)
                        {
                            // add all files in the project to the cache
                            AddFileToProjectCache(hier, filename, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                        }
                    }
                }
                else
                {
                    // force unbinding
                    ExecUnbind(hier);
                }
            }
            // With bindings settled, solution properties are set or cleared, the controlled names
            // and paths are resent to the server, and glyphs are redrawn.
            SetOrClearSolutionProperties();
            ExecResetProjectMappings();
            List<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
            // The empty list goes straight to the provider, not through this class's
            // RefreshNodesGlyphs, which would have swapped an empty list for all major nodes.
            this._providerService.Provider.RefreshNodesGlyphs(nodes);
        }

        ///<summary>
        /// Toggles the solution's control status
        ///</summary>
        public void ToggleSolutionControlStatus()
        {
            // Uncontrolled becomes Controlled; Controlled, CheckedOut and Excluded all become
            // Uncontrolled.
            if (this._solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
            {
                this._solutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
            }
            else
            {
                this._solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
            }
        }

        ///<summary>
        /// Returns true if the solution is controlled, false 
        /// otherwise
        ///</summary>
        public bool IsSolutionControlled()
        {
            // Excluded counts as not controlled here, while CheckedOut counts as controlled.
            if (this._solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled ||
                this._solutionObject.ControlStatus == SSCMVSIPControlStatus.scsExcluded)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if either the solution or any projects are set to be under source
        /// control.
        /// </summary>
        public bool DoesControllableObjectExist()
        {
            // see if the solution is under source control
            bool isControlledObjectPresent = IsSolutionControlled();

            // iterate over all projects looking to see if any projects are under source control
            if (isControlledObjectPresent == false)
            {
                // Reached only when the solution is not controlled; the loop ends at the first
                // project IsProjectControlled accepts, so with no cached projects the result stays
                // false.
                foreach (IVsHierarchy currHierarchy in _projectObjects.Keys)
                {
                    // if the project is under source control, our work here is done, and we can immediately return
                    if (IsProjectControlled(currHierarchy))
                    {
                        isControlledObjectPresent = true;

                        break;
                    }
                }
            }

            return isControlledObjectPresent;
        }

        /// <summary>
        /// Returns true if either the solution or any projects are attached to
        /// a repository (any repository), or a controlled solution or project is being loaded.
        /// </summary>
        public bool DoesBoundObjectExist()
        {
            // Bound means a non-empty repository path; the solution is checked first, then
            // projects, returning at the first bound one.
            if (_solutionObject.SolutionRepoPath.Length > 0)
            {
                return true;
            }

            foreach (SSCMVSIPCachedProjectObject projCon in _projectObjects.Values)
            {
                if (projCon.ProjectRepoPath.Length > 0)
                {
                    return true;
                }
            }

            // Also true while the provider service reports a controlled solution location or
            // controlled project names still loading, which lets ValidateConnectionStatus offer
            // the working-disconnected choice during a load.
            if (_providerService.LoadingControlledSolutionLocation.Length > 0 || _providerService.LoadingControlledProjectUniqueNames.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the solution is in offline mode
        /// </summary>
        public bool IsSolutionOffline()
        {
            // Offline means exactly scsUncontrolled; an excluded solution is not offline even
            // though IsSolutionControlled returns false for it.
            return (this._solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled);
        }

        ///<summary>
        /// Returns the solution's binding property if available
        ///</summary>
        public string GetSolutionBindingProperty()
        {
            // Empty string when the solution has no repository binding.
            return this._solutionObject.SolutionRepoPath;
        }

        ///<summary>
        /// Adds a project to the cache with the provided status codes
        ///</summary>
        ///<param name="pHierarchy">IVsHierarchy object for the project</param>
        ///<param name="projectName">The name of the project to add</param>
        ///<param name="projectPath">The local path of the project to add.  This can be
        ///a directory, URL, or even an FTP location.</param>
        ///<param name="statusFile">File status code to use when adding the project to the cache</param>
        ///<param name="statusControl">Control status code to use when adding the project to the cache</param>
        ///<returns>Returns 0 if the operation succeeded, E_FAIL otherwise</returns>
        public int AddProjectToCache(IVsHierarchy pHierarchy,
                                     String projectName,
                                     String projectPath,
                                     SSCMVSIPFileStatus statusFile,
                                     SSCMVSIPControlStatus statusControl)
        {
            // A hierarchy already in the cache is rejected with E_FAIL and its existing entry is
            // left as it was.
            if (this._projectObjects.ContainsKey(pHierarchy))
            {
                return VSConstants.E_FAIL;
            }

            SSCMVSIPCachedProjectObject pco = new SSCMVSIPCachedProjectObject();

            if (pco != null)
            {
                pco.FileStatus = statusFile;
                pco.ControlStatus = statusControl;
                pco.ProjectName = projectName;
                pco.ProjectFilePath = projectPath;
                pco.IsWebProject = projectPath.EndsWith(@"\") || projectPath.StartsWith("http://");
                // github #18: properly determine if a web project is local
                pco.IsLocalWebProject = pco.IsWebProject && (projectPath.StartsWith("http://localhost") || projectPath.StartsWith("http://127.0.0.1") || !projectPath.StartsWith("http://"));

                // The project starts with no cached files; they are added later through
                // AddFileToProjectCache.
                this._projectObjects.Add(pHierarchy, pco);
                return VSConstants.S_OK;
            }
            return VSConstants.E_FAIL;
        }

        ///<summary>
        /// Adds a file to the specified project's cache with the given
        /// status codes.
        ///</summary>
        ///<param name="pProject">IVsHierarchy object for the project</param>
        ///<param name="filePath">Local path for the file to add</param>
        ///<param name="statusFile">File status code to use when adding the project to the cache</param>
        ///<param name="statusControl">Control status code to use when adding the project to the cache</param>
        ///<returns></returns>
        public int AddFileToProjectCache(IVsHierarchy pProject,
                                         String filePath,
                                         SSCMVSIPFileStatus statusFile,
                                         SSCMVSIPControlStatus statusControl)
        {
            // The Hashtable indexer returns null for an unknown key, so a project missing from the
            // cache yields E_FAIL.
            SSCMVSIPCachedProjectObject project = this._projectObjects[pProject] as SSCMVSIPCachedProjectObject;
            if (project != null)
            {
                // The project's own file path is not stored as one of its files and also returns
                // E_FAIL; the comparison is exact and case-sensitive, so a differently cased
                // project path is stored as a file.
                if (!project.ProjectFilePath.Equals(filePath))
                {
                    project.AddFileToProject(filePath, statusFile, statusControl);
                    return VSConstants.S_OK;
                }
            }
            return VSConstants.E_FAIL;
        }

        ///<summary>
        /// Removes the specified project from the solution cache
        ///</summary>
        public int RemoveProjectFromSolution(IVsHierarchy pHierarchy)
        {
            // A project that is not cached is reported with S_FALSE rather than an error code.
            if (!this._projectObjects.ContainsKey(pHierarchy))
            {
                return VSConstants.S_FALSE;
            }
            this._projectObjects.Remove(pHierarchy);
            return VSConstants.S_OK;
        }
		
        ///<summary>
        /// Toggles the control status of the specified project
        ///</summary>
        public void ToggleProjectControlStatus(IVsHierarchy pHierarchy)
        {
            // Unknown hierarchies are ignored; the toggle follows the same rule as
            // ToggleSolutionControlStatus.
            if (!this._projectObjects.ContainsKey(pHierarchy))
            {
                return;
            }
            SSCMVSIPCachedProjectObject project = this._projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (project != null)
            {
                if (project.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    project.ControlStatus = SSCMVSIPControlStatus.scsControlled;
                }
                else
                {
                    project.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                }
            }
        }

        ///<summary>
        /// Returns the control status of the specified project
        ///</summary>
        public SSCMVSIPControlStatus GetProjectControlStatus(IVsHierarchy pHierarchy)
        {
            // A project that is not cached reads as scsUncontrolled.
            if (!this._projectObjects.ContainsKey(pHierarchy))
            {
                return SSCMVSIPControlStatus.scsUncontrolled;
            }
            SSCMVSIPCachedProjectObject project = this._projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (project != null)
            {
                return project.ControlStatus;
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        ///<summary>
        /// Returns true if the specified project is under
        /// source control, false if otherwise
        ///</summary>
        public bool IsProjectControlled(IVsHierarchy pHierarchy)
        {
            // Excluded and Uncontrolled projects are not controlled; unknown projects fall under
            // Uncontrolled through GetProjectControlStatus.
            SSCMVSIPControlStatus controlStatus = GetProjectControlStatus(pHierarchy);
            if (controlStatus == SSCMVSIPControlStatus.scsUncontrolled ||
                controlStatus == SSCMVSIPControlStatus.scsExcluded)
            {
                return false;
            }

            return true;
        }

        ///<summary>
        /// Returns true if the specified project
        /// is a web project, false otherwise
        ///</summary>
        public bool IsProjectWebProject(IVsHierarchy pHierarchy)
        {
            // Unlike the status getters, an unknown project is treated as a web project.
            if (!this._projectObjects.ContainsKey(pHierarchy))
            {
                return true;
            }
            SSCMVSIPCachedProjectObject project = this._projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (project != null)
            {
                return project.IsWebProject;
            }
            return true;  //Default if we cannot find the project. git-issue #48
        }

        ///<summary>
        /// Returns true if the selected project is set to Offline mode
        ///</summary>
        public bool IsProjectOffline(IVsHierarchy pHierarchy)
        {
            // Offline means exactly scsUncontrolled, which includes projects that are not cached.
            return (this.GetProjectControlStatus(pHierarchy) == SSCMVSIPControlStatus.scsUncontrolled);
        }
		
        ///<summary>
        /// Iterates all projects, checking control status.  Returns true
        /// if any of the projects are set to be under source contol, false otherwise.
        /// 
        /// We don't test for control status on the solution because we rely on the 
        /// pHierarchy isn't null check to determine this.  Therefore, a solution with
        /// no open projects would not have registered earlier.
        ///</summary>
        public bool AnyItemsUnderSourceControl()
        {
            // Gives the same answer as DoesControllableObjectExist, but examines projects before
            // the solution.
            foreach (IVsHierarchy key in this._projectObjects.Keys)
            {
                if (IsProjectControlled(key))
                {
                    return true;
                }
            }

            return IsSolutionControlled();
        }

        ///<summary>
        /// Iterates all projects checking for a particular file existing
        /// within the projects and constructing a VSITEMSELECTION for
        /// the items that the file exists in.
        ///</summary>
        public void GetControlledProjectsContainingFile(IList<VSITEMSELECTION> nodes, String file)
        {
            // For each controlled project that implements IVsProject2, IsDocumentInProject decides
            // membership; a file found in two controlled projects adds two nodes, and the list is
            // appended to, not cleared.
            foreach (IVsHierarchy key in this._projectObjects.Keys)
            {
                if (IsProjectControlled(key))
                {
                    IVsProject2 vsProject = key as IVsProject2;
                    int found;
                    uint itemid;
                    // The priority out-array needs one slot even though its value is not read
                    // here.
                    VSDOCUMENTPRIORITY[] priority = new VSDOCUMENTPRIORITY[1];
                    if (vsProject != null &&
                        vsProject.IsDocumentInProject(file, out found, priority, out itemid) == VSConstants.S_OK)
                    {
                        // A non-zero found flag means the project contains the document; the
                        // returned item id pairs with the hierarchy to form the node.
                        if (found != 0)
                        {
                            VSITEMSELECTION node;
                            node.itemid = itemid;
                            node.pHier = key;
                            nodes.Add(node);
                        }
                    }
                }
            }
        }

        ///<summary>
        /// Returns the specified project's binding property if available
        ///</summary>
        public string GetProjectBindingProperty(IVsHierarchy pHier)
        {
            // Walks the keys comparing references and then reads the entry, giving the same result
            // as a direct lookup; an absent project or a non-project value yields "".
            foreach (IVsHierarchy key in ProjectObjects.Keys)
            {
                if (key == pHier)
                {
                    SSCMVSIPCachedProjectObject projectObj = ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;
                    if (projectObj != null)
                    {
                        return projectObj.ProjectRepoPath;
                    }
                    return "";
                }
            }
            return "";
        }

        ///<summary>
        /// Returns the control status of the specified file
        ///</summary>
        ///<param name="filename">Full filename to check the control status for</param>
        ///<returns>Returns a SSCMVSIPControlStatus value indicating the file's control status</returns>
        public SSCMVSIPControlStatus GetControlStatusForFile(String filename)
        {
            // Names ending in ".MySCMServerInfo" are always reported as excluded, before any cache
            // lookup; the suffix match is case-sensitive.
            if (filename.EndsWith(@".MySCMServerInfo"))
            {
                return SSCMVSIPControlStatus.scsExcluded;
            }

            // The solution file is matched by exact, case-sensitive path comparison.
            if (null != this._solutionObject.SolutionFilePath && true == this._solutionObject.SolutionFilePath.Equals(filename))
            {
                return this._solutionObject.ControlStatus;
            }

            // For each project, its own file returns the project's status; otherwise the project's
            // per-file status is asked, and the first answer other than scsUncontrolled wins, so a
            // file uncontrolled in one project can still be found controlled in another.
            foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
            {
                if (project.ProjectFilePath.Equals(filename))
                {
                    return project.ControlStatus;
                }
                SSCMVSIPControlStatus status = project.GetControlStatusForFile(filename);
                if (status != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    return status;
                }
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }


        /// <summary>
        /// Like GetControlStatusForFile but limited to one project, and the project's own file path
        /// is not special-cased here.
        /// </summary>
        public SSCMVSIPControlStatus GetControlStatusForFileInProject(IVsHierarchy pHierarchy, String filename)
        {
            if (filename.EndsWith(@".MySCMServerInfo"))
            {
                return SSCMVSIPControlStatus.scsExcluded;
            }
            if (!this._projectObjects.ContainsKey(pHierarchy))
            {
                return SSCMVSIPControlStatus.scsUncontrolled;
            }
            SSCMVSIPCachedProjectObject project = this._projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (project != null)
            {
                return project.GetControlStatusForFile(filename);
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        ///<summary>
        /// Returns the file status of the specified file
        ///</summary>
        ///<param name="filename">Name of the file to get status for</param>
        ///<returns>Returns a SSCMVSIPFileStatus value indicating the file's status</returns>
        public SSCMVSIPFileStatus GetFileStatusForFile(String filename)
        {
            // The server-info suffix check comes first, so such files read as excluded even while
            // disconnected.
            if (filename.EndsWith(@".MySCMServerInfo"))
            {
                return SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
            }

            // If not connected, or the file is a web project for http/ftp,
            // return invalid from start
            if (this.ConnectionStatus != SSCMVSIPConnectionStatus.validConnection ||
                filename.StartsWith("http://") || filename.StartsWith("ftp://"))
            {
                // A status other than validConnection, including idle and working disconnected,
                // gives INVALID, as do http and ftp paths.
                return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
            }
			
            // A file matched by nothing below keeps NOTCONTROLLED; with an empty project table a
            // non-solution file therefore gets NOTCONTROLLED.
            SSCMVSIPFileStatus status = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
            // The solution file reports its cached status only while it has a repository; unbound,
            // it is INVALID.
            if (filename.Equals(this._solutionObject.SolutionFilePath))
            {
                if (this._solutionObject.SolutionRepoPath.Length > 0)
                {
                    status = this._solutionObject.FileStatus;
                }
                else
                {
                    status = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                }
            }
            else
            {
                // Projects are tried in turn: a project's own file reports the project status when
                // the project or the solution has a repository, else INVALID, and the search
                // stops. For other files an INVALID answer moves on to the next project while
                // anything else ends the search, so if every project answers INVALID that value is
                // returned.
                foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
                {
                    if (filename.Equals(project.ProjectFilePath))
                    {
                        if (project.ProjectRepoPath.Length > 0 ||
                            this._solutionObject.SolutionRepoPath.Length > 0)
                        {
                            status = project.FileStatus;
                            break;
                        }
                        else
                        {
                            status = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                            break;
                        }
                    }

                    status = project.GetFileStatusForFile(filename);
                    if (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
                    {
                        continue;
                    }
                    break;
                }
            }
            return status;
        }

        ///<summary>
        /// Sends the initialization command seq. to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the initialize command</returns>
        public unsafe SSCMVSIPErrorCode ExecInitialize()
        {
            // The name and path lists stay empty unless the solution is controlled; controlled
            // projects are added only inside that branch, so with an uncontrolled solution the
            // library starts with zero entries.
            try
            {
                List<string> nameList = new List<string>();
                List<string> pathList = new List<string>();
                if (this._solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    nameList.Add(this._solutionObject.SolutionName);
                    pathList.Add(this._solutionObject.SolutionFilePath);

                    foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
                    {
                        if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            nameList.Add(project.ProjectName);
                            pathList.Add(project.ProjectFilePath);
                        }
                    }
                }

                // The context pointer is passed by ref so the library can fill it; names and paths
                // are parallel arrays with the same count, e.g. solution "App" with
                // "C:\src\App.sln" at index 0 and project "Lib" with its path at index 1.
                int ret = SSCMVSIPImportedFunctions.VsipInitialize(ref _connectionContext, "SSCMVSPackage", nameList.Count, nameList.ToArray(), pathList.ToArray());
                if (ret == (int)SSCMVSIPErrorCode.cmdStat_OK)
                {
                    // On success the batch manager receives the context and the solution root
                    // directory so its batches use the same session.
                    this._dllIsInitialized = true;
                    this.BatchManager.Context = this._connectionContext;
                    this.BatchManager.RootPath = this._providerService.Provider.DetermineSolutionRootDirectory();

                    // Load the ignore file info if a solution is bound
					if (!this._solutionObject.SolutionFilePath.Equals(""))
					{
						// With a solution path known, the ignore lists are loaded and the
						// ignore-file session is pointed at that path.
						SetIgnoredFileSettings(this._solutionObject.SolutionFilePath);
						SetupIgnoreFileSession(this._solutionObject.SolutionFilePath);
					}
                }
                // The raw native return is cast to the error enum; an exception anywhere in this
                // method maps to cmdStat_UnknownErr.
                return (SSCMVSIPErrorCode)ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the reset project mapping command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the reset project mapping
        /// command</returns>
        public unsafe SSCMVSIPErrorCode ExecResetProjectMappings()
        {
            // Before initialization nothing is sent and cmdStat_UnknownErr comes back.
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                if (this._dllIsInitialized)
                {
                    List<string> nameList = new List<string>();
                    List<string> pathList = new List<string>();
                    // Unlike ExecInitialize, controlled projects are listed even when the solution
                    // itself is uncontrolled.
                    if (this._solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        nameList.Add(this._solutionObject.SolutionName);
                        pathList.Add(this._solutionObject.SolutionFilePath);
                    }

                    foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
                    {
                        if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            nameList.Add(project.ProjectName);
                            pathList.Add(project.ProjectFilePath);
                        }
                    }

                    // Replaces the server's list of controlled names and paths with the lists
                    // built above.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipResetProjectMappings(ref _connectionContext, nameList.Count, nameList.ToArray(), pathList.ToArray());

                    // reload the ignore file info - the weird check inside handles the case where
                    // we close a solution, which is a nice way of saying clear out our settings.
                    SetIgnoredFileSettings(this._solutionObject.SolutionFilePath);
                    // Runs after the reset whatever the native result was, so ignore settings
                    // follow the current solution path.
                    SetupIgnoreFileSession(this._solutionObject.SolutionFilePath);
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the uninitialize command seq. to the server, also disconnects
        /// to clean up for the next login/connect
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the uninitialize and connect
        /// commands</returns>
        public unsafe SSCMVSIPErrorCode ExecUninitialize()
        {
            // Disconnect comes first; the native uninitialize, clearing of name, server and flags,
            // and the batch manager shutdown happen only when the disconnect returns OK.
            try
            {
                SSCMVSIPErrorCode ret;

                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(this._connectionContext, this._connectionName, this._connectionServer);
                if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    this._connectionName = "";
                    this._connectionServer = "";
                    this._connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                    // On this path the returned code is the uninitialize result; when the
                    // disconnect failed it is the disconnect code.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUninitialize(this._connectionContext, "SSCMVSPackage");
                    this._dllIsInitialized = false;
                    this.BatchManager.Uninitialize();
                }
                // Cleanup our data, regardless of disconnect status
                this.ClearCache();

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the connect command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the connect command</returns>
        public unsafe SSCMVSIPErrorCode ExecConnect(IntPtr pWindow, bool bForcePrompt)
        {
            // Without an initialized library the request goes through ValidateConnectionStatus,
            // which runs ExecInitialize and then calls back into this method, now taking the
            // branch below.
            try
            {
				if (!this._dllIsInitialized)
				{
					return ValidateConnectionStatus(pWindow, bForcePrompt);
				}
                else
                {
					SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
					// Output buffers with room for 256 characters each receive the login name and
					// server.
					StringBuilder name = new StringBuilder(256);
				    StringBuilder server = new StringBuilder(256);
					bool ltAllowed = false;
					// The native call writes the lazy-locking permission into the local flag
					// through its address; the flag is stored even when the connect fails.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipConnect(this._connectionContext, pWindow, name, server, bForcePrompt, &ltAllowed);
					this._allowLazyLocking = ltAllowed;

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
				    if (ret == SSCMVSIPErrorCode.cmdStat_OK)
				    {
						// Success restarts the idle timer, stores name and server, and marks the
						// connection valid before logging.
						ConnectionTimerReset();
						this._connectionName = name.ToString();
						this._connectionServer = server.ToString();

					    ConnectionStatus = SSCMVSIPConnectionStatus.validConnection;
					    outWin.AppendStatusMessage("Connect", "OK", "Connect to Surround SCM " + this._connectionName);
					    outWin.AppendNewLine();

					    // Up to 25 menu indices come back; the first zero ends the list and
					    // repeats are skipped, so a buffer starting {3, 7, 7, 0} yields keys 3 and
					    // 7.
					    int[] buffer = new int[25];
					    SSCMVSIPImportedFunctions.VsipGetContextMenuDefaults(this._connectionContext, 25, buffer);
					    // Old defaults are cleared first so indices from a previous connection do
					    // not linger.
					    this._providerService.Provider._contextMenuDefaults.Clear();
					    foreach (int menuIndex in buffer)
					    {
						    if (menuIndex.Equals(0))
						    {
							    break;
						    }

						    if (!this._providerService.Provider._contextMenuDefaults.ContainsKey(menuIndex))
						    {
							    this._providerService.Provider._contextMenuDefaults.Add(menuIndex, true);
						    }
					    }
				    }
				    else
				    {
						// A failed connect marks the connection invalid and writes the error text
						// for the returned code.
						ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
					    outWin.AppendStatusMessage("Connect", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
					    outWin.AppendNewLine();
				    }

					return ret;
				}
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the disconnect command to the server, but does not clear connection data
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the disconnect command</returns>
        public unsafe SSCMVSIPErrorCode ExecDisconnect()
        {
            try
            {
                // The status becomes workingDisconnected whatever the native call returned; the
                // name is cleared while the server text and the cache are kept, and glyphs are
                // redrawn through the provider with an empty list.
                SSCMVSIPErrorCode ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(this._connectionContext, this._connectionName, this._connectionServer);
                this.ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                this.ConnectionName = "";
                IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
                this._providerService.Provider.RefreshNodesGlyphs(nodes);
                
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the CommitChange function
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public unsafe SSCMVSIPErrorCode ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles, bool bKeepCheckedOut, String strComments, ref IList<VSITEMSELECTION> selectedNodes, bool bIsAddProjects)
        {
			bool bAlreadyAdded;
            try
            {
                // Holds the result of the most recent batch commit, so a failure in one hierarchy
                // can be followed by a success that replaces it.
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                List<string> refreshFilenames = new List<string>();

                // If validation fails nothing is committed, no refresh runs, and cmdStat_OK is
                // returned.
                if (ValidateConnectionStatus())
                {
                    List<string> allCheckedInFiles = new List<string>();
                    List<string> allAddedFiles = new List<string>();

                    // set common information
                    this.BatchManager.KeepCheckedOut = bKeepCheckedOut;
                    // Check-in advanced options are consumed here and set on the batch manager
                    // once, before the batch starts; this cache no longer holds them afterwards.
                    this.BatchManager.Comment = strComments;
                    this.BatchManager.Options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
                    // StartBatch opens the batch that EndBatch closes after the loops; the
                    // CommitChanges calls below run inside it.
                    this.BatchManager.StartBatch(pWindow);

                    // Add-projects mode, used by AddSolutionToSurround: each hierarchy's new files
                    // are committed separately, including the solution hierarchy's entry that
                    // carries the solution file.
                    if (bIsAddProjects)
                    {
                        foreach (IVsHierarchy key in newlyAddedFiles.Keys)
                        {
                            SSCMVSIPLockableCachedObject objProject = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                            if (objProject == null)
                            {
                                // Keys that are neither a cached project nor the solution
                                // hierarchy are skipped.
                                if (key != this._solutionObject.SolutionHierarchy)
                                {
                                    continue;
                                }
                            }

                            List<string> filenames = newlyAddedFiles[key] as List<string>;

                            // Excluded files are removed from the caller's list in place before it
                            // becomes the batch's add list.
                            filterExcludedFiles(ref filenames);
                            this.BatchManager.FilesToAdd = filenames;
                            // A failed commit is reported and the loop moves on to the next
                            // hierarchy.
                            ret = this.BatchManager.CommitChanges(pWindow);
                            if (ret != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
                                outWin.AppendMessage("There was an error attempting batched file commit.\n");
                                outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(ret));
                                outWin.AppendNewLine();
                            }
                        }
                    }
                    else
                    {
						bAlreadyAdded = false;
						// Collects, without duplicates, the hierarchies with checked-out files
						// plus the controlled hierarchies with new files; these are committed
						// after the loop, one commit per hierarchy.
						List<IVsHierarchy> hierarchiesToBatchCommit = new List<IVsHierarchy>();

						foreach (IVsHierarchy key in checkedOutFiles.Keys)
						{
							if (!hierarchiesToBatchCommit.Contains(key))
								hierarchiesToBatchCommit.Add(key);
						}

						foreach (IVsHierarchy key in newlyAddedFiles.Keys)
						{
							// A project that is not yet controlled but has new files is put under
							// control here, committed on its own, and not added to the combined
							// list.
							if (!this.IsProjectControlled(key))
							{
								SSCMVSIPCachedProjectObject project = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
								if (project != null)
								{
									IVsSccProject2 vsProject = key as IVsSccProject2;
									if (vsProject != null)
										vsProject.SetSccLocation(project.ProjectName, "", "", _providerService.Provider.ProviderName);

									bAlreadyAdded |= true;
									// The repository path is the solution's plus "/" plus the
									// project name: solution repository "Main/App" and project
									// "Core" give "Main/App/Core"; an existing repository path is
									// kept.
									String repoPath = this._solutionObject.SolutionRepoPath + "/" + project.ProjectName;
									project.ProjectBranchName = this._solutionObject.SolutionBranchName;
									if (project.ProjectRepoPath == String.Empty)
									{
										project.ProjectRepoPath = repoPath;
									}
									// Marking the project controlled before
									// SetOrClearSolutionProperties makes it part of the controlled
									// set written to the solution properties.
									project.ControlStatus = SSCMVSIPControlStatus.scsControlled;
									SetOrClearSolutionProperties();

									// When nothing is cached for the project yet, the provider's
									// file list is cached as not controlled so later refreshes
									// have entries to update.
									if (vsProject != null && project.ProjectFileObjects.Count <= 0)
									{
									IList<string> filenames = _providerService.Provider.GetProjectFiles(vsProject);
									foreach (string filename in filenames)
									{
										// add all files in the project to the cache
												this.AddFileToProjectCache(key, filename, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
										}
									}

									// Its new files, minus excluded ones, form a commit of their
									// own; afterwards the mappings are resent so the server has
									// the newly controlled project. These files are not collected
									// for the refresh at the end.
									List<string> filenamesToAdd = newlyAddedFiles[key] as List<string>;
									filterExcludedFiles(ref filenamesToAdd);

									this.BatchManager.FilesToAdd = filenamesToAdd;
									ret = this.BatchManager.CommitChanges(pWindow);
									if (ret != SSCMVSIPErrorCode.cmdStat_OK)
									{
										SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
										outWin.AppendMessage("There was an error attempting batched file commit.\n");
										outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(ret));
										outWin.AppendNewLine();
									}
									this.ExecResetProjectMappings();
								}
							}
							else
							{
								if (!hierarchiesToBatchCommit.Contains(key))
									hierarchiesToBatchCommit.Add(key);
							}
						}

                        foreach (IVsHierarchy key in hierarchiesToBatchCommit)
                        {
                            // Either list can be null because a hierarchy may appear in just one
                            // of the two tables and the indexer returns null for a missing key;
                            // filterExcludedFiles tolerates null.
                            List<string> filenames = newlyAddedFiles[key] as List<string>;
                            List<string> filenamesToCheckIn = checkedOutFiles[key] as List<string>;
							filterExcludedFiles(ref filenamesToCheckIn);
							filterExcludedFiles(ref filenames);
                            // Check-ins and adds for one hierarchy go into a single commit.
                            this.BatchManager.FilesToCheckIn = filenamesToCheckIn;
                            this.BatchManager.FilesToAdd = filenames;
                            ret = this.BatchManager.CommitChanges(pWindow);
                            if (ret != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
                                outWin.AppendMessage("There was an error attempting batched file commit.\n");
                                outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(ret));
                                outWin.AppendNewLine();
                            }

                            // Committed names are gathered so one refresh at the end covers them.
                            if (filenames != null)
                            {
                                allAddedFiles.AddRange(filenames);
                            }

                            if (filenamesToCheckIn != null)
                            {
                                allCheckedInFiles.AddRange(filenamesToCheckIn);
                            }
                        }
                    }

                    // The batch is closed whatever the individual commit results were.
                    this.BatchManager.EndBatch(pWindow);

					refreshFilenames.AddRange(allAddedFiles);
					refreshFilenames.AddRange(allCheckedInFiles);
                    // Refreshes the added files followed by the checked-in ones; ExecRefresh sorts
                    // the list first.
                    this.ExecRefresh(refreshFilenames, ref selectedNodes);
                }

                return ret;
            }
            catch
            {
				// On any exception the provider service's solution-close blocking is reset before
				// cmdStat_UnknownErr is returned.
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
		
        ///<summary>
        /// Sends the check in command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the check in command</returns>
        public unsafe SSCMVSIPErrorCode ExecCheckIn(IntPtr pWindow, List<string> filenames, bool bKeepCheckedOut, String comments, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // remove excluded files.
					filterExcludedFiles(ref filenames);

                    // Excluded files have just been removed from the caller's list in place; if
                    // none remain, the method returns OK without contacting the server or
                    // refreshing.
                    if (filenames.Count <= 0)
                    {
                        return ret;	// nothing to do.
                    }

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    // Check-in advanced options are consumed here whether or not the call
                    // succeeds.
                    String options = this.GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
                    // One status slot per file, filled by the native call in the same order as the
                    // sorted names.
                    int[] statusCodes = new int[filenames.Count];

					// Solution close is blocked around the native call and released right after;
					// the catch block resets the blocking if the call throws.
					this._providerService.StartBlockingSolutionClose();
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckIn(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray(),
                        bKeepCheckedOut,
                        comments,
                        options,
                        statusCodes);
					this._providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();

						// Per-file results: a non-OK status replaces the return value, so statuses
						// {OK, X, OK} return X and the last failing file decides when several
						// fail.
						int idx = 0;
						foreach (int status in statusCodes)
						{
							if (!status.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
							{
								// remember the error
								ret = (SSCMVSIPErrorCode)status;
							}
							// The index check keeps the name lookup inside the list.
							if (idx < filenames.Count)
							{
								// Each file gets its own output line, labelled as a check-in with
								// that file's status.
								this.updateOutput(outWin, "checkin", status, filenames[idx++]);
							}
						}
					}
					else
					{
						// When the call as a whole fails, one message covers all files and no
						// per-file lines are written.
						outWin.AppendMessage("Checkin failed: " + SCMGetDefaultErrorTextForCmdStatus(ret) + "\tAll other checkins were aborted.");
					}
					outWin.AppendNewLine();
					// The refresh runs after success and failure alike.
					ExecRefresh(filenames, ref selectedNodes);
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the check out command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the check out command</returns>
        public unsafe SSCMVSIPErrorCode ExecCheckOut(IntPtr pWindow, List<string> filenames, String comments, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                // After validation the list is deduplicated into a new list, so the exclusion
                // filter and sort below work on that copy and the caller's list is left unchanged;
                // {b.cs, a.cs, b.cs} becomes {b.cs, a.cs}.
                if (ValidateConnectionStatus())
                {
					// remove duplicate filenames.
                    RemoveDuplicateFilenamesFromStringList(ref filenames);

                    // remove excluded files.
					filterExcludedFiles(ref filenames);

                    // An empty list after deduplication and filtering returns OK without a server
                    // call.
                    if (filenames.Count <= 0)
                    {
                        return ret; // nothing to do.
                    }

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    // Check-out advanced options are consumed here.
                    String options = this.GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckOut);
                    int[] statusCodes = new int[filenames.Count];

					this._providerService.StartBlockingSolutionClose();
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckOut(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray(),
                        comments,
                        options,
                        statusCodes);
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();

						int idx = 0;

						// Statuses are read by index against the sorted names; OK and
						// cmdStat_AdminLockOverrideAllowed both count as success for this loop.
						for (int i = 0; i < filenames.Count; i++)
						{
							int status = statusCodes[i];
                            // The first other status becomes the result, is reported in the output
                            // window and in a message box, and ends the loop, so later files get
                            // no output line.
                            if (!status.Equals((int)SSCMVSIPErrorCode.cmdStat_OK) && !status.Equals((int)SSCMVSIPErrorCode.cmdStat_AdminLockOverrideAllowed))
							{
								// end execution if we receive an error
								ret = (SSCMVSIPErrorCode)status;
								outWin.AppendMessage("Checkout failed: " + SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)status) + "\tAll other checkouts were aborted.");
                                // The message box shows the text after the last backslash:
                                // "C:\src\Lib\a.cs" is shown as "a.cs".
                                MessageBox.Show("Checkout failed for file " + filenames[i].Substring(filenames[i].LastIndexOf("\\") + 1) + ": " + SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)status), "Checkout Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
								break;
							}
							// idx advances once per pass, so it equals i here.
							if (idx < filenames.Count)
							{
								this.updateOutput(outWin, "checkout", status, filenames[idx++]);
							}
						}

					}
					else
					{
						// An overall failure writes one message and no per-file lines.
						outWin.AppendMessage("Checkout failed: " + SCMGetDefaultErrorTextForCmdStatus(ret) + "\tAll other checkouts were aborted.");
					}
					outWin.AppendNewLine();
					ExecRefresh(filenames, ref selectedNodes);
                }
                return ret;
            }
            catch (Exception exception)
            {
				this._providerService.ResetCloseBlocking();
                // The exception is also written to the trace listeners.
                Trace.WriteLine(exception.ToString());
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the undo check out command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the undo check out command</returns>
        public unsafe SSCMVSIPErrorCode ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // remove excluded files.
					filterExcludedFiles(ref filenames);

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    // The list is sorted before this emptiness check; an empty list returns OK
                    // without a server call.
                    if (filenames.Count <= 0)
                    {
                        return ret; // nothing to do.
                    }

                    // Undo-check-out advanced options are consumed here.
                    String options = this.GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdUndoCheckOut);
                    int[] statusCodes = new int[filenames.Count];
					
					this._providerService.StartBlockingSolutionClose();
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUndoCheckOut(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray(),
                        options,
                        statusCodes);
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					// A non-OK per-file status becomes the result, the last one winning; unlike
					// check-in there is one summary line instead of a line per file.
					foreach (int status in statusCodes)
					{
						if (!status.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
						{
							// remember the error
							ret = (SSCMVSIPErrorCode)status;
						}
					}

                	// Success is judged after folding in the per-file statuses, so one failed file
                	// makes the whole undo report as aborted.
                	if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outWin.AppendMessage("Undo checkout processing complete.");
					}
					else
					{
						outWin.AppendMessage("Undo checkout aborted due to errors: " + this.SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();
					ExecRefresh(filenames, ref selectedNodes);
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the attach to trueTrack command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the attach to trueTrack command</returns>
        public unsafe SSCMVSIPErrorCode ExecAttachToTTPro(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                
                // No advanced options and no per-file statuses are involved, and no refresh
                // follows this command.
                if (ValidateConnectionStatus())
                {
					// remove excluded files.
					filterExcludedFiles(ref filenames);

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    if (filenames.Count <= 0)
                    {
                        return ret; // nothing to do.
                    }

					this._providerService.StartBlockingSolutionClose();
                    // Sends the filtered, sorted list to the attach command in one call.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAttachToTTPro(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray());
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						outWin.AppendMessage("Attach to Helix ALM processing complete.");
						ConnectionTimerReset();
					}
					else
					{
						outWin.AppendMessage("Attach to Helix ALM aborted due to errors: " + this.SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();
				}
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the get command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the get command</returns>
        public unsafe SSCMVSIPErrorCode ExecGet(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // remove excluded files.
					filterExcludedFiles(ref filenames);
                    // Excluded files are removed first; an empty list returns OK without a server
                    // call.
                    if (filenames.Count <= 0)
                    {
                        return ret;	// nothing to do.
                    }

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    // Get advanced options are consumed here.
                    String options = this.GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdGet);
                    int[] statusCodes = new int[filenames.Count];
                    // Message buffer sized at 256 characters per file, e.g. 1,024 for four files,
                    // for the text the native call returns.
                    StringBuilder messages = new StringBuilder(256*filenames.Count);

					this._providerService.StartBlockingSolutionClose();
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGet(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray(),
                        options,
                        statusCodes,
                        messages);
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					// Server messages are echoed and a refresh runs only when the get succeeds,
					// unlike check-in where the refresh runs either way.
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outWin.AppendMessage(messages.ToString());
						outWin.AppendMessage("Get processing complete.");
						outWin.AppendNewLine();
						ExecRefresh(filenames, ref selectedNodes);
					}
					else
					{
						// A failed get writes a status line and skips the refresh.
						outWin.AppendStatusMessage("Get", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
						outWin.AppendNewLine();
					}
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the history command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the history command</returns>
        public unsafe SSCMVSIPErrorCode ExecViewHistory(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                
                if (ValidateConnectionStatus())
                {
                    bool selectedNodeIsProject = false;

                    IVsHierarchy pSolutionHier = this._providerService.Provider.GetSolutionHierarchy();
                    // Requires at least one selected node; the first one decides the flag passed
                    // to the history call.
                    VSITEMSELECTION node = selectedNodes[0];
					bool bFile = false;
                    // Selecting the solution node sets the flag; otherwise it is set when the
                    // provider finds files under the node.
                    if (pSolutionHier != null && pSolutionHier == node.pHier)
                    {
                        selectedNodeIsProject = true;
                    }
					else
					{
						// The same lookup reports through bFile whether the node is a file, which
						// decides the last argument below.
						IList<string> files = this._providerService.Provider.GetNodeFiles(node.pHier, node.itemid, true, out bFile);
						if(files.Count > 0)
						{
							selectedNodeIsProject = true;
						}
					}

					this._providerService.StartBlockingSolutionClose();
					// When the solution node was chosen bFile stays false, so true is passed as
					// the last argument.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipHistory(this._connectionContext,
                        pWindow,
                        filename,
                        selectedNodeIsProject,
						!bFile)
						;
					this._providerService.ReleaseSolutionCloseBlocking();

					// The timer restarts only on success, but the refresh below runs either way.
					if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
					{
						ConnectionTimerReset();
					}

					// The viewed file is refreshed afterwards whatever the history result.
					List<string> refresh = new List<string>();
					refresh.Add(filename);
					this.ExecRefresh(refresh, ref selectedNodes);
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the label command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the label command</returns>
        public unsafe SSCMVSIPErrorCode ExecLabel(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    // Unlike the other list commands there is no early return for an empty list
                    // here.
                    filterExcludedFiles(ref filenames);

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

                    int[] statusBytes = new int[filenames.Count];

					this._providerService.StartBlockingSolutionClose();
					// The label call receives only the count and names; no options and no per-file
					// statuses.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipLabel(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray());
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					// A single result covers all files; success and failure both refresh.
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{   
						ConnectionTimerReset();
						outWin.AppendMessage("Labeling completed successfully.");
					}
					else
					{
						outWin.AppendMessage("Error labeling files: " + SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();
					
					ExecRefresh(filenames, ref selectedNodes);
                }

                return ret;
			}
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the merge command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the merge command</returns>
        public unsafe SSCMVSIPErrorCode ExecMerge(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
					this._providerService.StartBlockingSolutionClose();
					// Merge works on one file and takes no options.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipMerge(this._connectionContext,
						pWindow,
						filename);
					this._providerService.ReleaseSolutionCloseBlocking();
                }

				SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
				if (ret == SSCMVSIPErrorCode.cmdStat_OK)
				{    
					ConnectionTimerReset();
					outWin.AppendMessage("Merge completed successfully.");
				}
				else
				{
					outWin.AppendMessage("Error merging file: " + SCMGetDefaultErrorTextForCmdStatus(ret));
				}
				outWin.AppendNewLine();

                return ret;
			}
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the change state command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the change state command</returns>
        public unsafe SSCMVSIPErrorCode ExecChangeState(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes, String stateName)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // remove excluded files.
					filterExcludedFiles(ref filenames);

                    // Ensure filenames are sorted so we refresh in the same order
                    filenames.Sort();

					this._providerService.StartBlockingSolutionClose();
					// The chosen state name is applied to the whole sorted list with one call.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangeState(this._connectionContext,
                        pWindow,
                        filenames.Count,
                        filenames.ToArray(),
                        stateName);
					this._providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outWin.AppendMessage("Change state completed successfully.");
					}
					else
					{
						outWin.AppendMessage("Error changing state: " + SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();
					// The refresh runs after success and failure alike; in foreground mode it
					// includes a workflow-state query.
					ExecRefresh(filenames, ref selectedNodes);
                }

                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
		
		/// <summary>
		/// Outputs the refresh started message.
		/// </summary>
		public void ExecShowRefreshStartedMessage()
		{
			try
            {
                // ForceFlush pushes the start message out immediately; failures here are logged to
                // the activity log instead of propagating.
                SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
                outWin.AppendMessage("Refresh started.");
                outWin.ForceFlush();

                // mark any open pending changes toolwindows as updating
                this._providerService.Provider.MarkPendingChangesToolWindowAsUpdating();
            }
            catch (Exception exc)
            {
                LogException(exc);
            }
        }

		/// <summary>
		/// Outputs the refresh complete message.
		/// </summary>
		public void ExecShowRefreshCompleteMessage()
		{
			// Counterpart to ExecShowRefreshStartedMessage; exceptions here are not caught.
			SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
			outWin.AppendMessage("Refresh processing complete.");
			outWin.AppendNewLine();
		}

        ///<summary>
        /// Sends the refresh command to the server
        ///</summary>
        ///<returns></returns>
        public SSCMVSIPErrorCode ExecRefresh()
        {
            // The result is cmdStat_OK unless an exception is thrown; a validation failure is not
            // reported through it.
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                if (this.ValidateConnectionStatus())
                {
                    // Background mode hands the whole job to the refresh thread, created on first
                    // use, and returns at once.
                    if (SSCMVSIPProvider.UserOptions.PerformBackground)
                    {
                        if (this._threadRefresh == null)
                        {
                            CreateRefreshBackgroundThread();
                        }
                        this._threadRefresh.QueueFullRefresh();
                    }
                    else
                    {
                        // Foreground order: file status, then workflow state, then glyphs for all
                        // major nodes, then the pending changes window; null lists make QueryInfo
                        // and QueryStateInfo build their own file lists.
                        this.QueryInfo(null);
                        this.QueryStateInfo(null);
                        this.RefreshNodesGlyphs(null);
                        this.UpdatePendingChangesToolWindow();
                    }
                }
                else
                {
                    // When working disconnected, glyphs are still redrawn from the cached status
                    // without contacting the server.
                    if ((this.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected))
                    {
                        this.RefreshNodesGlyphs(null);
                    }
                }
                // Command enabling is updated on both paths.
                this._providerService.Provider.UpdateCommandEnabling();

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
		
        ///<summary>
        /// Sends the refresh command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the refresh command</returns>
        public SSCMVSIPErrorCode ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                // The caller's list is sorted in place; a null list throws here and ends as
                // cmdStat_UnknownErr.
                filesToRefresh.Sort();

				if (this.ValidateConnectionStatus())
				{
					if (SSCMVSIPProvider.UserOptions.PerformBackground)
					{
						if (this._threadRefresh == null)
						{
							CreateRefreshBackgroundThread();
						}
                        
						bool fullRefresh = false;
						// A null selection, or a single node with a null hierarchy and the root
						// item id, counts as a full refresh; { pHier = null, itemid =
						// VSITEMID_ROOT } is full, while a node inside a project is partial.
						if (selectedNodes == null || (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
						{
							fullRefresh = true;
						}
						// The named files are queued with the selection and the full-refresh flag
						// for the background thread.
						this._threadRefresh.QueuePartialRefresh(filesToRefresh, ref selectedNodes, fullRefresh);
					}
					else
					{
						// Foreground mode queries just the named files, then redraws either all
						// major nodes or the selection and updates the pending changes window to
						// match.
						this.QueryInfo(filesToRefresh);
						this.QueryStateInfo(filesToRefresh);

						if (selectedNodes == null || (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
						{
							this.RefreshNodesGlyphs(null);
							this.UpdatePendingChangesToolWindow();
						}
						else
						{
							this.RefreshNodesGlyphs(selectedNodes);
							this.UpdatePendingChangesToolWindow(filesToRefresh, ref selectedNodes);
						}
					}
				}
				else
				{
					// Working disconnected redraws glyphs from the cache with the same
					// full-or-partial choice.
					if ((this.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected))
					{
						if (selectedNodes == null || (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
						{
							this.RefreshNodesGlyphs(null);
						}
						else
						{
							this.RefreshNodesGlyphs(selectedNodes);
						}
					}
				}

                // Command enabling is updated after each path that does not throw.
                this._providerService.Provider.UpdateCommandEnabling();

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the diff command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the diff command</returns>
        public unsafe SSCMVSIPErrorCode ExecDiff(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
					bool bFile = false;
					// With no selection the item is treated as a file; with one, the solution node
					// or a node the provider finds files under also sets the flag.
					if (selectedNodes != null && selectedNodes.Count > 0)
					{
                        IVsHierarchy pSolutionHier = this._providerService.Provider.GetSolutionHierarchy();
                        VSITEMSELECTION node = selectedNodes[0];
	                    if (pSolutionHier != null && pSolutionHier == node.pHier)
	                    {
							bFile = true;
	                    }
						else
						{
							// The three-argument overload is used here, without the file out-flag
							// that ExecViewHistory reads.
							IList<string> files = this._providerService.Provider.GetNodeFiles(node.pHier, node.itemid, true);
							if(files.Count > 0)
							{
								bFile = true;
							}
						}
					}
					else
					{
						bFile = true;
					}

					this._providerService.StartBlockingSolutionClose();
					// The single file name and the flag go to the diff command.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDiff(this._connectionContext,
						pWindow,
						filename,
						bFile);
					this._providerService.ReleaseSolutionCloseBlocking();
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
					}
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

		///<summary>
		/// Sends the annotate command to the server
		///</summary>
		///<returns>Returns the SSCMCmdStatus byte from the annotate command</returns>
		public unsafe SSCMVSIPErrorCode ExecAnnotate(IntPtr pWindow, String filename)
		{
			try
			{
				SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					this._providerService.StartBlockingSolutionClose();
					// Annotate takes one file and no options.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAnnotate(this._connectionContext,
						pWindow,
						filename);
					this._providerService.ReleaseSolutionCloseBlocking();
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
					}
				}
				return ret;
			}
			catch
			{
				this._providerService.ResetCloseBlocking();
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

        ///<summary>
        /// Sends the show in surround command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the show in surround command</returns>
        public unsafe SSCMVSIPErrorCode ExecShowInSurround(String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // No parent window is passed; the timer restarts only when the call succeeds.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowInSurround(this._connectionContext, filename);
                    if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                    {
                        // only set the connection timer if the operation succeeded
                        ConnectionTimerReset();
                    }
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the properties command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the properties command</returns>
        public unsafe SSCMVSIPErrorCode ExecProperties(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    bool selectedNodeIsProject = false;

                    IVsHierarchy pSolutionHier = this._providerService.Provider.GetSolutionHierarchy();
                    // Like ExecViewHistory, this needs at least one selected node and derives the
                    // flag from the first.
                    VSITEMSELECTION node = selectedNodes[0];
                    if (pSolutionHier != null && pSolutionHier == node.pHier)
                    {
                        selectedNodeIsProject = true;
                    }
					else
					{
                        IList<string> files = this._providerService.Provider.GetNodeFiles(node.pHier, node.itemid, true);
						if(files.Count > 0)
						{
                            selectedNodeIsProject = true;
						}
					}

					this._providerService.StartBlockingSolutionClose();
					// The flag tells the properties command whether the selection is treated as a
					// project.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipProperties(this._connectionContext,
                        pWindow,
                        filename,
                        selectedNodeIsProject);
					this._providerService.ReleaseSolutionCloseBlocking();
					
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
					}
				}

                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the remove command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the remove command</returns>
        public unsafe SSCMVSIPErrorCode ExecRemove(IntPtr pWindow, IVsHierarchy pProject, List<String> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // A project missing from the cache skips the server call but still resets the
                    // mappings and refreshes the names.
                    SSCMVSIPCachedProjectObject project = this._projectObjects[pProject] as SSCMVSIPCachedProjectObject;
                    if (project != null)
                    {
                        // remove excluded files.
                        filterExcludedFiles(ref filenames);

                        // Ensure filenames are sorted so we refresh in the same order
                        filenames.Sort();

                        // One status slot per sorted file.
                        int[] statusBytes = new int[filenames.Count];

						this._providerService.StartBlockingSolutionClose();
						ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRemove(this._connectionContext,
                            pWindow,
                            filenames.Count,
                            filenames.ToArray(),
                            statusBytes);
						this._providerService.ReleaseSolutionCloseBlocking();

						SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
						int count = statusBytes.Length;
						// Status index i belongs to sorted name i; an OK entry removes that file
						// from the project's file cache and restarts the timer, and another status
						// becomes the result.
						for (int i = 0; i < count; i++)
						{
							if (statusBytes[i].Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
							{
								ConnectionTimerReset();
								project.ProjectFileObjects.Remove(filenames[i]);
							}
							else
							{
								ret = (SSCMVSIPErrorCode)statusBytes[i];
							}
						}
						outWin.AppendMessage("Remove processing complete.");
						outWin.AppendNewLine();
                    }
                    // Mappings are resent after the removal, then the named files are refreshed.
                    this.ExecResetProjectMappings();
                    this.ExecRefresh(filenames, ref selectedNodes);
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Sends the rename command to the server
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the rename command</returns>
        public unsafe SSCMVSIPErrorCode ExecRename(IntPtr pWindow, IVsHierarchy pProject, String oldFilename, String newFilename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    SSCMVSIPCachedProjectObject project = this._projectObjects[pProject] as SSCMVSIPCachedProjectObject;
                    if (project != null)
                    {
                        // only do rename if it's a file
                        if (GetControlStatusForFileInProject(pProject, oldFilename) != SSCMVSIPControlStatus.scsUncontrolled
                            || oldFilename.EndsWith(@"\"))
                        {
							// Compares the last path segment, backslash included: "C:\a\x.cs" and
							// "C:\b\x.cs" both give "\x.cs", so a move that keeps the name sends
							// no rename. Both names are expected to contain a backslash.
							if (!oldFilename.Substring(oldFilename.LastIndexOf('\\')).Equals(newFilename.Substring(newFilename.LastIndexOf('\\'))))
							{
								// It's valid to call rename only if the filename was changed.
								this._providerService.StartBlockingSolutionClose();
								ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRename(this._connectionContext,
									pWindow,
									oldFilename,
									newFilename);
								this._providerService.ReleaseSolutionCloseBlocking();
							}
                        }

						SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
						// When no server call was made ret is still OK, so the cache entry is
						// moved to the new key in that case too; the moved value is null if the
						// old name was not cached.
						if (ret == SSCMVSIPErrorCode.cmdStat_OK)
						{
							ConnectionTimerReset();

							SSCMVSIPLockableCachedObject cachedFile = project.ProjectFileObjects[oldFilename] as SSCMVSIPLockableCachedObject;
							project.ProjectFileObjects.Remove(oldFilename);
							project.ProjectFileObjects.Add(newFilename, cachedFile);
						}
						// One output line reports the rename as old name "to" new name.
						this.updateOutput(outWin, "rename", (int)ret, oldFilename + " to " + newFilename);

						outWin.AppendNewLine();
                    }
                    // Mappings are resent and the new name refreshed even when the project was not
                    // cached.
                    this.ExecResetProjectMappings();
					List<string> filenames = new List<string>();
					filenames.Add(newFilename);
                    this.ExecRefresh(filenames, ref selectedNodes);
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

		///<summary>
		/// Sends the run Surround SCM Client command to the server
		///</summary>
		///<returns>Returns the SSCMCmdStatus byte from the run Surround SCM Client command</returns>
		public SSCMVSIPErrorCode ExecRunSurroundClient()
		{
			SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
			try
			{
				// Starts the external client through the library; no validation and no connection
				// context are involved.
				ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRunScc();
				if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				{
					ConnectionTimerReset();
				}
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
			return ret;
		}

        ///<summary>
        /// Command dispatcher for the Open From SCC
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public unsafe SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    StringBuilder fileSelected = new StringBuilder(256);
                    StringBuilder branchName = new StringBuilder(256);

					// The dialog returns a selected path and branch name in buffers with room for
					// 256 characters each.
					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(this._connectionContext,
                        pWindow, fileSelected, branchName);
					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					// An empty selection counts as a failure and reports the error text for the
					// returned code.
					if (ret == SSCMVSIPErrorCode.cmdStat_OK && fileSelected.Length != 0)
					{
						ConnectionTimerReset();
						// The branch is stored on the solution object before the solution is
						// opened.
						this._solutionObject.SolutionBranchName = branchName.ToString();
						// The selection is used as a directory: the first controlled solution file
						// in it is found, opened and its project files fetched.
						if (!OpenControlledSolutionInLocalDirectory(fileSelected.ToString(), pWindow))
						{
							outWin.AppendStatusMessage("Open Solution from Surround", "Error", "Unknown error.");
							outWin.AppendNewLine();
							// This early return skips the mapping reset and binding refresh below.
							return SSCMVSIPErrorCode.cmdStat_UnknownErr;
						}
						
						outWin.AppendStatusMessage("Open Solution from Surround", "OK", "Opened " + fileSelected.ToString() + " successfully.");
					}
					else
					{
						outWin.AppendStatusMessage("Open Solution from Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();

					// Mappings and bindings are reloaded on both success and failure.
					this.ExecResetProjectMappings();
					this.ExecRefreshBindingInfo();                    
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the Open Project From Surround
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public unsafe SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
					StringBuilder fileSelected = new StringBuilder(256);
					StringBuilder branchName = new StringBuilder(256);

					ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(this._connectionContext, 
						pWindow, fileSelected, branchName);
					
					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK && fileSelected.Length != 0)
					{
						ConnectionTimerReset();
						// The selection is treated as a directory and scanned for controlled
						// solution or project files.
						String projectDirectory = fileSelected.ToString();
						if (this.OpenControlledProjectsInLocalDirectory(projectDirectory, pWindow))
						{
							// Solution properties are updated only when at least one project was
							// opened.
							this.SetOrClearSolutionProperties();
						}
						outWin.AppendStatusMessage("Open project from Surround", "OK", "Opened " + fileSelected.ToString() + " successfully.");
					}
					else
					{
						outWin.AppendStatusMessage("Open project from Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
					}
					outWin.AppendNewLine();
					
					
					this.ExecResetProjectMappings();
					this.ExecRefreshBindingInfo();
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
    
        ///<summary>
        /// Command dispatcher for the AddProjectsToSurround
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public SSCMVSIPErrorCode ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
					// Binds the solution together with the given projects and commits their files;
					// see AddProjectsToSurround.
					ret = AddProjectsToSurround(projectHierarchies, pWindow);
					
					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outWin.AppendStatusMessage("Add project to Surround", "OK", "");
						// Mappings are resent only after a successful add.
						this.ExecResetProjectMappings();
					}
					else
					{
						outWin.AppendStatusMessage("Add project to Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
					}
                    outWin.AppendNewLine();			
                }

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
		
		///<summary>
        /// Command dispatcher for the AddSolutionToSurround
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
		public SSCMVSIPErrorCode ExecAddSolutionToSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
					// See AddSolutionToSurround; on success mappings are resent and a full refresh
					// follows.
					ret = AddSolutionToSurround(pWindow);
					
					SSCMVSIPOutputToolWindow outWin = this._providerService.Provider.OutputWindow;
					if (ret == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outWin.AppendStatusMessage("Add solution to Surround", "OK", "");
						this.ExecResetProjectMappings();
                        this.ExecRefresh();
					}
					else
					{
						outWin.AppendStatusMessage("Add solution to Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(ret));
					}
                    outWin.AppendNewLine();			
                }

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the ViewChangelists 
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public unsafe SSCMVSIPErrorCode ExecViewChangelists(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // changelist command could have affected cache; indicate that this is true
					bool bDidAffectCache = false;
					// Solution close is blocked for the dialog; if VsipChangelist2 is not exported
					// by the loaded library, the older entry point is used and the cache is
					// assumed changed.
					this._providerService.StartBlockingSolutionClose();
					try
					{
						// The newer call reports through a pointer to the local flag whether it
						// changed anything cached.
						ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist2(this._connectionContext, pWindow, &bDidAffectCache);
					}
					catch(EntryPointNotFoundException e)
					{
						// EntryPointNotFoundException is thrown when the library lacks the export;
						// it is logged before falling back.
						LogException(e);
						ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist(this._connectionContext, pWindow);
						bDidAffectCache = true;
					}
					this._providerService.ReleaseSolutionCloseBlocking();

					// if the wizard completed successfully and affected the cache, perform a refresh
					if (bDidAffectCache)
					{
						// A full refresh runs only when the dialog reported a change or the
						// fallback was used.
						this.ExecRefresh();
					}
                }
                return ret;
            }
            catch
            {
				this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the Bind
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public SSCMVSIPErrorCode ExecBind(IVsHierarchy pHier,
                                          IntPtr pWindow,
                                          out String strStatus,
                                          out String strBranch,
                                          out String strRepository)
        {
            // The out values default to "Disconnected" and empty strings and keep them unless a
            // bind succeeds.
            strStatus = "Disconnected";
            strBranch = "";
            strRepository = "";

            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    IVsHierarchy pSolutionHier = this._providerService.Provider.GetSolutionHierarchy();

                    // The solution hierarchy is bound through BindSolution; anything else must be
                    // a cached project, and an uncached one leaves ret at OK without binding.
                    if (pHier == pSolutionHier)
                    {
                        ret = this.BindSolution(pWindow, false);
                        if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            strStatus = "Connected";
                            strBranch = this._solutionObject.SolutionBranchName;
                            strRepository = this._solutionObject.SolutionRepoPath;
                            // Solution properties are refreshed after a successful solution bind.
                            this.SetOrClearSolutionProperties();
                        }
                    }
                    else
                    {
                        // A hierarchy missing from the cache gives null here, so no bind is
                        // attempted for it.
                        SSCMVSIPCachedProjectObject projectObj = this._projectObjects[pHier] as SSCMVSIPCachedProjectObject;
                        if (projectObj != null)
                        {
                            ret = this.BindProject(pHier, pWindow);
                            if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                ConnectionTimerReset();
                                strStatus = "Connected";
                                strBranch = projectObj.ProjectBranchName;
                                strRepository = projectObj.ProjectRepoPath;
                                this.SetOrClearSolutionProperties();
                            }
                        }
                    }
                    // Mappings are resent after every bind attempt that passed validation.
                    this.ExecResetProjectMappings();
                }

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the Unbind 
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public SSCMVSIPErrorCode ExecUnbind(IVsHierarchy pHier)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    IVsHierarchy pSolutionHier = this._providerService.Provider.GetSolutionHierarchy();
					
                    // UnbindProject returns cmdStat_UnknownErr for a project missing from the
                    // cache.
                    if (pHier == pSolutionHier)
                    {
                        ret = this.UnbindSolution();
                        if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            this.SetOrClearSolutionProperties();
                        }
                    }
                    else
                    {
                        ret = this.UnbindProject(pHier);
                        if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            this.SetOrClearSolutionProperties();
                        }
                    }
                    // Mappings are resent whether or not the unbind succeeded.
                    this.ExecResetProjectMappings();

                }

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }


        ///<summary>
        /// Queries the server for the binding info and updates the cache
        ///</summary>
        ///<returns>Returns a SSCMCmdStatus value indicating the status
        /// of the query</returns>
        public SSCMVSIPErrorCode ExecRefreshBindingInfo()
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;

                // ValidateConnectionStatus reports failure while working disconnected, so that
                // state is tested separately to let the binding reload run then too; the result is
                // cmdStat_OK unless an exception is thrown.
                if (ValidateConnectionStatus() ||
                    this.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    this.RefreshSolutionBindingInfo();

                    foreach (SSCMVSIPCachedProjectObject projectObj in this._projectObjects.Values)
                    {
                        // Each project's branch and repository are overwritten with what the
                        // library returns, including empty values.
                        this.RefreshProjectBindingInfo(projectObj);
                    }
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Command dispatcher for the DisplayAdvancedDialog
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the last run command</returns>
        public unsafe SSCMVSIPErrorCode ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    String controlledFile = "";
                    // The first controlled project in hashtable order supplies the path for the
                    // dialog.
                    foreach (IVsHierarchy key in this._projectObjects.Keys)
                    {
                        if (IsProjectControlled(key))
                        {
                            SSCMVSIPCachedProjectObject cachedObj = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                            if (cachedObj != null)
                            {
                                controlledFile = cachedObj.ProjectFilePath;
                                break;
                            }
                        }
                    }

                    // With no controlled project the solution path is used instead.
                    if (controlledFile.Equals(""))
                    {
                        controlledFile = this._solutionObject.SolutionFilePath;
                    }

                    // The dialog writes its option text into _lastAdvancedOptions.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowAdvancedDlg(this._connectionContext,
                                                                        pWindow,
                                                                        (int)commandType,
                                                                        controlledFile,
                                                                        this._lastAdvancedOptions);
                    if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                    {
                        ConnectionTimerReset();
                        // Recording the type on success lets the next command of that type pick up
                        // the options.
                        this._lastAdvancedType = commandType;
                    }
                }

                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Creates initial directory structure for a project at the path specified
        ///</summary>
        ///<returns>Returns a SSCMCmdStatus value indicating the status of the folder
        /// creation operation</returns>
        public unsafe SSCMVSIPErrorCode ExecCreateDirectoryForProject(String projectBranch, String projectRepo, String projectPath)
        {
            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // Creates the initial folder for a project from branch, repository and local
                    // path.
                    ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCreateDirectoryForProject(this._connectionContext,
                                                                                                     projectBranch,
                                                                                                     projectRepo,
                                                                                                     projectPath);
                    if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }
                return ret;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        ///<summary>
        /// Refreshes the connection with the server
        ///</summary>
        ///<returns>Returns a SSCMCmdStatus value indicating the connection's status</returns>
        public unsafe SSCMVSIPErrorCode ExecRefreshConnection()
        {
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                // Runs without validation; ValidateConnectionStatus calls it for an idle
                // connection.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshConnection(this._connectionContext);
            }
            catch
            {
                ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }

            return ret;
        }

        ///<summary>
        /// Gets a list of states from the VSIP server
        ///</summary>
        ///<returns>Returns a list of states</returns>
        public unsafe String[] ExecGetStates()
        {
            // Failure returns a one-element array holding "Error", which callers receive in place
            // of state names.
            String[] errorString = new String[1] { "Error" };
            try
            {
                if (ValidateConnectionStatus())
                {
                    // The first call sizes the array; each slot gets a non-empty placeholder
                    // string before VsipGetStates is given the array.
                    this._total_states = SSCMVSIPImportedFunctions.VsipGetStateCount(this._connectionContext);
                    String[] states = new String[this._total_states];
                    for (int i = 0; i < this._total_states; i++)
                    {
                        states[i] = "TEMPORARY HOLDER FOR THE STATE NAME";
                    }
                    // _total_states is replaced by what VsipGetStates returns, while the returned
                    // array keeps the length from the first count.
                    this._total_states = SSCMVSIPImportedFunctions.VsipGetStates(this._connectionContext, states);
                    return states;
                }
                return errorString;
            }
            catch
            {
                return errorString;
            }
        }

        /// <summary>
        /// Backend function actually calls the server to bind the project or solution to the repo/branch pair
        /// </summary>
        /// <param name="pWindow"></param>
        public void SetBranchRepositoryForBinding(IntPtr pWindow, ref SSCMVSIPProjectBinding info)
        {
            // A null binding is ignored; a cancelled dialog leaves the binding unchanged.
            if (info != null)
            {
                String branch = info.Branch;
                String repo = info.Repository;
                // The current branch and repository are passed by ref but only receive the
                // dialog's result; the dialog itself is given just the local path.
                if (BrowseForBranchRepository(pWindow, info.LocalPath, ref branch, ref repo))
                {
                    info.Branch = branch;
                    info.Repository = repo;
                    // Success sets IsWorkingDirectory; Bound is left as it was.
                    info.IsWorkingDirectory = true;
                }
            }
        }

        ///<summary>
        /// Launches a dialog prompting the user to select a repository
        /// and branch to bind to
        ///</summary>
        ///<param name="pWindow">Parent window pointer for the dialog to use</param>
        ///<param name="sLocalPath">The local path of the project to show in the dialog's
        ///header area</param>
        ///<param name="sBranch">Output parameter for the branch name selected by the user</param>
        ///<param name="sRepository">Output parameter for the repository selected by the user</param>
        ///<returns>Returns true if the user selected a repository or branch within the dialog, false
        /// if the user cancelled the dialog.</returns>
        private unsafe bool BrowseForBranchRepository(IntPtr pWindow,
                                                      String sLocalPath,
                                                      ref String sBranch,
                                                      ref String sRepository)
        {
            bool bRet = false;
            StringBuilder branch = new StringBuilder(256);
            StringBuilder repo = new StringBuilder(256);

            try
            {
                // A zero return means the user picked a branch and repository; an exception counts
                // as cancel.
                if (SSCMVSIPImportedFunctions.VsipSelectBranchRepository(this._connectionContext,
                pWindow,
                sLocalPath,
                branch,
                repo,
                true) == 0)
                {
                    ConnectionTimerReset();
                    sBranch = branch.ToString();
                    sRepository = repo.ToString();
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public void SetWorkingDirectory(IntPtr pWindow,
                                        SSCMVSIPProjectBinding binding)
        {
            // Forwards the binding's path, branch and repository.
            this.SetWorkingDirectory(pWindow, binding.LocalPath, binding.Branch, binding.Repository);
        }

        ///<summary>
        /// Sets the working directory paths for the project/solution to be used with future 
        /// backend calls
        ///</summary>
        private unsafe void SetWorkingDirectory(IntPtr pWindow,
                                               String sLocalPath,
                                               String sBranch,
                                               String sRepository)
        {
            // The result only decides whether the timer restarts; exceptions are swallowed, so
            // callers such as SetBindingInfo carry on regardless.
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OperationCancelled;
            try
            {
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipSetWorkingDirectory(this._connectionContext, pWindow, sLocalPath, sBranch, sRepository);
                if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    ConnectionTimerReset();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exposes the manager that SetIgnoredFileSettings fills with ignore list names and
        /// contents.
        /// </summary>
        public SSCMVSIPIgnoredFileManager IgnoredFileManager
        {
            get
            {
                return this._ignoredFileManager;
            }
        }

        ///<summary>
        /// Sets ignore file locations and names and gets ignore file contents
        ///</summary>
        private unsafe void SetIgnoredFileSettings(String sProjectPath)
        {
            try
            {
                // Two buffers with room for 256 characters receive the ignore list names and their
                // contents.
                StringBuilder sListNames = new StringBuilder(256);
                StringBuilder sListContents = new StringBuilder(256);

                int ret = SSCMVSIPImportedFunctions.VsipGetIgnoreLists(this._connectionContext, sProjectPath, sListNames, sListContents);
                // Only a zero return updates the manager; otherwise, and on exceptions, the
                // previous ignore settings stay.
                if (ret == 0)
                {
                    IgnoredFileManager.SetIgnoredFileSettings(sListNames.ToString(), sListContents.ToString());
                }
            }
            catch
            {
            }
        }

        ///<summary>
        /// Sets Ignore file session working directory to use for ignore file reloading
        ///</summary>
        public unsafe void SetupIgnoreFileSession(String sProjectPath)
        {
            try
            {
                // Errors from the native call are swallowed.
                SSCMVSIPImportedFunctions.VsipRefreshIgnoreFileSession(this._connectionContext, sProjectPath);
            }
            catch
            {
            }

        }

        public unsafe bool ShouldIgnorePath(String sPath)
        {
            bool bIgnore = false;
            try
            {
                // A one-element stack buffer starts false and the native call writes the answer
                // into it; an exception leaves the result false, so the path is not ignored.
                bool* ignore = stackalloc bool[1];
                *ignore = false;
                SSCMVSIPImportedFunctions.VsipShouldIgnorePath(this._connectionContext, sPath, ignore);
                bIgnore = *ignore;
            }
            catch
            {
            }
            return bIgnore;
        }

        ///<summary>
        /// Validates the connection status and sets the output window accordingly
        ///</summary>
        ///<returns>Returns a boolean indicating whether the connection status is valid</returns>
        private bool ValidateConnectionStatus()
        {
            // Uses the main window as parent and does not force the login prompt; true only for
            // cmdStat_OK.
            return this.ValidateConnectionStatus(this._providerService.Provider.GetMainWindowPtr(), false).Equals(SSCMVSIPErrorCode.cmdStat_OK);
        }

        ///<summary>
        /// Validates the connection status and sets the output window accordingly
        ///</summary>
        ///<returns>Returns an SSCMCmdStatus value indicating whether the connection status is valid and what the result was</returns>
        private SSCMVSIPErrorCode ValidateConnectionStatus(IntPtr pWindow, bool bForcePrompt)
        {
            // Works from the current status: valid passes, working disconnected fails without
            // prompting, invalid initializes and connects, idle refreshes the connection.
            switch (ConnectionStatus)
            {
                // Connection is valid, do nothing.
                case SSCMVSIPConnectionStatus.validConnection:
                    // No server round trip for a valid connection.
                    return SSCMVSIPErrorCode.cmdStat_OK;

                // Connection is working disconnected, do nothing.
                case SSCMVSIPConnectionStatus.workingDisconnected:
                    // Returns failure so callers skip server work; the refresh methods test for
                    // this status themselves and redraw from the cache.
                    return SSCMVSIPErrorCode.cmdStat_UnknownErr;

                // Connection isn't initialized, display a message (this isn't a user-driven invalid connection)
                case SSCMVSIPConnectionStatus.invalidConnection:
                    {
                        // Initialization runs first when the library is not initialized; if it
                        // still is not, the user chooses between working disconnected (Yes) and
                        // staying invalid.
                        if (!this._dllIsInitialized)
                        {
                            SSCMVSIPErrorCode initRet = this.ExecInitialize();
                            if (!this._dllIsInitialized)
                            {								
                                if (MessageBox.Show(VSIPAdapter.VSPackage.Error_InitializingDLL, VSIPAdapter.VSPackage.Title_WorkDisconnected, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                                }
                                else
                                {
                                    ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                                }
                                // The ternary turns an OK code into cmdStat_UnknownErr, so this
                                // failure branch cannot return cmdStat_OK.
                                return (initRet.Equals(SSCMVSIPErrorCode.cmdStat_OK)) ? SSCMVSIPErrorCode.cmdStat_UnknownErr : initRet;
                            }
                        }

                        if (this._dllIsInitialized)
                        {
                            // ExecConnect sets the status; if it is still invalid afterwards the
                            // connect failed.
                            SSCMVSIPErrorCode connRet = this.ExecConnect(pWindow, bForcePrompt);
                            if (ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
                            {
                                // If the user cancels, then this will try to act as work-disconnected
                                if (connRet.Equals(SSCMVSIPErrorCode.cmdStat_OperationCancelled) && this.DoesBoundObjectExist())
                                {
                                    // A cancelled login with something bound offers working
                                    // disconnected; Yes switches to it, No or Cancel keep the
                                    // status invalid.
                                    if (MessageBox.Show(VSIPAdapter.VSPackage.Error_Connecting, VSIPAdapter.VSPackage.Title_WorkDisconnected, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                    {
                                        ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                                    }
                                    else
                                    {
                                        ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                                    }
                                }
                                else
                                {
                                    // Other connect failures tear down the native session and
                                    // rebuild the cache empty through ExecUninitialize.
                                    this.ExecUninitialize();
                                }

                                // Same rule as above: this failure branch cannot return
                                // cmdStat_OK.
                                return (connRet.Equals(SSCMVSIPErrorCode.cmdStat_OK)) ? SSCMVSIPErrorCode.cmdStat_UnknownErr : connRet;
                            }
                        }
                        // Reached when the connect left the status other than invalid.
                        return SSCMVSIPErrorCode.cmdStat_OK;

                    }

                // if the connection is idle, eg the VSIP server is still valid but hasn't been used in a long time, 
                case SSCMVSIPConnectionStatus.idleConnection:
                    {
                        // An idle connection is refreshed; the result decides valid or invalid and
                        // the timer restarts either way. Trace: an hour passes, the timer sets
                        // idle, the next command refreshes and proceeds if the refresh returned
                        // OK.
                        SSCMVSIPErrorCode retStat = this.ExecRefreshConnection();
                        ConnectionStatus = (retStat.Equals(SSCMVSIPErrorCode.cmdStat_OK)) ? SSCMVSIPConnectionStatus.validConnection : SSCMVSIPConnectionStatus.invalidConnection;
                        this.ConnectionTimerReset();
                        return retStat;
                    }

                default:
                    // Unknown statuses fail.
                    return SSCMVSIPErrorCode.cmdStat_UnknownErr;

            }
        }

        ///<summary>
        /// Builds a filename list using the solution and project objects
        ///</summary>
        ///<param name="filenames">Reference to a List that will contain the filename list</param>
        private void BuildFilenameList(ref List<String> filenames)
        {
            // Appends to the caller's list: the controlled solution file, then for each project
            // that is not uncontrolled its project file and every cached file name whatever its
            // own status; a project file equal to the solution path appears twice.
            if (this._solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
            {
                filenames.Add(this._solutionObject.SolutionFilePath);
            }

            foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
            {
                if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    filenames.Add(project.ProjectFilePath);
                    foreach (String filename in project.ProjectFileObjects.Keys)
                    {
                        filenames.Add(filename);
                    }
                }
            }
        }

        ///<summary>
        /// Builds a filename list using the solution and project objects
        ///</summary>
        ///<param name="filenames">Reference to a List that will contain the filename list</param>
        private void BuildControlledFilenameList(ref List<String> filenames)
        {
            // Like BuildFilenameList, but a project file equal to the solution path is not
            // repeated and cached files are included only when their own status is not
            // uncontrolled.
            if (this._solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
            {
                filenames.Add(this._solutionObject.SolutionFilePath);
            }

            foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
            {
                if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    if (this._solutionObject.SolutionFilePath != project.ProjectFilePath)
                    {
                        filenames.Add(project.ProjectFilePath);
                    }
                    foreach (String filename in project.ProjectFileObjects.Keys)
                    {
                        // Cached entries are dereferenced without a null check, so file values are
                        // expected to be present.
                        SSCMVSIPLockableCachedObject cachedObj = project.ProjectFileObjects[filename] as SSCMVSIPLockableCachedObject;
                        if (cachedObj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            filenames.Add(filename);
                        }
                    }
                }
            }
        }


        ///<summary>
        /// Queries the disk for the current state of controlled and uncontrolled files,
        /// and then queries the server for the status of controlled files;
        /// all results are treated as the current state of those files and set into the 
        /// cache appropriately
        ///</summary>
        public unsafe void QueryInfo(List<String> filesToRefresh)
        {
            // A null or empty list means a full refresh built from BuildFilenameList; a given list
            // is sorted in place.
            if (filesToRefresh == null || filesToRefresh.Count < 1)
            {
                filesToRefresh = new List<String>();
                this.BuildFilenameList(ref filesToRefresh);
            }

            if (filesToRefresh.Count > 0)
            {
                // sort the filenames - keeping the list in sorted order doubles the refresh speed
                filesToRefresh.Sort();

                // One status slot per file in sorted order.
                int[] queryStatus = new int[filesToRefresh.Count];
                IntPtr pMainWindow = this._providerService.Provider.GetMainWindowPtr();
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;

                // Sends all names in one call; statuses come back by index.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryInfo(this._connectionContext, filesToRefresh.Count, filesToRefresh.ToArray(), queryStatus);
                // If not OK and we're connected to the server then we don't know the current state on the files
                if (ret != SSCMVSIPErrorCode.cmdStat_OK && this.ConnectionStatus != SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    // A failure while not working disconnected is reported and leaves the cache
                    // untouched; when working disconnected the statuses are applied even after a
                    // failure, with unwritten slots left at zero.
                    this._providerService.Provider.OutputWindow.AppendMessage("Refresh files failed: " + SCMGetDefaultErrorTextForCmdStatus(ret));
                    return;
                }

                List<SSCMVSIPFileStatus> statusCodes = new List<SSCMVSIPFileStatus>();

                // A status carrying the exclusive check-out bit also gets the controlled bit, so a
                // value holding only OUTEXCLUSIVE is stored as OUTEXCLUSIVE | CONTROLLED.
                foreach (int status in queryStatus)
                {
                    if ((status & (int)SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                    {
						// Make sure to set plugin sync state as controlled when checkedout but not on server.
						// Workaround for stale locks that the client will not report on without opening file explorer.
                        statusCodes.Add((SSCMVSIPFileStatus)status | SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED);
                    }
                    else
                    {
                        statusCodes.Add((SSCMVSIPFileStatus)status);
                    }
                }

                // Names and statuses stay paired by index; a completed pass restarts the idle
                // timer.
                this.PopulateFileStatusAfterRefresh(filesToRefresh, statusCodes);
                ConnectionTimerReset();
            }
        }

        ///<summary>
        /// Wrapper method to automatically query state info
        ///</summary>
        public unsafe void QueryStateInfo(List<String> filesToRefresh)
        {
            // A null or empty list means the controlled files from BuildControlledFilenameList; a
            // given list is sorted in place.
            if (filesToRefresh == null || filesToRefresh.Count < 1)
            {
                filesToRefresh = new List<String>();
                this.BuildControlledFilenameList(ref filesToRefresh);
            }

            if (filesToRefresh.Count > 0)
            {
                //sort the filenames - keeping the list in sorted order doubles the refresh speed
                filesToRefresh.Sort();

                uint[] stateIds = new uint[filesToRefresh.Count];
                uint[] workflowIds = new uint[filesToRefresh.Count];
                bool[] bIsOverride = new bool[filesToRefresh.Count];
                // Outputs are pre-filled with uint.MaxValue and false before the call fills them.
                for (int i = 0; i < filesToRefresh.Count; ++i)
                {
                    stateIds[i] = uint.MaxValue;
                    workflowIds[i] = uint.MaxValue;
                    bIsOverride[i] = false;
                }

                SSCMVSIPErrorCode ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryStateInfo(this._connectionContext, (uint)filesToRefresh.Count, filesToRefresh.ToArray(), stateIds, workflowIds, bIsOverride);
                // State info is stored only on success, by index against the sorted names; a
                // failure leaves the state cache as it was.
                if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    for (int i = 0; i < filesToRefresh.Count; ++i)
                    {
                        this.StateCache.SetStateForFile(filesToRefresh[i], stateIds[i], workflowIds[i], bIsOverride[i]);
                    }
                    ConnectionTimerReset();
                }
            }
        }

        ///<summary>
        /// Sends the GetWorkflowInfo command to the server
        ///</summary>
        ///<returns>Returns true if the operation succeeded, false otherwise</returns>
        public unsafe bool GetWorkflowInfo(uint workflowID, Hashtable hashStateNames, Hashtable hashStateTransitions)
        {
            // Both tables are emptied first and filled only at the end, so a false return leaves
            // them empty.
            hashStateNames.Clear();
            hashStateTransitions.Clear();

            uint workflowStateCount = 0;

            // A non-zero return from the count call ends with false.
            if (SSCMVSIPImportedFunctions.VsipGetWorkflowStateCount(this._connectionContext, workflowID, ref workflowStateCount) != 0)
            {
                return false;
            }

            // values in here to be reset by the call for getting state names
            uint[] workflowStateIds = new uint[workflowStateCount];
            string[] workflowStateNames = new string[workflowStateCount];  // the names are reset by the call
            IntPtr[] workflowStateNameBuffers = new IntPtr[workflowStateCount]; // the call writes the names in place; a string[] is not copied back on Mono
            uint[] workflowStateTransitionListSizes = new uint[workflowStateCount]; // this will be filled with list sizes by the call

            for (int i = 0; i < workflowStateCount; ++i)
            {
                workflowStateIds[i] = uint.MaxValue;
                // Each name slot becomes an unmanaged ANSI copy of a 40-character NUL string,
                // giving the native call a buffer to write a name into.
                workflowStateNames[i] = new string(Convert.ToChar(0), 40); //Initialize the string with buffer
                workflowStateNameBuffers[i] = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(workflowStateNames[i]);
                workflowStateTransitionListSizes[i] = 0;
            }
            // fill in names and the transition list sizes
            int stateInfosResult = SSCMVSIPImportedFunctions.VsipGetWorkflowStateInfos(this._connectionContext, workflowID, workflowStateCount, workflowStateIds, workflowStateNameBuffers, workflowStateTransitionListSizes);
            // Each buffer is read back up to its first NUL and freed right away, before the result
            // is checked, so the buffers are released on failure too.
            for (int i = 0; i < workflowStateCount; ++i)
            {
                workflowStateNames[i] = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(workflowStateNameBuffers[i]);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(workflowStateNameBuffers[i]);
            }
            if (stateInfosResult != 0)
            {
                return false;
            }

            uint stateTransitionListSize = 0;

            // Transitions are fetched per state with the list size reported above; a state whose
            // call fails is left out of both tables.
            for (uint i = 0; i < workflowStateCount; ++i)
            {
                stateTransitionListSize = workflowStateTransitionListSizes[i];
                uint[] stateTransitionList = new uint[stateTransitionListSize];

                if (SSCMVSIPImportedFunctions.VsipGetWorkflowStateTransitions(this._connectionContext, workflowID, workflowStateIds[i], stateTransitionListSize, stateTransitionList) == 0)
                {
                    // convert the array into a List and push into the table
                    List<uint> stateTransitionListList = new List<uint>();
                    foreach (uint t in stateTransitionList)
                    {
                        stateTransitionListList.Add(t);
                    }

                    // A successful state adds its name and its transition list under the same
                    // state id.
                    hashStateNames.Add(workflowStateIds[i], workflowStateNames[i]);
                    hashStateTransitions.Add(workflowStateIds[i], stateTransitionListList);
                }
            }
            return true;
        }

        ///<summary>
        /// Takes a list of filenames (refreshed versions) and a list of
        /// status codes and sets the cache to use the new values
        ///</summary>
        private void PopulateFileStatusAfterRefresh(List<String> filenames, List<SSCMVSIPFileStatus> statusCodes)
        {
            // Mismatched counts change nothing.
            if (filenames.Count != statusCodes.Count)
            {
                return;
            }

            bool bFoundSolution = false;

            for (int i = 0; i < filenames.Count; ++i)
            {
                String fileName = filenames[i];
                SSCMVSIPFileStatus statusCode = statusCodes[i];
				// A name equal to the solution file path updates the solution object and nothing
				// else.
				if (!bFoundSolution && fileName.Equals(this._solutionObject.SolutionFilePath))
                {
                    this.SetStatusToCachedObject(this._solutionObject, statusCode, fileName);
                }
                else
                {
                    // This is not 100% necessary as we could determine the top sol/proj paths for getting the repository
                    // path AND filter projects and solutions out of the FilesToRefresh even if they aren't full refreshes
                    // (tho, that's tough to do).
                    foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
                    {
                        // A non-web project's own file updates that project and stops the search;
                        // a web project's path falls through to the file lookup.
                        if (!project.IsWebProject && fileName.Equals(project.ProjectFilePath))
                        {
                            SetStatusToCachedObject(project, statusCode, fileName);
                            break;
                        }

                        // A cached file entry is updated and the search goes on, so a file cached
                        // in two projects is updated in both.
                        SSCMVSIPLockableCachedObject cachedFile = project.ProjectFileObjects[fileName] as SSCMVSIPLockableCachedObject;
                        if (cachedFile != null)
                        {
                            SetStatusToCachedObject(cachedFile, statusCode, fileName);
                            continue;
                        }
                    }
                }
            }

            // Command enabling is recomputed from the new statuses.
            this._providerService.Provider.UpdateCommandEnabling();
        }

        private void SetStatusToCachedObject(SSCMVSIPLockableCachedObject objToSet,
                                             SSCMVSIPFileStatus statusCode,
                                             String filepath)
        {
            // The raw status is stored first; the control status is then derived in this order:
            // excluded list, then exact not-controlled or invalid, then the checked-out bit, then
            // controlled.
            objToSet.FileStatus = statusCode;

            if (isFileExcluded(filepath))
            {
                // An excluded path gets scsExcluded and the EXCLUDED bit added whatever the server
                // said; NOTCONTROLLED becomes NOTCONTROLLED | EXCLUDED.
                objToSet.ControlStatus = SSCMVSIPControlStatus.scsExcluded;
                objToSet.FileStatus = statusCode | SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
            }
            else if (statusCode == SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED || statusCode == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
            {
                // Exact equality: a value combining NOTCONTROLLED with other bits does not match
                // and goes on to the tests below.
                objToSet.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
            }
            else if ((statusCode & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) == SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT ||
                     (statusCode & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) == SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT)
            {
                // A status carrying the checked-out bit, such as CONTROLLED | CHECKEDOUT, yields
                // scsCheckedOut.
                objToSet.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
            }
            else
            {
                // Anything left, such as CONTROLLED alone, yields scsControlled.
                objToSet.ControlStatus = SSCMVSIPControlStatus.scsControlled;
            }
        }


		///<summary>
		/// Sets the given nodes (in VSITEMSELECTION form) to refresh their glyphs
		///</summary>
        public void RefreshNodesGlyphs(IList<VSITEMSELECTION> nodes)
        {
            // A null or empty list redraws all major nodes the provider reports.
            if (nodes == null || nodes.Count < 1)
            {
                nodes = this._providerService.Provider.GetAllMajorNodes();
            }
            this._providerService.Provider.RefreshNodesGlyphs(nodes);
        }

		///<summary>
		/// Updates the pending changes toolwindow (if it's open) to refresh its content
		///</summary>
        public void UpdatePendingChangesToolWindow()
        {
            try
            {
                // false is passed to the provider's update; exceptions are logged, not thrown.
                this._providerService.Provider.UpdatePendingChangesToolWindow(false);
            }
            catch (Exception exc)
            {
                LogException(exc);
            }
        }

		///<summary>
		/// Updates the pending changes toolwindow (if it's open) to refresh its content 
		/// with a partial refresh for the given items
		///</summary>
		public void UpdatePendingChangesToolWindow(List<String> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
        {
            try
            {
                // Partial update for the named files and nodes; exceptions are logged.
                this._providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, ref nodesToRefresh);
            }
            catch (Exception exc)
            {
                LogException(exc);
            }
        }

		///<summary>
		/// Updates the pending changes toolwindow (if it's open) to refresh its content 
		/// with a partial refresh for the given files in the array of projects passed in
		///</summary>
		public void UpdatePendingChangesToolWindow(List<String> filesToRefresh, IVsProject[] projects)
        {
            try
            {
                // Partial update scoped to the given projects; exceptions are logged.
                this._providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, projects);
            }
            catch (Exception exc)
            {
                LogException(exc);
            }
        }

        ///<summary>
        /// Sets or clears project and solution properties
        ///as to whether or not the solution is controlled, 
        /// and the binding info
        ///</summary>
        ///<returns></returns>
        private void SetOrClearSolutionProperties()
        {
            // Checked-out and excluded projects also count, since the test is just not
            // uncontrolled.
            List<SSCMVSIPCachedProjectObject> controlledProjs = new List<SSCMVSIPCachedProjectObject>();
            foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
            {
                if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    controlledProjs.Add(project);
                }
            }

            // Properties are cleared only when the solution is uncontrolled and no project counts;
            // otherwise they are written with the list of counted projects.
            if (this._solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled && controlledProjs.Count == 0)
            {
                this._providerService.ClearSolutionProperties();
            }
            else
            {
                this._providerService.SetSolutionProperties(controlledProjs);
            }
        }

        ///<summary>
        /// See SSCMVSIP Reference
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the AddSolutionToSurround command</returns>
        private SSCMVSIPErrorCode AddSolutionToSurround(IntPtr pWindow)
        {
            SSCMVSIPErrorCode ret;

            // Can avoid 'branch selection' dialog during 'add solution to Surround' by checking the repository's validity
            if (RefreshSolutionBindingInfo() == false)
            {
                // binding the solution prompts our the 'branch selection' dialog, and the user can cancel the operation 
                ret = this.BindSolution(pWindow, true, true);
                // When the server has no binding yet, the user picks a branch and repository; any
                // failure, including cancel, is reported as cmdStat_NotAllowed.
                if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK) == false)
                {
                    return SSCMVSIPErrorCode.cmdStat_NotAllowed;
                }
            }

            // The comment buffer is never written, so the commit carries an empty comment.
            StringBuilder commentBuffer = new StringBuilder(256);
            // A null selection makes the refresh after the commit a full one.
            IList<VSITEMSELECTION> selectedNodes = null;
            String repoPath;
            Hashtable addedStuff = new Hashtable();
            Hashtable checkedOutStuff = new Hashtable();
            List<String> solist = null;

            repoPath = this._solutionObject.SolutionRepoPath;
            // solution file path: \root\sub1\sub2\sub3\sln.sln
            //     repo path: immediately based on mainline:/solution_nameroot
            // project file path: \root\proj.csproj                             ===> repo/project_name
            //                    \root\sub1\proj.csproj                        ===> repo/sub1
            //                    \root\sub1\sub2\proj.csproj                   ===> ./sub2
            //                    \optionalroot\sub1\sub2\sub3\proj.csproj      ===> repo/sub1/sub2/sub3
            // open solution scenarios:
            // 1.   sln in root, proj in proj_name folder
            //       - use root repo !export proj to sol_repo/proj_name
            // 2.   sln in root/subX, proj in root/subX/proj_name folder
            //       - use root repo      !export proj to sol_repo/subX/proj_name
            // 3.   sln in root/subX, proj in different dir, proj_name folder -- THIS IS UNSUPPORTED and will be treated like case 1
            //       - use root repo !export proj to sol_repo/proj_name
            // 4.   sln and proj at root/subX, not in the root folder
            //       - use root repo      !export proj to sol_repo/subX
            String driveAndRootDirectory = this._providerService.Provider.DetermineSolutionRootDirectory();

            // check if solution is under root, and then what its relative path is
            if (this._solutionObject.SolutionFilePath.StartsWith(driveAndRootDirectory, true, null))
            {
                char nextChar = this._solutionObject.SolutionFilePath[driveAndRootDirectory.Length];
                // this covers case 1 and case 4, implicitly by calculating the difference between
                // the paths - these are files that exist in the root_dir, or a subdirectory below
                // root_dir
                if (nextChar.Equals('\\'))
                {
                    // use the relative path of the solution from the root dir
                	String solutionRelativePath = this._solutionObject.SolutionFilePath.Remove(0, driveAndRootDirectory.Length+1);
					// files may come in with / or \ as the folder character, so I will force both to be / (forward slashes)
					solutionRelativePath = solutionRelativePath.Replace('\\', '/' );
					if (solutionRelativePath.Contains("/")) {
						// this gets the directory name - then strips out the solution + extension
						solutionRelativePath = solutionRelativePath.Remove(solutionRelativePath.LastIndexOf('/'));
					}
					if (solutionRelativePath.Length > 0) {
						String mainlineFolderSep = "/";
						repoPath += mainlineFolderSep + solutionRelativePath;
					}
				}
            }

            // The solution file is added under the solution hierarchy key, so it becomes its own
            // commit in ExecCommitChanges.
            solist = new List<String>();
            solist.Add(this._solutionObject.SolutionFilePath);        // add the solution file suitably first

            // Add the solution file itself first as a special case => [root folder] / [solution]
            addedStuff.Add(this._solutionObject.SolutionHierarchy, solist);

            // cycle through the projects and add them
            foreach (IVsHierarchy currKey in this._projectObjects.Keys)
            {
                SSCMVSIPCachedProjectObject currProjectObject = this._projectObjects[currKey] as SSCMVSIPCachedProjectObject;
                if (currProjectObject != null)
                {
                    // Each cached project gets its own list of names under its hierarchy key.
                    List<String> filenames = new List<string>();

					// reassign the solutions repopath if the project file is in the same location as 
					// the solution file. ASKED - this is also done in binding code.
					if (currProjectObject.ProjectFilePath.Equals(this._solutionObject.SolutionFilePath))
					{
						// A project whose file path equals the solution path shares the solution's
						// repository path.
						currProjectObject.ProjectRepoPath = this._solutionObject.SolutionRepoPath;
					}

                    
                    // web projects cannot add project files here, so we only check for non-web project files
                    if (!currProjectObject.IsWebProject)
                    {
						// Checking if project file is not the solution file makes sure we don't add the solution
						// file twice.
						if (!currProjectObject.ProjectFilePath.Equals(this._solutionObject.SolutionFilePath))
						{
							// A non-web project's file is added unless it is the solution file
							// itself, which is already listed.
							filenames.Add(currProjectObject.ProjectFilePath);
						}
                    }
					

                    // if the user is adding a web project to surround for the first time, we want to bind the remote directory to surround, and detect the
                    // directory name in the url. if it is a file, then an error will occur where we think we are a working folder and this web folder
                    // is child of the previous. ie http://localhost/MyWebApi1/api//SC.MyWebApi1 would be bound as a child of Default/MyWebApi1/api
                    // when we really want Default/SC.MyWebApi1
                    if (currProjectObject.IsWebProject)
                    {
                        String statusBranchName, statusRepoName, stringStatus;
                        // Web projects go through ExecBind, which shows the bind dialog, before
                        // their files are committed.
                        ExecBind(currKey, pWindow, out stringStatus, out statusBranchName, out statusRepoName);
                    }

                    IVsSccProject2 SCCProject = currKey as IVsSccProject2;
                    if (SCCProject != null)
                    {
                        // Marks the project as under this provider in Visual Studio.
                        SCCProject.SetSccLocation(currProjectObject.ProjectName, "", "", _providerService.Provider.ProviderName);
                    }

                    // add the project's files next and add the mapping -> project file
                    foreach (String filename in currProjectObject.ProjectFileObjects.Keys)
                    {
						// Cached file names are kept only if the file exists on disk.
						if (new FileInfo(filename).Exists)
						{
                        filenames.Add(filename);
						}
                    }

                    addedStuff.Add(currKey, filenames);
                }
            }

            // github issue #12
            // remove duplicates, with files in solution file having preference over project file

            try
            {
                // Duplicate names across hierarchies are removed; an exception there is traced and
                // the commit goes ahead.
                this.RemoveDuplicatesFromAddFilesHashtable(ref addedStuff);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            IVsSolution solution = this._providerService.Provider.GetSolution() as IVsSolution;
            if (solution != null)
            {
                // The solution is saved if dirty before its file is committed.
                solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
            }

            // Commits in add-projects mode with no check-ins, no keep-checked-out and the empty
            // comment.
            return this.ExecCommitChanges(pWindow, checkedOutStuff, addedStuff, false, commentBuffer.ToString(), ref selectedNodes, true);
        }

        // only called by one place - AddSolutionToSurround
        private void RemoveDuplicatesFromAddFilesHashtable(ref Hashtable newlyAddedFiles)
        {
            // For each pair of different keys, names present in the other key's list are removed
            // from this key's list; because the lists shrink as the loop runs, a shared name ends
            // up in whichever list is visited later in hashtable order. Lists {S, A} and {A, B}:
            // visiting the first key first leaves {S} and {A, B}; the other order leaves {S, A}
            // and {B}.
            foreach (IVsHierarchy key in newlyAddedFiles.Keys)
            {
                List<string> filenames = newlyAddedFiles[key] as List<string>;
                if (filenames != null)
                {
                    foreach (IVsHierarchy key2 in newlyAddedFiles.Keys)
                    {
                        if (key != key2)
                        {
                            List<string> testFilenames = newlyAddedFiles[key2] as List<string>;
                            if (testFilenames != null)
                            {
                                foreach (String testFilename in testFilenames)
                                {
                                    // remove all files from the given files that appear in the given test files
                                    if (filenames.Contains(testFilename))
                                    {
                                        // Removing from this key's list is allowed here because
                                        // the loop walks the other key's list.
                                        filenames.Remove(testFilename);
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        private void RemoveDuplicateFilenamesFromStringList(ref List<string> filenames)
        {
            // Keeps the first occurrence in order, so {b, a, b} becomes {b, a}, and replaces the
            // caller's reference with the new list.
            List<string> newStrings = new List<string>();
            foreach (string s in filenames)
            {
                if (!newStrings.Contains(s))
                {
                    newStrings.Add(s);
                }
            }
            filenames = newStrings;
        }

        ///<summary>
        /// See SSCMVSIP Reference
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the AddProjectsToSurround command</returns>
        private SSCMVSIPErrorCode AddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
        {
            // Ensure solution is bound before adding projects
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_NotAllowed;
            // The solution must be bound first; if that fails nothing is committed and
            // cmdStat_NotAllowed is returned.
            if (this.BindSolutionWithProjects(pWindow, projectHierarchies))
            {
                ret = SSCMVSIPErrorCode.cmdStat_OK;
                List<string> filenames = new List<string>();
                foreach (IVsHierarchy key in projectHierarchies.Keys)
                {
                    // For each given project still in the cache, its project file and every cached
                    // file name are added; no exclusion filter is applied here.
                    SSCMVSIPCachedProjectObject projectObj = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                    if (projectObj != null)
                    {
                        // Add the project file
                        filenames.Add(projectObj.ProjectFilePath);

                        // add all project files
                        foreach (String filename in projectObj.ProjectFileObjects.Keys)
                        {
                            filenames.Add(filename);
                        }
                    }
                }
                this.BatchManager.RootPath = this._providerService.Provider.DetermineSolutionRootDirectory();
                // Default options replace any pending advanced options; the add runs without a
                // comment and without keeping files checked out.
                this.BatchManager.SetWithDefaultOptions();
                this.BatchManager.Comment = "";
                this.BatchManager.KeepCheckedOut = false;
                this.BatchManager.FilesToAdd = filenames;
                // One commit covers all the projects, and the batch is then closed.
                ret = this.BatchManager.CommitChanges(pWindow);
                this.BatchManager.EndBatch(pWindow);
            }
            return ret;
        }

        ///<summary>
        /// Refreshes the cache's values for the solution object.  See SSCMVSIP Reference
        ///for more information.
        ///</summary>
        ///<returns>Returns true if the solution is bound, false otherwise</returns>
        private unsafe bool RefreshSolutionBindingInfo()
        {
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
            StringBuilder branch = new StringBuilder(256);
            StringBuilder workingDirectory = new StringBuilder(256);

            // The cached branch and repository are overwritten with whatever comes back, empty on
            // failure; the return value depends on the strings, not on the native result.
            ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(this._connectionContext, this._solutionObject.SolutionFilePath, branch, workingDirectory);
            this._solutionObject.SolutionBranchName = branch.ToString();
            this._solutionObject.SolutionRepoPath = workingDirectory.ToString();

            if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                ConnectionTimerReset();
            }

            // Branch "Main" and repository "Main/App" give true; an empty repository gives false.
            return (branch.Length != 0 && workingDirectory.Length != 0);
        }

        /// <summary>
        /// Io call to the provider to bind the solution to the repository and branch
        /// </summary>
        /// <param name="pWindow"></param>
        private SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution)
        {
            // see function with 3 args
            return this.BindSolution(pWindow, bIsBindOnAddSolution, false);
        }

        /// <summary>
        /// Io call to the provider to bind the solution to the repository and branch
        /// </summary>
        /// <param name="pWindow"></param>
        private unsafe SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution, bool bShowNewPendingRepos)
        {
            String sPath = this._solutionObject.SolutionFilePath;

            // In case of a bind during 'Add To SCC' operation, we should bind to the repository by using the computed driveandrootdirectory
            // plus .sln, so the users see the 'create mainline repository' dialog on Server, instead of '.sln' repository
            if (bIsBindOnAddSolution == true)
            {
                // For an add-solution bind the path is the solution root directory, a backslash
                // and the solution name, so root "C:\src" and name "App" give "C:\src\App".
                sPath = this._providerService.Provider.DetermineSolutionRootDirectory();
                sPath += "\\";
                sPath += this._solutionObject.SolutionName;
            }

            StringBuilder branch = new StringBuilder(256);
            StringBuilder repo = new StringBuilder(256);
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;


            // The two flags after the path are true and false here, whereas BindProject passes
            // false and its web-project flag; the last argument is bShowNewPendingRepos.
            ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(this._connectionContext,
                pWindow,
                sPath,
                true,
                false,
                branch,
                repo,
                bShowNewPendingRepos);



            // The results are stored even when the bind fails.
            this._solutionObject.SolutionBranchName = branch.ToString();
            this._solutionObject.SolutionRepoPath = repo.ToString();
            if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                this.SetStatusToCachedObject(this._solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, this._solutionObject.SolutionFilePath);

                // On an add-solution bind the cached projects take the solution's branch and a
                // repository derived from their folder under the solution root; a project outside
                // the root keeps the solution repository.
                if (bIsBindOnAddSolution == true)
                {
                    // git-issue #44: attach the projects to the newly bound solution's repository from the start,
                    // so the solution file and the projects end up in source control together.
                    String mainlineFolderSep = "/";
                    String driveAndRootDirectory = this._providerService.Provider.DetermineSolutionRootDirectory();
                    foreach (IVsHierarchy key in this._projectObjects.Keys)
                    {
                        SSCMVSIPCachedProjectObject currProject = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                        if (currProject != null)
                        {
                            currProject.ProjectBranchName = branch.ToString();
                            String currRepo = repo.ToString();

                            // Re-detect current project's repo path relative to the solution root directory
                            if (currProject.ProjectFilePath.StartsWith(driveAndRootDirectory, true, null))
                            {
                            	// With root "C:\src" and solution repository "Main",
                            	// "C:\src\Lib\Lib.csproj" gives relative "Lib\Lib.csproj", then
                            	// "Lib/Lib.csproj", then "Lib" after the last segment is cut, so
                            	// the repository becomes "Main/Lib".
                            	if (currProject.ProjectFilePath[driveAndRootDirectory.Length].Equals('\\'))
                            	{
                            		// use the relative path of the project from the root dir
                            		String projectRelativePath = currProject.ProjectFilePath.Remove(0, driveAndRootDirectory.Length + 1);
                            		// files may come in with / or \ as the folder character, so I will force both to be / (forward slashes)
                            		projectRelativePath = projectRelativePath.Replace('\\', '/');
                            		if (projectRelativePath.Contains("/"))
                            		{
                            			// this gets the directory name - then strips out the project + extension
                            			projectRelativePath = projectRelativePath.Remove(projectRelativePath.LastIndexOf('/'));
                            		}
                            		if (projectRelativePath.Length > 0)
                            		{
                            			currRepo = this._solutionObject.SolutionRepoPath + mainlineFolderSep + projectRelativePath;
                            		}                                    
                            	}
                            }
                            currProject.ProjectRepoPath = currRepo;

                            // The project's files are cached as not controlled until the next
                            // refresh.
                            IVsSccProject2 pSccProject = key as IVsSccProject2;
                            if (pSccProject != null)
                            {
                                IList<string> filenames = _providerService.Provider.GetProjectFiles(pSccProject);
                                foreach (string filename in filenames)
                                {
                                    // add all files in the project to the cache
                                    this.AddFileToProjectCache(key, filename, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                                }
                            }
                        }
                    }
                    // The parameterless SetSolutionProperties is used here, unlike the
                    // controlled-project list passed elsewhere.
                    this._providerService.SetSolutionProperties();
                }


                ConnectionTimerReset();
            }
            else
            {
                // A failed bind leaves the solution marked not controlled.
                this.SetStatusToCachedObject(this._solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, this._solutionObject.SolutionFilePath);
            }
            return ret;
        }

        ///<summary>
        /// Calls to the provider to bind the solution to the repository and branch - it also
        /// sets up the projects with the given solution, dropping the need to have to bind them
        /// manually after solution bind
        ///</summary>
        private unsafe bool BindSolutionWithProjects(IntPtr pWindow, Hashtable projectHierarchies)
        {
            StringBuilder branch = new StringBuilder(256);
            StringBuilder repo = new StringBuilder(256);
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;

			/* Perform RefreshBind to avoid branch & repo selection dialog. */
			SSCMVSIPImportedFunctions.VsipRefreshBind(this._connectionContext, this._solutionObject.SolutionFilePath, branch, repo);
			// When the server already reports a branch and repository no dialog is shown;
			// otherwise the bind dialog runs and its native result sets the solution's status.
			if (branch.Length == 0 || repo.Length == 0)
			{
				// true is passed in the last position, the one BindSolution fills with
				// bShowNewPendingRepos.
				ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(this._connectionContext, pWindow, this._solutionObject.SolutionFilePath + this._solutionObject.SolutionName, true, false, branch, repo, true);
				if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				{
					this.SetStatusToCachedObject(this._solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, this._solutionObject.SolutionFilePath);
					ConnectionTimerReset();
				}
				else
				{
					this.SetStatusToCachedObject(this._solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, this._solutionObject.SolutionFilePath);
				}
			}

			// Success is judged by non-empty branch and repository, not by a return code.
			if (branch.Length != 0 && repo.Length != 0)
            {
                this._solutionObject.SolutionBranchName = branch.ToString();
                this._solutionObject.SolutionRepoPath = repo.ToString();
                String mainlineFolderSep = "/";

                List<SSCMVSIPCachedProjectObject> control = new List<SSCMVSIPCachedProjectObject>();

                foreach (IVsHierarchy key in projectHierarchies.Keys)
                {
                    SSCMVSIPCachedProjectObject currProject = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                    if (currProject != null)
                    {
                        currProject.ProjectBranchName = branch.ToString();
                        // Each project gets the solution's branch and, if it has none yet, the
                        // solution repository plus "/" plus its name: "Main" and "Core" give
                        // "Main/Core".
                        String currRepo = this._solutionObject.SolutionRepoPath + mainlineFolderSep + currProject.ProjectName;

                        // assign a repository path if the project doesn't have one yet
                        if (currProject.ProjectRepoPath == String.Empty)
                        {
                            currProject.ProjectRepoPath = currRepo;
                        }

                        // The given projects still in the cache are listed as controlled for the
                        // solution properties.
                        control.Add(currProject);

                        IVsSccProject2 pSccProject = key as IVsSccProject2;
                        if (pSccProject != null)
                        {
                            // Its files are cached as not controlled until the next refresh.
                            IList<string> filenames = _providerService.Provider.GetProjectFiles(pSccProject);
                            foreach (string filename in filenames)
                            {
                                // add all files in the project to the cache
                                this.AddFileToProjectCache(key, filename, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                            }
                        }
                    }
                }
                this._providerService.SetSolutionProperties(control);
                return true;
            }
            return false;
        }

        ///<summary>
        /// Sends the unbind command for the solution to the server.  See SSCMVSIP Reference for more 
        ///information regarding the specific action.
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the unbind command</returns>
        private unsafe SSCMVSIPErrorCode UnbindSolution()
        {
            // Only a successful unbind resets the solution's binding and status; project bindings
            // are not touched.
            int ret = SSCMVSIPImportedFunctions.VsipUnbind(this._connectionContext, this._solutionObject.SolutionFilePath);

            // Reset our data on success
            if (ret == (int)SSCMVSIPErrorCode.cmdStat_OK)
            {
                this._solutionObject.SolutionBranchName = "";
                this._solutionObject.SolutionRepoPath = "";
                this._solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                this._solutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                ConnectionTimerReset();
            }
            return (SSCMVSIPErrorCode)ret;
        }

        ///<summary>
        /// Refreshes the cache's values for the any project object.  See SSCMVSIP Reference
        ///for more information regarding the specific action.
        ///</summary>
        ///<returns>Returns true if the project object is bound, false otherwise</returns>
        private unsafe bool RefreshProjectBindingInfo(SSCMVSIPCachedProjectObject objProject)
        {
            StringBuilder branch = new StringBuilder(256);
            StringBuilder repo = new StringBuilder(256);
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
            // Same pattern as RefreshSolutionBindingInfo, for one project.
            ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(this._connectionContext, objProject.ProjectFilePath, branch, repo);
            objProject.ProjectBranchName = branch.ToString();
            objProject.ProjectRepoPath = repo.ToString();
            if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                ConnectionTimerReset();
            }
            return (branch.Length != 0 && repo.Length != 0);
        }

        ///<summary>
        /// Io call to the provider to bind a project to the repository and branch 
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the bind command</returns>
        private unsafe SSCMVSIPErrorCode BindProject(IVsHierarchy pHier, IntPtr pWindow)
        {
            // A project missing from the cache returns cmdStat_UnknownErr without a server call.
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;

            SSCMVSIPCachedProjectObject objProject = this._projectObjects[pHier] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                String sPath = objProject.ProjectFilePath;
                // For non-web projects the project name is appended to the path sent to the bind
                // call.
                if (!this.IsProjectWebProject(pHier))
                {
                    sPath += objProject.ProjectName;   //You need this to differentiate between local and web projects (since they can have same
                    // name based on the URL
                }

                StringBuilder repo = new StringBuilder(256);
                StringBuilder branch = new StringBuilder(256);
                // The flags here are false and the web-project flag, with false in the last
                // position.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(this._connectionContext, pWindow, sPath,
                    false,
                    this.IsProjectWebProject(pHier),
                    branch,
                    repo,
                    false);
                // Branch and repository are stored even when the bind fails.
                objProject.ProjectBranchName = branch.ToString();
                objProject.ProjectRepoPath = repo.ToString();
                if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    // The path sent to the bind call is what SetStatusToCachedObject checks
                    // against the excluded list.
                    this.SetStatusToCachedObject(objProject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, sPath);

                    IVsSccProject2 pSccProject = pHier as IVsSccProject2;
                    if (pSccProject != null)
                    {
                        // Records the project as under this provider before its files are cached
                        // as not controlled.
                        pSccProject.SetSccLocation(objProject.ProjectName, "", "", _providerService.Provider.ProviderName);
                        IList<string> filenames = _providerService.Provider.GetProjectFiles(pSccProject);
                        foreach (string filename in filenames)
                        {
                            // add all files in the project to the cache
                            this.AddFileToProjectCache(pHier, filename, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                        }
                    }
                    ConnectionTimerReset();
                }
                else
                {
                    // A failed bind marks the project not controlled.
                    this.SetStatusToCachedObject(objProject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, sPath);
                }
            }
            return ret;
        }

        ///<summary>
        /// Io call to the provider to unbind a project to the repository and branch
        ///</summary>
        ///<returns>Returns the SSCMCmdStatus byte from the unbind command</returns>
        private unsafe SSCMVSIPErrorCode UnbindProject(IVsHierarchy pProject)
        {
            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
            // Unknown projects return cmdStat_UnknownErr without a server call.
            SSCMVSIPCachedProjectObject objProject = this._projectObjects[pProject] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUnbind(this._connectionContext, objProject.ProjectFilePath);
                if (ret.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    objProject.ProjectBranchName = "";
                    objProject.ProjectRepoPath = "";
                    objProject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                    objProject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                    // A successful unbind empties the project's file cache.
                    objProject.ClearFileCache();

                    IVsSccProject2 pSccProject = pProject as IVsSccProject2;
                    if (pSccProject != null)
                    {
                        // Empty strings clear the project's source-control location in Visual
                        // Studio.
                        pSccProject.SetSccLocation("", "", "", "");
                    }

                    ConnectionTimerReset();
                }
            }
            return ret;
        }

        ///<summary>
        /// Clears the binding info in our cache without removing the keys themselves 
        ///</summary>
        private void ClearBindingInfo()
        {
            // Blanks branch and repository of the solution and the cached projects; statuses and
            // table keys stay.
            this._solutionObject.SolutionBranchName = "";
            this._solutionObject.SolutionRepoPath = "";
            foreach (SSCMVSIPCachedProjectObject objProject in this._projectObjects.Values)
            {
                objProject.ProjectBranchName = "";
                objProject.ProjectRepoPath = "";
            }
        }

        ///<summary>
        /// Return the last advanced options string for the command type, and resets for the next call
        ///</summary>
        private String GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType commandType)
        {
            // Options are returned only when their recorded type matches, and are cleared either
            // way. Trace: after the advanced dialog for cmdCheckIn, ExecCheckIn receives the
            // options and a second check-in gets ""; if ExecCheckOut runs first it gets "" and the
            // check-in options are gone.
            String optionsString = "";
            if (commandType.Equals(this._lastAdvancedType))
            {
                optionsString = this._lastAdvancedOptions.ToString();
            }
            this._lastAdvancedOptions.Length = 0;
            this._lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;
            return optionsString;
        }

        ///<summary>
        /// Looks for a Surround SCM solution file in the local directory; if the file is found, the
        /// solution file will be created with controlled projects.
        ///</summary>
        ///<returns>Returns true if the folder contains a controlled Surround SCM solution</returns>
        private bool OpenControlledSolutionInLocalDirectory(String solutionDirectory,
                                                            IntPtr pWindow)
        {
            String path = "";
            // An empty path from the search makes OpenControlledSolutionAtPath return false.
            this.FindControlledSolutionInDirectory(solutionDirectory, ref path);
            return this.OpenControlledSolutionAtPath(path, pWindow);
        }

        ///<summary>
        /// Looks for Surround SCM controlled projects in the local directory; if a solution is found, it will
        /// be opened instead.  Otherwise each controlled project found is created in the current solution
        /// and its files are retrieved from the server.
        ///</summary>
        ///<returns>Returns true if the sccprojects folder contained controlled projects (will return false if no projects opened!</returns>
        public bool OpenControlledProjectsInLocalDirectory(String projectDirectory, IntPtr pWindow)
        {
            bool bOpenedProject = false;
            bool bSolutionFile = false;
            List<String> filenames = new List<string>();
            List<String> filepaths = new List<String>();
            // Scans the directory for controlled solution or project files.
            this.BuildControlledSolutionOrProjectFileListing(projectDirectory, ref filepaths, ref filenames, ref bSolutionFile);

            if (bSolutionFile)
            {
                // A controlled solution file takes over: it is opened instead of adding projects.
                return this.OpenControlledSolutionAtPath(filepaths[0], pWindow);
            }

            // The solution hierarchy is cast to IVsSolution; with no hierarchy the cast yields
            // null and nothing is created.
            IVsSolution solution = (IVsSolution)this._solutionObject.SolutionHierarchy;
            if (solution != null)
            {
                // Projects are opened from their files silently.
                uint flags = (uint)(__VSCREATEPROJFLAGS.CPF_OPENFILE | __VSCREATEPROJFLAGS.CPF_SILENT);
                // Names and paths are parallel lists; the loop stops at the shorter one.
                for (int i = 0; i < filenames.Count && i < filepaths.Count; i++)
                {
                    String name = filenames[i];
                    String path = filepaths[i];
                    System.Guid guidPropTag = new System.Guid();
                    IntPtr ptr = new IntPtr();
                    System.Guid tempGuid = new System.Guid();
                    // Empty GUIDs are passed for the type and project id.
                    if (solution.CreateProject(ref guidPropTag, path, path, name, flags,
                        ref tempGuid, out ptr).Equals(VSConstants.S_OK))
                    {
                        bOpenedProject = true;
                        List<String> filesToGet = new List<string>();
                        // After each created project, files of the projects then in the cache are
                        // gathered, cached as invalid and uncontrolled through the provider
                        // service's cache, and fetched with ExecGet.
                        foreach (IVsHierarchy key in this._projectObjects.Keys)
                        {
                            IVsSccProject2 pSccProject = key as IVsSccProject2;
                            if (pSccProject != null)
                            {
                                IList<String> projectFiles = _providerService.Provider.GetProjectFiles(pSccProject);
                                filesToGet.AddRange(projectFiles);

                                foreach (String filename in projectFiles)
                                {
                                    this._providerService.GetSolutionCache().AddFileToProjectCache(key, filename,
                                        SSCMVSIPFileStatus.VSIP_STATUS_INVALID,
                                        SSCMVSIPControlStatus.scsUncontrolled);
                                }
                            }
                        }
                        IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                        this.ExecGet(pWindow, filesToGet, ref selectedNodes);
                    }
                }
            }

            // True when at least one project was created.
            return bOpenedProject;
        }

        ///<summary>
        /// Opens a controlled solution file in the local path directly
        ///</summary>
        ///<returns>Returns true if the solution could be bound and was a controlled solution</returns>
        private bool OpenControlledSolutionAtPath(String solutionPath, IntPtr pWindow)
        {
            // An empty path returns false.
            if (solutionPath.Length != 0)
            {
                IVsSolution solutionData = (IVsSolution)this._solutionObject.SolutionHierarchy;
                if (solutionData != null)
                {
                    // The current solution is closed first; a close that does not return S_OK
                    // stops the open.
                    uint docCookie = 0, closeOptions = 0xFFFF;
                    // close the solution (if necessary)
                    if (!solutionData.CloseSolutionElement(closeOptions, null, docCookie).Equals(VSConstants.S_OK))
                    {
                        return false;
                    }
                }

                IVsSolution solution = _providerService.Provider.GetSolution() as IVsSolution;
                if (solution != null)
                {
                    // now open the solution
                    uint flags = (uint)(__VSSLNOPENOPTIONS.SLNOPENOPT_Silent);
                    // The solution is opened silently; failure returns false.
                    if (!solution.OpenSolutionFile(flags, solutionPath).Equals(VSConstants.S_OK))
                    {
                        return false;
                    }

                    List<String> filesToGet = new List<string>();
                    // Project files are gathered from the projects then in the cache.
                    foreach (IVsHierarchy key in this._projectObjects.Keys)
                    {
                        SSCMVSIPCachedProjectObject project = this._projectObjects[key] as SSCMVSIPCachedProjectObject;
                        if (project != null && !project.IsLocalWebProject) //any web project here causes the entire .sln load to freeze, so while not loaded, it is a big benefit to UI lockup
                        {
                            IVsSccProject2 pSccProject = key as IVsSccProject2;
                            if (pSccProject != null)
                            {
                                IList<String> projectFiles = _providerService.Provider.GetProjectFiles(pSccProject);
                                filesToGet.AddRange(projectFiles);
                            }
                        }
                    }
                    IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                    // Success requires the get of those files to return OK.
                    return (this.ExecGet(pWindow, filesToGet, ref selectedNodes).Equals(SSCMVSIPErrorCode.cmdStat_OK));
                }
            }

            return false;
        }

        ///<summary>
        /// Checks the specified directory for a controlled solution file and returns the first match
        ///</summary>
        private unsafe void FindControlledSolutionInDirectory(String directoryPath, ref String solutionPath)
        {
            // Looks at files directly in the directory, not in subfolders.
            DirectoryInfo info = new DirectoryInfo(directoryPath);
            FileInfo[] fileList = info.GetFiles();
            bool hasSomeSolutionFile = false;

            String solutionExtension = SSCMVSIPExtensions.GetExtensionForExtensionIndex(SSCMVSIPExtensionIndex.eSolution);
            foreach (FileInfo fileinfo in fileList)
            {
                // Extension comparison is exact and case-sensitive.
                if (fileinfo.Extension.Equals(solutionExtension))
                {
                    hasSomeSolutionFile = true;
                    String[] solutionFilenames = { fileinfo.FullName };
                    int[] controlStatus = { 0 };
                    // The library is asked about this one file; only a non-zero status leads to
                    // reading it.
                    SSCMVSIPImportedFunctions.VsipQueryInfo(this._connectionContext, 1, solutionFilenames, controlStatus);
                    if (controlStatus[0] != 0)
                    {
                        using (StreamReader streamReader = fileinfo.OpenText())
                        {
                            // The file is read until the first line containing the marker; "True"
                            // on that line selects the file and ends the search, otherwise reading
                            // this file stops and the next one is tried.
                            while (!streamReader.EndOfStream)
                            {
                                String line = streamReader.ReadLine();
                                if (line.Contains(@"SurroundSCMIntegrationSolutionIsControlled"))
                                {
                                    if (line.Contains("True"))
                                    {
                                        solutionPath = fileinfo.FullName;
                                        streamReader.Close();
                                        return;
                                    }
                                    else
                                    {
                                        streamReader.Close();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With no match a message box explains the failure, worded for either a directory with
            // solution files or one without.
            if (solutionPath.Length == 0)
            {
                String message = VSPackage.Error_OpenSolution_Generic;
                if (hasSomeSolutionFile)
                {
                    message += VSPackage.Error_OpenSolution_VersionMismatch;
                }
                else
                {
                    message += VSPackage.Error_OpenSolution_NoSolutionFiles;
                }

                MessageBox.Show(message,
                                VSPackage.Title_OpenFromSurround,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1);
            }

            return;
        }

        ///<summary>
        /// Clears the filepaths and filenames lists and fills them (in the given order) with
        /// the path and filename.  Sets the Boolean reference isSolutionFile to indicate if
        /// the 0 index of the list is a solution or not.  Use isSolutionFile before separating
        /// the lists into two returned values for projects at the path location.
        ///</summary>
        private unsafe void BuildControlledSolutionOrProjectFileListing(String directoryPath, ref List<String> filePaths, ref List<String> fileNames, ref bool isSolutionFile)
        {
            // All top-level files are queried in one call, with statuses indexed like fileList.
            DirectoryInfo info = new DirectoryInfo(directoryPath);
            FileInfo[] fileList = info.GetFiles();

            List<String> stringList = new List<String>();
            foreach (FileInfo fileInfo in fileList)
            {
                stringList.Add(fileInfo.FullName);
            }

            int[] controlStatus = new int[stringList.Count];
            SSCMVSIPImportedFunctions.VsipQueryInfo(this._connectionContext, stringList.Count, stringList.ToArray(), controlStatus);
            isSolutionFile = false;

            for (int i = 0; i < fileList.Length; i++)
            {
                if (controlStatus[i] != 0)
                {
                    FileInfo fileInfo = fileList[i];
                    // Each file with a non-zero status is compared against the known extensions; a
                    // solution match clears both lists, keeps just that file and returns, while a
                    // project match is appended.
                    for (int j = 0; j < (int)SSCMVSIPExtensionIndex.eTotal; j++)
                    {
                        String targetExt = SSCMVSIPExtensions.GetExtensionForExtensionIndex((SSCMVSIPExtensionIndex)j);
                        if (fileInfo.Extension.Equals(targetExt))
                        {
                            String fileNamePlusTargetExt = fileInfo.Name;
                            // The extension is cut at its first occurrence: "Lib.csproj" with
                            // ".csproj" leaves "Lib".
                            fileNamePlusTargetExt = fileNamePlusTargetExt.Remove(fileNamePlusTargetExt.IndexOf(targetExt));
                            
                            if (j.Equals((int)SSCMVSIPExtensionIndex.eSolution))
                            {
                                isSolutionFile = true;
                                fileNames.Clear();
                                filePaths.Clear();
                                
                                fileNames.Add(fileNamePlusTargetExt);
                                filePaths.Add(fileInfo.FullName);
                                return;
                            }
                            else
                            {
                               fileNames.Add(fileNamePlusTargetExt);
                               filePaths.Add(fileInfo.FullName);
                            }
                        }
                    }
                }
            }
            return;
        }

        public unsafe void BrowseRepositoriesForWebProject(IntPtr pWindow, ref String sProjectPath)
        {
            // When validation passes the path is overwritten with the dialog's selection, empty if
            // nothing was chosen; the native result is ignored.
            if (ValidateConnectionStatus())
            {
                StringBuilder fileSelected = new StringBuilder(256);
                StringBuilder branchName = new StringBuilder(256);

                SSCMVSIPImportedFunctions.VsipOpenFromSCC(this._connectionContext, pWindow, fileSelected, branchName);
                sProjectPath = fileSelected.ToString();
            }
        }

        ///<summary>
        /// Outputs proper messages to the activity window depending on a given result, operation string, and filename.
		/// Operation string can be add, get, checkin, checkout, undo, rename or remove, or a text result.
        ///</summary>
        public void updateOutput(SSCMVSIPOutputToolWindow outWin, String operation, int result, String filename)
        {
            // Known operation keys get a display label and a message resource; other text serves
            // as both. ("checkin", OK, "a.cs") logs label "Check in" with the check-in message
            // followed by " a.cs successfully.".
            String op;

            switch (operation)
            {
                case "add":
                    operation = "Add";
                    op = VSIPAdapter.VSPackage.Msg_AddFile;
                    break;
                case "get":
                    operation = "Get";
                    op = VSIPAdapter.VSPackage.Msg_GetFile;
                    break;
                case "checkin":
                    operation = "Check in";
                    op = VSIPAdapter.VSPackage.Msg_CheckinFile;
                    break;
                case "checkout":
                    operation = "Check out";
                    op = VSIPAdapter.VSPackage.Msg_CheckedoutFile;
                    break;
                case "undo":
                    operation = "Undo Checkout";
                    op = VSIPAdapter.VSPackage.Msg_UndoCheckout;
                    break;
                case "rename":
                    operation = "Rename";
                    op = VSIPAdapter.VSPackage.Msg_Rename;
                    break;
                case "remove":
                    operation = "Remove";
                    op = VSIPAdapter.VSPackage.Msg_Remove;
                    break;
                default:
                    op = operation;
                    break;
            }

            // A non-OK result replaces the message with the error text and reports Error.
            if (result != (int)SSCMVSIPErrorCode.cmdStat_OK)
            {
                op = SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)result);
                outWin.AppendStatusMessage(operation, "Error", op + " for file " + filename + ".");
            }
            else
            {
                outWin.AppendStatusMessage(operation, "OK", op + " " + filename + " successfully.");
            }
        }

        ///<summary>
        /// Formats the status byte codes into a human-readable format
        ///</summary>
        ///<returns>Returns an error description as a string</returns>
        public string SCMGetDefaultErrorTextForCmdStatus(SSCMVSIPErrorCode cmdStatByte)
        {
            string statByteErr = "Unknown error";

            // Maps known codes to fixed English text; codes not listed fall to the default.
            switch (cmdStatByte)
            {
                case SSCMVSIPErrorCode.cmdStat_OK:
                    statByteErr = "OK";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDatabase:
                    statByteErr = "Invalid repository";
                    break;
                case SSCMVSIPErrorCode.cmdStat_OperationCancelled:
                    statByteErr = "Operation aborted due to user cancel or previous errors";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingParam:
                    statByteErr = "Missing parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnknownUser:
                    statByteErr = "Unknown user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidPassword:
                    statByteErr = "Invalid password";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotAllowed:
                    statByteErr = "You do not have proper security access to perform the selected action or server cannot get your security information due to cache lock or other reason";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordNotFound:
                    statByteErr = "Record not found; the selected item may not exist.";
                    break;
                // Shares the text of cmdStat_RecordNotFound.
                case SSCMVSIPErrorCode.cmdStat_EditRecordNotFound:
                    statByteErr = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UserAlreadyLoggedIn:
                    statByteErr = "User already logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNotFound:
                    statByteErr = "Server not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErr:
                    statByteErr = "Communication error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidParameter:
                    statByteErr = "Invalid parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseError:
                    statByteErr = "Database error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxConcurrentUsers:
                    statByteErr = "The maximum number of users for your license number has been\n" +
                                      "reached.  Contact Alrelia Software to obtain additional licenses.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingWebPage:
                    statByteErr = "Missing web page";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnsupportedCommand:
                    statByteErr = "Unsupported Command";
                    break;
                case SSCMVSIPErrorCode.cmdStat_GeneralError:
                    statByteErr = "General error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotLoggedIn:
                    statByteErr = "Not logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MultiActionWarning:
                    statByteErr = "One or more operations on a selection has failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseFound:
                    statByteErr = "No license found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoNamedLicenseAvailable:
                    statByteErr = "No named license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoFloatingLicenseAvailable:
                    statByteErr = "No floating license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseTypeAssigned:
                    statByteErr = "No license type associated with the user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidLicense:
                    statByteErr = "The serial number entered is not a valid Surround SCM\nserial number.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LicenseInUse:
                    statByteErr = "License in use";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordLocked:
                    statByteErr = "Record locked";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DataValidationError:
                    statByteErr = "Data validation error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AddFailed:
                    statByteErr = "Add failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RemoveFailed:
                    statByteErr = "Remove failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailed:
                    statByteErr = "Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNoWorkingDir:
                    statByteErr = "Working directory not specified, so check out could not be performed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNotAllowed:
                    statByteErr = "Not allowed to check out file, so check out was not performed ";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinFailed:
                    statByteErr = "Check In failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnCheckoutFailed:
                    statByteErr = "Undo Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoAttachActions:
                    statByteErr = "No attached actions";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_HistoryFailed:
                    statByteErr = "History failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoTTServerSession:
                    statByteErr = "No TT server session";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidBranch:
                    statByteErr = "Invalid branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaintConflict:
                    statByteErr = "Maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoMaintConflict:
                    statByteErr = "No maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoDedicatedMaint:
                    statByteErr = "No dedicated maintenance";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxDedicatedMaint:
                    statByteErr = "Maximum dedicated maintenance reached";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidMaintenanceLicense:
                    statByteErr = "Invalid maintenance license";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileVersion:
                    statByteErr = "Invalid file version specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoWorkingDir:
                    statByteErr = "No working directory specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyCheckedOut:
                    statByteErr = "You already have the file checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileCheckedOutToAnother:
                    statByteErr = "File is checked out by another user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut:
                    statByteErr = "File is not checked out";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileLocked:
                    statByteErr = "File is exclusively locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidAncestor:
                    statByteErr = "Invalid ancestor branch specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExists:
                    statByteErr = "File already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchAlreadyExists:
                    statByteErr = "Branch already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryAlreadyExists:
                    statByteErr = "Repository already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedFileAlreadyExists:
                    statByteErr = "A removed file of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedRepositoryAlreadyExists:
                    statByteErr = "A removed repository of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedBranchAlreadyExists:
                    statByteErr = "A removed branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WorkspaceBranchAlreadyExists:
                    statByteErr = "A Workspace branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileTypeForMerge:
                    statByteErr = "Only text files can be merged";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryNotDeleted:
                    statByteErr = "Repository not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotDeleted:
                    statByteErr = "File not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnSnapshotBranch:
                    statByteErr = "Action not allowed on snapshot branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnFrozenBranch:
                    statByteErr = "Action not allowed on frozen branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoNotEmpty:
                    statByteErr = "A repository that contains files and/or child repositories \n" +
                                      "cannot be removed. Please remove all files and child repositories \n" +
                                      "before attempting to remove the repository. To force the removal, \n" +
                                      "select the \"Force recursive remove\" option.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedFileCheckedOut:
                    statByteErr = "The file is currently checked out and cannot be removed.\n" +
                                      "Please check in the file or undo the check out before\n" +
                                      "attempting to remove the file again.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryDirectoryAlreadyUsed:
                    statByteErr = "The given directory has already\n" +
                                      "been used on the server. You must give a unique directory name\n" +
                                      "for each mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCreatingDirectory:
                    statByteErr = "Error creating directory";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCopyingFiles:
                    statByteErr = "Error copying files";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_LabelNotFound:
                    statByteErr = "Label not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyLabeled:
                    statByteErr = "One or more files had pre-existing label";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidName:
                    statByteErr = "Invalid name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DuplicateName:
                    statByteErr = "Duplicate name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CannotEditHiddenFile:
                    statByteErr = "Cannot edit SCM hidden file";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MergeConflictWarning:
                    statByteErr = "Unresolved conflicts during merge";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfMainBranchNotAllowed:
                    statByteErr = "Not allowed to remove mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfBranchWithChildNotAllowed:
                    statByteErr = "The branch cannot be removed because it has child branches.\n" +
                                      "You must first remove all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DestroyOfBranchWithChildNotAllowed:
                    statByteErr = "The branch cannot be destroyed because it has child branches.\n" +
                                      "You must first destroy all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsRoot:
                    statByteErr = "Not allowed to remove root repository of a branch.\n" +
                                      "You must remove the branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsMainRoot:
                    statByteErr = "Not allowed to remove root repository of the mainline branch.\n" +
                                      "You must remove the mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OldDbFormat:
                    statByteErr = "Old database format. The mainline branch must be upgraded to\n" +
                                      "the current format before use.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseUnreadable:
                    statByteErr = "Mainline repository cache not initialized. Check server log for errors.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotInitialized:
                    statByteErr = "Mainline repository is inactive or is loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingCustomField:
                    statByteErr = "Custom fields in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingWorkflow:
                    statByteErr = "Workflow/States in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoWorkflowDefined:
                    statByteErr = "The repository is not set with workflow.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DirDoesNotContainValidRepoDb:
                    statByteErr = "Directory does not contain a valid mainline repository database.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbConversionNotNeeded:
                    statByteErr = "Database in directory does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_Invalid_Recusive_Share:
                    statByteErr = "Invalid destination path.  Destination is a child of source.\n" +
                                      "Could lead to infinite recursive sharing loop.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExistsAndIsDeleted:
                    statByteErr = "Sharing failed because one or more of the selected files conflicts with a \n" +
                                      "deleted file or deleted repository name in the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShareConflictsWithExistingFile:
                    statByteErr = "Sharing failed because one or more of the selected files conflicts with an \n" +
                                      " existing file or share in a branch of the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbActiveOnConversion:
                    statByteErr = "Database is in current format and does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheLockFailed:
                    statByteErr = "The server cache is busy. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheIsReadOnly:
                    statByteErr = "You cannot make any changes because the database is currently locked. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerIsBusy:
                    statByteErr = "Server is busy. Try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ExistingMainlineSecurityChanged:
                    statByteErr = "When the mainline branch was added some security group overrides " +
                                      "were removed because they no longer exist.\n\n" +
                                      "Please review security for this base repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BreakSharesWarningRepoInaccessible:
                    statByteErr = "Warning, some shares were not broken because they are " +
                                      "inacessible due to security.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_GroupSavedExcludingUsers:
                    statByteErr = "Warning, the security group was saved successfully, however, when\n" +
                                      "attempting to add users to the group an error occurred.\n\n" +
                                      "Edit the security group again and attempt to add users.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryDoesNotExist:
                    statByteErr = "The specified server directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryIsAFile:
                    statByteErr = "The specified directory is actually a file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotWriteable:
                    statByteErr = "The specified directory is not writeable.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotEmpty:
                    statByteErr = "the specified directory must be empty.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowBranchErrorOnBranch:
                    statByteErr = "The specified branch is either inactive, of an old format, or had an error when loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowMultipleShadowsExist:
                    statByteErr = "Multiple shadow folders exist for the given branch and repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToSameVersion:
                    statByteErr = "Rollback to current version, nothing to rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToInvalidVersion:
                    statByteErr = "Invalid revision for rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToDeletedVersion:
                    statByteErr = "Unable to rollback to a deleted version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackFileCheckedOut:
                    statByteErr = "Unable to rollback while file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowServerPathAlreadyInUse:
                    statByteErr = "The shadow path is already in use by another shadow folder.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderDirectoryHasBeenRemoved:
                    statByteErr = "The shadow folder directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch:
                    statByteErr = "Shadow folders cannot be created on snapshot branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderNotFound:
                    statByteErr = "The specified shadow folder does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidSecurityGroupName:
                    statByteErr = "Invalid security group name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InactiveUser:
                    statByteErr = "The selected user is inactive.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErrorToLS:
                    statByteErr = "The Helix ALM License Server is not running or \n" +
                                      "the connection settings are incorrect.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch:
                    statByteErr = "Action not allowed on a branch that is either inactive, old, or had an error loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedToRenameMainlineBranch:
                    statByteErr = "Not allowed to rename mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameSharedFileWarning:
                    statByteErr = "The rename operation on shared files is not allowed to be part of a changelist. Remove this rename operation from the changelist and execute the rename separately.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnMainlineBranch:
                    statByteErr = "Action not allowed on mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch:
                    statByteErr = "Restore not allowed on non-deleted branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents:
                    statByteErr = "Unable to restore branch because the branch specified has a parent which is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteNotAllowedOnDeletedBranch:
                    statByteErr = "The branch specified has already been deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedFileCheckedOut:
                    statByteErr = "Not allowed to rename file while the file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_PreTriggerAbortedCommand:
                    statByteErr = "A script associated with a trigger could not be found or did not successfully finish.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut:
                    statByteErr = "You cannot rename a repository when a file is checked out from the repository or one of its child repositories.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch:
                    statByteErr = "Not allowed to rename the root path of a branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameAlreadyExists:
                    statByteErr = "A file with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameAlreadyExists:
                    statByteErr = "A repository with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch:
                    statByteErr = "A file with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch:
                    statByteErr = "A repository with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading:
                    statByteErr = "Rename not allowed because a branch had problems loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameErrorLoadingNonCachedBranch:
                    statByteErr = "An error occurred while attempting to load a non-cached branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PasswordChangeRequired:
                    statByteErr = "Your password has expired.  You will need to enter a new password.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameInvalid:
                    statByteErr = "Branch name contains illegal characters \"\\/:*?\"<>|\".";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerMemoryAllocFailure:
                    statByteErr = "Server memory allocation failure.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WSBranchRequired:
                    statByteErr = "A workspace branch is required for this operation.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchHasAncestorsThatAreWSBranches:
                    statByteErr = "The branch specified has one or more ancestor branches that are also workspace branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CurrentAndNewBranchOwnersSame:
                    statByteErr = "The current and new branch owners cannot be the same.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameConflict:
                    statByteErr = "The selected branch's name is not unique. Please specify a different branch name.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AncestorBranchNameConflict:
                    statByteErr = "An ancestor of the selected branch has a name conflict with another branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidNewOwner:
                    statByteErr = "An invalid user id was specified for the branch's new owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidPreviousOwner:
                    statByteErr = "An invalid user id was specified for the branch's previous owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DescendantBranchNameConflict:
                    statByteErr = "A descendant of the selected branch has a name conflict with another branch.";
                    break;
                // These codes get the generic text followed directly by the enum name with no
                // space, e.g. "Unknown errorcmdStat_DuplicateNumber".
                case SSCMVSIPErrorCode.cmdStat_ErrorGettingMAPIProfiles:
                case SSCMVSIPErrorCode.cmdStat_ErrorWritingToRegistry:
                case SSCMVSIPErrorCode.cmdStat_ErrorDatabaseAlreadyExists:
                case SSCMVSIPErrorCode.cmdStat_SendMailNoMailEnabled:
                case SSCMVSIPErrorCode.cmdStat_SendMailSomeUsersUnreachable:
                case SSCMVSIPErrorCode.cmdStat_DemoModeLimitation:
                case SSCMVSIPErrorCode.cmdStat_LicenseInUseForDB:
                case SSCMVSIPErrorCode.cmdStat_DuplicateNumber:
                case SSCMVSIPErrorCode.cmdStat_AdminLockOverrideAllowed:
                    statByteErr = "Unknown error" + cmdStatByte.ToString();
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnableToLockDefect:
                    statByteErr = "Unable to lock defect";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoEventsCanPassEventFilter:
                    statByteErr = "No events can pass the specified event filter.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_StartDateTimeLaterThanEndDateTime:
                    statByteErr = "The start date time must be less than or equal to the end date time.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CouldNotCreateTempFile:
                    statByteErr = "Could not create temporary file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion:
                    statByteErr = "Unable to rollback changes made to binary file because the version to rollback is not the most recent version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CorruptFileVersionInfoList:
                    statByteErr = "File's version info list is corrupted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch:
                    statByteErr = "The date time this file was rebased doesn't match the most recent rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch:
                    statByteErr = "The date time this file was promoted doesn't match the most recent promote from this branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_VersionAlreadyRolledBack:
                    statByteErr = "Changes to the version specified have already been rolled out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback:
                    statByteErr = "File is already checked out for a rollback rebase or promote action.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase:
                    statByteErr = "Another user already has the file checked out for rolling back a promote or rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotFound:
                    statByteErr = "One or more files were not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepoRenameConflictsWithExistingName:
                    statByteErr = "Name conflicts with existing renamed repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AlreadyInPendingChangelist:
                    statByteErr = "The selected item is already in a pending changelist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_TT_ServerDbAdminLock:
                    statByteErr = "You cannot logon to corresponding Helix ALM Server while an administrative user has the server database locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNeedsRestarted:
                    statByteErr = "Users cannot login to this server until it is restarted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerDbIsBeingConverted:
                    statByteErr = "Users cannot login to this server while the server database is being converted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LS_AttemptingToStartConversion:
                    statByteErr = "Another user is attempting to start the server database conversion process on the license server. Logins are not allowed.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PromptToAddLicense:
                    statByteErr = "No license found. Please add serial number from License Server Admin Utility.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchIsDeleted:
                    statByteErr = "The specified branch is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryIsDeleted:
                    statByteErr = "The specified repository is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchNotFound:
                    statByteErr = "The specified branch was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryNotFound:
                    statByteErr = "The specified repository was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDateTimeRange:
                    statByteErr = "An invalid date-time range was specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped:
                    statByteErr = "File skipped";
                    break;
                // Unlisted values get the same generic text plus the enum's ToString, which is the
                // number when the value has no name.
                default:
                    statByteErr = "Unknown error" + cmdStatByte.ToString();
                    break;
            }
            return statByteErr;
        }

        private void CreateRefreshBackgroundThread()
        {
            // The refresh thread receives this cache and is created with cancellation enabled.
            this._threadRefresh = new SSCMVSIPRefreshThread(this);
            this._threadRefresh.WorkerSupportsCancellation = true;
        }

        private void InitializeConnectionTimer()
        {
            // Create a timer with the idle timeout interval.
            this._connectionTimer = new System.Timers.Timer();
            // System.Timers.Timer repeats by default, raising Elapsed on a thread-pool thread each
            // interval until it is stopped or reset.
            this._connectionTimer.Interval = TIMEOUT_INTERVAL;

            // Hook up the Elapsed event for the timer. 
            this._connectionTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ConnectionTimerHandler);
            // Counting starts here.
            this._connectionTimer.Start();
        }

        private void ConnectionTimerHandler(object source, EventArgs e)
        {
            // Sets idleConnection whatever the current status, including invalid or working
            // disconnected.
            this._connectionStatus = SSCMVSIPConnectionStatus.idleConnection;
        }

        private void ConnectionTimerReset()
        {
            // Stop, setting the interval, then Start restarts a full hour from now.
            this._connectionTimer.Stop();
            this._connectionTimer.Interval = TIMEOUT_INTERVAL;
            this._connectionTimer.Start();
        }
        /// <summary>
        /// get method for the CachedSolutionObject
        /// </summary>
        public SSCMVSIPCachedSolutionObject SolutionObject
        {
            get
            {
                // Returns the live object; ClearCache replaces it, so references held elsewhere
                // stop reflecting the cache.
                return this._solutionObject;
            }
        }


        /// <summary>
        /// get method for the Projects Hashtable
        /// </summary>
        public Hashtable ProjectObjects
        {
            get
            {
                // Exposes the live project table for direct reads and changes by callers.
                return this._projectObjects;
            }
        }


        /// <summary>
        /// get/set method for the ConnectionStatus
        /// </summary>
        public SSCMVSIPConnectionStatus ConnectionStatus
        {
            get
            {
                return this._connectionStatus;
            }
            set
            {
                // Assigns without side effects; no refresh and no timer change.
                this._connectionStatus = value;
            }
        }

		///<summary>
		/// get/set method for the ConnectionName 
		///</summary>
        public String ConnectionName
        {
            get
            {
                return this._connectionName;
            }
            set
            {
                // Cleared by ExecDisconnect while the server text stays.
                this._connectionName = value;
            }
        }

		///<summary>
		/// get/set method for the Options per session 
		///</summary>
		public bool AllowLazyLocking
		{
            get
            {
                // Set from the connect result; callers can also change it.
                return this._allowLazyLocking;
            }
            set
            {
                this._allowLazyLocking = value;
            }
		}

        ///<summary>
        /// Checks to see if our parent IDE (the plugin) is an issue-tracking type plugin,
        /// such as Atlassian or trueTrack.  Which is currently only TestTrack.
        ///</summary>
        public unsafe bool IsIssuePlugInActive()
        {
            bool isIssuePlugin = false;
            try
            {
                // A non-zero return or an exception yields false.
                if (SSCMVSIPImportedFunctions.VsipIsIssuePlugInActive(this._connectionContext, ref isIssuePlugin) != 0)
                {
                    isIssuePlugin = false;
                }
            }
            catch
            {
                return false;
            }

            return isIssuePlugin;
        }

        ///<summary>
        /// Checks to see if our parent IDE (the plugin) is TestTrack
        ///</summary>
        public unsafe bool IsTestTrackIntegrationEnabled()
        {
            bool isTestTrack = false;
            try
            {
                // Same rule: a non-zero return or an exception yields false.
                if (SSCMVSIPImportedFunctions.VsipIsTestTrackIntegrationEnabled(this._connectionContext, ref isTestTrack) != 0)
                {
                    isTestTrack = false;
                }
            }
            catch
            {
                return false;
            }

            return isTestTrack;
        }
	
		public void filterExcludedFiles(ref List<String> files )
		{
			// Removes excluded names from the given list in place; null or empty lists are left
			// alone.
			if (files == null || files.Count == 0 )
			{
				return;
			}

			// Walking backward keeps lower indices stable after a removal; with duplicates Remove
			// deletes the first equal entry, and {a, b, a} with a excluded still ends as {b}.
			for (int i = files.Count -1; i >= 0; --i )
			{
				String currFile = files[i];
				if (this.isFileExcluded(currFile))
				{
					files.Remove(currFile);
				}
			}
        }
		
		public void getExcludedFilesList(ref List<String> files)
		{
			// The excluded list belongs to the current solution object, which ClearCache replaces.
			this._solutionObject.getExcludedFilesList(ref files);
		}

		public void excludeFile(String file)
		{
			this._solutionObject.excludeFile(file);
		}

		public bool isFileExcluded(String file)
		{
			return this._solutionObject.isFileExcluded(file);
		}

        public void AddFileToExcludedList(String file)
        {
            // Same effect as excludeFile.
            this._solutionObject.excludeFile(file);
        }

		public void ExcludeFromSurround(List<String> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			// Each path is excluded once per cached project; with no cached projects the loop body
			// never runs and nothing is excluded.
			foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
			{
				foreach ( String path in filenames )
				{
					this._solutionObject.excludeFile(path);
					SSCMVSIPLockableCachedObject cachedFile = project.ProjectFileObjects[path] as SSCMVSIPLockableCachedObject;
					if (cachedFile != null)
					{
						// Re-deriving status with the current value now takes the excluded branch
						// of SetStatusToCachedObject.
						SetStatusToCachedObject(cachedFile, cachedFile.FileStatus, path);
					}
				}
			}

            // force set properties on close
            this._providerService.Provider.SolutionHasDirtyProps = true;
			// The refresh then picks up the new exclusions for the named files.
			this.ExecRefresh(filenames, ref selectedNodes);
		}

		public void BindToSurround(List<String> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			foreach (SSCMVSIPCachedProjectObject project in this._projectObjects.Values)
			{
				foreach ( String path in filenames )
				{
					// bindFile runs once per cached project and path, as in ExcludeFromSurround.
					this._solutionObject.bindFile(path);
					SSCMVSIPLockableCachedObject cachedFile = project.ProjectFileObjects[path] as SSCMVSIPLockableCachedObject;
					if (cachedFile != null)
					{
						// Turn off the removal logic (unbind) 
						cachedFile.FileStatus &= ~(SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED);
						// The EXCLUDED bit was cleared first because SetStatusToCachedObject
						// stores the passed status as given and would keep the bit.
						SetStatusToCachedObject(cachedFile, cachedFile.FileStatus, path);
					}
				}
			}

            // force set properties on close
            this._providerService.Provider.SolutionHasDirtyProps = true;
			// Refreshes the named files to read their server status again.
			this.ExecRefresh(filenames, ref selectedNodes);
		}

        #region STATE_FUNCTIONS

        /// <summary>
        /// Private accessor used by the state functions below.
        /// </summary>
        private SSCMVSIPStateCache StateCache
        {
            get
            {
                return this._stateCache;
            }
        }

        private SSCMVSIPBatchManager BatchManager
        {
            get
            {
                return this._batchManager;
            }
        }
        ///<summary>
        /// Returns the state that is common among all files in the selection.  If
        /// no state is consistant among the selection, it returns the empty string
        ///</summary>
        public String GetCurrentStateForFileList(List<String> files, ref bool setChecked)
        {
            // SoftRefresh runs before the state query; setChecked is false when no common state
            // exists or the mixed-state placeholder text is returned.
            this.StateCache.SoftRefresh(files);
            String commonState = this.StateCache.GetCurrentStateForFileList(files);
            setChecked = true;
            if (commonState == null || commonState.CompareTo("<Multiple file states selected>") == 0)
            {
                setChecked = false;
            }

            return commonState;
        }

        ///<summary>
        /// Returns all the valid transitions that are common among all files in the selection
        ///</summary>
        public List<String> GetValidTransitionsForFileList(List<String> files)
        {
            // Transitions valid across the listed files, after a soft refresh.
            this.StateCache.SoftRefresh(files);
            return this.StateCache.GetValidTransitionsForFileList(files);
        }

        public List<String> GetOverrideTransisionsForFileList(List<String> files)
        {
            // Override transitions for the listed files, after a soft refresh.
            this.StateCache.SoftRefresh(files);
            return this.StateCache.GetOverrideTransisionsForFileList(files);
        }
        #endregion
		public IVsActivityLog Logger
		{
			get
			{
				// The service is fetched on first use; a failed fetch leaves it null so the next
				// access tries again.
				if (this._log == null)
				{
					try
					{
						this._log = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
					}
					catch
					{
						this._log = null;
					}
				}
				return this._log;
			}
		}

		public void LogMessage(String sMessage)
		{
			if (this.Logger != null)
			{
				// Entries are tagged with this.ToString(), which returns the type name because the
				// class does not override it.
				this.Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION, this.ToString(), sMessage);
			}
		}

		public void LogError(String sError)
		{
			if (this.Logger != null)
			{
				// Writes an error entry; with no activity log the message is dropped.
				this.Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR, this.ToString(), sError);
			}
		}

		public void LogException(Exception exception)
		{
			// Null exceptions are ignored; others are logged with message and stack trace.
			if (exception != null)
			{
				String sMessage = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
				LogError(sMessage);
			}
		}

    } // end SSCMVSIPCache class
}

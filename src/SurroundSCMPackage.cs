using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Win32;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// This is the class that implements the provider registration package.
    /// </summary>
    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as a package.
    [InstalledProductRegistration (false, "#110", "#112", "2024.1.0.5", IconResourceID = 400)]
    // This attribute registers the source provider for use by Visual Studio
    [PackageRegistration ( UseManagedResourcesOnly = true, AllowsBackgroundLoading = true )]
    // This attribute sets the number used as the serial number for the provider. Customers use it to request support.
    [ProvideLoadKey("Standard", "2008", "Surround SCM", "Alrelia Software", 113)]
    // This attribute sets the resource ID of the menu name
    [ProvideMenuResource(1000, 9)]

    // This attribute registers the custom tool window
    [ProvideToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow),
        Style = VsDockStyle.MDI, Window = "34e76e81-ee4a-11d0-ae2e-00a0c90fffc3")]
    [ProvideToolWindowVisibility(typeof(SSCMVSIPPendingCheckinsAddsToolWindow),
        "965dac25-0ce4-471a-94e6-74a9859e7e64")]

    // This attribute registers the output window
    [ProvideToolWindow(typeof(SSCMVSIPOutputToolWindow))]
    [ProvideToolWindowVisibility(typeof(SSCMVSIPOutputToolWindow),
        "0e7f3902-aaef-4500-b20a-c922fe4e1e8e")]

    // Register the pane on our options for provider service
    [ProvideOptionPage(typeof(SSCMVSIPToolsOptions), "Source Control", "Environment Settings", 0, 0, false)]
    [ProvideSSCMVSIPToolsOptionsVisibility("Source Control", "Environment Settings", "965dac25-0ce4-471a-94e6-74a9859e7e64")]

    // these attributes register the provider service
    [ProvideService(typeof(SSCMVSIPProviderService),
        ServiceName = "Surround SCM Integration",
        IsAsyncQueryable = true)]
    [ProvideSourceControlProvider("Surround SCM Integration Provider", "ProviderTitle", "965dac25-0ce4-471a-94e6-74a9859e7e64", "965dac25-0ce4-471a-94e6-74a9859e7e64", "965dac25-0ce4-471a-94e6-74a9859e7e64")]

    // need to tell visual studio to load this package when SSCM options are accessed
    [ProvideAutoLoad("965dac25-0ce4-471a-94e6-74a9859e7e64", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideSSCMVSIPSolutionProps("SurroundSCMIntegrationSolutionProperties")]

    // This is the GUID of the class that implements the IVsPackage interface.
    // Visual Studio uses this GUID as the class ID of the package.
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public sealed class SSCMVSIPProvider : AsyncPackage, IVsPersistSolutionProps, IVsPersistSolutionOpts
    {
        // bitmap resource id
        private const int bitmapResourceID = 300;

        // provider service
        private SSCMVSIPProviderService providerService = null;
        // Created in the constructor, before the package is sited, and kept for the package's
        // lifetime; InitializeAsync later calls InitializePane on it, and OutputWindow hands out
        // the same instance.
        private SSCMVSIPOutputToolWindow outputWindow = null;

        // solution persistence indicator properties
        private const string strProviderName = "Surround SCM Integration:{965dac25-0ce4-471a-94e6-74a9859e7e64}";

        // Key under which SaveSolutionProps writes this package's solution section;
        // ReadSolutionProps ignores any section whose key differs, so renaming it leaves the
        // sections in existing solution files unread.
        private const string strSolutionPersistanceKey = "SurroundSCMIntegrationSolutionProperties";
        // Stream name for the user options: SaveUserOptions and LoadUserOptions pass it to the
        // persistence service, which then calls WriteUserOptions and ReadUserOptions with the
        // stream.
        private const string strSolutionUserOptionsKey = "SurroundSCMIntegration";

        // Written as bool.ToString(), that is "True" or "False"; ReadSolutionProps reads the
        // bindings only when the stored text equals true.ToString().
        public const string strSolutionControlledProperty = "SurroundSCMIntegrationSolutionIsControlled";
        // Holds the solution's binding string from GetSolutionBindingProperty; an empty binding
        // string is also what makes WriteSolutionProps store the controlled flag as "False".
        private const string strSolutionBindingsProperty = "SurroundSCMIntegrationSolutionBindings";

        // Projects
        private const string strNumberOfProjects = "SurroundNumberOfProjects";
        private const string strProjectControlledProperty = "SurroundSCMIntegrationProjectIsControlled";
        // These names are key prefixes: WriteSolutionProps appends a zero-based index for each
        // controlled project, so project 0 gets the name, unique-name and path keys ending in 0,
        // and strNumberOfProjects records how many indices exist.
        private const string strProjectNameProperty = "SurroundSCMIntegrationProjectName";
        private const string strProjectUniqueNameProperty = "SurroundSCMIntegrationProjectUniqueName";
        private const string strProjectPathProperty = "SurroundSCMIntegrationProjectPath";

        // Reported through QuerySaveSolutionProps and cleared by SaveSolutionProps;
        // ReadSolutionProps sets it when the excluded-file count is missing, so the next save
        // writes that count.
        private bool solutionHasDirtyProps = false;

        // One-shot flag: while true, the next WriteSolutionProps call for the solution writes
        // nothing and resets it to false.
        private bool _forceClearSolutionProps = false;

        // True only for the duration of ExecOpenFromSurround's call into the provider service;
        // ReadSolutionProps checks it to fetch the listed project files automatically while that
        // solution opens.
        private bool _bOpeningProjectsFromSurround = false;

        // Created only in InitializeAsync when no build-type command line option is present; every
        // command handler reads the selection through it, so it must exist before any of them
        // runs.
        private SSCMVSIPSelectionManager _selectionManager = null;

        // number of excluded files
        private const string strNumberOfExcludedFiles = "SurroundNumberOfExcludedFiles";
        // Prefix for the excluded-file keys, indexed from 0 like the project keys, with
        // strNumberOfExcludedFiles giving the count.
        private const string strSurroundExcludedFile = "SurroundExcludedFile";

		// Solution explorer node types
        Guid guidSolutionFolderProject = new Guid("{2150E333-8FDC-42A3-9474-1A3956D46DE8}");

		// Gate for ShowPendingChangesToolWindow(bool): set from the registry by
		// LoadPendingChangesWindowSettings, forced true by the menu handler, and updated from the
		// frame's visibility by SavePendingChangesWindowSettings.
		private bool showingPendingChangesWindow = false;

        // Static, so every package instance shares one options object; the check-out and check-in
        // handlers update its silent flags and write them back with WriteSettingsToRegistry.
        private static SSCMVSIPOptions userOptions = new SSCMVSIPOptions();

        public Hashtable _contextMenuDefaults = new Hashtable();

        // Subkey under HKEY_CURRENT_USER where the pending-changes window visibility is stored as
        // the ShowPendingChangesWindow value.
        private readonly string registryPath = "Software\\Microsoft\\VisualStudio\\8.0\\SourceControl\\SurroundOptions";

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment.
        /// </summary>
        public SSCMVSIPProvider()
        {
            // Only tracing and object creation happen here: the package is not yet sited, so no
            // Visual Studio services can be requested.
            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));

            // Creating it here means OutputWindow is never null, even when the build-option path
            // in InitializeAsync skips the rest of initialization.
            this.outputWindow = new SSCMVSIPOutputToolWindow(this);
        }

        // Same field as ProviderService; null until Visual Studio first asks for
        // SSCMVSIPProviderService and CreateVSIPProviderService runs.
        public SSCMVSIPProviderService Service
        {
            get
            {
                return providerService;
            }
        }

        // Treats the current thread as the UI thread when it is single-threaded apartment and not
        // from the thread pool; GetService and GetSolutionFileName use this to choose between
        // synchronous and blocking asynchronous service lookups.
        public bool IsMainThread()
        {
            return System.Threading.Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && !System.Threading.Thread.CurrentThread.IsThreadPoolThread;
        }
        // Passing true for create makes Visual Studio create instance 0 of the pending-changes
        // window if it does not exist yet, so callers only see null when creation fails.
        public ToolWindowPane FindPendingChangesToolWindow()
        {
            return this.FindToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), 0, true);
        }

        // Throws a COMException when the window or its frame cannot be obtained, and turns a
        // failing Hide HRESULT into an exception.
        public void HidePendingChangesToolWindow()
        {
            ToolWindowPane toolWindow = this.FindPendingChangesToolWindow();
            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)toolWindow.Frame).Hide());
        }

        // Works only if showingPendingChangesWindow is already true, as after
        // LoadPendingChangesWindowSettings found the window was shown last time; otherwise it
        // returns without touching the window or refreshing it.
        public void ShowPendingChangesToolWindow(bool noRefresh)
        {
            if (!showingPendingChangesWindow)
            {
                return;
            }

            showingPendingChangesWindow = true;
            ToolWindowPane toolWindow = this.FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame frame = (IVsWindowFrame)toolWindow.Frame;

            // The control is initialized at most once, and only when at least one loaded project
            // implements IVsSccProject2; with no such project the window is shown empty.
            Hashtable projects = GetLoadedControllableProjectsEnum();
            if (projects != null && projects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
                if (!ctrl.Initialized)
                {
                    ctrl.Init();
                    ctrl.SetProvider(this);
                    ctrl.Initialized = true;
                }
            }

            object pvalue = null;
            // VSFPROPID_FrameMode tells how the frame is hosted; a null value skips showing
            // entirely but the update below still runs.
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, out pvalue);
            if (pvalue != null)
            {
                VSFRAMEMODE pmode = (VSFRAMEMODE)pvalue;

                switch (pmode)
                {
                    case VSFRAMEMODE.VSFM_Dock:
                        // IsVisible returns S_OK (0) for a visible frame and S_FALSE (1)
                        // otherwise, so a hidden docked frame is shown without taking focus and a
                        // visible one is left alone.
                        if (frame.IsVisible() > 0)
                        {
                            ErrorHandler.ThrowOnFailure(frame.ShowNoActivate());
                        }
                        break;
                    case VSFRAMEMODE.VSFM_Float:
                    // Floating and document-style frames are shown with Show, which also activates
                    // them; any other mode is left as it is.
                    case VSFRAMEMODE.VSFM_MdiChild:
                    case VSFRAMEMODE.VSFM_FloatOnly:
                        ErrorHandler.ThrowOnFailure(frame.Show());
                        break;
                    default:
                        break;
                }
            }

            // Passing noRefresh through lets callers show the window without starting a new
            // background refresh of its contents.
            UpdatePendingChangesToolWindow(noRefresh);
        }

        // Menu-command form: marks the window as wanted, re-runs Init and SetProvider on the
        // control every time projects exist, with no Initialized check, and always asks for a full
        // refresh.
        internal void ShowPendingChangesToolWindow(object sender, EventArgs e)
        {
            showingPendingChangesWindow = true;
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame frame = (IVsWindowFrame)toolWindow.Frame;

            Hashtable projects = GetLoadedControllableProjectsEnum();
            if (projects != null && projects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
                ctrl.Init();
                ctrl.SetProvider(this);
                ctrl.Initialized = true;
            }

            object pvalue = null;
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, out pvalue);
            if (pvalue != null)
            {
                VSFRAMEMODE pmode = (VSFRAMEMODE)pvalue;

                switch (pmode)
                {
                    case VSFRAMEMODE.VSFM_Dock:
                        if (frame.IsVisible() > 0)
                        {
                            ErrorHandler.ThrowOnFailure(frame.ShowNoActivate());
                        }
                        break;
                    case VSFRAMEMODE.VSFM_Float:
                    case VSFRAMEMODE.VSFM_MdiChild:
                    case VSFRAMEMODE.VSFM_FloatOnly:
                        ErrorHandler.ThrowOnFailure(frame.Show());
                        break;
                    default:
                        break;
                }
            }

            UpdatePendingChangesToolWindow(false);
        }

        // Does nothing when no loaded project implements IVsSccProject2; otherwise it clears the
        // control and, with a valid connection and at least one controlled object, starts a full
        // refresh unless noRefresh is set.
        public void UpdatePendingChangesToolWindow(bool noRefresh)
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            Hashtable projects = GetLoadedControllableProjectsEnum();
            if (projects != null && projects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
                if (!ctrl.Initialized)
                {
                    ctrl.Init();
                    ctrl.SetProvider(this);
                    ctrl.Initialized = true;
                }

                IVsSolution pSolution = GetSolution();
                // Both conditions are needed for a refresh: a live server connection and something
                // under source control; failing either leaves the control cleared.
                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                     ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    ctrl.ResetControl();

                    if (!noRefresh)
                    {
                        ctrl.RefreshThread(pSolution, projects, providerService.SolutionCache);
                    }
                }
                else
                {
                    ctrl.ResetControl();
                }
            }
        }

        // Partial refresh: nodesToRefresh is ref, so a null list comes back to the caller as a new
        // list; when the list is empty it is filled with the controlled projects that contain any
        // file in filesToRefresh before the refresh table is built.
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
            if (!ctrl.Initialized)
            {
                ctrl.Init();
                ctrl.SetProvider(this);
                ctrl.Initialized = true;
            }

            IVsSolution pSolution = GetSolution();
            if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                 ProviderService.SolutionCache.DoesControllableObjectExist())
            {
                if (nodesToRefresh == null)
                {
                    nodesToRefresh = new List<VSITEMSELECTION>();
                }

                if (nodesToRefresh.Count < 1)
                {
                    // find the associated projects for refresh
                    foreach (string file in filesToRefresh)
                    {
                        // A file can belong to several controlled projects, so the same project
                        // node may be added more than once here; the table built below keeps one
                        // entry per hierarchy.
                        IList<VSITEMSELECTION> relatedControlledProjects = providerService.GetControlledProjectsContainingFile(file);
                        foreach (VSITEMSELECTION relatedProject in relatedControlledProjects)
                        {
                            nodesToRefresh.Add(relatedProject);
                        }
                    }
                }

                // do a non-project-specific refresh if there are no projects
                Hashtable projects = new Hashtable();
                // Builds a table keyed by hierarchy: nodes with a null hierarchy collapse into one
                // entry keyed by the IVsSolution with the value "solution", and only the first
                // node seen for each project is kept. Example: nodes {null}, {P,5}, {P,7} give
                // {solution: "solution", P: {P,5}}.
                foreach (VSITEMSELECTION node in nodesToRefresh)
                {
                    if (node.pHier == null && !projects.ContainsKey(pSolution))
                    {
                        projects.Add(pSolution, "solution");
                    }
                    else if (node.pHier != null && !projects.ContainsKey(node.pHier))
                    {
                        projects.Add(node.pHier, node);

                    }
                }

                // RefreshThreadPartial receives only these hierarchies, unlike RefreshThread,
                // which is given every loaded controllable project.
                ctrl.RefreshThreadPartial(pSolution, projects, providerService.SolutionCache);
            }
            else
            {
                ctrl.ResetControl();
            }
        }

        // Variant for callers that already know the projects: each project becomes a table entry
        // whose value is a two-item list of its name and the common folder of its files from
        // DetermineRelativeProjectRoot.
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, IVsProject[] projects)
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
            if (!ctrl.Initialized)
            {
                ctrl.Init();
                ctrl.SetProvider(this);
                ctrl.Initialized = true;
            }

            IVsSolution pSolution = GetSolution();
            if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                 ProviderService.SolutionCache.DoesControllableObjectExist())
            {
                // do a non-project-specific refresh if there are no projects
                Hashtable projectsForRefresh = new Hashtable();
                // A null projects array leaves the table empty, and RefreshThreadPartial is still
                // called with it.
                for (int i = 0; projects != null && i < projects.Length; i++)
                {
                    IVsHierarchy pHier = projects[i] as IVsHierarchy;
                    // GetProjectItems lists the root first when the root is a member item, so
                    // itemids[0] is normally the project node and its VSHPROPID_Name is the
                    // project name.
                    IList<uint> itemids = GetProjectItems(pHier);
                    object projectName = null;
                    // Projects whose name cannot be read are left out of the refresh, and a
                    // project already in the table is not added twice.
                    if (pHier.GetProperty(itemids[0], (int)__VSHPROPID.VSHPROPID_Name, out projectName) == VSConstants.S_OK)
                    {
                        string projectPath = DetermineRelativeProjectRoot(pHier);

                        if (!projectsForRefresh.ContainsKey(pHier))
                        {
                            List<string> values = new List<string>();
                            values.Add((string)projectName);
                            values.Add(projectPath);

                            projectsForRefresh.Add(pHier, values);
                        }
                    }
                }

                ctrl.RefreshThreadPartial(pSolution, projectsForRefresh, providerService.SolutionCache);
            }
            else
            {
                ctrl.ResetControl();
            }
        }

        // Shows a busy state on the control; if the control has never been initialized this
        // returns without initializing it, unlike the update methods.
        public void MarkPendingChangesToolWindowAsUpdating()
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            Hashtable projects = GetLoadedControllableProjectsEnum();
            if (projects != null && projects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
                if (!ctrl.Initialized)
                { return; }

                IVsSolution pSolution = GetSolution();
                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                     ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    ctrl.DoMarkAsUpdating(true);
                }
            }
        }

        // Counterpart of MarkPendingChangesToolWindowAsUpdating with the same guards, passing
        // false to clear the busy state.
        public void MarkPendingChangesToolWindowDoneUpdating()
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            Hashtable projects = GetLoadedControllableProjectsEnum();
            if (projects != null && projects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
                if (!ctrl.Initialized)
                { return; }

                IVsSolution pSolution = GetSolution();
                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                     ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    ctrl.DoMarkAsUpdating(false);
                }
            }
        }

        // Clears the control unconditionally: no project, connection or initialization checks are
        // made.
        public void ClearPendingChangesToolWindow()
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            SSCMVSIPPendingCheckinsAddsToolWindowControl ctrl = ((SSCMVSIPPendingCheckinsAddsToolWindow)toolWindow).Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
            ctrl.ResetControl();
        }

        // S_OK from IsVisible means the frame is currently shown; SavePendingChangesWindowSettings
        // stores this result.
        private bool PendingChangesWindowIsVisible()
        {
            ToolWindowPane toolWindow = FindPendingChangesToolWindow();

            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            return ((IVsWindowFrame)toolWindow.Frame).IsVisible() == VSConstants.S_OK;
        }

        // The solution service object is queried for IVsHierarchy; this hierarchy is the solution
        // node used as a key beside project hierarchies elsewhere in this class.
        public IVsHierarchy GetSolutionHierarchy()
        {
            return GetService<SVsSolution, IVsHierarchy>();
        }

        public IVsSolution GetSolution()
        {
            return GetService<SVsSolution, IVsSolution>();
        }

        // Synchronous despite the name: it waits on the asynchronous query's Result, blocking the
        // calling thread until the service is available.
        public IVsSolution GetSolutionAsync()
        {
            return GetServiceAsync<SVsSolution, IVsSolution>().Result;
        }

        public IVsOutputWindow GetOutputWindowInterface()
        {
            return GetService<SVsOutputWindow, IVsOutputWindow>();
        }

        public IVsUIShellOpenDocument GetUIShellOpenDocument()
        {
            return GetService<IVsUIShellOpenDocument, IVsUIShellOpenDocument>();
        }

        public IVsTrackProjectDocuments2 GetTrackProjectDocuments()
        {
            return GetService<SVsTrackProjectDocuments, IVsTrackProjectDocuments2>();
        }

        public I GetService<T, I>() where T : class  where I : class
        {
            if (!IsMainThread())
            {
                return GetServiceAsync<T, I>().Result;
            }
            return GetService(typeof(T)) as I;
        }

        // Uses AsyncPackage's asynchronous service query, which may be awaited from any thread;
        // the result is cast with as, so a wrong interface yields null.
        public async Task<I> GetServiceAsync<T, I>() where T : class  where I : class
        {
            return (await base.GetServiceAsync(typeof(T))) as I;
        }

        // Runs work on the UI thread and blocks the caller until it finishes, through
        // JoinableTaskFactory.Run and SwitchToMainThreadAsync; GetMainWindowPtr and
        // UpdateCommandEnabling use it for COM calls that need the UI thread.
        public void CheckWorkerThread(CancellationToken cancellationToken, Action work)
        {
            JoinableTaskFactory.Run(async delegate
            {
                await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
                work();
            });
        }
        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            try
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));

                await base.InitializeAsync(cancellationToken, progress);


                // this object attaches to vs command line. it used to register a source control provider,
                // but that was causing a race condition when opening a project with .xaml file. The SCCI
                // registration was also changed to register the source control provider if the package is loaded.

                // building or cleaning should force loading the provider

                // The source control commands will not be loaded until an item is added to source control.
                // If the command line for building or cleaning, force the loading of the source adapter plug-in since the command
                // can be invoked without adding any items to source control first.

                // check the command line for any of these options in lower case or upper case
                // doing just lowercase checks here since it is known that the build option will be used

                // Switch to main thread as required by GetService
                await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

                // The options are checked in order, and each later GetOption runs only while found
                // is still 0, so the first one present stops the search. Example: a command line
                // with the build option sets found to 1 and the rebuild, clean and deploy lookups
                // are skipped.
                IVsAppCommandLine command_line_info = GetService<SVsAppCommandLine, IVsAppCommandLine>();
                int found = 0;
                string optionValue;

                if (found == 0)
                    command_line_info.GetOption("build", out found, out optionValue);

                if (found == 0)
                    command_line_info.GetOption("rebuild", out found, out optionValue);

                if (found == 0)
                    command_line_info.GetOption("clean", out found, out optionValue);

                if (found == 0)
                    command_line_info.GetOption("deploy", out found, out optionValue);

                // Only a start without those options gets the provider service, the commands,
                // selection tracking and provider registration; with any of the four present the
                // package finishes initializing without them and _selectionManager stays null.
                if (found == 0)
                {
                    // The service is registered with a factory, so providerService is created only
                    // when something first queries SSCMVSIPProviderService; the final true
                    // promotes it so Visual Studio and other packages can query it too.
                    AddService(typeof(SSCMVSIPProviderService), CreateVSIPProviderService, true);

                    // Register provider command event handlers
                    OleMenuCommandService mcs = GetService<IMenuCommandService, OleMenuCommandService>();

                    // The selection manager is given the menu command service to register its
                    // commands, and InitializeCommands runs before selection events are advised to
                    // it.
                    _selectionManager = new SSCMVSIPSelectionManager(this, mcs);

                    _selectionManager.InitializeCommands();

                    IVsMonitorSelection monitorSelection = GetService<SVsShellMonitorSelection, IVsMonitorSelection>();

                    uint selectionEvents;
                    // The selection manager receives selection change callbacks from here on; the
                    // advise cookie is kept only in this local variable.
                    monitorSelection.AdviseSelectionEvents(_selectionManager, out selectionEvents);

                    // register the source control provider on startup in case other packages want to call
                    // the scci object.
                    IVsRegisterScciProvider asyncScciProvider = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
                    // ReadSolutionProps makes the same registration call when it reads this
                    // package's solution section.
                    asyncScciProvider.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);

                    // force output of the pane so that toggle can work as expected
                    outputWindow.InitializePane();
                }
            }
            catch (Exception e)
            {
                // The exception is written to the activity log before being rethrown, so a failed
                // initialization leaves a record as well as the failure Visual Studio reports.
                LogException(e);
                throw e;
            }
        }

        // Service factory called by the async service container: it refuses requests that carry no
        // type or come from another container, and otherwise creates the service and stores it in
        // providerService, which the rest of the class reads.
        private async Task<object> CreateVSIPProviderService( IAsyncServiceContainer container, CancellationToken cancellationToken, Type serviceType)
        {
            if (serviceType == null || container != this)
                return null;

            providerService = new SSCMVSIPProviderService(this);
            return providerService;
        }

        public string ProviderName
        {
            get
            {
                return strProviderName;
            }
        }

        // Collects the selected project hierarchies, or every loaded controllable project when the
        // solution node is selected, keeps only those not yet under source control, and hands them
        // to AddProjectsToSourceControl; solutionSelected tells the service the solution itself
        // was chosen.
        internal void ExecAdd(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            bool solutionSelected = false;
            IList<VSITEMSELECTION> sel = _selectionManager.GetSelectedNodes();
            // A selection entry counts as the solution when its hierarchy is null or is the
            // IVsSolution; only IVsSccProject2 hierarchies become keys.
            Hashtable selectedHierarchies = GetSelectedHierarchies(ref sel, out solutionSelected);

            Hashtable projectsToAdd = new Hashtable();
            if (solutionSelected)
            {
                selectedHierarchies = GetLoadedControllableProjectsEnum();
            }

            // The table is used as a set of hierarchies; each uncontrolled project is stored with
            // the value true, and an empty set is still passed on.
            foreach (IVsHierarchy project in selectedHierarchies.Keys)
            {
                if (!providerService.IsProjectControlled(project))
                {
                    projectsToAdd[project] = true;
                }
            }

            try
            {
                providerService.AddProjectsToSourceControl(ref projectsToAdd, solutionSelected);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Get with a dialog: the selection is expanded into per-hierarchy node lists for the
        // dialog, the user picks files, and the chosen files are fetched before web project
        // folders are refreshed.
        internal void ExecGet(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // get nodes
            bool solutionSelected = false;
            IList<VSITEMSELECTION> selectedFilesNodes;
            Hashtable selectedFileHierarchies;

            // This overload also returns the files grouped by hierarchy, but only the node list
            // and the solution flag are used here.
            GetSelectedFilesInControlledProjects(out selectedFilesNodes, out selectedFileHierarchies, out solutionSelected);
            if (solutionSelected)
            {
                // With the solution selected, the node list is rebuilt as one root node per loaded
                // controllable project, replacing the solution and project nodes the helper put
                // there.
                selectedFilesNodes.Clear(); //required to make sure no duplicates are in the list
                foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
                {
                    VSITEMSELECTION node;
                    node.itemid = VSConstants.VSITEMID_ROOT;
                    node.pHier = pHier;

                    selectedFilesNodes.Add(node);
                }
            }

            // Expands every node recursively into a table of hierarchy to list of nodes with
            // files, which is what the dialog's Initialize takes.
            Hashtable curNodes = GetTableOfNodesFromNodes(selectedFilesNodes);

            try
            {
                IVsSolution pSolution = GetSolution();

                SSCMVSIPGetDialog getDialog = new SSCMVSIPGetDialog();
                getDialog.SetProvider(this);
                getDialog.Initialize(providerService.SolutionCache, pSolution, curNodes, solutionSelected, false);

                Cursor.Current = System.Windows.Forms.Cursors.Default;

                // ShowDialog blocks until the user closes the dialog; only OK leads to a get.
                getDialog.ShowDialog();

                if (getDialog.DialogResult.Equals(DialogResult.OK))
                {
                    // The selection is read again after the modal dialog and passed by ref as the
                    // set of nodes to refresh after the get.
                    selectedFilesNodes = _selectionManager.GetSelectedNodes();
                    List<string> filesToGet = getDialog.FilesToGet;

                    // The file list comes from the dialog's FilesToGet, not from the selection.
                    providerService.ExecGet(GetMainWindowPtr(), filesToGet, true, ref selectedFilesNodes);
                    // After the get, RefreshFolders sends a solution-refresh command to local or
                    // controlled web projects so their views show the fetched files.
                    RefreshFolders();
                        
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Get latest without a dialog. Files come from three places: all controlled projects when
        // the solution is selected; otherwise the controlled projects whose root node is selected;
        // then the individually selected files, added only if not already listed. Files whose
        // status is uncontrolled or excluded are never fetched.
        internal void ExecGetLatestRecursive(object sender, EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            List<string> filesToGet = new List<string>();
            bool bSolutionSelected = false;
            IList<VSITEMSELECTION> selectedNodes = _selectionManager.GetSelectedNodes();
            Hashtable selectedHierarchies = GetSelectedHierarchies(ref selectedNodes, out bSolutionSelected);

            SSCMVSIPControlStatus node_stat = SSCMVSIPControlStatus.scsUncontrolled;
            // Solution selected: every file of every controlled, loaded controllable project is
            // considered.
            if (bSolutionSelected)
            {
                selectedHierarchies = GetLoadedControllableProjectsEnum();
                foreach (IVsHierarchy project in selectedHierarchies.Keys)
                {
                    if (providerService.IsProjectControlled(project))
                    {
                        IVsSccProject2 sccProj = project as IVsSccProject2;
                        if (sccProj != null)
                        {
                            foreach (string file in GetProjectFiles(sccProj))
                            {
                                // only get controlled files
                                node_stat = providerService.GetFileStatus(file);
                                switch (node_stat)
                                {
                                    case SSCMVSIPControlStatus.scsUncontrolled:
                                    case SSCMVSIPControlStatus.scsExcluded: // excluded file must not execute the command operation, it should not get latest version
                                        break;
                                    default:
                                        filesToGet.Add(file);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            else if (selectedHierarchies.Count > 0)
            {
                // The table is reused only as a membership test for loaded controllable projects;
                // selections below a project root do not enter this loop and are covered by the
                // file loop after it.
                selectedHierarchies = GetLoadedControllableProjectsEnum();
                foreach (VSITEMSELECTION selection in selectedNodes)
                {
                    if (selection.itemid == VSConstants.VSITEMID_ROOT &&
                        selectedHierarchies.ContainsKey(selection.pHier))
                    {
                        IVsSccProject2 sccProj = selection.pHier as IVsSccProject2;
                        if (providerService.IsProjectControlled(selection.pHier))
                        {
                            if (sccProj != null)
                            {
                                foreach (string file in GetProjectFiles(sccProj))
                                {
                                    // only get controlled files

                                    node_stat = providerService.GetFileStatus(file);
                                    switch (node_stat)
                                    {
                                        case SSCMVSIPControlStatus.scsUncontrolled:
                                        case SSCMVSIPControlStatus.scsExcluded: // excluded file must not execute the command operation, it should not get latest version
                                            break;
                                        default:
                                            filesToGet.Add(file);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            // This pass covers files under selected folders or items; the Contains check keeps a
            // file from being listed twice when its project root was also selected.
            foreach (string file in GetSelectedFilesInControlledProjects(out selectedFilesNodes))
            {
                // only get controlled files

                node_stat = providerService.GetFileStatus(file);
                switch (node_stat)
                {
                    case SSCMVSIPControlStatus.scsUncontrolled:
                    case SSCMVSIPControlStatus.scsExcluded: // excluded file must not execute the command operation, it should not get latest version
                        break;
                    default:
                        if(!filesToGet.Contains(file))
                        {
                            filesToGet.Add(file);
                        }
                        break;
                }
            }

            // An empty list, for example when everything selected is uncontrolled or excluded,
            // means no call to the provider service and no folder refresh.
            if (filesToGet.Count > 0)
            {
                try
                {
                    providerService.ExecGet(GetMainWindowPtr(), filesToGet, false, ref selectedFilesNodes);
                    RefreshFolders();
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Sends the solution-refresh command (SLNREFRESH) to the root of each web project that is
        // local, or is under source control, so its view reflects files changed on disk.
        internal void RefreshFolders()
        {
            // The first major node has a null hierarchy (the solution) and is skipped by the null
            // check.
            foreach (VSITEMSELECTION project in GetAllMajorNodes())
            {
                IVsHierarchy pHier = project.pHier;
                if (pHier != null)
                {
                    // The refresh decision uses the web flags of the project's cached object,
                    // looked up by hierarchy.
                    SSCMVSIPCachedProjectObject projCon = providerService.SolutionCache.ProjectObjects[project.pHier] as SSCMVSIPCachedProjectObject;

					if (projCon.IsLocalWebProject || (projCon.IsWebProject && ProviderService.IsProjectControlled(project.pHier)))
                    {
                        IVsUIHierarchy pUIHier = pHier as IVsUIHierarchy;
                        Guid cmdGroup = typeof(VSConstants.VSStd2KCmdID).GUID;
                        // The command is executed through IVsUIHierarchy on the project's root
                        // item, with no input or output arguments.
                        pUIHier.ExecCommand(project.itemid, ref cmdGroup, (uint)VSConstants.VSStd2KCmdID.SLNREFRESH, 0, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
        }

        // Check out: only selected files whose status is exactly scsControlled are candidates, so
        // files already checked out are not offered again. In working-disconnected mode the files
        // are only made writable locally; otherwise an optional dialog can change the list and
        // supply comments before the provider service checks them out.
        internal void ExecCheckOut(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            // The Trace lines around setup and dialog initialization record timings for the steps
            // of this command.
            System.Diagnostics.Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut start setup: " +
                System.DateTime.Now.ToLongTimeString());

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            IList<VSITEMSELECTION> selection = null;
            List<string> filesToCheckOut = new List<string>();
            foreach (string file in GetSelectedFilesInControlledProjects(out selection))
            {
                if (providerService.GetFileStatus(file) == SSCMVSIPControlStatus.scsControlled)
                {
                    filesToCheckOut.Add(file);
                }
            }

            try
            {
                // Disconnected: nothing goes to the server; each candidate is made writable on
                // disk and the provider service refreshes their state.
                if (providerService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    // switch all read only being solution explorer selection to writable
                    foreach (string path in filesToCheckOut)
                    {
                        // SetAttributes replaces all attributes with Normal, which clears
                        // read-only along with any other attribute the file had.
                        System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                    }
                    providerService.ExecRefresh(filesToCheckOut, ref selection);
                }
                else
                {
                    string comments = "";

                    bool checkOut = true;
                    // When NoShowCheckOut is set the dialog is skipped and the candidates
                    // collected above are checked out with empty comments.
                    if (!UserOptions.NoShowCheckOut)
                    {
                        // get all the projects
                        bool solutionSelected = false;
                        Hashtable selectedHierarchies = null;
                        GetSelectedFilesInControlledProjects(out selection, out selectedHierarchies,
                            out solutionSelected);

                        // Same replacement as in ExecGet: with the solution selected, the dialog
                        // is given one root node per loaded controllable project.
                        if (solutionSelected)
                        {
                            selection.Clear(); //required to make sure no duplicates are in the list
                            foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
                            {
                                VSITEMSELECTION node;
                                node.itemid = VSConstants.VSITEMID_ROOT;
                                node.pHier = pHier;

                                selection.Add(node);
                            }
                        }

                        Hashtable curNodes = GetTableOfNodesFromNodes(selection);


                        IVsSolution pSolution = GetSolution();
                        SSCMVSIPCheckOutDialog checkOutDialog = new SSCMVSIPCheckOutDialog();
                        checkOutDialog.SetProvider(this);

                        System.Diagnostics.Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut stop setup: " +
                            System.DateTime.Now.ToLongTimeString());
                        System.Diagnostics.Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut start init: " +
                            System.DateTime.Now.ToLongTimeString());

                        checkOutDialog.Initialize(providerService.SolutionCache, pSolution, curNodes,
                            solutionSelected, false);

                        System.Diagnostics.Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut stop init: " +
                            System.DateTime.Now.ToLongTimeString());

                        Cursor.Current = System.Windows.Forms.Cursors.Default;

                        checkOutDialog.ShowDialog();

                        // On OK the dialog's comments and file list replace the defaults; Cancel
                        // sets checkOut false, so nothing is checked out and no message is shown.
                        if (checkOutDialog.DialogResult.Equals(DialogResult.OK))
                        {
                            comments = checkOutDialog.Comments;
                            if (checkOutDialog.SilentOption)
                            {
                                // Choosing the silent option turns the dialog off for later
                                // check-outs and saves that choice through the shared UserOptions.
                                UserOptions.NoShowCheckOut = checkOutDialog.SilentOption;
                                UserOptions.WriteSettingsToRegistry();
                            }
                            filesToCheckOut = checkOutDialog.FilesToCheckOut;
                        }
                        else
                        {
                            checkOut = false;
                        }
                    }
				
					// An empty list after a confirmed dialog, or with the dialog suppressed, shows
					// a message instead of calling the provider service.
					if (checkOut && filesToCheckOut.Count > 0)
                    {
                        // The selection is read again so the provider service refreshes the nodes
                        // selected now, after the modal dialog.
                        selection = _selectionManager.GetSelectedNodes();
                        providerService.ExecCheckOut(GetMainWindowPtr(), filesToCheckOut, comments, ref selection);
                    }
                    else if (checkOut)
                    {
                        MessageBox.Show("No files selected for Check Out", "Check Out");
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Commit entry point for callers such as the pending-changes window: filesCheckedOut and
        // filesAdded are passed through untouched. The comment dialog appears only when it is not
        // suppressed and the caller is not the tool window; a tool-window caller's strComments are
        // used as they are.
        public void ExecCommitChanges(IntPtr winPtr, Hashtable filesCheckedOut, Hashtable filesAdded, bool bKeepAllCheckedOut, string strComments, bool bCallerToolWindow)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                string comments = "";
                bool checkIn = true;
                if (!UserOptions.NoShowCheckIn &&
                    !bCallerToolWindow)
                {
                    SSCMVSIPCheckInDialog checkInDialog = new SSCMVSIPCheckInDialog();
                    checkInDialog.SetProvider(this);
                    // The dialog is pre-filled with the caller's comments; its Comments property
                    // on OK becomes the check-in comment.
                    checkInDialog.Comments = strComments;
                    checkInDialog.ShowDialog();

                    if (checkInDialog.DialogResult.Equals(DialogResult.OK))
                    {
                        comments = checkInDialog.Comments;
                    }
                    else
                    {
                        checkIn = false;
                    }
                }

                if (checkIn)
                {
                    if (bCallerToolWindow)
                    {
                        comments = strComments;
                    }
                    // There is no selection here, so the provider service gets an empty node list
                    // to refresh.
                    IList<VSITEMSELECTION> nodesToRefresh = new List<VSITEMSELECTION>();
                    providerService.ExecCommitChanges(winPtr, filesCheckedOut, filesAdded, bKeepAllCheckedOut, comments, ref nodesToRefresh);
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }


        // Check in: for each selected hierarchy the selected files are split into checked-out
        // files, to be checked in, and uncontrolled files, to be added. The dialog, unless
        // suppressed, shows the nodes and returns its own tables; with it suppressed, the tables
        // built here are committed with empty comments and keep-checked-out off.
        internal void ExecCheckIn(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool solutionSelected = false;
            IList<VSITEMSELECTION> selection = null;
            Hashtable selectedProjects = null;
            GetSelectedFilesInControlledProjects(out selection, out selectedProjects, out solutionSelected);

            Hashtable filesCheckedOut = new Hashtable();
            Hashtable filesAdded = new Hashtable();
            // selectedProjects maps each hierarchy, including the solution hierarchy when the
            // solution is controlled and selected, to its selected file paths.
            foreach (IVsHierarchy project in selectedProjects.Keys)
            {
                List<string> selectedProjectFiles = selectedProjects[project] as List<string>;

                // only checked out files are checked in; uncontrolled files are added
                List<string> filesCheckedOutInEachProject = new List<string>();
                List<string> filesAddedInEachProject = new List<string>();
                foreach (string file in selectedProjectFiles)
                {
					SSCMVSIPControlStatus fileStatus = providerService.GetFileStatus(file);
					// Files in any other status, such as controlled but not checked out, or
					// excluded, go into neither list.
					if (fileStatus == SSCMVSIPControlStatus.scsCheckedOut)
					{
						filesCheckedOutInEachProject.Add(file);
					}
                    else if (fileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        filesAddedInEachProject.Add(file);
                    }
                }
                // Every hierarchy gets an entry even when both of its lists are empty; the keys
                // come from another table's keys, so Add never meets a duplicate.
                filesCheckedOut.Add(project, filesCheckedOutInEachProject);
                filesAdded.Add(project, filesAddedInEachProject);
            }


            if (solutionSelected)
            {
                selection.Clear(); //required to make sure no duplicates are in the list
                foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
                {
                    VSITEMSELECTION node;
                    node.itemid = VSConstants.VSITEMID_ROOT;
                    node.pHier = pHier;

                    selection.Add(node);
                }
            }

            Hashtable curNodes = GetTableOfNodesFromNodes(selection);

            try
            {
                Hashtable dialog_filescheckedout = null;
                Hashtable dialog_filesadded = null;

                string comments = "";
                bool bKeepCheckedOut = false;
                // check in comments
                bool checkIn = true;
                // The dialog is shown whenever NoShowCheckIn is off, and its tables replace the
                // ones built above.
                if (!UserOptions.NoShowCheckIn)
                {
                    IVsSolution pSolution = GetSolution();
                    SSCMVSIPCheckInDialog checkInDialog = new SSCMVSIPCheckInDialog();
                    checkInDialog.SetProvider(this);
                    checkInDialog.Initialize(providerService.SolutionCache, pSolution, curNodes, solutionSelected, false);
                    // SilentOption starts from the stored preference, which is false on this path.
                    checkInDialog.SilentOption = UserOptions.NoShowCheckIn;

                    Cursor.Current = System.Windows.Forms.Cursors.Default;

                    checkInDialog.ShowDialog();

                    if (checkInDialog.DialogResult.Equals(DialogResult.OK))
                    {
                        bKeepCheckedOut = checkInDialog.KeepCheckedOut;
                        comments = checkInDialog.Comments;

                        if (checkInDialog.SilentOption)
                        {
                            UserOptions.NoShowCheckIn = checkInDialog.SilentOption;
                            UserOptions.WriteSettingsToRegistry();
                        }

                        dialog_filescheckedout = checkInDialog.FilesCheckedOut;
                        dialog_filesadded = checkInDialog.FilesAdded;

                        // MissingLocalFiles means some chosen items are not on disk; a warning is
                        // shown in every such case, and the check-in is cancelled only when
                        // nothing checked out or added is left.
                        if (checkInDialog.MissingLocalFiles)
                        {
                            if (dialog_filescheckedout.Count == 0 && dialog_filesadded.Count == 0)
                            {
                                checkIn = false;
                            }
                            MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.",
                                "Surround SCM", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else
                    {
                        checkIn = false;
                    }
                }
                else
                {
                    // Dialog suppressed: the per-project tables built from the selection are
                    // committed as they are.
                    dialog_filescheckedout = filesCheckedOut;
                    dialog_filesadded = filesAdded;
                }

                if (checkIn)
                {
                    // Re-reads the selection after the modal dialog and passes it as the set of
                    // nodes to refresh.
                    selection = _selectionManager.GetSelectedNodes(); // refresh the selection and use that for the path
                    providerService.ExecCommitChanges(GetMainWindowPtr(), dialog_filescheckedout, dialog_filesadded, bKeepCheckedOut, comments, ref selection);
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Undo check-out always shows its dialog, with no silent option; the files come from the
        // dialog's FilesToUndoCheckOut.
        internal void ExecUndoCheckOut(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool solutionSelected = false;
            Hashtable selectedHierarchies = null;
            IList<VSITEMSELECTION> selection = null;

            GetSelectedFilesInControlledProjects(out selection, out selectedHierarchies, out solutionSelected);

            // With the solution selected the node list becomes one root node per loaded
            // controllable project, as in the other dialog commands.
            if (solutionSelected)
            {
                selection.Clear(); //required to make sure no duplicates are in the list
                foreach (IVsHierarchy project in GetLoadedControllableProjectsEnum().Keys)
                {
                    VSITEMSELECTION node;
                    node.itemid = VSConstants.VSITEMID_ROOT;
                    node.pHier = project;

                    selection.Add(node);
                }
            }

            Hashtable curNodes = GetTableOfNodesFromNodes(selection);

            try
            {
                IVsSolution pSolution = GetSolution();
                SSCMVSIPUndoCheckOutDialog undoCheckOutDialog = new SSCMVSIPUndoCheckOutDialog();
                undoCheckOutDialog.SetProvider(this);
                undoCheckOutDialog.Initialize(providerService.SolutionCache, pSolution, curNodes, solutionSelected, false);

                Cursor.Current = System.Windows.Forms.Cursors.Default;

                undoCheckOutDialog.ShowDialog();

                if (undoCheckOutDialog.DialogResult.Equals(DialogResult.OK))
                {
                    selection = _selectionManager.GetSelectedNodes();
                    List<string> filesToUndoCheckOut = undoCheckOutDialog.FilesToUndoCheckOut;
                    providerService.ExecUndoCheckOut(GetMainWindowPtr(), filesToUndoCheckOut, ref selection);
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Dialog-free form for callers that already have the file list; no selection is involved,
        // so the refresh node list starts empty.
        public void ExecUndoCheckOut(IntPtr winPtr, List<string> files)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                IList<VSITEMSELECTION> refreshNodes = new List<VSITEMSELECTION>();
                providerService.ExecUndoCheckOut(winPtr, files, ref refreshNodes);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Labels every file found under the selection, with no status filter; the selection count
        // check means an empty selection does nothing.
        internal void ExecLabel(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selection = null;
            // Copies the returned list so the provider service gets its own List<string>.
            List<string> selectedFiles = new List<string>(GetSelectedFilesInControlledProjects(out selection));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecLabel(GetMainWindowPtr(), selectedFiles, ref selection);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Same pattern as ExecLabel: all files found under the selection are passed, with the
        // selection as the refresh list.
        internal void ExecAttachToTTPro(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selection = null;
            List<string> selectedFiles = new List<string>(GetSelectedFilesInControlledProjects(out selection));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecAttachToTTPro(GetMainWindowPtr(), selectedFiles, ref selection);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Passes an empty state name, while ExecChangeStateTo passes the state its caller names;
        // both send every file found under the selection.
        internal void ExecChangeState(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selection = null;
            List<string> selectedFiles = new List<string>(GetSelectedFilesInControlledProjects(out selection));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    string stateName = "";
                    providerService.ExecChangeState(GetMainWindowPtr(), selectedFiles, ref selection, stateName);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Like ExecChangeState but with the caller's stateName, for commands that name a target
        // state.
        internal void ExecChangeStateTo(object sender, System.EventArgs e, string stateName)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selection = null;
            List<string> selectedFiles = new List<string>(GetSelectedFilesInControlledProjects(out selection));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecChangeState(GetMainWindowPtr(), selectedFiles, ref selection, stateName);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Single-item commands like this one act only when exactly one node is selected and the
        // first file found for it is not uncontrolled.
        internal void ExecMerge(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            // The overload used here always enables the special-file fallback, so a selected node
            // with no files of its own can still yield the dependent file it stands for.
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            // Only files[0] is used, even when the selected node has several files.
            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecMerge(GetMainWindowPtr(), files[0], ref selectedFilesNodes);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Same single-selection rules as ExecMerge; only the file path is passed, with no refresh
        // nodes.
        internal void ExecAnnotate(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecAnnotate(GetMainWindowPtr(), files[0]);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Same single-selection rules as ExecMerge; this command is not given a window handle.
        internal void ExecShowInSurround(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecShowInSurround(files[0], ref selectedFilesNodes);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Same single-selection rules as ExecMerge, opening the history of files[0].
        internal void ExecViewHistory(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecViewHistory(GetMainWindowPtr(), files[0], ref selectedFilesNodes);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Refreshes everything through the provider service, independent of the selection.
        internal void ExecRefresh(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecRefresh();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Same single-selection rules as ExecMerge, comparing files[0].
        internal void ExecDifferences(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecDiff(GetMainWindowPtr(), files[0], ref selectedFilesNodes);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Path-based form for callers outside the Solution Explorer selection; the refresh node
        // list is empty.
        public void ExecDifferences(string file)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                IList<VSITEMSELECTION> selectedFilesNodes = new List<VSITEMSELECTION>();
                providerService.ExecDiff(GetMainWindowPtr(), file, ref selectedFilesNodes);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Same single-selection rules as ExecMerge, showing properties for files[0].
        internal void ExecProperties(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedFilesNodes, true);

            if (_selectionManager.SelectionCount == 1)
            {
                if (providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    try
                    {
                        providerService.ExecProperties(GetMainWindowPtr(), files[0], ref selectedFilesNodes);
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception);
                    }
                }
            }
        }

        // Needs a solution but not a selection; only the owner window handle is passed.
        internal void ExecViewChangelists(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecViewChangelists(GetMainWindowPtr());
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Unlike most handlers there is no IsThereASolution check, so this runs with no solution
        // open.
        internal void ExecOpenFromSurround(object sender, System.EventArgs e)
        {
            SSCMVSIPErrorCode errorCode = SSCMVSIPErrorCode.cmdStat_OK;
            // Set before the call and cleared after it, with exceptions caught in between, so
            // ReadSolutionProps sees true only while this command is loading the solution.
            _bOpeningProjectsFromSurround = true;
            try
            {
                errorCode = providerService.ExecOpenSolutionFromSurround(GetMainWindowPtr());
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }

            _bOpeningProjectsFromSurround = false;

            // On success ForceRefreshNodesGlyphs pushes glyphs for every file of every
            // controllable project before the full refresh.
            if (errorCode.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                ForceRefreshNodesGlyphs(GetAllMajorNodes());
                providerService.ExecRefresh();
            }
        }

        // Like ExecOpenFromSurround but without the opening flag or the forced glyph pass; a full
        // refresh follows when the service reports cmdStat_OK.
        internal void ExecAddProjectFromSurround(object sender, System.EventArgs e)
        {
            SSCMVSIPErrorCode errorCode = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                errorCode = providerService.ExecAddProjectFromSurround(GetMainWindowPtr());
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }

            if (errorCode.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                providerService.ExecRefresh();
            }
        }

        // Binding editor: with a valid connection the binding info is first refreshed from the
        // server, then the dialog is always shown with the cached bindings, even when
        // disconnected. OK writes the edited bindings back to the cache and refreshes.
        internal void ExecBindUnbind(object sender, EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                if (providerService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
                {
                    providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }

            // PopulateBindingInfo fills a new object from the cache; the dialog works on it, and
            // the cache is changed only when the user presses OK.
            SSCMVSIPBindingInfo currentBindingInfo = new SSCMVSIPBindingInfo();
            providerService.SolutionCache.PopulateBindingInfo(ref currentBindingInfo);

            SSCMVSIPBindUnbindDialog binder = new SSCMVSIPBindUnbindDialog();

            binder.BindingInfo = currentBindingInfo;
            binder.Cache = providerService.SolutionCache;
            binder.RefreshView();
            binder.ShowDialog();

            if (binder.DialogResult == DialogResult.OK)
            {
                currentBindingInfo = binder.BindingInfo;

                providerService.SolutionCache.SetBindingInfo(GetMainWindowPtr(), currentBindingInfo);
                providerService.ExecRefresh();
            }
        }

        // The out parameters must be assigned on every path, so the failure path sets all three to
        // empty strings before reporting the exception.
        public void ExecBind(IVsHierarchy pHier, IntPtr pWindow, out string strStatus, out string strBranch, out string strRepository)
        {
            try
            {
                providerService.ExecBind(pHier, pWindow, out strStatus, out strBranch, out strRepository);
            }
            catch (Exception exception)
            {
                strStatus = strBranch = strRepository = string.Empty;
                HandleException(exception);
            }
        }

        // Unbinds one hierarchy through the provider service, with the main window as owner.
        public void ExecUnbind(IVsHierarchy pHier)
        {
            try
            {
                providerService.ExecUnbind(pHier, this.GetMainWindowPtr());
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Starts the client program through the provider service; it needs no open solution.
        internal void ExecLaunchSurround(object sender, EventArgs e)
        {
            try
            {
                providerService.ExecRunSurroundClient();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // bForcePrompt is passed to the provider service's connect call unchanged.
        public void ExecConnect(IntPtr pWindow, bool bForcePrompt)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecConnect(pWindow, bForcePrompt);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Disconnect is skipped silently when no solution is open.
        public void ExecDisconnect()
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecDisconnect();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Private form of the binding refresh that ExecBindUnbind performs inline, with the same
        // solution guard.
        private void ExecRefreshBindingInfo()
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // Forwards the window handle and command type; any error is shown in a message box.
        public void ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
        {
            if (!IsThereASolution())
            {
                return;
            }

            try
            {
                providerService.ExecDisplayAdvancedDialog(pWindow, commandType);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        // No IsThereASolution guard: ReadSolutionProps calls this while the solution is still
        // loading.
        public void ExecCreateDirectoryForProject(string projectBranch, string projectRepo, string projectPath)
        {
            try
            {
                providerService.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
        #endregion
        public SSCMVSIPOutputToolWindow OutputWindow
        {
            get
            {
                return outputWindow;
            }
        }

        // Other code sets this to make QuerySaveSolutionProps report dirty properties, which leads
        // Visual Studio to call SaveSolutionProps.
        public bool SolutionHasDirtyProps
        {
            get
            {
                return solutionHasDirtyProps;
            }
            set
            {
                solutionHasDirtyProps = value;
            }
        }

        public SSCMVSIPProviderService ProviderService
        {
            get
            {
                return providerService;
            }
        }

        // Static accessor to the options object shared by all instances.
        public static SSCMVSIPOptions UserOptions
        {
            get
            {
                return userOptions;
            }
        }

        /// <summary>
        /// IVsPersistSolutionProps
        /// </summary>

        public bool ForceClearSolutionProperties
        {
            get
            {
                return _forceClearSolutionProps;
            }
            // Setting true makes the next WriteSolutionProps call for the solution write no keys.
            set
            {
                _forceClearSolutionProps = value;
            }
        }

        #region IVsPersistSolutionProps Members
        // Project load failures need no action here; returning S_OK accepts them.
        public int OnProjectLoadFailure(
            [In] IVsHierarchy pStubHierarchy,
            [In] string pszProjectName,
            [In] string pszProjectMk,
            [In] string pszKey)
        {
            return VSConstants.S_OK;
        }

        // IsProjectControlled(null) asks about the solution itself. Not controlled gives
        // HasNoProps, so nothing is saved; controlled and dirty gives HasDirtyProps, so Visual
        // Studio calls SaveSolutionProps; controlled and clean gives HasNoDirtyProps.
        public int QuerySaveSolutionProps([In] IVsHierarchy pHierarchy, [Out] VSQUERYSAVESLNPROPS[] pqsspSave)
        {
            if (!providerService.IsProjectControlled(null))
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoProps;
            }
            else if (SolutionHasDirtyProps)
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasDirtyProps;
            }
            else
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
            }

            return VSConstants.S_OK;
        }

        public int SaveSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [In] IVsSolutionPersistence pPersistence)
        {
            // The leading 1 is the fPreLoad argument, marking this section as pre-load; Visual
            // Studio then calls WriteSolutionProps with a property bag for
            // strSolutionPersistanceKey.
            pPersistence.SavePackageSolutionProps(1, pHierarchy, this, strSolutionPersistanceKey);
            // The flag is cleared as soon as the write is requested; a later change must set
            // SolutionHasDirtyProps again to be saved.
            SolutionHasDirtyProps = false;
            return VSConstants.S_OK;
        }

        // Writes the section as strings: the controlled flag, the binding string, a project count
        // followed by name, unique-name and path keys for indices 0 to count-1, then an
        // excluded-file count and its indexed keys. Example: two controlled projects and one
        // excluded file give count "2", keys for indices 0 and 1, then count "1" and one
        // excluded-file key ending in 0.
        public int WriteSolutionProps(
        [In] IVsHierarchy pHierarchy,
        [In] string pszKey,
        [In] Microsoft.VisualStudio.OLE.Interop.IPropertyBag pPropBag)
        {

            // just saving solution information
            // or a project?

            IVsHierarchy solutionHier = GetSolutionHierarchy();

            if (pHierarchy != solutionHier && pHierarchy != null)
            {
                // this is being called in response on a project element add, so just return, adding the
                // project properties would break the persistence
                return VSConstants.S_OK;
            }

            // this is being called in response to a forcesave when replacing this function with our own implementation,
            // want to just set the properties to false to make sure nothing is being loaded in from the main sln file
            if (_forceClearSolutionProps)
            {
                // Reset before returning so that only this one call is skipped.
                _forceClearSolutionProps = false;
                return VSConstants.S_OK;
            }

            // The solution is recorded as controlled unless the binding string is empty, in which
            // case "False" is written.
            string projectConnected = true.ToString();
            string bindings_prop = providerService.GetSolutionBindingProperty();
            if (bindings_prop.Length == 0)
                projectConnected = false.ToString();

            object objProjectConnected = projectConnected;
            object bindings = bindings_prop;
            pPropBag.Write(strSolutionControlledProperty, ref objProjectConnected);
            // persist the csv binding string of the solution
            pPropBag.Write(strSolutionBindingsProperty, ref bindings);

            // Only hierarchies implementing IVsSccProject2 are candidates, and of those only
            // controlled ones are written.
            Hashtable solutionProjects = GetLoadedControllableProjectsEnum();
            if (solutionProjects != null && solutionProjects.Count > 0)
            {
                int i = 0;
                // The count is taken in a separate pass with the same filter as the writing loop,
                // so the stored count equals the number of indexed entries; both loops enumerate
                // the same unmodified table, so the indices follow one order.
                int projectCount = 0;
                // make count here to make sure that the number matches al that are controlled
                // and that we have an index for each project
                foreach (IVsHierarchy pHier in solutionProjects.Keys)
                {
                    if (pHier != null)
                    {
                        if (providerService.IsProjectControlled(pHier))
                        {
                            projectCount++;
                        }
                    }
                }

                object objProjectCount = projectCount.ToString();
                pPropBag.Write(strNumberOfProjects, ref objProjectCount);

                foreach (IVsHierarchy pHier in solutionProjects.Keys)
                {
                    if (pHier != null)
                    {
                        if (providerService.IsProjectControlled(pHier))
                        {
                            // Store a prop for each project in the solution. Increase the key
                            // name for each successive prop
                            // [GlobalSection(SourceCodeControl)]
                            // guid.SurroundSCMIntegrationSolutionIsControlled = False
                            string curNameKey = strProjectNameProperty + i;
                            object curNameVal;
                            string curUniqueNameKey = strProjectUniqueNameProperty + i;
                            object curUniqueNameVal;
                            string curPathKey = strProjectPathProperty + i;
                            object curPathVal;
                            // GetProjectName gives the display name from VSHPROPID_Name, or an
                            // empty string.
                            curNameVal = GetProjectName(pHier);
                            pPropBag.Write(curNameKey, ref curNameVal);
                            // Solution file names can be relative to the current directory
                            curUniqueNameVal = GetRelativeProjectFileNameToSolution(pHier);
                            pPropBag.Write(curUniqueNameKey, ref curUniqueNameVal);
                            // The path key holds the project's binding string from the provider
                            // service; on load it is passed as the repository argument of
                            // ExecCreateDirectoryForProject.
                            curPathVal = providerService.GetProjectBindingProperty(pHier);
                            pPropBag.Write(curPathKey, ref curPathVal);
                            i++;
                        }
                    }
                }

            }
            else
            {
                // write the number of projects first
                object objProjectCount = 0.ToString();
                // A count of "0" is still written so the reader finds a number to parse.
                pPropBag.Write(strNumberOfProjects, ref objProjectCount);
            }

            // write out the number of excluded files - count shows total # of files, starting index is 0
            List<string> excludedFilesArr = new List<string>();
            // Each excluded file is turned into a path relative to the solution before being
            // written; the count goes first so the reader knows how many keys to read.
            providerService.getExcludedFilesList(ref excludedFilesArr);

            int excludedFilesArr_count = excludedFilesArr.Count;

            object curExcludedFilesArr_count = excludedFilesArr_count.ToString();
            pPropBag.Write(strNumberOfExcludedFiles, ref curExcludedFilesArr_count);

            string filepath = "";
            for (int i = 0; i < excludedFilesArr_count; i++)
            {
                filepath = excludedFilesArr[i];
                object curExcludedFilesArr = GetFilePathRelativeToSolution(filepath);
                string curExcludedFilesArr_key = strSurroundExcludedFile + i;
                pPropBag.Write(curExcludedFilesArr_key, ref curExcludedFilesArr);
            }
            return VSConstants.S_OK;
        }

        // Reads only this package's section. It registers the provider, clears the service's
        // loading lists, then fills them from the bag: the solution binding (only when the
        // controlled flag is "True") and, per project index, its name, unique name and path.
        // Excluded files are added to the service's list as full paths, and when the solution is
        // being opened from the server the listed projects are fetched.
        public int ReadSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [In] string pszProjectName,
            [In] string pszProjectMk,
            [In] string pszKey,
            [In] int fPreLoad,
            [In] Microsoft.VisualStudio.OLE.Interop.IPropertyBag pPropBag)
        {
            // see if this is a RelSln stream
            if (strSolutionPersistanceKey.CompareTo(pszKey) == 0)
            {
                // make sure that the scci provider is registered with VS first since
                // the registration of the provider disables the non-scci drivenfunctionality
                IVsRegisterScciProvider asyncScciProvider = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
                asyncScciProvider.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);

                // Check all projects to see if they are under source control.
                providerService.LoadingControlledSolutionLocation = "";
                // The lists are cleared on every read so entries from a previously loaded solution
                // do not carry over.
                providerService.LoadingControlledProjectNames.Clear();
                providerService.LoadingControlledProjectPaths.Clear();
                providerService.LoadingControlledProjectUniqueNames.Clear();

                // initializing in case the property has not been set
                object val;
                object noVal = new object();
                // The controlled flag is compared as text with true.ToString(); any other value
                // leaves LoadingControlledSolutionLocation empty.
                pPropBag.Read(strSolutionControlledProperty, out val, null, 0, null);

                // the solution controlled pref needs to be true to get anything
                if (val.ToString().CompareTo(true.ToString()) == 0)
                {
                    // get the bindings
                    pPropBag.Read(strSolutionBindingsProperty, out val, null, 0, null);
                    providerService.LoadingControlledSolutionLocation = val.ToString();
                }
                // now get the project stuff
                try
                {
                    // get all the project indices, if something doesnt load, that means that the
                    // project is either missing or it is not controlled. This could have happened if the files
                    // were changed outside of VS.
                    int numProjects = 0;
                    pPropBag.Read(strNumberOfProjects, out val, null, 0, null);
                    // A count that does not parse throws into the outer catch, which shows the
                    // exception and skips the project and exclusion reading below.
                    numProjects = Int32.Parse(val.ToString());
                    for (int i = 0; i < numProjects; i++)
                    {
                        // Each index has its own try, so one missing or unreadable key is reported
                        // and the loop moves on to the next project.
                        try
                        {
                            string nameKey = strProjectNameProperty + i;
                            string uniqueNameKey = strProjectUniqueNameProperty + i;
                            string pathKey = strProjectPathProperty + i;

                            pPropBag.Read(nameKey, out val, null, 0, null);
                            providerService.LoadingControlledProjectNames.Add(val.ToString());

                            pPropBag.Read(uniqueNameKey, out val, null, 0, null);
                            providerService.LoadingControlledProjectUniqueNames.Add(val.ToString());

                            pPropBag.Read(pathKey, out val, null, 0, null);
                            providerService.LoadingControlledProjectPaths.Add(val.ToString());
                        }
                        catch (Exception exception)
                        {
                            // Yes, this can get thrown if there is no project true/false specification for a file in the SLN
                            // This can happen if the user is trying to open an SLN newer than SSCM supports
                            HandleException(exception); // Failure in reading in project props
                        }
                    }

                    // get all the files that are excluded
                    try
                    {
                        int numExcludedFiles = 0;
                        // A missing count makes Read fail with E_INVALIDARG, which COM interop
                        // raises as ArgumentException; the handler below treats that as a section
                        // without exclusions.
                        pPropBag.Read(strNumberOfExcludedFiles, out val, null, 0, noVal);
                        numExcludedFiles = Int32.Parse(val.ToString());

                        string curExcludedFileVal = "";
                        string curExcludedFileVal_reltosln = "";
                        string curExcludedFileVal_key;
                        int i = 0;
                        for (; i < numExcludedFiles; i++)
                        {
                            curExcludedFileVal_key = strSurroundExcludedFile + i;
                            pPropBag.Read(curExcludedFileVal_key, out val, null, 0, null);
                            curExcludedFileVal_reltosln = val.ToString();
                            // Stored paths are relative to the solution with doubled backslashes;
                            // they are turned back into full paths before being added to the
                            // excluded list.
                            curExcludedFileVal = GetFullFilePathFromPathRelativeToSolution(curExcludedFileVal_reltosln);
                            providerService.AddFileToExcludedList(curExcludedFileVal);
                        }
                    }
                    // Missing exclusion information is normal and not worth mentioning
                    catch (ArgumentException)
                    {
                        // Marking the properties dirty makes the next save write the excluded-file
                        // count, so later loads find it.
                        solutionHasDirtyProps = true;
                    }
                    catch (Exception exception)
                    {
                        // Yes, this can get thrown if there is no project true/false specification for a file in the SLN
                        // This can happen if the user is trying to open an SLN newer than SSCM supports
                        HandleException(exception);
                    }

                    // Suppress missing link dialog box and automatically locate missing projects (for example,
                    // if invoked from Surround SCM).
                    if (_bOpeningProjectsFromSurround == true)
                    {
                        // automatically locate the missing projects
                        string curProjPath = GetSolutionFileName();
                        // Every listed project is fetched from the solution's branch; for each, a
                        // local directory is prepared first, with the stored path as repository
                        // and the project file's folder as local location.
                        string branch = providerService.SolutionCache.SolutionObject.SolutionBranchName;
                        List<string> projectsToGet = new List<string>();
                        for (int i = 0; i < providerService.LoadingControlledProjectUniqueNames.Count; i++)
                        {
                            // Resolves the stored relative name against the solution folder.
                            // Example: a solution folder C:\Work\App and the stored name
                            // ..\\Lib\\Lib.csproj give C:\Work\Lib\Lib.csproj.
                            string fileName = GetFullProjectFileNameFromRelativeToSolution(providerService.LoadingControlledProjectUniqueNames[i]);
                            if (fileName.Length > 0)
                            {
                                projectsToGet.Add(fileName);

                                // A name ending in a backslash is already a folder; otherwise
                                // everything from the last backslash on is cut off. Example:
                                // C:\Work\Lib\Lib.csproj gives C:\Work\Lib.
                                string reposPath = fileName.EndsWith("\\") ? fileName : fileName.Remove(fileName.LastIndexOf("\\"));

                                if (reposPath.Length > 0)
                                {
                                    ExecCreateDirectoryForProject(branch, providerService.LoadingControlledProjectPaths[i], reposPath);
                                }
                            }
                        }

                        IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();

                        // All project files are fetched in one call, after every directory has
                        // been prepared; the node list passed is empty.
                        providerService.ExecGet(GetMainWindowPtr(), projectsToGet, true, ref selectedNodes);
                    }
                }
                catch (Exception exception)
                {
                    // Any failure while reading projects or fetching them is shown to the user;
                    // S_OK is returned regardless.
                    HandleException(exception);
                }
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsPersistSolutionOpts implementation (user options)

        // The user options stream is written only when something is under source control;
        // otherwise this package saves nothing there.
        public int SaveUserOptions([In] IVsSolutionPersistence pPersistence)
        {
            int anyItemsUnderSourceControl = 0;

            providerService.AnyItemsUnderSourceControl(out anyItemsUnderSourceControl);
            if (anyItemsUnderSourceControl > 0)
            {
                pPersistence.SavePackageUserOpts(this, strSolutionUserOptionsKey);
            }

            return VSConstants.S_OK;
        }

        // Writes the offline set: an Int32 count followed by one BinaryWriter string (UTF-8,
        // length-prefixed) per offline unique name, the layout ReadUserOptions reads. Example: one
        // offline project gives the count 1 followed by that project's unique name.
        public int WriteUserOptions(
            [In] IStream pOptionsStream,
            [In] string pszKey)
        {
            Hashtable offlineProjects = new Hashtable();

            IVsSolution pSolution = GetSolution();
            Hashtable projects = GetLoadedControllableProjectsEnum();
            // ensure solution is iterated on as well

            IVsHierarchy solutionHier = GetSolutionHierarchy();
            // The solution hierarchy is added so its own offline state is saved; the table is a
            // fresh one from GetLoadedControllableProjectsEnum, so adding to it affects nothing
            // else.
            projects[solutionHier] = true;

            foreach (IVsHierarchy project in projects.Keys)
            {
                if (project == solutionHier)
                {
                    // For the solution node the service is asked with null, as elsewhere in this
                    // class; an entry is recorded only if it is controlled, offline and has a
                    // unique name.
                    if (providerService.IsProjectControlled(null) && providerService.IsProjectOffline(null) &&
                        pSolution.GetUniqueNameOfProject(project, out string unique) == VSConstants.S_OK)
                    {
                        offlineProjects[unique] = true;
                    }
                }
                else
                {
                    if (providerService.IsProjectControlled(project) && providerService.IsProjectOffline(project) &&
                        pSolution.GetUniqueNameOfProject(project, out string unique) == VSConstants.S_OK)
                    {
                        offlineProjects[unique] = true;
                    }
                }
            }

            // Wraps the COM IStream as a .NET stream; leaveOpen true keeps the writer from closing
            // the stream Visual Studio owns.
            Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream streamWriter = new Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream(pOptionsStream);
            using (BinaryWriter writer = new BinaryWriter(streamWriter, Encoding.UTF8, true))
            {
                writer.Write(offlineProjects.Count);
                foreach (string offlineProjectName in offlineProjects.Keys)
                {
                    writer.Write(offlineProjectName);
                }
                writer.Flush();
            }

            return VSConstants.S_OK;
        }

        // Asks the persistence service to load this package's stream, which leads to a
        // ReadUserOptions call for the key.
        public int LoadUserOptions(
            [In] IVsSolutionPersistence pPersistence,
            [In] uint grfLoadOpts)
        {
            pPersistence.LoadPackageUserOpts(this, strSolutionUserOptionsKey);

            return VSConstants.S_OK;
        }

        // Reads the count and names written by WriteUserOptions and toggles each named project. An
        // empty stream toggles nothing; a stream that cannot be read is ignored after logging.
        public int ReadUserOptions(
            [In] IStream pOptionsStream,
            [In] string pszKey)
        {
            Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream streamReader = new Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream(pOptionsStream);

            Hashtable offlineProjects = new Hashtable();
            if (streamReader.Length > 0)
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(streamReader, Encoding.UTF8, true))
                    {
                        // Reads in the order written: the count first, then that many
                        // length-prefixed strings.
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            offlineProjects[reader.ReadString()] = true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // options stored in an unreadable format are ignored
                    offlineProjects.Clear();
                    LogException(exception);
                }
            }

            IVsSolution pSolution = GetSolution();
            // Names that no longer resolve to a loaded project are skipped.
            foreach (string uniqueProjectName in offlineProjects.Keys)
            {
                IVsHierarchy pHier = null;
                if (pSolution.GetProjectOfUniqueName(uniqueProjectName, out pHier) == VSConstants.S_OK && pHier != null)
                {
                    // ToggleOfflineStatus flips the current state, so the project ends up offline
                    // only if it was online when this runs.
                    providerService.ToggleOfflineStatus(pHier);
                }
            }

            return VSConstants.S_OK;
        }
        #endregion

        #region Solution related code
        // Returns a new table, used as a set, of every loaded project hierarchy implementing
        // IVsSccProject2, each with the value true; each call builds a new table, so callers may
        // change the result.
        public Hashtable GetLoadedControllableProjectsEnum()
        {
            Hashtable retHash = new Hashtable();
            IVsSolution pSolution = GetSolution();
            Guid guidEnumOnlyThisType;
            // An empty GUID is passed as the type filter; the flags ask for projects loaded in the
            // solution.
            guidEnumOnlyThisType = new Guid();
            IEnumHierarchies ppenum = null;
            ErrorHandler.ThrowOnFailure(pSolution.GetProjectEnum((uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION), ref guidEnumOnlyThisType, out ppenum));

            IVsHierarchy[] phier = new IVsHierarchy[1];
            uint cFetched = 0;
            // Fetches one hierarchy at a time until Next stops returning S_OK with one item.
            while (ppenum.Next(1, phier, out cFetched) == VSConstants.S_OK && cFetched == 1)
            {
                if (phier[0] is IVsSccProject2)
                {
                    retHash[phier[0]] = true;
                }
            }
            return retHash;
        }

        // from SCC manager doc
        public IList<uint> GetProjectItems(IVsHierarchy pHier)
        {
            return GetProjectItems(pHier, VSConstants.VSITEMID_ROOT);
        }

        // Breadth-first walk: containers and expandable nodes are queued and expanded in turn,
        // while other children are added directly. Example: a root with a file A and a folder F
        // holding file B gives root, A, F, B. A queued node that is a non-member item is dropped
        // along with everything under it.
        private IList<uint> GetProjectItems(IVsHierarchy pHier, uint startItemid)
        {
            // container nodes are queued and walked in turn
            List<uint> itemids = new List<uint>();
            Queue<uint> parents = new Queue<uint>();
            parents.Enqueue(startItemid);
            while (parents.Count > 0)
            {
                uint curParent = parents.Dequeue();
                // Only queued nodes are checked for non-membership; leaf children are added
                // without that check.
                if (!GetNodeIsNonMember(pHier, curParent))
                {
                    itemids.Add(curParent);
                    uint firstChild = uint.MaxValue;
                    // GetFirstChildNode and GetNextSiblingNode return false for VSITEMID_NIL,
                    // which equals uint.MaxValue, and that ends each level.
                    if (GetFirstChildNode(pHier, curParent, out firstChild))
                    {
                        if (GetNodeIsContainer(pHier, firstChild) || GetNodeIsExpandable(pHier, firstChild))
                        {
                            parents.Enqueue(firstChild);
                        }
                        else
                        {
                            itemids.Add(firstChild);
                        }

                        // firstChild is reused as the cursor that walks across the siblings.
                        while (GetNextSiblingNode(pHier, firstChild, out firstChild) == true)
                        {
                            if (GetNodeIsContainer(pHier, firstChild) || GetNodeIsExpandable(pHier, firstChild))
                            {
                                parents.Enqueue(firstChild);
                            }
                            else
                            {
                                itemids.Add(firstChild);
                            }
                        }
                    }
                }
            }

            return itemids;
        }

        // From SCC manager doc
        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project)
        {
            return GetProjectFiles(pscp2Project, VSConstants.VSITEMID_ROOT);
        }

        // Concatenates the source control files of every item under startItemId, in
        // GetProjectItems order; a file reported by two items appears twice.
        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project, uint startItemId)
        {
            IList<string> sProjFiles = new List<string>();
            // walk the project hierarchy from itemidStart
            // to collect all the files in the project

            IVsHierarchy pHier = pscp2Project as IVsHierarchy;
            foreach (uint itemid in GetProjectItems(pHier, startItemId))
            {
                foreach (string file in GetNodeFiles(pscp2Project, itemid))
                {
                    sProjFiles.Add(file);
                }
            }
            return sProjFiles;
        }

        /**
                 * Get a table of major nodes.
                 */
        public Hashtable GetTableOfNodesFromStringList(List<string> filenames)
        {
            // Scans every item of every loaded controllable project for files in filenames and
            // records each matching item once; for the solution entry it adds the solution root
            // when the solution file is listed. The result is grouped per hierarchy without
            // descending into children.
            IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
            foreach (VSITEMSELECTION vsnode in GetAllMajorNodes())
            {
                if (vsnode.pHier != null)
                {
                    // walk all files and add parents if not present
                    IList<uint> itemids = GetProjectItems(vsnode.pHier, VSConstants.VSITEMID_ROOT);
                    // The break below stops at the first match, so an item with several listed
                    // files is still added once.
                    foreach (uint itemid in itemids)
                    {
                        // figure out if file is in project
                        IList<string> nodeFiles = GetNodeFiles(vsnode.pHier, itemid);
                        if (nodeFiles.Count > 0)
                        {
                            foreach (string file in nodeFiles)
                            {
                                if (filenames.Contains(file))
                                {
                                    VSITEMSELECTION node;
                                    node.itemid = itemid;
                                    node.pHier = vsnode.pHier;
                                    nodes.Add(node);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // might need to add the solution node for modified solution properties
                    string solnFile = GetSolutionFileName();
                    // The solution entry of GetAllMajorNodes has a null hierarchy, so the real
                    // solution hierarchy is fetched to build the node.
                    if (filenames.Contains(solnFile))
                    {
                        IVsHierarchy pHier = GetSolutionHierarchy();
                        VSITEMSELECTION node;
                        node.itemid = VSConstants.VSITEMID_ROOT;
                        node.pHier = pHier;
                        nodes.Add(node);
                    }
                }
            }
            return GetTableOfNodesFromNodesNonRecursively(nodes);
        }

        // Groups nodes by hierarchy into lists, skipping exact duplicates; VSITEMSELECTION
        // equality compares both the hierarchy reference and the item id.
        private Hashtable GetTableOfNodesFromNodesNonRecursively(IList<VSITEMSELECTION> nodes)
        {
            Hashtable retHash = new Hashtable();

            try
            {
                foreach (VSITEMSELECTION node in nodes)
                {
                    List<VSITEMSELECTION> existingNodes = null;
                    if (retHash.ContainsKey(node.pHier))
                    {
                        existingNodes = retHash[node.pHier] as List<VSITEMSELECTION>;
                    }
                    else
                    {
                        existingNodes = new List<VSITEMSELECTION>();
                        retHash.Add(node.pHier, existingNodes);
                    }

                    if (!existingNodes.Contains(node))
                    {
                        existingNodes.Add(node);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is shown to the user, and the table built up to that point is
                // returned.
                HandleException(exception);
            }

            return retHash;
        }

        // Replaces the list's contents with the node's id followed by all its descendants in
        // depth-first preorder. Example: N with children C1 (holding G) and C2 gives N, C1, G, C2.
        // A null hierarchy leaves the list untouched.
        private void GetItemIDsForNode(VSITEMSELECTION currentNode, ref IList<uint> itemIDs)
        {
            if (currentNode.pHier != null)
            {
                itemIDs.Clear();
                itemIDs.Add(currentNode.itemid);

                uint idsChild = uint.MaxValue;
                if (GetFirstChildNode(currentNode.pHier, currentNode.itemid, out idsChild))
                {
                    BuildItemIDsListRecursively(ref itemIDs, currentNode.pHier, idsChild);
                }
            }
        }

        // Adds currentID, then recurses into its first child and each following sibling of that
        // child; uint.MaxValue (VSITEMID_NIL) stands for no node and adds nothing.
        private void BuildItemIDsListRecursively(ref IList<uint> itemIDs, IVsHierarchy pHier, uint currentID)
        {
            if (currentID != uint.MaxValue)
            {
                itemIDs.Add(currentID);

                uint idsChild = uint.MaxValue;
                if (GetFirstChildNode(pHier, currentID, out idsChild))
                {
                    BuildItemIDsListRecursively(ref itemIDs, pHier, idsChild);

                    uint idsSibling = idsChild;
                    uint siblingFromIdsSibling = uint.MaxValue;

                    while (GetNextSiblingNode(pHier, idsSibling, out siblingFromIdsSibling) == true)
                    {
                        BuildItemIDsListRecursively(ref itemIDs, pHier, siblingFromIdsSibling);
                        idsSibling = siblingFromIdsSibling;
                    }
                }
            }
        }

        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid)
        {
            return GetNodeFiles(hier, itemid, false);
        }

        // Returns the node's own source control files; when it has none and checkForSpecial is
        // set, it returns the special files matched through its parent and sets isSpecial. The
        // cast throws when hier does not implement IVsSccProject2.
        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial, out bool isSpecial)
        {
            isSpecial = false;

            IVsSccProject2 pscp2 = (IVsSccProject2)hier;
            IList<string> nodeFiles = GetNodeFiles(pscp2, itemid);

            if (nodeFiles.Count == 0 & checkForSpecial)
            {
                isSpecial = true;
                return GetSpecialNodeFiles(pscp2, itemid);
            }
            return nodeFiles;
        }

        // Same as the overload above without reporting whether the fallback was used.
        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial)
        {
            IVsSccProject2 pscp2 = (IVsSccProject2)hier;

            IList<string> nodeFiles = GetNodeFiles(pscp2, itemid);
            if (nodeFiles.Count == 0 & checkForSpecial)
            {
                return GetSpecialNodeFiles(pscp2, itemid);
            }
            return nodeFiles;
        }

        // Copies the files GetSccFiles reports for one item. Each file flagged as having special
        // files is followed by those special files, so a flagged file with two dependents yields
        // three entries. The strings and arrays come from COM task memory, so each copied string
        // pointer and the pointer array are freed here.
        private IList<string> GetNodeFiles(IVsSccProject2 pscp2, uint itemid)
        {
            IList<string> nodeFiles = new List<string>();
            if (pscp2 != null)
            {
                CALPOLESTR[] pathStr = new CALPOLESTR[1];
                CADWORD[] flags = new CADWORD[1];
                if (pscp2.GetSccFiles(itemid, pathStr, flags) == VSConstants.S_OK)
                {
                    // pElems is an array of pointers to strings; element i sits at offset i times
                    // IntPtr.Size.
                    for (int i = 0; i < pathStr[0].cElems; i++)
                    {
                        IntPtr pathStrPtr = Marshal.ReadIntPtr(pathStr[0].pElems, i * IntPtr.Size);
                        string fileName = Marshal.PtrToStringAuto(pathStrPtr);
                        // Empty names are skipped and never added.
                        if (!fileName.Equals(""))
                        {
                            nodeFiles.Add(fileName);
                            //special cases for the file
                            if (flags.Length != 0 && flags[0].cElems > 0 && Marshal.ReadInt32(flags[0].pElems, i * Marshal.SizeOf(typeof(int))) != 0)
                            {
                                //get special file names
                                CALPOLESTR[] specialPathStr = new CALPOLESTR[1];
                                CADWORD[] uselessFlags = new CADWORD[1];
                                // Reached only when the flag for file i, read as a 4-byte value at
                                // offset i times the size of int, is nonzero; the flags array this
                                // call fills is not read.
                                pscp2.GetSccSpecialFiles(itemid, fileName, specialPathStr, uselessFlags);
                                for (int j = 0; j < specialPathStr[0].cElems; j++)
                                {
                                    IntPtr specialPathStrPtr = Marshal.ReadIntPtr(specialPathStr[0].pElems, j * IntPtr.Size);
                                    string specialFileName = Marshal.PtrToStringAuto(specialPathStrPtr);
                                    nodeFiles.Add(specialFileName);
                                    // Each special file string is freed after copying, and its
                                    // pointer array after the loop when it had elements.
                                    Marshal.FreeCoTaskMem(specialPathStrPtr);
                                }
                                if (specialPathStr[0].cElems > 0)
                                {
                                    Marshal.FreeCoTaskMem(specialPathStr[0].pElems);
                                }
                            }
                            if (pathStrPtr != IntPtr.Zero)
                            {
                                Marshal.FreeCoTaskMem(pathStrPtr);
                            }
                        }
                    }
                    // The pointer array is freed only when it had elements.
                    if (pathStr[0].cElems > 0)
                    {
                        Marshal.FreeCoTaskMem(pathStr[0].pElems);
                    }
                }
            }

            return nodeFiles;
        }

        // Fallback for a node that reports no files of its own: it asks the node's parent item for
        // its files, takes the parent's first file and, if that file has special files, returns
        // only those whose name equals this node's canonical name, ignoring case. Any exception
        // yields an empty list.
        internal IList<string> GetSpecialNodeFiles(IVsSccProject2 pscp2, uint itemid)
        {
            IList<string> nodeFiles = new List<string>();
            try
            {
                IVsHierarchy hier = pscp2 as IVsHierarchy;
                string currentFileName;
                // The canonical name identifies which of the parent's special files belongs to
                // this node.
                hier.GetCanonicalName(itemid, out currentFileName);

                if (pscp2 != null)
                {
                    CALPOLESTR[] pathStr = new CALPOLESTR[1];
                    CADWORD[] flags = new CADWORD[1];

                    uint nodeID = 0;
                    object pVar = null;
                    // The parent id can come back boxed as int or uint; an int such as -1 is
                    // reinterpreted as the matching uint.
                    hier.GetProperty(itemid, (int)(__VSHPROPID.VSHPROPID_Parent), out pVar);
                    if (pVar is int)
                    {
                        nodeID = (uint)(int)pVar;
                    }
                    else if (pVar is uint)
                    {
                        nodeID = (uint)(pVar);
                    }

                    if (pscp2.GetSccFiles(nodeID, pathStr, flags) == VSConstants.S_OK)
                    {
                        // Only the parent's first file is looked at.
                        IntPtr pathStrPtr = Marshal.ReadIntPtr(pathStr[0].pElems, 0); //use first index
                        string fileName = Marshal.PtrToStringAuto(pathStrPtr);

                        if (flags.Length != 0 && flags[0].cElems > 0 && Marshal.ReadInt32(flags[0].pElems, 0) != 0)
                        {
                            //special cases for the file
                            CALPOLESTR[] specialPathStr = new CALPOLESTR[1];
                            CADWORD[] uselessFlags = new CADWORD[1];
                            pscp2.GetSccSpecialFiles(nodeID, fileName, specialPathStr, uselessFlags);
                            for (int j = 0; j < specialPathStr[0].cElems; j++)
                            {
                                IntPtr specialPathStrPtr = Marshal.ReadIntPtr(specialPathStr[0].pElems,
                                    j * IntPtr.Size);
                                string specialFileName = Marshal.PtrToStringAuto(specialPathStrPtr);

                                // VS doesnt always return the file names in a predictable order. make sure that the
                                // current node id is a match for the current special file
                                if (String.Compare(specialFileName, currentFileName, true) == 0)
                                {
                                    // The special files may come in any order, so every entry is
                                    // compared and only the match for this node is kept.
                                    nodeFiles.Add(specialFileName);
                                }
                                Marshal.FreeCoTaskMem(specialPathStrPtr);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // The empty catch above turns any COM or marshalling failure into an empty list.
            return nodeFiles;
        }

        // Pushes fresh glyphs for every file under each given node: files and item ids are
        // gathered as parallel lists, one id per file, so an item with three files repeats its id
        // three times. Nodes without an IVsSccProject2 hierarchy, such as the solution entry of
        // GetAllMajorNodes, are skipped; failures are logged, not shown.
        public void ForceRefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                foreach (VSITEMSELECTION node in selectedNodes)
                {
                    IVsSccProject2 pscp2 = node.pHier as IVsSccProject2;
                    IVsHierarchy hier = node.pHier;

                    if (pscp2 != null && hier != null)
                    {
                        IList<uint> itemids = new List<uint>();
                        IList<string> filePaths = new List<string>();

                        foreach (uint itemid in GetProjectItems(hier, node.itemid))
                        {
                            foreach (string file in GetNodeFiles(hier, itemid))
                            {
                                filePaths.Add(file);
                                itemids.Add(itemid);
                            }
                        }

                        int len = filePaths.Count;
                        // The two lists grow together here, so the equality check passes whenever
                        // there is at least one file.
                        if (len > 0 && len == itemids.Count)
                        {
                            string[] strs = new string[len];
                            for (int i = 0; i < len; i++)
                            {
                                strs[i] = filePaths[i];
                            }
                            VsStateIcon[] items = new VsStateIcon[len];
                            uint[] state = new uint[len];

                            // GetSccGlyph fills the icon and state arrays for the paths, index for
                            // index.
                            providerService.GetSccGlyph(len, strs, items, state);

                            uint[] ids = new uint[len];
                            for (int i = 0; i < len; i++)
                            {
                                ids[i] = itemids[i];
                            }
                            // SccGlyphChanged maps each icon back to the item id at the same
                            // index.
                            pscp2.SccGlyphChanged(len, ids, items, state);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
        }

        // Refreshes glyphs for the given nodes. Project roots, and items whose files do not match
        // their item ids one to one, are collected into projectsAdded and refreshed as whole
        // projects at the end. Selecting the solution root also updates the solution glyph and
        // queues every controllable project.
        public void RefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                List<IVsSccProject2> projectsAdded = new List<IVsSccProject2>();
                foreach (VSITEMSELECTION node in selectedNodes)
                {
                    IVsSccProject2 pscp2 = node.pHier as IVsSccProject2;

                    // A project already queued for a full refresh needs no per-item work.
                    if (!projectsAdded.Contains(pscp2))
                    {
                        if (node.itemid == VSConstants.VSITEMID_ROOT)
                        {
                            // A root node whose hierarchy does not implement IVsSccProject2 is
                            // treated as the solution.
                            if (pscp2 == null) // is the solution?
                            {
                                string[] strArray = new string[1];
                                strArray[0] = GetSolutionFileName();
                                VsStateIcon[] pBuffer = new VsStateIcon[1];
                                uint[] punState1 = new uint[1];
                                // The solution glyph comes from the status of the solution file
                                // and is then written to the solution root through
                                // VSHPROPID_StateIconIndex.
                                providerService.GetSccGlyph(1, strArray, pBuffer, punState1);

                                // Set the solution glyph property and properly handle solution glyph refresh
                                GetSolutionHierarchy().SetProperty(VSConstants.VSITEMID_ROOT, (int)(__VSHPROPID.VSHPROPID_StateIconIndex), pBuffer[0]);

                                // force refresh on all projects because project glyphs need to be updated when the
                                // solution explorer has focus
                                foreach (VSITEMSELECTION project in GetAllMajorNodes())
                                {
                                    // Every controllable project is queued; the break below then
                                    // stops processing the remaining selected nodes, since all
                                    // projects are already covered.
                                    var pscp = project.pHier as IVsSccProject2;

									if (pscp != null)
                                    {
										projectsAdded.Add(pscp);
									}
                                }
                                break;
                            }
                            // A project root is refreshed as a whole at the end.
                            projectsAdded.Add(pscp2);
                        }
                        else
                        {
                            IList<uint> itemids = new List<uint>();
                            // itemids holds this item and all its descendants, while filePaths
                            // holds only this item's own files.
                            GetItemIDsForNode(node, ref itemids);

                            IList<string> filePaths = GetNodeFiles(pscp2, node.itemid);
                            int len = filePaths.Count;
                            // The per-item update runs only when the counts match, as for a leaf
                            // with exactly one file: ids [5] and one path. A leaf with special
                            // files, or an item with children, fails the match and its project is
                            // refreshed in full instead.
                            if (len > 0 && len == itemids.Count)
                            {
                                string[] strs = new string[len];
                                for (int i = 0; i < len; i++)
                                {
                                    strs[i] = filePaths[i];
                                }
                                VsStateIcon[] items = new VsStateIcon[len];
                                uint[] state = new uint[len];

                                providerService.GetSccGlyph(len, strs, items, state);

                                uint[] ids = new uint[len];
                                for (int i = 0; i < len; i++)
                                {
                                    ids[i] = itemids[i];
                                }
                                pscp2.SccGlyphChanged(len, ids, items, state);
                            }
                            else
                            {
                                projectsAdded.Add(pscp2);
                            }
                        }
                    }
                }
                // make sure that the solution and projects always show the correct glyph
                foreach (IVsSccProject2 pscp2 in projectsAdded)
                {
                    // Calling SccGlyphChanged with zero items asks the project to refresh all its
                    // glyphs itself; only when that call fails are the glyphs computed here for
                    // every file of the project.
                    if (!pscp2.SccGlyphChanged(0, null, null, null).Equals(VSConstants.S_OK))
                    {
                        IList<uint> itemids = new List<uint>();
                        IList<string> filePaths = new List<string>();

                        IVsHierarchy hier = (IVsHierarchy)pscp2;
                        // The fallback pairs each file with its item id, as
                        // ForceRefreshNodesGlyphs does.
                        IList<uint> projectItemIds = GetProjectItems(hier);

                        for (int i = 0; i < projectItemIds.Count; i++)
                        {
                            uint curItemid = projectItemIds[i];
                            IList<string> curFilePaths = GetNodeFiles(pscp2, curItemid);
                            for (int j = 0; j < curFilePaths.Count; j++)
                            {
                                filePaths.Add(curFilePaths[j]);
                                itemids.Add(curItemid);
                            }
                        }

                        int len = filePaths.Count;
                        if (len > 0 && len == itemids.Count)
                        {
                            string[] strs = new string[len];
                            for (int i = 0; i < len; i++)
                            {
                                strs[i] = filePaths[i];
                            }
                            VsStateIcon[] nodeIcons = new VsStateIcon[len];
                            uint[] state = new uint[len];

                            providerService.GetSccGlyph(len, strs, nodeIcons, state);

                            uint[] ids = new uint[len];
                            for (int i = 0; i < len; i++)
                            {
                                ids[i] = itemids[i];
                            }
                            pscp2.SccGlyphChanged(len, ids, nodeIcons, state);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged, not shown.
                LogException(exception);
            }
        }

        // Solution information
        public string GetSolutionFileName()
        {
            // Uses the blocking asynchronous lookup off the UI thread. Returns null when the
            // solution service is missing or GetSolutionInfo fails; IsThereASolution treats any
            // null from here as no solution.
            IVsSolution pSolution = null;
            pSolution = IsMainThread() ? GetSolution() : GetSolutionAsync();

            if (pSolution == null)
            { return null; }

            string pbstrSolutionDirectory;
            string pbstrSolutionFile;
            string pbstrUserOptsFile;
            if (pSolution.GetSolutionInfo(out pbstrSolutionDirectory, out pbstrSolutionFile, out pbstrUserOptsFile) == VSConstants.S_OK)
            {
                return pbstrSolutionFile;
            }
            return null;
        }

        public string GetSolutionName(bool async = false)
        {
            IVsSolution pSolution = null;
            pSolution = async ? GetSolutionAsync() : GetSolution();

            if (pSolution == null)
            { return null; }

            string pbstrSolutionDirectory;
            string pbstrSolutionFile;
            string pbstrUserOptsFile;
            if (pSolution.GetSolutionInfo(out pbstrSolutionDirectory, out pbstrSolutionFile, out pbstrUserOptsFile) == VSConstants.S_OK)
            {
                string solutionFilename = "";
                GetDirectoryAndFileFromFilePathString(pbstrSolutionFile, out pbstrSolutionDirectory, out solutionFilename);

                string[] solutionFilenameTokens = null;
                // Splits on every dot and rejoins all tokens but the last, so only the final
                // extension is dropped.
                solutionFilenameTokens = solutionFilename.Split('.');
                solutionFilename = "";
                for (int i = 0; i < (solutionFilenameTokens.Length - 1); i++)
                {
                    if (i > 0)
                    {
                        solutionFilename += ".";
                    }
                    solutionFilename += solutionFilenameTokens[i];
                }

                return solutionFilename;
            }
            return null;
        }

        public string GetProjectFileName(IVsSccProject2 pscp2Project, bool async = false)
        {
            IVsHierarchy pHier = (IVsHierarchy)pscp2Project;
            IVsProject pProject = (IVsProject)pscp2Project;

            IList<string> projectFiles = GetNodeFiles(pscp2Project, VSConstants.VSITEMID_ROOT);
            if (projectFiles.Count > 0 &&
                projectFiles[0] != null &&
                projectFiles[0].Length > 0)
            {
                return projectFiles[0];
            }

            string pbstrMkDocument;
            if (pProject.GetMkDocument(VSConstants.VSITEMID_ROOT, out pbstrMkDocument) == VSConstants.S_OK &&
                pbstrMkDocument != null &&
                pbstrMkDocument.Length > 0)
            {
                if (!pbstrMkDocument.StartsWith("http://"))
                {
                    return pbstrMkDocument;
                }

                // Maybe deployed on server - getting MK doc may not give what's on server.
                // Sometimes it returns the local path, so check if it is a URL path.
                if (pHier.GetCanonicalName(VSConstants.VSITEMID_ROOT, out pbstrMkDocument) == VSConstants.S_OK)
                {
                    return pbstrMkDocument;
                }
            }

            // Windows deleted web project. Getting MK Doc name for the web project can give the base url
            // where the project existed. Do this lookup last
            IVsSolution pSolution = null;

            pSolution = async ? GetSolutionAsync() : GetSolution();

            string unique;
            if (pSolution.GetUniqueNameOfProject(pHier, out unique) == VSConstants.S_OK &&
                unique != null && unique.Length > 0)
            {
                // A second character of ':' marks an absolute path with a drive letter, such as
                // C:\Work\App.csproj.
                if (unique.Length > 2 &&
                    unique[1] == ':') // handle drive letters
                {
                    return unique;
                }

                // returns the folder that the solution is in on failure
                // need to sync the solution and project to the solution directory in this case

                string homedir;
                string solutionFileName;
                string useroptsFileName;

                // A relative unique name maps to the solution file's path.
                if (pSolution.GetSolutionInfo(out homedir, out solutionFileName, out useroptsFileName) == VSConstants.S_OK)
                {
                    unique = solutionFileName;
                    return unique;
                }
            }

            if (pHier.GetCanonicalName(VSConstants.VSITEMID_ROOT, out string sCanonicalName) == VSConstants.S_OK)
            {
                return sCanonicalName;
            }

            return null;
        }

        // Reads VSHPROPID_Name from the root; an empty string means the property could not be
        // read.
        public string GetProjectName(IVsHierarchy projectHier)
        {
            string projectName = "";
            object pVar = null;

            if (projectHier.GetProperty(
                VSConstants.VSITEMID_ROOT,
                (int)(__VSHPROPID.VSHPROPID_Name),
                out pVar) == VSConstants.S_OK)
            {
                projectName = (string)pVar;
            }
            return projectName;
        }

        // returns true if the passed in pHierarchy is a solution folder project node
        // See: http://msdn.microsoft.com/en-us/library/bb165995(VS.80).aspx
        //      http://msdn.microsoft.com/en-us/library/ms233711(VS.100).aspx
        public bool IsSolutionFolderProject(IVsHierarchy pHier)
        {
            // A hierarchy that implements IPersistFileFormat and reports guidSolutionFolderProject
            // as its class id counts as a solution folder; anything else, including a failed
            // GetClassID, does not.
            IPersistFileFormat pfm = pHier as IPersistFileFormat;
            if (pfm != null)
            {
                Guid pClassID;
                if (pfm.GetClassID(out pClassID) == VSConstants.S_OK)
                {
                    if (pClassID.CompareTo(guidSolutionFolderProject) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // returns the loaded solution folders
        public Hashtable GetSolutionFoldersEnum()
        {
            // Keys every hierarchy the enumerator returns, with the value true; unlike
            // GetLoadedControllableProjectsEnum there is no IVsSccProject2 filter.
            Hashtable retHash = new Hashtable();
            IVsSolution pSolution = GetSolution();
            Guid guidEnumOnlyThisType = guidSolutionFolderProject;
            IEnumHierarchies ppenum = null;
            ErrorHandler.ThrowOnFailure(pSolution.GetProjectEnum((uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION), ref guidEnumOnlyThisType, out ppenum));

            IVsHierarchy[] phier = new IVsHierarchy[1];
            uint cFetched = 0;
            while (ppenum.Next(1, phier, out cFetched) == VSConstants.S_OK && cFetched == 1)
            {
                retHash[phier[0]] = true;
            }
            return retHash;
        }

        // As per advice from SCC manager development team, need to take either the prefix or the longest
        // common string before last slash in each file in project files
        public string DetermineRelativeProjectRoot(IVsHierarchy pHier)
        {
            // Takes the folder of the first project file and narrows it with each further file to
            // the longest shared folder prefix. Example: C:\S\App\App.csproj and C:\S\App\Src\A.cs
            // give C:\S\App. A project with no files gives an empty string; the cast throws if the
            // hierarchy lacks IVsSccProject2.
            IVsSccProject2 pscp2Project = (IVsSccProject2)(pHier);
            IList<string> files = GetProjectFiles(pscp2Project);
            string retbase = "";
            if (files.Count > 0)
            {
                retbase = GetDirectoryFromFilePathString(files[0]);
                for (int i = 1; i < files.Count; i++)
                {
                    retbase = GetNewBasePath(retbase, files[i]);
                }
            }

            return retbase;
        }

        // As per advice from SCC manager development team, need to take either the prefix or the longest
        // common string before last slash in each file in project files
        public string DetermineSolutionRootDirectory()
        {
            // Starts from the solution's folder and narrows it with each cached project's common
            // folder. A project on another drive reduces the result to an empty string, since the
            // first tokens already differ.
            string retbase = GetDirectoryFromFilePathString(providerService.SolutionCache.SolutionObject.SolutionFilePath);

            foreach (IVsHierarchy pHier in providerService.SolutionCache.ProjectObjects.Keys)
            {
                SSCMVSIPCachedProjectObject projectObject = providerService.SolutionCache.ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;

                // Local web projects are left out of the root calculation.
                if (projectObject != null && projectObject.IsWebProject && projectObject.IsLocalWebProject)
                {
                    continue;
                }
                IVsSccProject2 pscp2Project = (IVsSccProject2)(pHier);
                IList<string> files = GetProjectFiles(pscp2Project);
                if (files.Count > 0)
                {
                    string projectPath = GetDirectoryFromFilePathString(files[0]);
                    for (int i = 1; i < files.Count - 1; i++)
                    {
                        projectPath = GetNewBasePath(projectPath, files[i]);
                    }

                    retbase = GetNewBasePath(retbase, projectPath);
                }
                else
                {
                    // A project with no files contributes its project file path instead.
                    retbase = GetNewBasePath(retbase, projectObject.ProjectFilePath);
                }
            }

            return retbase;
        }

        // Returns the leading folder tokens that basePath and filePath share, compared
        // case-insensitively, joined with backslashes. Example: C:\S\App with C:\S\Lib\L.cs gives
        // C:\S; C:\S\App with C:\S\App\Src\A.cs gives C:\S\App. An empty base stays empty.
        public string GetNewBasePath(string basePath, string filePath)
        {
            string[] basePathTokens = null;
            string[] filePathTokens = null;
            basePathTokens = basePath.Split(new char[] { '\\', '\\' });
            filePathTokens = filePath.Split(new char[] { '\\', '\\' });

            int counter = 0;
            // counter always points one past the tokens being compared.
            string currentString = basePathTokens[counter];
            string currentStringCompare = filePathTokens[counter++];

            bool stoppedAtMismatch = true;
            try
            {
                // The loop ends at the first mismatch, or with stoppedAtMismatch false once either
                // path runs out of tokens while all compared tokens were equal.
                while (currentString.Equals(currentStringCompare, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (counter < basePathTokens.Length && counter < filePathTokens.Length)
                    {
                        currentString = basePathTokens[counter];
                        currentStringCompare = filePathTokens[counter++];
                    }
                    else
                    {
                        stoppedAtMismatch = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }

            // After a mismatch counter has already moved past the differing token, so it is
            // stepped back to count only the matching ones.
            if (stoppedAtMismatch)
            {
            counter--;
            }

            string retPath = "";
            // Joins the first counter tokens of basePath with single backslashes, without a
            // trailing separator.
            for (int i = 0; i < counter; i++)
            {
                retPath += basePathTokens[i];
                if (i != counter - 1)
                {
                    retPath += "\\";
                }
            }
            return retPath;
        }

        // get the directory from the file path
        public string GetDirectoryFromFilePathString(string path)
        {
            // Drops the last path segment. Example: C:\S\App\App.csproj gives C:\S\App; a path
            // without a backslash gives an empty string, and C:\S\ gives C:\S.
            string retPath = "";
            string[] pathTokens = null;
            pathTokens = path.Split(new char[] { '\\', '\\' });
            for (int i = 0; i < (pathTokens.Length - 1); i++)
            {
                retPath += pathTokens[i];
                if (i != (pathTokens.Length - 2))
                {
                    retPath += "\\";
                }
            }
            return retPath;
        }

        // get the directory and the file from the file path
        public void GetDirectoryAndFileFromFilePathString(string path, out string directoryPath, out string fileName)
        {
            // Splits a path into folder and last segment, as GetDirectoryFromFilePathString does
            // plus the file name; a null path gives empty strings for both.
            string retPath = "";

            fileName = "";
            if (path != null)
            {
                string[] pathTokens = null;
                pathTokens = path.Split(new char[] { '\\', '\\' });
                for (int i = 0; i < (pathTokens.Length - 1); i++)
                {
                    retPath += pathTokens[i];
                    if (i != (pathTokens.Length - 2))
                    {
                        retPath += "\\";
                    }
                }

                fileName = pathTokens[pathTokens.Length - 1];
            }
            directoryPath = retPath;
        }

        public string GetRelativeProjectFileNameToSolution(IVsHierarchy project)
        {
            string retStr = "";
            // in this case it is the relationship between solutions and projects
            string sSolutionPath = GetSolutionFileName();
            string sProjectPath = GetProjectFileName((IVsSccProject2)project);

            if (sProjectPath.StartsWith("http://"))
            {
                /*
                    * Map web project to deployed site. Relative to scheme/host combo.
                    * Find solution path and then trim and extract backwards for n + 3 forward slashes
                    * where n is URI depth.
                    */

                string[] projPathTokens = sProjectPath.Split(new char[] { '/' });
                if (projPathTokens != null && projPathTokens.Length > 3)
                {
                    retStr = "./" + projPathTokens[3];
                }
                return retStr;
            }

            if (sProjectPath.StartsWith("ftp://"))
            {
                return retStr;
            }

            if (sSolutionPath != null && sProjectPath != null && !sSolutionPath.Equals("") && !sProjectPath.Equals(""))
            {
                string[] solutionPathStrings;
                string[] projectPathStrings;

                solutionPathStrings = sSolutionPath.Split('\\');
                projectPathStrings = sProjectPath.Split('\\');

                int i;
                // Only the folder tokens of the solution path count; its file name is the last
                // token.
                int solutionStringsAvailable = solutionPathStrings.Length - 1;
                int projectStringsAvailable = projectPathStrings.Length - 1;

                // in case of bad status descriptions from the se
                if (projectPathStrings[projectStringsAvailable].Length == 0)
                    projectStringsAvailable--;
                //check if drive letters are equal
                bool drivesMatch = String.Compare(solutionPathStrings[0], projectPathStrings[0], true) == 0;

                // A trailing backslash on the project path leaves an empty last token, which is
                // not counted as available. The loop counts leading tokens shared with the
                // solution's folders; the drive token was compared up front, ignoring case.
                for (i = 0; i < solutionStringsAvailable; i++)
                {
                    if (i > projectStringsAvailable || (i != 0 && String.Compare(solutionPathStrings[i], projectPathStrings[i], true) != 0) ||
                        (i == 0 && !drivesMatch))
                    {
                        break;
                    }
                }

                // Each solution folder not shared with the project adds one ..\\ step. Example:
                // solution folders C:, S, App sharing C: and S with the project leave one level,
                // so one step is written.
                int numLevelsNotShared = solutionStringsAvailable - i;

                if (numLevelsNotShared != 0)
                {
                    // need to double up the \ in order to make an XML path work
                    for (int j = 0; j < numLevelsNotShared; j++)
                    {
                        retStr += "..\\\\";
                    }
                }
                // The rest of the project path is appended with doubled backslashes between
                // tokens; a trailing empty token keeps a trailing separator, so C:\S\Web\ beside
                // C:\S\App.sln gives Web\\.
                for (; i < projectPathStrings.Length; i++)
                {
                    retStr += projectPathStrings[i];
                    if (i != projectStringsAvailable)
                    {
                        retStr += "\\\\";
                    }
                }
            }
            return retStr;
        }

        // get the canonical path based on the relative path to the solution path
        public string GetFullProjectFileNameFromRelativeToSolution(string sRelativeToSolution)
        {
            // Reverses the relative form: starting from the solution folder, each .. token removes
            // one folder and each non-empty token is appended. Empty tokens from doubled
            // backslashes are skipped, so ..\\Lib\\Lib.csproj and ..\Lib\Lib.csproj resolve to the
            // same path. An empty string is returned when GetSolutionInfo fails.
            string fullPath = "";
            string pbstrSolutionDirectory;
            string pbstrSolutionFile;
            string pbstrUserOptsFile;
            if (GetSolution().GetSolutionInfo(out pbstrSolutionDirectory, out pbstrSolutionFile, out pbstrUserOptsFile) == VSConstants.S_OK)
            {
                string[] pathTokens = sRelativeToSolution.Split('\\');
                fullPath = pbstrSolutionDirectory;
                // The solution folder is trimmed of its trailing backslash so every append adds
                // exactly one.
                fullPath = fullPath.TrimEnd(new char[] { '\\' });

                for (int i = 0; i < pathTokens.Length; i++)
                {
                    string curString = pathTokens[i];
                    if (curString.Equals(".."))
                    {
                        int index = fullPath.LastIndexOf('\\');
                        // Going above the first folder clears the path, after which later tokens
                        // start a new path without a leading separator.
                        if (index > 0)
                        {
                            fullPath = fullPath.Substring(0, index);
                        }
                        else
                        {
                            fullPath = "";
                        }
                    }
                    else if (curString.Length > 0 || (pathTokens.Length == i + 2 && pathTokens[i + 1].Length == 0))
                    {
                        // An empty token is appended only when it is the next-to-last token
                        // followed by an empty last token, as with Web\\ at the end; that keeps
                        // the trailing backslash, so Web\\ under C:\S becomes C:\S\Web\.
                        if (fullPath.Length > 0)
                        {
                            fullPath += "\\";
                        }
                        fullPath += curString;
                    }
                }
            }
            return fullPath;
        }

        // Same relative-path algorithm as GetRelativeProjectFileNameToSolution, applied to any
        // full path; WriteSolutionProps uses it for excluded files, and
        // GetFullFilePathFromPathRelativeToSolution reverses it.
        public string GetFilePathRelativeToSolution(string sFullPath)
        {
            string sRelativeToSolution = "";
            string pbstrSolutionFile = GetSolutionFileName();

            if (sFullPath.StartsWith("http://"))
            {
                /*
                    * Map web project to deployed site. Relative to scheme/host combo.
                    * Find solution path and then trim and extract backwards for n + 3 forward slashes
                    * where n is URI depth.
                    */

                string[] projPathTokens = sFullPath.Split(new char[] { '/' });
                // Index 3 after splitting on '/' is the first path segment after the host.
                sRelativeToSolution = "./" + projPathTokens[3];
                return sRelativeToSolution;
            }

            if (sFullPath.StartsWith("ftp://"))
            {
                return sRelativeToSolution;
            }

            if (pbstrSolutionFile != null && sFullPath != null && !pbstrSolutionFile.Equals("") && !sFullPath.Equals(""))
            {
                string[] solutionPathStrings;
                string[] pathStrings;

                solutionPathStrings = pbstrSolutionFile.Split('\\');
                pathStrings = sFullPath.Split('\\');

                int i;
                int solutionStringsAvailable = solutionPathStrings.Length - 1;
                int pathStringsAvailable = pathStrings.Length - 1;

                // in case of bad status descritpions from the se
                if (pathStrings[pathStringsAvailable].Length == 0)
                    pathStringsAvailable--;
                //check if drive letters are equal
                bool drivesMatch = String.Compare(solutionPathStrings[0], pathStrings[0], true) == 0;

                for (i = 0; i < solutionStringsAvailable; i++)
                {
                    if (i > pathStringsAvailable || (i != 0 && String.Compare(solutionPathStrings[i], pathStrings[i], true) != 0) ||
                        (i == 0 && !drivesMatch))
                    {
                        break;
                    }
                }

                int numLevelsNotShared = solutionStringsAvailable - i;

                if (numLevelsNotShared != 0)
                {
                    // need to double up the \ in order to make an XML path work
                    for (int j = 0; j < numLevelsNotShared; j++)
                    {
                        sRelativeToSolution += "..\\\\";
                    }
                }
                for (; i < pathStrings.Length; i++)
                {
                    sRelativeToSolution += pathStrings[i];
                    if (i != pathStringsAvailable)
                    {
                        sRelativeToSolution += "\\\\";
                    }
                }
            }
            return sRelativeToSolution;
        }

        // Resolves file paths exactly as project file names are resolved.
        public string GetFullFilePathFromPathRelativeToSolution(string sRelative)
        {
            return GetFullProjectFileNameFromRelativeToSolution(sRelative);
        }

        // Scans a selection: any entry whose hierarchy is null or is the IVsSolution sets
        // solutionSelected, and every IVsSccProject2 hierarchy becomes a key with value true.
        // Entries from other hierarchies add nothing; sel is passed by ref but not changed.
        internal Hashtable GetSelectedHierarchies(ref IList<VSITEMSELECTION> sel, out bool solutionSelected)
        {
            // dependent projects could all be from different solutions.
            solutionSelected = false;
            Hashtable retHash = new Hashtable();
            foreach (VSITEMSELECTION item in sel)
            {

                if (item.pHier == null || item.pHier is IVsSolution)
                {
                    solutionSelected = true;
                }
                if (item.pHier is IVsSccProject2)
                {
                    retHash[item.pHier] = true;
                }
            }

            return retHash;
        }

        // The first entry stands for the solution, with a null hierarchy; the rest are root nodes
        // of every loaded controllable project. Callers test pHier for null to tell the solution
        // apart.
        public IList<VSITEMSELECTION> GetAllMajorNodes()
        {
            IList<VSITEMSELECTION> retVal = new List<VSITEMSELECTION>();
            VSITEMSELECTION selection;
            selection.itemid = VSConstants.VSITEMID_ROOT;
            selection.pHier = null;
            retVal.Add(selection);

            foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
            {
                VSITEMSELECTION node;
                node.pHier = pHier;
                node.itemid = VSConstants.VSITEMID_ROOT;
                retVal.Add(node);
            }

            return retVal;
        }

        // Convenience overloads of the main selection expansion: they differ in which out values
        // they return and whether the special-file fallback is on.
        internal IList<string> GetSelectedFilesInControlledProjects()
        {
            bool isSpecial = true;
            IList<VSITEMSELECTION> selectedFilesNodes = null;

            return GetSelectedFilesInControlledProjects(out selectedFilesNodes, false, out isSpecial);
        }

        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes)
        {
            bool isSpecial = true;

            return GetSelectedFilesInControlledProjects(out selectedNodes, false, out isSpecial);
        }

        // The checkIsSpecial argument is not read; this overload always turns the special-file
        // fallback on.
        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial)
        {
            bool isSpecial = true;

            return GetSelectedFilesInControlledProjects(out selectedNodes, true, out isSpecial);
        }

        internal IList<string> GetSelectedFilesInControlledProjects(out bool isSpecial)
        {
            IList<VSITEMSELECTION> selectedNodes = null;

            return GetSelectedFilesInControlledProjects(out selectedNodes, true, out isSpecial);
        }

        // For the first selected node only: asks its parent item for source control files and
        // returns the parent's special files whose name equals the node's canonical name. Errors
        // or no match give an empty list.
        internal IList<string> GetSelectedSpecialFiles()
        {
            IList<string> filesToReturn = new List<string>();
            try
            {
                IList<VSITEMSELECTION> selectedNodes;
                selectedNodes = _selectionManager.GetSelectedNodes();

                if (selectedNodes.Count > 0)
                {
                    VSITEMSELECTION selItem = selectedNodes[0];

                    IVsSccProject2 sccProject = selItem.pHier as IVsSccProject2;
                    if (sccProject != null)
                    {
                        uint currentNodeId = selItem.itemid;
                        string currentFileName;
                        selItem.pHier.GetCanonicalName(currentNodeId, out currentFileName);

                        CALPOLESTR[] pathStr = new CALPOLESTR[1];
                        CADWORD[] flags = new CADWORD[1];

                        uint nodeID = 0;
                        object pVar = null;
                        selectedNodes[0].pHier.GetProperty(currentNodeId, (int)(__VSHPROPID.VSHPROPID_Parent), out pVar);
                        if (pVar is int)
                        {
                            nodeID = (uint)(int)pVar;
                        }
                        else if (pVar is uint)
                        {
                            nodeID = (uint)(pVar);
                        }

                        if (sccProject.GetSccFiles(nodeID, pathStr, flags) == VSConstants.S_OK)
                        {
                            IntPtr pathStrPtr = Marshal.ReadIntPtr(pathStr[0].pElems, 0); //use first index
                            string fileName = Marshal.PtrToStringAuto(pathStrPtr);

                            if (flags.Length != 0 && flags[0].cElems > 0 && Marshal.ReadInt32(flags[0].pElems, 0) != 0)
                            {
                                //special cases for the file
                                CALPOLESTR[] specialPathStr = new CALPOLESTR[1];
                                CADWORD[] uselessFlags = new CADWORD[1];
                                sccProject.GetSccSpecialFiles(nodeID, fileName, specialPathStr, uselessFlags);
                                for (int j = 0; j < specialPathStr[0].cElems; j++)
                                {
                                    IntPtr specialPathStrPtr = Marshal.ReadIntPtr(specialPathStr[0].pElems, j * IntPtr.Size);
                                    string specialFileName = Marshal.PtrToStringAuto(specialPathStrPtr);

                                    // VS doesnt always return the file names in a predictable order. make sure that the
                                    // current node id is a match for the current special file
                                    if (String.Compare(specialFileName, currentFileName, true) == 0)
                                    {
                                        filesToReturn.Add(specialFileName);
                                    }
                                    Marshal.FreeCoTaskMem(specialPathStrPtr);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return filesToReturn;
        }

        // Note that this version of this function will return a list of undecorated files - namely not folders or solutions
        // The files are gathered from the nodes that may have multiple selections or group folder selections.
        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial, out bool isSpecial)
        {
            // Expands the current selection into file paths. Selecting the solution replaces the
            // selection with the solution root, when the solution is controlled, and the roots of
            // controlled projects; the out selectedNodes reflects that replacement. When nothing
            // is found and checkIsSpecial is set, the special-file lookup is tried and isSpecial
            // reports whether it found any.
            IList<string> files = new List<string>();
            selectedNodes = _selectionManager.GetSelectedNodes();

            bool solutionSelected = false;
            Hashtable selectedHierarchies = GetSelectedHierarchies(ref selectedNodes, out solutionSelected);

            if (solutionSelected)
            {
                // make selectedNodes contain all controlled nodes
                selectedNodes = new List<VSITEMSELECTION>();
                if(providerService.IsProjectControlled(null))
                {
                    IVsHierarchy pHier = GetSolutionHierarchy();
                    VSITEMSELECTION node;
                    node.pHier = pHier;
                    node.itemid = VSConstants.VSITEMID_ROOT;
                    selectedNodes.Add(node);
                }
                foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
                {
                    if (providerService.IsProjectControlled(pHier))
                    {
                        VSITEMSELECTION node;
                        node.pHier = pHier;
                        node.itemid = VSConstants.VSITEMID_ROOT;
                        selectedNodes.Add(node);
                    }
                }
            }

            // Without the solution or any IVsSccProject2 hierarchy in the selection, no files are
            // gathered.
            if (solutionSelected || selectedHierarchies.Count > 0)
            {
                foreach (VSITEMSELECTION item in selectedNodes)
                {
                    IVsSccProject2 pscp2 = item.pHier as IVsSccProject2;
                    // A node whose hierarchy lacks IVsSccProject2, such as the solution root,
                    // contributes the solution file; project nodes contribute all files under the
                    // item.
                    if (pscp2 == null)
                    {
                        files.Add(GetSolutionFileName());
                    }
                    else
                    {
                        foreach (string file in GetProjectFiles(pscp2, item.itemid))
                        {
                            files.Add(file);
                        }
                    }
                }
            }

            if (files.Count == 0 & checkIsSpecial)
            {
                files = GetSelectedSpecialFiles();
                isSpecial = files.Count > 0;
            }
            else
            {
                isSpecial = false;
            }
            return files;
        }

        // Grouped variant: returns each selected hierarchy mapped to a List<string> of its files,
        // plus whether the solution was selected. Unlike the list variant, every selected node
        // contributes, whatever its hierarchy type.
        private void GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, out Hashtable files,
            out bool bSolutionSelected)
        {
            files = new Hashtable();
            selectedNodes = _selectionManager.GetSelectedNodes();

            bool solutionSelected = false;
            Hashtable selectedHierarchies = GetSelectedHierarchies(ref selectedNodes, out solutionSelected);

            // additional part for the bSolutionSelected
            bSolutionSelected = solutionSelected;
            // With the solution selected, the nodes become the solution root, when the solution is
            // controlled, plus the roots of controlled loaded projects.
            if (solutionSelected)
            {
                // make selectedNodes contain all controlled nodes
                selectedNodes = new List<VSITEMSELECTION>();
                if (providerService.IsProjectControlled(null))
                {
                    IVsHierarchy pHier = GetSolutionHierarchy();
                    VSITEMSELECTION node;
                    node.pHier = pHier;
                    node.itemid = VSConstants.VSITEMID_ROOT;
                    selectedNodes.Add(node);
                }
                foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
                {
                    if (providerService.IsProjectControlled(pHier))
                    {
                        VSITEMSELECTION node;
                        node.pHier = pHier;
                        node.itemid = VSConstants.VSITEMID_ROOT;
                        selectedNodes.Add(node);
                    }
                }
            }

            foreach (VSITEMSELECTION item in selectedNodes)
            {
                List<string> projFiles = null;
                // Nodes from the same hierarchy share one list, so selecting two items in one
                // project gives one entry holding both items' files.
                if (files.Contains(item.pHier))
                {
                    projFiles = files[item.pHier] as List<string>;
                }
                else
                {
                    projFiles = new List<string>();
                    files.Add(item.pHier, projFiles);
                }

                IVsSccProject2 pscp2 = item.pHier as IVsSccProject2;
                if (pscp2 == null)
                {
                    projFiles.Add(GetSolutionFileName());
                }
                else
                {
                    foreach (string file in GetProjectFiles(pscp2, item.itemid))
                    {
                        projFiles.Add(file);
                    }
                }
            }
        }

        // Expands each node with ProcessNodeRecursively into a table of hierarchy to list of
        // nodes; the dialogs receive this table.
        public Hashtable GetTableOfNodesFromNodes(IList<VSITEMSELECTION> selectedNodes)
        {
            Hashtable retHash = new Hashtable();
            foreach (VSITEMSELECTION node in selectedNodes)
            {
                ProcessNodeRecursively(node, retHash);
            }

            return retHash;
        }


        // Adds the node when it is a root or has files of its own, then walks its children and
        // their siblings recursively. Example: a project root holding folder F with a.cs and b.cs
        // records the root, F only if it reports files, a.cs and b.cs. Duplicates within one
        // hierarchy are skipped.
        public void ProcessNodeRecursively(VSITEMSELECTION node, Hashtable nodes)
        {
            IVsHierarchy pHier = node.pHier;
            uint itemIdChild = 0;
            // for nodeps, structure should always remain uniform, no need to
            // account for other containment types
            // Want to protect against project roots if not using globbing pattern
            if (node.itemid == VSConstants.VSITEMID_ROOT || GetNodeFiles(pHier, node.itemid).Count > 0)
            {
                List<VSITEMSELECTION> existingItemIdsForHier = null;
                if (nodes.ContainsKey(pHier))
                {
                    existingItemIdsForHier = nodes[pHier] as List<VSITEMSELECTION>;
                }
                else
                {
                    existingItemIdsForHier = new List<VSITEMSELECTION>();
                    nodes.Add(pHier, existingItemIdsForHier);
                }
                if (!existingItemIdsForHier.Contains(node))
                {
                    existingItemIdsForHier.Add(node);
                }
            }

            // GetFirstChildNode returns true only for a real child, so the walk below starts from
            // an existing item.
            if (GetFirstChildNode(pHier, node.itemid, out itemIdChild) == true)
            {
                List<VSITEMSELECTION> existingItemIdsForHier = null;
                if (itemIdChild == uint.MaxValue && GetNodeFiles(pHier, node.itemid).Count > 0)
                {
                    if (nodes.ContainsKey(pHier))
                    {
                        existingItemIdsForHier = nodes[pHier] as List<VSITEMSELECTION>;
                    }
                    else
                    {
                        existingItemIdsForHier = new List<VSITEMSELECTION>();
                        nodes.Add(pHier, existingItemIdsForHier);
                    }
                    if (!existingItemIdsForHier.Contains(node))
                    {
                        existingItemIdsForHier.Add(node);
                    }
                    return;
                }

                VSITEMSELECTION childNode;
                childNode.itemid = itemIdChild;
                childNode.pHier = pHier;

                // Walks siblings until GetNextSiblingNode reports no more or the id is
                // VSITEMID_NIL.
                while (childNode.itemid != VSConstants.VSITEMID_NIL)
                {
                    ProcessNodeRecursively(childNode, nodes);

                    uint itemIdSibling = 0;
                    if (GetNextSiblingNode(pHier, childNode.itemid, out itemIdSibling) == false)
                    {
                        break;
                    }

                    childNode.itemid = itemIdSibling;
                }
            }
        }

        // Treats the solution as present when GetSolutionFileName returns a path; the command
        // handlers return early otherwise.
        internal bool IsThereASolution()
        {
            // if GetSolutionFileName returns non null, this is true. it returns null right after the solution is opened
            // at this time the solution is null.
            return GetSolutionFileName() != null;
        }

        // Appends one cached status per file, in the same order as files.
        private void GetFileStatus(List<string> files, List<SSCMVSIPFileStatus> fileStatus)
        {
            foreach (string file in files)
            {
                fileStatus.Add(providerService.SolutionCache.GetFileStatusForFile(file));
            }
        }

        // Gets the main window handle through DTE on the UI thread, blocking the caller until
        // done; IntPtr.Zero when DTE or its main window is unavailable. The command handlers pass
        // this handle to the provider service calls as their window.
        public IntPtr GetMainWindowPtr()
        {
            IntPtr returnPtr = IntPtr.Zero;

           // switch to main thread for DTE service call
            CheckWorkerThread(CancellationToken.None, delegate
            {
                DTE dte = this.GetService<DTE, DTE>();

                if (dte != null)
                {
                    EnvDTE.Window window = dte.MainWindow;
                    if (window != null)
                    {
                        returnPtr = window.HWnd;
                    }
                }
            });
            return returnPtr;
        }

        // Shows the whole exception text, including the stack trace, in a message box; the command
        // handlers route their caught exceptions here instead of letting them reach Visual Studio.
        public void HandleException(Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.ToString());
        }

        // Marshals the selection manager's command-state update onto the UI thread and waits for
        // it.
        public void UpdateCommandEnabling()
        {
            // switch to main thread to avoid COM error when a background thread tries to
            // access a COM interface.
            CheckWorkerThread(CancellationToken.None, _selectionManager.UpdateCommandEnabling);
        }

        #endregion

        #region Hierarchy navigation
        // Reads VSHPROPID_FirstChild; returns false for a null hierarchy, a failed call, a value
        // of another type, or VSITEMID_NIL, which equals uint.MaxValue. Values boxed as int are
        // reinterpreted, so -1 becomes uint.MaxValue.
        private bool GetFirstChildNode(IVsHierarchy pHier, uint itemid, out uint firstChild)
        {
            object pVar = null;
            firstChild = uint.MaxValue;
            if (pHier != null)
            {
                if (pHier.GetProperty(itemid,
                    (int)(__VSHPROPID.VSHPROPID_FirstChild),
                    out pVar) == VSConstants.S_OK)
                {
                    if (pVar is int)
                    {
                        firstChild = (uint)(int)pVar;
                    }
                    else if (pVar is uint)
                    {
                        firstChild = (uint)(pVar);
                    }
                }
            }

            return firstChild != uint.MaxValue;
        }

        // Same as GetFirstChildNode for VSHPROPID_NextSibling, without the null hierarchy check.
        private bool GetNextSiblingNode(IVsHierarchy pHier, uint itemid, out uint nextSibling)
        {
            object pVar = null;
            nextSibling = uint.MaxValue;
            if (pHier.GetProperty(itemid,
                (int)(__VSHPROPID.VSHPROPID_NextSibling),
                out pVar) == VSConstants.S_OK)
            {
                if (pVar is int)
                {
                    nextSibling = (uint)(int)pVar;
                }
                else if (pVar is uint)
                {
                    nextSibling = (uint)(pVar);
                }
            }

            return nextSibling != uint.MaxValue;
        }

        // The container, expandable and non-member checks all go through GetHierarchyProperty, so
        // a failed or missing property reads as false.
        private bool GetNodeIsContainer(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)(__VSHPROPID2.VSHPROPID_Container));
        }

        private bool GetNodeIsExpandable(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)(__VSHPROPID.VSHPROPID_Expandable));
        }

        private bool GetNodeIsNonMember(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)(__VSHPROPID.VSHPROPID_IsNonMemberItem));
        }

        // Reads a hierarchy property as a bool whether it comes back as bool, int or uint; zero, a
        // failed call or any other type gives false.
        private bool GetHierarchyProperty(IVsHierarchy pHierarchy, uint itemid, int property)
        {
            object pVar = null;
            bool propertyValue = false;

            if (pHierarchy.GetProperty(itemid,
                property,
                out pVar) == VSConstants.S_OK)
            {
                if (pVar is bool)
                {
                    propertyValue = (bool)(pVar);
                }
                else if (pVar is int)
                {
                    propertyValue = ((int)pVar != 0);
                }
                else if (pVar is uint)
                {
                    propertyValue = ((uint)pVar != 0);
                }
            }
            return propertyValue;
        }
        #endregion


        // Sets showingPendingChangesWindow from the registry, defaulting to true when no value is
        // stored; an inactive provider service forces false. Errors are only traced and leave the
        // flag as it was.
        public void LoadPendingChangesWindowSettings()
        {
            try
            {
                if (!providerService.Active)
                {
                    showingPendingChangesWindow = false;
                    return;
                }

                // CreateSubKey opens the key, creating it when missing, so the read never fails
                // for lack of the key.
                using (RegistryKey optionsKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    // SavePendingChangesWindowSettings stores the value as 0 or 1;
                    // Convert.ToBoolean turns any nonzero number into true.
                    showingPendingChangesWindow = Convert.ToBoolean(optionsKey.GetValue("ShowPendingChangesWindow", true));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception has been thrown in SSCMVSIPProvider::LoadPendingChangesWindowSettings() of type " + exception.ToString());
            }
        }

        // Records whether the window is visible now, but only while the provider service is active
        // and something is under source control; otherwise the stored value is left unchanged.
        public void SavePendingChangesWindowSettings()
        {
            try
            {
                if (!providerService.Active ||
                    !providerService.GetSolutionCache().DoesControllableObjectExist())
                {
                    return;
                }

                // The in-memory flag is updated too, so a later ShowPendingChangesToolWindow(bool)
                // follows what was just saved.
                showingPendingChangesWindow = PendingChangesWindowIsVisible();

                using (RegistryKey optionsKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    optionsKey.SetValue("ShowPendingChangesWindow", Convert.ToInt32(showingPendingChangesWindow));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception has been thrown in SSCMVSIPProvider::SavePendingChangesWindowSettings() of type " + exception.ToString());
            }
        }

        // Passes through to the provider service, which must already exist.
        public bool IsIssuePlugInActive()
        {
            return providerService.IsIssuePlugInActive();
        }

        public bool IsTestTrackIntegrationEnabled()
        {
            return providerService.IsTestTrackIntegrationEnabled();
        }

        public bool isFileExcluded(string file)
        {
            return providerService.isFileExcluded(file);
        }

        // Before excluding, QuerySaveFile is called on the solution file, whose properties carry
        // the excluded-file list (see WriteSolutionProps); the returned cookie is not used. Then
        // every file found under the selection is handed to the service, with the selection for
        // refreshing.
        internal void ExcludeFromSurround(object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            Solution solution = GetSolution() as Solution;

            string path = GetSolutionFileName();

            if (path != null)
            {
                uint oldCookie;

                providerService.QuerySaveFile(path, 0,null, out oldCookie);
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;
            List<string> files = new List<string>(GetSelectedFilesInControlledProjects(out selectedFilesNodes));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExcludeFromSurround(files, ref selectedFilesNodes);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

        // Same steps as ExcludeFromSurround, ending in the service's BindToSurround.
        internal void BindToSurround(object sender, EventArgs e)
        {
            if (!IsThereASolution())
            {
                return;
            }

            IVsSolution solution = GetSolution();
            Solution dteSolution = solution as Solution;

            string path = GetSolutionFileName();

            if (path != null)
            {
                providerService.QuerySaveFile(path, 0, null, out uint oldCookie);
            }

            IList<VSITEMSELECTION> selectedFilesNodes = null;

            List<string> files = new List<string>(GetSelectedFilesInControlledProjects(out selectedFilesNodes));

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.BindToSurround(files, ref selectedFilesNodes);
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }
        }

		#region Logging

		// Cached activity log; it stays null while the service is unavailable, so the next access
		// tries again.
		private IVsActivityLog _log;
		
		public IVsActivityLog Logger
        {
            get
            {
				if (_log == null)
				{
					try
					{
						// Looked up through the global service provider rather than this package;
						// any exception leaves the cache null.
						_log = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
					}
					catch
					{
						_log = null;
					}
				}

                return _log;
            }            
        }

        // Writes an information entry with this package's name as source; nothing happens when the
        // activity log is unavailable.
        public void LogMessage(string sMessage)
        {
            if (Logger != null)
            {
                Logger.LogEntry((UInt32)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION,
                    this.ToString(), sMessage);
			}
        }

        // Same as LogMessage with the error entry type.
        public void LogError(string sError)
        {
            if (Logger != null)
            {
                Logger.LogEntry((UInt32)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR,
                    this.ToString(), sError);
			}
        }

        // Logs the message and stack trace as one error entry; a null exception is ignored.
        public void LogException(System.Exception exception)
        {
            if (exception != null)
            {
                string sError = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;

                LogError(sError);
            }
		}

		#endregion
	}
}

// Stand-in for Visual Studio 2022's IDE part: the shell itself (devenv): the UI thread and start-up, the service
// table, loading and siting the package (IStandInHost), and the solution open, close and provider-switch sequences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.StandIn;
using Microsoft.VisualStudio.Threading;

namespace VisualStudioStandIn
{
    // A command's own failure: reported as "error: <message>".
    internal sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    public sealed class StandInIde : IStandInHost
    {
        public const string PackageAssemblyFile = "Alrelia.SurroundSCM.VSIPAdapter.dll";
        public const string PackageTypeName = "Alrelia.SurroundSCM.VSIPAdapter.SSCMVSIPProvider";

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Func<object>> published = new Dictionary<Type, Func<object>>();
        private readonly string startFolder;
        private Form mainForm;

        private StandInIde(string[] args, TextWriter output)
        {
            Out = output;
            AppCommandLine commandLine = new AppCommandLine(args, out startFolder);
            Solution = new Solution(this);
            Scc = new SccManager(this);
            Selection = new SelectionMonitor(this);
            Tpd = new TrackProjectDocuments(this);
            Documents = new Documents(this);
            OutputWindow = new OutputWindow();
            Persistence = new SolutionPersistence(this);
            Commands = new CommandDriver(this);
            Options = new OptionsPageHost(this);
            services[typeof(SVsSolution)] = Solution;
            services[typeof(SVsTrackProjectDocuments)] = Tpd;
            services[typeof(SVsAppCommandLine)] = commandLine;
            services[typeof(SVsShellMonitorSelection)] = Selection;
            services[typeof(IVsRegisterScciProvider)] = Scc;
            services[typeof(SVsOutputWindow)] = OutputWindow;
            services[typeof(SVsActivityLog)] = new ActivityLog();
            services[typeof(IVsUIShellOpenDocument)] = new OpenDocumentService(this);
        }

        internal TextWriter Out { get; }
        internal AsyncPackage Package { get; private set; }
        internal Type PackageType { get; private set; }
        internal Solution Solution { get; }
        internal SccManager Scc { get; }
        internal SelectionMonitor Selection { get; }
        internal TrackProjectDocuments Tpd { get; }
        internal Documents Documents { get; }
        internal OutputWindow OutputWindow { get; }
        internal SolutionPersistence Persistence { get; }
        internal CommandDriver Commands { get; }
        internal OptionsPageHost Options { get; }
        internal List<ToolWindowFrame> ToolFrames { get; } = new List<ToolWindowFrame>();
        internal string StartFolder => startFolder;

        // ---- start-up ----

        // The program: `StandInIde.exe <solution folder> [/option[:value] ...]`. Runs on the calling thread, which
        // must be STA and not a pool thread; reads typed commands from input until `quit` or its end.
        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            output = TextWriter.Synchronized(output);
            if (Path.AltDirectorySeparatorChar != '\\')
            {
                output.WriteLine("error: MONO_IOMAP=all is not in effect (run: MONO_IOMAP=all xvfb-run -a mono StandInIde.exe <solution folder>); the package needs Windows paths mapped onto the real files");
                return 2;
            }
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA || Thread.CurrentThread.IsThreadPoolThread)
            {
                output.WriteLine("error: StandInIde.Run needs an STA thread that is not a pool thread");
                return 2;
            }
            return new StandInIde(args, output).RunOnThisThread(input);
        }

        private int RunOnThisThread(TextReader input)
        {
            // The UI thread: a hidden main window installs the WinForms synchronization context.
            mainForm = new Form { Text = "Visual Studio (stand-in)", ShowInTaskbar = false };
            IntPtr handle = mainForm.Handle;
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            JoinableTaskContext = new JoinableTaskContext(Thread.CurrentThread, SynchronizationContext.Current);

            LoadPackage();
            ApplicationContext context = new ApplicationContext();
            CommandLoop loop = new CommandLoop(this, mainForm, input, context);
            loop.Start();
            // Opening the start folder may ask the user (say, to work disconnected): `dialogs` and `click` answer it.
            loop.RunBusy(() =>
            {
                if (startFolder != null && !OpenSolution(startFolder))
                {
                    Out.WriteLine("error: could not open " + startFolder);
                }
                Out.WriteLine("ready");
                Out.Flush();
            });
            Application.Run(context);

            foreach (ToolWindowFrame frame in ToolFrames)
            {
                frame.Destroy();
            }
            mainForm.Dispose();
            Out.Flush();
            return 0;
        }

        // Create the package, site it and run its initialization on the UI thread.
        private void LoadPackage()
        {
            try
            {
                string folder = Path.GetDirectoryName(typeof(StandInIde).Assembly.Location);
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, PackageAssemblyFile));
                PackageType = assembly.GetType(PackageTypeName, true);
                Package = (AsyncPackage)Activator.CreateInstance(PackageType);
            }
            catch (Exception e)
            {
                Out.WriteLine("error: loading the package: " + Describe(e));
                return;
            }
            Try("InitializeAsync", () => JoinableTaskContext.Factory.Run(() => Package.StandInInitializeAsync(this, CancellationToken.None)));
        }

        // ---- IStandInHost ----

        public JoinableTaskContext JoinableTaskContext { get; private set; }

        // The IDE's services first, then those the package published.
        public object GetService(Type serviceType)
        {
            Func<object> factory;
            lock (services)
            {
                if (services.TryGetValue(serviceType, out object service))
                {
                    return service;
                }
                published.TryGetValue(serviceType, out factory);
            }
            return factory?.Invoke();
        }

        public void Publish(Type serviceType, Func<object> factory)
        {
            lock (services)
            {
                published[serviceType] = factory;
            }
        }

        internal Func<object> FindPublished(Guid guid)
        {
            lock (services)
            {
                return published.Where(p => p.Key.GUID == guid).Select(p => p.Value).FirstOrDefault();
            }
        }

        public IVsWindowFrame CreateToolWindowFrame(ToolWindowPane pane)
        {
            ToolWindowFrame frame = new ToolWindowFrame(pane);
            ToolFrames.Add(frame);
            return frame;
        }

        // ---- calls into the package inside a sequence: an exception is reported and the sequence goes on ----

        internal bool Try(string call, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Out.WriteLine("warning: " + call + ": " + Describe(e));
                return false;
            }
        }

        internal static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e.GetType().FullName + ": " + e.Message;
        }

        private IVsPersistSolutionProps PersistProps => Package as IVsPersistSolutionProps;
        private IVsPersistSolutionOpts PersistOpts => Package as IVsPersistSolutionOpts;

        private void FireSolutionEvent(string call, Func<IVsSolutionEvents, int> fire)
        {
            foreach (IVsSolutionEvents sink in Solution.Sinks())
            {
                Try(call, () => fire(sink));
            }
        }

        // ---- open a solution folder (closing the open solution first) ----

        internal bool OpenSolution(string folder)
        {
            if (Solution.IsOpen && !CloseSolution())
            {
                return false;
            }
            try
            {
                SolutionFolder.Load(this, folder, out string sln, out List<Project> projects);
                Solution.Load(sln, projects);
            }
            catch (Exception e) when (e is InvalidOperationException || e is IOException || e is UnauthorizedAccessException)
            {
                Out.WriteLine("error: " + e.Message);
                return false;
            }
            if (PersistProps != null)
            {
                Persistence.ReadSolutionProps(PersistProps);
            }
            Persistence.ReadSccLocations(Solution.Projects);
            // Each project, as it loads with a stored SCC location, registers with the SCC manager (as MPF's ProjectNode
            // does), before the open events; SetSccLocation never registers.
            foreach (Project project in Solution.Projects)
            {
                if (project.IsBound)
                {
                    Scc.RegisterProject(project);
                }
                FireSolutionEvent("OnAfterOpenProject", s => s.OnAfterOpenProject(project, 0));
            }
            FireSolutionEvent("OnAfterOpenSolution", s => s.OnAfterOpenSolution(null, 0));
            if (PersistOpts != null)
            {
                Persistence.LoadUserOptions(PersistOpts);
            }
            Out.WriteLine("opened " + Solution.SlnPath + " (" + string.Join(", ", Solution.Projects.Select(p => p.UniqueName)) + ")");
            return true;
        }

        // IVsSolution.CreateProject: a project file in an immediate sub-folder of the solution folder.
        internal bool LoadProject(string projectFile)
        {
            if (!Solution.IsOpen || projectFile == null)
            {
                return false;
            }
            string path = Paths.Full(projectFile);
            if (Directory.Exists(path))
            {
                path = Directory.GetFiles(path).Where(f => Path.GetExtension(f).EndsWith("proj", StringComparison.OrdinalIgnoreCase)).Select(Paths.Full).FirstOrDefault();
            }
            string dir = path == null ? null : Path.GetDirectoryName(path).Replace('\\', '/');
            // Here a project file outside an immediate sub-folder of the solution folder gives
            // false. Visual Studio's IVsSolution.CreateProject opens a project file wherever it
            // lies.
            if (path == null || !File.Exists(path) || !Paths.Same(Path.GetDirectoryName(dir), Solution.Dir))
            {
                return false;
            }
            Project existing = Solution.Projects.FirstOrDefault(p => Paths.Same(p.FilePath, path));
            if (existing != null)
            {
                return true;
            }
            Project project = new Project(this, Solution.Dir, path);
            Solution.AddProject(project);
            Persistence.ReadSccLocations(new[] { project });
            if (project.IsBound)
            {
                Scc.RegisterProject(project);
            }
            FireSolutionEvent("OnAfterOpenProject", s => s.OnAfterOpenProject(project, 1));
            return true;
        }

        // ---- `removeproject`: a project removed from the solution (its folder stays; it is back on the next open) ----

        internal bool RemoveProject(Project project)
        {
            int cancel = 0;
            foreach (IVsSolutionEvents sink in Solution.Sinks())
            {
                Try("OnQueryCloseProject", () => sink.OnQueryCloseProject(project, 1, ref cancel));
            }
            if (cancel != 0)
            {
                return false;
            }
            FireSolutionEvent("OnBeforeCloseProject", s => s.OnBeforeCloseProject(project, 1));
            if (project.Registered)
            {
                Scc.UnregisterProject(project);
            }
            Solution.RemoveProject(project);
            Selection.Forget(project.Items().Select(i => Tuple.Create((IVsHierarchy)project, i.Id)).ToList());
            Out.WriteLine("removed project " + project.UniqueName);
            return true;
        }

        // ---- SaveSolutionElement: Save All ----

        internal bool SaveAll()
        {
            if (!Solution.IsOpen)
            {
                return true;
            }
            bool saved = Documents.Save(Documents.All);
            if (PersistProps != null)
            {
                Persistence.SaveSolutionProps(PersistProps);
            }
            return saved;
        }

        // ---- close the solution; false when vetoed ----

        internal bool CloseSolution()
        {
            if (!Solution.IsOpen)
            {
                return true;
            }
            List<Project> projects = Solution.Projects;
            int cancel = 0;
            foreach (IVsSolutionEvents sink in Solution.Sinks())
            {
                Try("OnQueryCloseSolution", () => sink.OnQueryCloseSolution(null, ref cancel));
                foreach (Project project in projects)
                {
                    Try("OnQueryCloseProject", () => sink.OnQueryCloseProject(project, 0, ref cancel));
                }
            }
            if (cancel != 0)
            {
                Out.WriteLine("close vetoed");
                return false;
            }
            if (PersistProps != null)
            {
                Persistence.SaveSolutionProps(PersistProps);
            }
            if (PersistOpts != null)
            {
                Persistence.SaveUserOptions(PersistOpts);
            }
            FireSolutionEvent("OnBeforeCloseSolution", s => s.OnBeforeCloseSolution(null));
            foreach (Project project in projects)
            {
                FireSolutionEvent("OnBeforeCloseProject", s => s.OnBeforeCloseProject(project, 0));
                if (project.Registered)
                {
                    Scc.UnregisterProject(project);
                }
            }
            string closed = Solution.SlnPath;
            Solution.Clear();
            int discarded = Documents.DiscardAll();
            FireSolutionEvent("OnAfterCloseSolution", s => s.OnAfterCloseSolution(null));
            Selection.Select(new List<Tuple<IVsHierarchy, uint>>());
            foreach (OutputPane pane in OutputWindow.Panes.Where(p => p.ClearWithSolution))
            {
                pane.Clear();
            }
            Out.WriteLine("closed " + closed + (discarded > 0 ? " (" + discarded + " unsaved document(s) discarded)" : ""));
            return true;
        }

        // ---- `scc off` / `scc on` ----

        internal string SwitchProvider(bool on)
        {
            if (!on)
            {
                Scc.SwitchOff();
                return "provider switched off";
            }
            if (PackageType == null)
            {
                throw new CommandException("the package is not loaded");
            }
            int hr = Scc.RegisterSourceControlProvider(PackageType.GUID);
            return hr == VSConstants.S_OK ? "provider active" : throw new CommandException("RegisterSourceControlProvider returned 0x" + hr.ToString("X8"));
        }
    }
}

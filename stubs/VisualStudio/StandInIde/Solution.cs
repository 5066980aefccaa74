// Stand-in for Visual Studio 2022's IDE part: the solution (SVsSolution): IVsSolution and the solution node's
// IVsHierarchy, one object for the life of the IDE; open and close change its state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class Solution : IVsSolution, IVsHierarchy
    {
        // Every read and change of the solution and project models takes this lock; the IDE never calls into the
        // package while holding it. Changes happen on the UI thread only.
        public static readonly object ModelLock = new object();

        private readonly StandInIde ide;
        private readonly Dictionary<uint, IVsSolutionEvents> sinks = new Dictionary<uint, IVsSolutionEvents>();
        private uint nextCookie = 1;
        private List<Project> projects = new List<Project>();
        private object stateIcon = VsStateIcon.STATEICON_NOSTATEICON;

        public Solution(StandInIde ide)
        {
            this.ide = ide;
        }

        public string Dir { get; private set; }
        public string Name { get; private set; }
        public string SlnPath { get; private set; }
        public string SuoPath { get; private set; }
        public bool IsOpen => SlnPath != null;

        public List<Project> Projects
        {
            get { lock (ModelLock) { return projects.ToList(); } }
        }

        public object StateIcon
        {
            get { lock (ModelLock) { return stateIcon; } }
        }

        public void Load(string slnPath, List<Project> loaded)
        {
            lock (ModelLock)
            {
                SlnPath = slnPath;
                Dir = Path.GetDirectoryName(slnPath).Replace('\\', '/');
                Name = Path.GetFileNameWithoutExtension(slnPath);
                SuoPath = Dir + "/" + Name + ".suo";
                projects = loaded;
                stateIcon = VsStateIcon.STATEICON_NOSTATEICON;
            }
        }

        public void AddProject(Project project)
        {
            lock (ModelLock)
            {
                projects.Add(project);
                projects.Sort((a, b) => string.CompareOrdinal(a.FolderName, b.FolderName));
            }
        }

        public void RemoveProject(Project project)
        {
            lock (ModelLock)
            {
                projects.Remove(project);
            }
        }

        public void Clear()
        {
            lock (ModelLock)
            {
                SlnPath = Dir = Name = SuoPath = null;
                projects = new List<Project>();
                stateIcon = VsStateIcon.STATEICON_NOSTATEICON;
            }
        }

        public IVsSolutionEvents[] Sinks()
        {
            lock (sinks)
            {
                return sinks.Values.ToArray();
            }
        }

        public Project ProjectOfFolder(string folderName)
        {
            return Projects.FirstOrDefault(p => string.Equals(p.FolderName, folderName, StringComparison.OrdinalIgnoreCase));
        }

        // ---- IVsSolution ----

        public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
        {
            lock (ModelLock)
            {
                pbstrSolutionDirectory = IsOpen ? Paths.Out(Dir) + "\\" : null;
                pbstrSolutionFile = Paths.Out(SlnPath);
                pbstrUserOptsFile = Paths.Out(SuoPath);
            }
            return VSConstants.S_OK;
        }

        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            // There are no solution folders and projects have no type GUID: a non-empty type matches nothing.
            ppenum = new HierarchyEnum(rguidEnumOnlyThisType == Guid.Empty ? Projects.Cast<IVsHierarchy>().ToList() : new List<IVsHierarchy>());
            return VSConstants.S_OK;
        }

        public int GetUniqueNameOfProject(IVsHierarchy pHierarchy, out string pbstrUniqueName)
        {
            Project project = pHierarchy as Project;
            pbstrUniqueName = project != null && Projects.Contains(project) ? project.UniqueName : null;
            return pbstrUniqueName == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            ppHierarchy = Projects.FirstOrDefault(p => Paths.Same(p.UniqueName, pszUniqueName));
            return ppHierarchy == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
        {
            // The save options, hierarchy and document cookie are ignored, and everything is
            // saved. Visual Studio saves only the element given, and the whole solution only when
            // pHier is null.
            return ide.SaveAll() ? VSConstants.S_OK : VSConstants.E_ABORT;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
        {
            lock (sinks)
            {
                pdwCookie = nextCookie++;
                sinks[pdwCookie] = pSink;
            }
            return VSConstants.S_OK;
        }

        public int UnadviseSolutionEvents(uint dwCookie)
        {
            lock (sinks)
            {
                sinks.Remove(dwCookie);
            }
            return VSConstants.S_OK;
        }

        public int OpenSolutionFile(uint grfOpenOpts, string pszFilename)
        {
            return ide.OpenSolution(Path.GetDirectoryName(Paths.In(pszFilename))) ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        public int CloseSolutionElement(uint grfCloseOpts, IVsHierarchy pHier, uint docCookie)
        {
            // Closing a single project through a hierarchy returns E_NOTIMPL in this stub, unlike
            // Visual Studio, which closes that project. Only a null hierarchy, meaning the whole
            // solution, is handled.
            if (pHier != null)
            {
                return VSConstants.E_NOTIMPL;
            }
            return ide.CloseSolution() ? VSConstants.S_OK : VSConstants.E_ABORT;
        }

        // Loads a project that lies in an immediate sub-folder of the solution folder ("add project from Surround").
        public int CreateProject(ref Guid rguidProjectType, string lpszMoniker, string lpszLocation, string lpszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppProject)
        {
            ppProject = IntPtr.Zero;
            // The project type, location, name, flags and requested interface are ignored. The
            // project is loaded by its moniker alone, and ppProject stays IntPtr.Zero even on
            // success, whereas Visual Studio returns the created project.
            return ide.LoadProject(lpszMoniker) ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        /// <summary>
        /// From here to the end of the IVsSolution members, each method returns E_NOTIMPL in this
        /// stub, unlike Visual Studio, which implements them.
        /// </summary>
        public int GenerateUniqueProjectName(string lpszRoot, out string pbstrProjectName) { pbstrProjectName = null; return VSConstants.E_NOTIMPL; }
        public int GetProjectOfGuid(ref Guid rguidProjectID, out IVsHierarchy ppHierarchy) { ppHierarchy = null; return VSConstants.E_NOTIMPL; }
        public int GetGuidOfProject(IVsHierarchy pHierarchy, out Guid pguidProjectID) { pguidProjectID = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int GetProjectOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out string pbstrUpdatedProjref, VSUPDATEPROJREFREASON[] puprUpdateReason) { ppHierarchy = null; pbstrUpdatedProjref = null; return VSConstants.E_NOTIMPL; }
        public int GetProjrefOfProject(IVsHierarchy pHierarchy, out string pbstrProjref) { pbstrProjref = null; return VSConstants.E_NOTIMPL; }
        public int GetProjectInfoOfProjref(string pszProjref, int propid, out object pvar) { pvar = null; return VSConstants.E_NOTIMPL; }
        public int AddVirtualProject(IVsHierarchy pHierarchy, uint grfAddVPFlags) { return VSConstants.E_NOTIMPL; }
        public int GetItemOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out uint pitemid, out string pbstrUpdatedProjref, VSUPDATEPROJREFREASON[] puprUpdateReason) { ppHierarchy = null; pitemid = 0; pbstrUpdatedProjref = null; return VSConstants.E_NOTIMPL; }
        public int GetProjrefOfItem(IVsHierarchy pHierarchy, uint itemid, out string pbstrProjref) { pbstrProjref = null; return VSConstants.E_NOTIMPL; }
        public int GetItemInfoOfProjref(string pszProjref, int propid, out object pvar) { pvar = null; return VSConstants.E_NOTIMPL; }
        /// <summary>
        /// Solution properties such as VSPROPID_IsSolutionOpen are not available through this
        /// method in this stub, unlike Visual Studio.
        /// </summary>
        public int GetProperty(int propid, out object pvar) { pvar = null; return VSConstants.E_NOTIMPL; }
        public int SetProperty(int propid, object var) { return VSConstants.E_NOTIMPL; }
        public int QueryEditSolutionFile(out uint pdwEditResult) { pdwEditResult = 0; return VSConstants.E_NOTIMPL; }
        public int CreateSolution(string lpszLocation, string lpszName, uint grfCreateFlags) { return VSConstants.E_NOTIMPL; }
        public int GetProjectFactory(uint dwReserved, Guid[] pguidProjectType, string pszMkProject, out IVsProjectFactory ppProjectFactory) { ppProjectFactory = null; return VSConstants.E_NOTIMPL; }
        public int GetProjectTypeGuid(uint dwReserved, string pszMkProject, out Guid pguidProjectType) { pguidProjectType = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int OpenSolutionViaDlg(string pszStartDirectory, int fDefaultToAllProjectsFilter) { return VSConstants.E_NOTIMPL; }
        public int AddVirtualProjectEx(IVsHierarchy pHierarchy, uint grfAddVPFlags, ref Guid rguidProjectID) { return VSConstants.E_NOTIMPL; }
        public int QueryRenameProject(IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved, out int pfRenameCanContinue) { pfRenameCanContinue = 0; return VSConstants.E_NOTIMPL; }
        public int OnAfterRenameProject(IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved) { return VSConstants.E_NOTIMPL; }
        public int RemoveVirtualProject(IVsHierarchy pHierarchy, uint grfRemoveVPFlags) { return VSConstants.E_NOTIMPL; }
        public int CreateNewProjectViaDlg(string pszExpand, string pszSelect, uint dwReserved) { return VSConstants.E_NOTIMPL; }
        public int GetVirtualProjectFlags(IVsHierarchy pHierarchy, out uint pgrfAddVPFlags) { pgrfAddVPFlags = 0; return VSConstants.E_NOTIMPL; }
        public int GenerateNextDefaultProjectName(string pszBaseName, string pszLocation, out string pbstrProjectName) { pbstrProjectName = null; return VSConstants.E_NOTIMPL; }
        public int GetProjectFilesInSolution(uint grfGetOpts, uint cProjects, string[] rgbstrProjectNames, out uint pcProjectsFetched) { pcProjectsFetched = 0; return VSConstants.E_NOTIMPL; }
        public int CanCreateNewProjectAtLocation(int fCreateNewSolution, string pszFullProjectFilePath, out int pfCanCreate) { pfCanCreate = 0; return VSConstants.E_NOTIMPL; }

        // ---- IVsHierarchy (the solution node) ----

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            if (itemid == VSConstants.VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_Name)
            {
                pvar = Name;
                return Name == null ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
            }
            if (itemid == VSConstants.VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_StateIconIndex)
            {
                pvar = StateIcon;
                return VSConstants.S_OK;
            }
            // The solution node answers only the name and the state icon index on the root. Visual
            // Studio supplies many more hierarchy properties.
            return VSConstants.DISP_E_MEMBERNOTFOUND;
        }

        // The solution glyph, shown by the `glyphs` command.
        public int SetProperty(uint itemid, int propid, object var)
        {
            if (itemid == VSConstants.VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_StateIconIndex)
            {
                lock (ModelLock)
                {
                    stateIcon = var;
                }
                return VSConstants.S_OK;
            }
            return VSConstants.DISP_E_MEMBERNOTFOUND;
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) { return VSConstants.E_NOTIMPL; }
        public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) { ppSP = null; return VSConstants.E_NOTIMPL; }
        public int QueryClose(out int pfCanClose) { pfCanClose = 0; return VSConstants.E_NOTIMPL; }
        public int Close() { return VSConstants.E_NOTIMPL; }
        public int GetGuidProperty(uint itemid, int propid, out Guid pguid) { pguid = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid) { return VSConstants.E_NOTIMPL; }
        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested) { ppHierarchyNested = IntPtr.Zero; pitemidNested = 0; return VSConstants.E_NOTIMPL; }
        public int GetCanonicalName(uint itemid, out string pbstrName) { pbstrName = null; return VSConstants.E_NOTIMPL; }
        public int ParseCanonicalName(string pszName, out uint pitemid) { pitemid = 0; return VSConstants.E_NOTIMPL; }
        public int Unused0() { return VSConstants.E_NOTIMPL; }
        /// <summary>
        /// Hierarchy event sinks cannot be registered on the solution node in this stub, unlike
        /// Visual Studio.
        /// </summary>
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie) { pdwCookie = 0; return VSConstants.E_NOTIMPL; }
        public int UnadviseHierarchyEvents(uint dwCookie) { return VSConstants.E_NOTIMPL; }
        public int Unused1() { return VSConstants.E_NOTIMPL; }
        public int Unused2() { return VSConstants.E_NOTIMPL; }
        public int Unused3() { return VSConstants.E_NOTIMPL; }
        public int Unused4() { return VSConstants.E_NOTIMPL; }
    }

    // Stand-in for the project enumerator IVsSolution.GetProjectEnum hands out: a snapshot, in order.
    internal sealed class HierarchyEnum : IEnumHierarchies
    {
        private readonly List<IVsHierarchy> list;
        private int next;

        public HierarchyEnum(List<IVsHierarchy> list)
        {
            this.list = list;
        }

        public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && next < list.Count)
            {
                rgelt[pceltFetched++] = list[next++];
            }
            return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public int Reset()
        {
            next = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Skip and Clone return E_NOTIMPL in this stub, unlike Visual Studio's project enumerator,
        /// which supports both.
        /// </summary>
        public int Skip(uint celt) { return VSConstants.E_NOTIMPL; }
        public int Clone(out IEnumHierarchies ppenum) { ppenum = null; return VSConstants.E_NOTIMPL; }
    }
}

// Stand-in for Visual Studio 2022's IDE part: the open-document service (IVsUIShellOpenDocument), used by the
// Pending Changes window's "Open", and the document window frames it hands out.
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class OpenDocumentService : IVsUIShellOpenDocument
    {
        private readonly StandInIde ide;

        public OpenDocumentService(StandInIde ide)
        {
            this.ide = ide;
        }

        /// <summary>
        /// Visual Studio also returns the owning hierarchy and its service provider; this stub
        /// leaves both null and ignores the logical view. It fills only the item id, which stays
        /// VSITEMID_NIL when no project holds the path, and the frame, and fails with E_FAIL on a
        /// missing file.
        /// </summary>
        public int OpenDocumentViaProject(string pszMkDocument, ref Guid rguidLogicalView, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP, out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame)
        {
            ppSP = null;
            ppHier = null;
            pitemid = VSConstants.VSITEMID_NIL;
            ppWindowFrame = null;
            string path = Paths.In(pszMkDocument);
            if (!System.IO.File.Exists(path))
            {
                return VSConstants.E_FAIL;
            }
            foreach (Project project in ide.Solution.Projects)
            {
                Item item = project.FindByPath(path);
                if (item != null)
                {
                    pitemid = item.Id;
                    break;
                }
            }
            ppWindowFrame = ide.Documents.Open(path).Frame;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every other member returns E_NOTIMPL with null or zero outputs, where the shell
        /// implements them.
        /// </summary>
        public int IsDocumentOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidLogicalView, uint grfIDO, out IVsUIHierarchy ppHierOpen, uint[] pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen) { ppHierOpen = null; ppWindowFrame = null; pfOpen = 0; return VSConstants.E_NOTIMPL; }
        public int IsDocumentInAProject(string pszMkDocument, out IVsUIHierarchy ppUIH, out uint pitemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP, out int pDocInProj) { ppUIH = null; pitemid = 0; ppSP = null; pDocInProj = 0; return VSConstants.E_NOTIMPL; }
        public int OpenStandardEditor(uint grfOpenStandard, string pszMkDocument, ref Guid rguidLogicalView, string pszOwnerCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting, Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp, out IVsWindowFrame ppWindowFrame) { ppWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int OpenStandardPreviewer(uint ospOpenDocPreviewer, string pszURL, VSPREVIEWRESOLUTION resolution, uint dwReserved) { return VSConstants.E_NOTIMPL; }
        public int GetStandardEditorFactory(uint dwReserved, ref Guid pguidEditorType, string pszMkDocument, ref Guid rguidLogicalView, out string pbstrPhysicalView, out IVsEditorFactory ppEF) { pbstrPhysicalView = null; ppEF = null; return VSConstants.E_NOTIMPL; }
        public int MapLogicalView(ref Guid rguidEditorType, ref Guid rguidLogicalView, out string pbstrPhysicalView) { pbstrPhysicalView = null; return VSConstants.E_NOTIMPL; }
        public int OpenSpecificEditor(uint grfOpenSpecific, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, string pszOwnerCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting, Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSPHierContext, out IVsWindowFrame ppWindowFrame) { ppWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int InitializeEditorInstance(uint grfIEI, IntPtr punkDocView, IntPtr punkDocData, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, string pszOwnerCaption, string pszEditorCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting, Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSPHierContext, ref Guid rguidCmdUI, out IVsWindowFrame ppWindowFrame) { ppWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int IsSpecificDocumentViewOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, uint grfIDO, out IVsUIHierarchy ppHierOpen, out uint pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen) { ppHierOpen = null; pitemidOpen = 0; ppWindowFrame = null; pfOpen = 0; return VSConstants.E_NOTIMPL; }
        public int OpenDocumentViaProjectWithSpecific(string pszMkDocument, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP, out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame) { ppSP = null; ppHier = null; pitemid = 0; ppWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int OpenCopyOfStandardEditor(IVsWindowFrame pWindowFrame, ref Guid rguidLogicalView, out IVsWindowFrame ppNewWindowFrame) { ppNewWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int GetFirstDefaultPreviewer(out string pbstrDefBrowserPath, out int pfIsInternalBrowser, out int pfIsSystemBrowser) { pbstrDefBrowserPath = null; pfIsInternalBrowser = 0; pfIsSystemBrowser = 0; return VSConstants.E_NOTIMPL; }
        public int SearchProjectsForRelativePath(uint grfRPS, string pszRelPath, string[] pbstrAbsPath) { return VSConstants.E_NOTIMPL; }
        public int AddStandardPreviewer(string pszExePath, string pszDisplayName, int fUseDDE, string pszDDEService, string pszDDETopicOpenURL, string pszDDEItemOpenURL, string pszDDETopicActivate, string pszDDEItemActivate, uint aspAddPreviewerFlags) { return VSConstants.E_NOTIMPL; }
    }

    // A document window: no form, only shown/hidden.
    internal sealed class DocumentFrame : WindowFrame
    {
        public DocumentFrame(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public bool Visible { get; private set; }

        /// <summary>
        /// Show and ShowNoActivate only set Visible; no window is created or activated.
        /// </summary>
        public override int Show() { Visible = true; return VSConstants.S_OK; }
        public override int ShowNoActivate() { Visible = true; return VSConstants.S_OK; }
        public override int Hide() { Visible = false; return VSConstants.S_OK; }
        public override int IsVisible() { return Visible ? VSConstants.S_OK : VSConstants.S_FALSE; }
    }
}

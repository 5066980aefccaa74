// Stand-in for Visual Studio 2022's IDE part: the Output window (SVsOutputWindow) and its panes; `output` prints them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class OutputWindow : IVsOutputWindow
    {
        private readonly List<KeyValuePair<Guid, OutputPane>> panes = new List<KeyValuePair<Guid, OutputPane>>();

        public List<OutputPane> Panes
        {
            get { lock (panes) { return panes.Select(p => p.Value).ToList(); } }
        }

        public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
        {
            Guid id = rguidPane;
            lock (panes)
            {
                if (!panes.Any(p => p.Key == id))
                {
                    panes.Add(new KeyValuePair<Guid, OutputPane>(id, new OutputPane(pszPaneName, fInitVisible != 0, fClearWithSolution != 0)));
                }
            }
            return VSConstants.S_OK;
        }

        public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
        {
            Guid id = rguidPane;
            lock (panes)
            {
                ppPane = panes.Where(p => p.Key == id).Select(p => p.Value).FirstOrDefault();
            }
            return ppPane == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int DeletePane(ref Guid rguidPane)
        {
            Guid id = rguidPane;
            lock (panes)
            {
                return panes.RemoveAll(p => p.Key == id) > 0 ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
            }
        }
    }

    internal sealed class OutputPane : IVsOutputWindowPane
    {
        private readonly StringBuilder text = new StringBuilder();
        private string name;

        public OutputPane(string name, bool visible, bool clearWithSolution)
        {
            this.name = name;
            Visible = visible;
            ClearWithSolution = clearWithSolution;
        }

        public bool Visible { get; private set; }
        public bool ClearWithSolution { get; }
        public string Name { get { lock (text) { return name; } } }
        public string Text { get { lock (text) { return text.ToString(); } } }

        public int OutputString(string pszOutputString)
        {
            lock (text)
            {
                text.Append(pszOutputString);
            }
            return VSConstants.S_OK;
        }

        public int OutputStringThreadSafe(string pszOutputString) { return OutputString(pszOutputString); }
        public int Clear() { lock (text) { text.Clear(); } return VSConstants.S_OK; }
        /// <summary>
        /// Activate and Hide only set Visible; no Output window is shown or brought forward.
        /// </summary>
        public int Activate() { Visible = true; return VSConstants.S_OK; }
        public int Hide() { Visible = false; return VSConstants.S_OK; }
        public int GetName(ref string pbstrPaneName) { pbstrPaneName = Name; return VSConstants.S_OK; }
        public int SetName(string pszPaneName) { lock (text) { name = pszPaneName; } return VSConstants.S_OK; }
        /// <summary>
        /// The task-list members return E_NOTIMPL and add nothing, where the real pane also puts
        /// task items in the Task List.
        /// </summary>
        public int FlushToTaskList() { return VSConstants.E_NOTIMPL; }
        public int OutputTaskItemString(string pszOutputString, VSTASKPRIORITY nPriority, VSTASKCATEGORY nCategory, string pszSubcategory, int nBitmap, string pszFilename, uint nLineNum, string pszTaskItemText) { return VSConstants.E_NOTIMPL; }
        public int OutputTaskItemStringEx(string pszOutputString, VSTASKPRIORITY nPriority, VSTASKCATEGORY nCategory, string pszSubcategory, int nBitmap, string pszFilename, uint nLineNum, string pszTaskItemText, string pszLookupKwd) { return VSConstants.E_NOTIMPL; }
    }
}

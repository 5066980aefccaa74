// Stand-in for Visual Studio 2022's IDE part: the selection service (SVsShellMonitorSelection) and the multiple
// selection Solution Explorer hands out (IVsMultiItemSelect).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class SelectionMonitor : IVsMonitorSelection
    {
        private readonly StandInIde ide;
        private readonly Dictionary<uint, IVsSelectionEvents> sinks = new Dictionary<uint, IVsSelectionEvents>();
        private uint nextCookie = 1;
        private IVsHierarchy hier;
        private uint itemid = VSConstants.VSITEMID_NIL;
        private IVsMultiItemSelect mis;

        public SelectionMonitor(StandInIde ide)
        {
            this.ide = ide;
        }

        public List<Tuple<IVsHierarchy, uint>> Selected { get; private set; } = new List<Tuple<IVsHierarchy, uint>>();

        // Fires OnSelectionChanged on every sink: one item, the solution node, nothing, or several items.
        public void Select(List<Tuple<IVsHierarchy, uint>> items)
        {
            IVsHierarchy oldHier = hier;
            uint oldItemid = itemid;
            IVsMultiItemSelect oldMis = mis;
            Selected = items;
            if (items.Count == 0)
            {
                hier = null;
                itemid = VSConstants.VSITEMID_NIL;
                mis = null;
            }
            else if (items.Count == 1)
            {
                hier = items[0].Item1;
                itemid = items[0].Item2;
                mis = null;
            }
            else
            {
                hier = null;
                itemid = VSConstants.VSITEMID_SELECTION;
                mis = new MultiItemSelect(items);
            }
            IVsSelectionEvents[] snapshot;
            lock (sinks)
            {
                snapshot = sinks.Values.ToArray();
            }
            foreach (IVsSelectionEvents sink in snapshot)
            {
                ide.Try("OnSelectionChanged", () => sink.OnSelectionChanged(oldHier, oldItemid, oldMis, null, hier, itemid, mis, null));
            }
        }

        // A removed item leaves the selection: the selection becomes empty.
        public void Forget(List<Tuple<IVsHierarchy, uint>> removed)
        {
            if (Selected.Any(removed.Contains))
            {
                Select(new List<Tuple<IVsHierarchy, uint>>());
            }
        }

        // Nothing is fired here: events start with the first `select`.
        public int AdviseSelectionEvents(IVsSelectionEvents pSink, out uint pdwCookie)
        {
            lock (sinks)
            {
                pdwCookie = nextCookie++;
                sinks[pdwCookie] = pSink;
            }
            return VSConstants.S_OK;
        }

        public int UnadviseSelectionEvents(uint dwCookie)
        {
            lock (sinks)
            {
                sinks.Remove(dwCookie);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// GetCurrentSelection returns E_NOTIMPL in this stub, unlike Visual Studio, which hands
        /// back the current hierarchy, item id and multiple selection. A package learns the
        /// selection here only through OnSelectionChanged.
        /// </summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC) { ppHier = IntPtr.Zero; pitemid = 0; ppMIS = null; ppSC = IntPtr.Zero; return VSConstants.E_NOTIMPL; }
        public int GetCurrentElementValue(uint elementid, out object pvarValue) { pvarValue = null; return VSConstants.E_NOTIMPL; }
        /// <summary>
        /// The command UI context methods return E_NOTIMPL and keep no contexts in this stub,
        /// unlike Visual Studio, which gives out cookies and tracks and sets active UI contexts.
        /// </summary>
        public int GetCmdUIContextCookie(ref Guid rguidCmdUI, out uint pdwCmdUICookie) { pdwCmdUICookie = 0; return VSConstants.E_NOTIMPL; }
        public int IsCmdUIContextActive(uint dwCmdUICookie, out int pfActive) { pfActive = 0; return VSConstants.E_NOTIMPL; }
        public int SetCmdUIContext(uint dwCmdUICookie, int fActive) { return VSConstants.E_NOTIMPL; }
    }

    internal sealed class MultiItemSelect : IVsMultiItemSelect
    {
        private readonly List<Tuple<IVsHierarchy, uint>> items;

        public MultiItemSelect(List<Tuple<IVsHierarchy, uint>> items)
        {
            this.items = items;
        }

        public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
        {
            pcItems = (uint)items.Count;
            pfSingleHierarchy = items.All(i => i.Item1 == items[0].Item1) ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        {
            for (int i = 0; i < cItems && i < items.Count; i++)
            {
                rgItemSel[i].pHier = items[i].Item1;
                rgItemSel[i].itemid = items[i].Item2;
            }
            return VSConstants.S_OK;
        }
    }
}

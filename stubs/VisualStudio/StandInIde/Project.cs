// Stand-in for Visual Studio 2022's IDE part: a loaded project (what a C# project system gives the SCC package):
// IVsHierarchy, IVsProject2 and IVsSccProject2 over the files of one project folder, with stable item ids and the
// glyphs Solution Explorer shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class Item
    {
        public uint Id;
        public string Name;
        public bool IsFolder;
        public Item Parent;
        public readonly List<Item> Children = new List<Item>();
        public VsStateIcon Glyph;
        public uint SccStatus;
        public bool HasGlyph;
    }

    internal sealed class Project : IVsHierarchy, IVsProject2, IVsSccProject2
    {
        public const uint Root = VSConstants.VSITEMID_ROOT;

        private readonly StandInIde ide;
        private readonly Dictionary<uint, Item> items = new Dictionary<uint, Item>();
        private uint nextId = 1;

        public Project(StandInIde ide, string solutionDir, string projectFile)
        {
            this.ide = ide;
            FilePath = projectFile;
            Dir = Path.GetDirectoryName(projectFile).Replace('\\', '/');
            Name = Path.GetFileNameWithoutExtension(projectFile);
            FolderName = Path.GetFileName(Dir);
            UniqueName = FolderName + "\\" + Path.GetFileName(projectFile);
            RootItem = new Item { Id = Root, Name = Name, IsFolder = true };
            items[Root] = RootItem;
            SolutionFolder.LoadItems(this, RootItem, Dir);
        }

        public string Name { get; }
        public string FolderName { get; }
        public string Dir { get; }
        public string FilePath { get; }
        public string UniqueName { get; }
        public Item RootItem { get; }

        // The four SetSccLocation strings, kept in the .sln, and whether the SCC manager registered it.
        public string[] SccLocation = { "", "", "", "" };
        public bool Registered;
        public bool IsBound => SccLocation.Any(s => !string.IsNullOrEmpty(s));

        // ---- the item tree (changed on the UI thread only, under the model lock) ----

        public Item NewItem(Item parent, string name, bool folder)
        {
            lock (Solution.ModelLock)
            {
                Item item = new Item { Id = nextId++, Name = name, IsFolder = folder, Parent = parent };
                items[item.Id] = item;
                Insert(parent, item);
                return item;
            }
        }

        public void RemoveItem(Item item)
        {
            lock (Solution.ModelLock)
            {
                item.Parent.Children.Remove(item);
                foreach (Item i in Flatten(item))
                {
                    items.Remove(i.Id);
                }
            }
        }

        public void RenameItem(Item item, string newName)
        {
            lock (Solution.ModelLock)
            {
                item.Parent.Children.Remove(item);
                item.Name = newName;
                Insert(item.Parent, item);
            }
        }

        private static void Insert(Item parent, Item item)
        {
            int at = parent.Children.FindIndex(c => c.IsFolder == item.IsFolder ? string.CompareOrdinal(c.Name, item.Name) > 0 : !c.IsFolder);
            parent.Children.Insert(at < 0 ? parent.Children.Count : at, item);
        }

        public static IEnumerable<Item> Flatten(Item item)
        {
            yield return item;
            foreach (Item child in item.Children.ToArray())
            {
                foreach (Item i in Flatten(child))
                {
                    yield return i;
                }
            }
        }

        // All items in depth-first pre-order, the root first (a snapshot).
        public List<Item> Items()
        {
            lock (Solution.ModelLock)
            {
                return Flatten(RootItem).ToList();
            }
        }

        public Item Find(uint id)
        {
            lock (Solution.ModelLock)
            {
                items.TryGetValue(id, out Item item);
                return item;
            }
        }

        public Item FindByPath(string path)
        {
            lock (Solution.ModelLock)
            {
                return items.Values.FirstOrDefault(i => Paths.Same(PathOf(i), path));
            }
        }

        // The full path in '/' form: the project file for the root, no trailing separator for folders.
        public string PathOf(Item item)
        {
            if (item.Id == Root)
            {
                return FilePath;
            }
            string path = item.Name;
            for (Item p = item.Parent; p != null && p.Id != Root; p = p.Parent)
            {
                path = p.Name + "/" + path;
            }
            return Dir + "/" + path;
        }

        // The path as IDE commands name it: ProjA/Sub/File.cs
        public string RelativeName(Item item)
        {
            return item.Id == Root ? FolderName : FolderName + PathOf(item).Substring(Dir.Length);
        }

        // ---- IVsHierarchy ----

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            lock (Solution.ModelLock)
            {
                if (!items.TryGetValue(itemid, out Item item))
                {
                    return VSConstants.E_INVALIDARG;
                }
                // Only these properties are answered; a project system answers many more, and
                // every other one gives DISP_E_MEMBERNOTFOUND here.
                switch (propid)
                {
                    case (int)__VSHPROPID.VSHPROPID_Parent:
                        pvar = item.Parent == null ? -1 : (int)item.Parent.Id;
                        return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_FirstChild:
                        pvar = item.Children.Count == 0 ? -1 : (int)item.Children[0].Id;
                        return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_NextSibling:
                        int at = item.Parent == null ? -1 : item.Parent.Children.IndexOf(item);
                        pvar = at < 0 || at + 1 >= item.Parent.Children.Count ? -1 : (int)item.Parent.Children[at + 1].Id;
                        return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_Name:
                        pvar = item.Name;
                        return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_Expandable:
                    case (int)__VSHPROPID2.VSHPROPID_Container:
                        pvar = item.IsFolder;
                        return VSConstants.S_OK;
                    case (int)__VSHPROPID.VSHPROPID_IsNonMemberItem:
                        pvar = false;
                        return VSConstants.S_OK;
                    default:
                        return VSConstants.DISP_E_MEMBERNOTFOUND;
                }
            }
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            Item item = Find(itemid);
            pbstrName = item == null ? null : Paths.Out(PathOf(item));
            return item == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        /// <summary>
        /// Sites, closing, GUID properties, nested hierarchies, ParseCanonicalName and hierarchy
        /// events only return E_NOTIMPL here, where a project system implements them, so no
        /// hierarchy events are ever raised.
        /// </summary>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) { return VSConstants.E_NOTIMPL; }
        public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) { ppSP = null; return VSConstants.E_NOTIMPL; }
        public int QueryClose(out int pfCanClose) { pfCanClose = 0; return VSConstants.E_NOTIMPL; }
        public int Close() { return VSConstants.E_NOTIMPL; }
        public int GetGuidProperty(uint itemid, int propid, out Guid pguid) { pguid = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid) { return VSConstants.E_NOTIMPL; }
        public int SetProperty(uint itemid, int propid, object var) { return VSConstants.E_NOTIMPL; }
        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested) { ppHierarchyNested = IntPtr.Zero; pitemidNested = 0; return VSConstants.E_NOTIMPL; }
        public int ParseCanonicalName(string pszName, out uint pitemid) { pitemid = 0; return VSConstants.E_NOTIMPL; }
        public int Unused0() { return VSConstants.E_NOTIMPL; }
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie) { pdwCookie = 0; return VSConstants.E_NOTIMPL; }
        public int UnadviseHierarchyEvents(uint dwCookie) { return VSConstants.E_NOTIMPL; }
        public int Unused1() { return VSConstants.E_NOTIMPL; }
        public int Unused2() { return VSConstants.E_NOTIMPL; }
        public int Unused3() { return VSConstants.E_NOTIMPL; }
        public int Unused4() { return VSConstants.E_NOTIMPL; }

        // ---- IVsProject / IVsProject2 ----

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            return GetCanonicalName(itemid, out pbstrMkDocument);
        }

        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            Item item = FindByPath(pszMkDocument);
            pfFound = item == null ? 0 : 1;
            pitemid = item == null ? VSConstants.VSITEMID_NIL : item.Id;
            if (item != null && pdwPriority != null && pdwPriority.Length > 0)
            {
                pdwPriority[0] = VSDOCUMENTPRIORITY.DP_Standard;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Opening, adding and removing items through IVsProject only return E_NOTIMPL here, unlike
        /// a project system; the tree changes only through NewItem, RemoveItem and RenameItem.
        /// </summary>
        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) { ppWindowFrame = null; return VSConstants.E_NOTIMPL; }
        public int GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) { ppSP = null; return VSConstants.E_NOTIMPL; }
        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName) { pbstrItemName = null; return VSConstants.E_NOTIMPL; }
        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) { return VSConstants.E_NOTIMPL; }
        public int RemoveItem(uint dwReserved, uint itemid, out int pfResult) { pfResult = 0; return VSConstants.E_NOTIMPL; }
        public int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) { ppWindowFrame = null; return VSConstants.E_NOTIMPL; }

        // ---- IVsSccProject2 ----

        public int GetSccFiles(uint itemid, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            Item item = Find(itemid);
            if (item == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            Fill(pCaStringsOut, pCaFlagsOut, item.Id == Root || !item.IsFolder ? new[] { Paths.Out(PathOf(item)) } : new string[0]);
            return VSConstants.S_OK;
        }

        public int GetSccSpecialFiles(uint itemid, string pszSccFile, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            Fill(pCaStringsOut, pCaFlagsOut, new string[0]);
            return VSConstants.S_OK;
        }

        // A CoTaskMem array of CoTaskMem strings (Auto: Mono reads them back as UTF-8); never a null array, even
        // for no elements, since the package reads element 0 without looking at the count.
        private static void Fill(CALPOLESTR[] strings, CADWORD[] flags, string[] values)
        {
            if (strings != null && strings.Length > 0)
            {
                IntPtr block = Marshal.AllocCoTaskMem(IntPtr.Size * Math.Max(values.Length, 1));
                Marshal.WriteIntPtr(block, IntPtr.Zero);
                for (int i = 0; i < values.Length; i++)
                {
                    Marshal.WriteIntPtr(block, i * IntPtr.Size, Marshal.StringToCoTaskMemAuto(values[i]));
                }
                strings[0].cElems = (uint)values.Length;
                strings[0].pElems = block;
            }
            if (flags != null && flags.Length > 0)
            {
                flags[0].cElems = 0;
                flags[0].pElems = IntPtr.Zero;
            }
        }

        public int SccGlyphChanged(int cAffectedNodes, uint[] rgitemidAffectedNodes, VsStateIcon[] rgsiNewGlyphs, uint[] rgdwNewSccStatus)
        {
            if (cAffectedNodes == 0)
            {
                // As Visual Studio does: ask the active provider for the glyphs of all items.
                AskGlyphs(Items().Where(i => i.Id == Root || !i.IsFolder).ToList());
                return VSConstants.S_OK;
            }
            lock (Solution.ModelLock)
            {
                for (int i = 0; i < cAffectedNodes; i++)
                {
                    if (items.TryGetValue(rgitemidAffectedNodes[i], out Item item))
                    {
                        item.Glyph = rgsiNewGlyphs[i];
                        item.SccStatus = rgdwNewSccStatus != null ? rgdwNewSccStatus[i] : 0;
                        item.HasGlyph = true;
                    }
                }
            }
            return VSConstants.S_OK;
        }

        // The active provider's glyphs for these items (GetSccGlyph), as Solution Explorer asks when it first shows them.
        public void AskGlyphs(List<Item> asked)
        {
            VsStateIcon[] glyphs = ide.Scc.GetGlyphs(asked.Select(i => Paths.Out(PathOf(i))).ToArray(), out uint[] status);
            if (glyphs == null)
            {
                return;
            }
            lock (Solution.ModelLock)
            {
                for (int i = 0; i < asked.Count; i++)
                {
                    asked[i].Glyph = glyphs[i];
                    asked[i].SccStatus = status[i];
                    asked[i].HasGlyph = true;
                }
            }
        }

        // As Visual Studio's project systems (MPF ProjectNode) do: only stores the strings (into the .sln at once). The
        // project registers with the SCC manager when it is loaded with a stored location (CreateProject),
        // not here: the caller is the provider, which binds the project itself. A bound project counts as registered,
        // so that closing it unregisters it.
        public int SetSccLocation(string pszSccProjectName, string pszSccAuxPath, string pszSccLocalPath, string pszSccProvider)
        {
            SccLocation = new[] { pszSccProjectName ?? "", pszSccAuxPath ?? "", pszSccLocalPath ?? "", pszSccProvider ?? "" };
            ide.Persistence.WriteSccLocation(this);
            Registered = IsBound;
            return VSConstants.S_OK;
        }
    }
}

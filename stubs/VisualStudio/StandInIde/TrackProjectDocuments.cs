// Stand-in for Visual Studio 2022's IDE part: project document tracking (SVsTrackProjectDocuments). Here the IDE's
// own file commands (add, rename, remove) fan the query and after events out to the advised sinks, as a project
// system's calls through IVsTrackProjectDocuments2 would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class TrackProjectDocuments : IVsTrackProjectDocuments2
    {
        private readonly StandInIde ide;
        private readonly Dictionary<uint, IVsTrackProjectDocumentsEvents2> sinks = new Dictionary<uint, IVsTrackProjectDocumentsEvents2>();
        private uint nextCookie = 1;

        public TrackProjectDocuments(StandInIde ide)
        {
            this.ide = ide;
        }

        private IVsTrackProjectDocumentsEvents2[] Sinks()
        {
            lock (sinks)
            {
                return sinks.Values.ToArray();
            }
        }

        // A failure HRESULT from a sink means "no objection"; otherwise a sink's "not OK" wins.
        private delegate int Query<T>(IVsTrackProjectDocumentsEvents2 sink, T[] summary, T[] results);

        private bool Ask<T>(string call, int count, T ok, Query<T> query, out T[] results)
        {
            T[] merged = Enumerable.Repeat(ok, count).ToArray();
            bool summaryOk = true;
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks())
            {
                T[] summary = { ok };
                T[] each = Enumerable.Repeat(ok, count).ToArray();
                int hr = VSConstants.E_FAIL;
                ide.Try(call, () => hr = query(sink, summary, each));
                if (hr >= 0)
                {
                    summaryOk &= summary[0].Equals(ok);
                    for (int i = 0; i < count; i++)
                    {
                        merged[i] = each[i].Equals(ok) ? merged[i] : each[i];
                    }
                }
            }
            results = merged;
            return summaryOk;
        }

        // `add`: query, create the file and the item, then tell the sinks.
        public void Add(Project project, Item folder, string name, string text)
        {
            string path = project.PathOf(folder).TrimEnd('/');
            path = (folder.Id == Project.Root ? project.Dir : path) + "/" + name;
            string[] files = { Paths.Out(path) };
            if (!Ask("OnQueryAddFiles", 1, VSQUERYADDFILERESULTS.VSQUERYADDFILERESULTS_AddOK,
                (s, summary, results) => s.OnQueryAddFiles(project, 1, files, new[] { VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags }, summary, results),
                out VSQUERYADDFILERESULTS[] res) || res[0] != VSQUERYADDFILERESULTS.VSQUERYADDFILERESULTS_AddOK)
            {
                throw new CommandException("add refused");
            }
            if (!File.Exists(path))
            {
                File.WriteAllText(path, text == null ? "" : text + "\n");
            }
            project.NewItem(folder, name, false);
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks())
            {
                ide.Try("OnAfterAddFilesEx", () => sink.OnAfterAddFilesEx(1, 1, new IVsProject[] { project }, new[] { 0 }, files, new[] { VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags }));
            }
        }

        // `rename`: within the same folder; the item keeps its id.
        public void Rename(Project project, Item item, string newName)
        {
            string oldPath = project.PathOf(item);
            string newPath = Path.GetDirectoryName(oldPath).Replace('\\', '/') + "/" + newName;
            string[] olds = { Paths.Out(oldPath) };
            string[] news = { Paths.Out(newPath) };
            if (!Ask("OnQueryRenameFiles", 1, VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK,
                (s, summary, results) => s.OnQueryRenameFiles(project, 1, olds, news, new[] { VSQUERYRENAMEFILEFLAGS.VSQUERYRENAMEFILEFLAGS_NoFlags }, summary, results),
                out VSQUERYRENAMEFILERESULTS[] res) || res[0] != VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK)
            {
                throw new CommandException("rename refused");
            }
            File.Move(oldPath, newPath);
            project.RenameItem(item, newName);
            ide.Documents.Renamed(oldPath, newPath);
            foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks())
            {
                ide.Try("OnAfterRenameFiles", () => sink.OnAfterRenameFiles(1, 1, new IVsProject[] { project }, new[] { 0 }, olds, news, new[] { VSRENAMEFILEFLAGS.VSRENAMEFILEFLAGS_NoFlags }));
            }
        }

        // `remove`: one or more files, possibly across projects; returns the number deleted.
        public int Remove(List<Tuple<Project, Item>> targets)
        {
            string[] all = targets.Select(t => Paths.Out(t.Item1.PathOf(t.Item2))).ToArray();
            bool bulk = all.Length > 1;
            if (bulk)
            {
                foreach (IVsTrackProjectDocumentsEvents3 sink in Sinks().OfType<IVsTrackProjectDocumentsEvents3>())
                {
                    ide.Try("HandsOffFiles", () => sink.HandsOffFiles(0, all.Length, all));
                }
            }
            List<Tuple<Project, Item, string>> deleted = new List<Tuple<Project, Item, string>>();
            foreach (IGrouping<Project, Tuple<Project, Item>> group in targets.GroupBy(t => t.Item1))
            {
                Project project = group.Key;
                List<Tuple<Project, Item>> mine = group.ToList();
                string[] files = mine.Select(t => Paths.Out(project.PathOf(t.Item2))).ToArray();
                VSQUERYREMOVEFILEFLAGS[] flags = Enumerable.Repeat(VSQUERYREMOVEFILEFLAGS.VSQUERYREMOVEFILEFLAGS_NoFlags, files.Length).ToArray();
                bool summaryOk = Ask("OnQueryRemoveFiles", files.Length, VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK,
                    (s, summary, results) => s.OnQueryRemoveFiles(project, files.Length, files, flags, summary, results),
                    out VSQUERYREMOVEFILERESULTS[] res);
                for (int i = 0; summaryOk && i < mine.Count; i++)
                {
                    if (res[i] == VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK)
                    {
                        string path = project.PathOf(mine[i].Item2);
                        File.Delete(path);
                        ide.Documents.Discard(path);
                        project.RemoveItem(mine[i].Item2);
                        deleted.Add(Tuple.Create(project, mine[i].Item2, Paths.Out(path)));
                    }
                }
            }
            if (deleted.Count > 0)
            {
                Project[] projects = deleted.Select(t => t.Item1).Distinct().ToArray();
                IVsProject[] rgProjects = projects.Cast<IVsProject>().ToArray();
                int[] first = projects.Select(p => deleted.FindIndex(t => t.Item1 == p)).ToArray();
                string[] files = deleted.Select(t => t.Item3).ToArray();
                VSREMOVEFILEFLAGS[] flags = Enumerable.Repeat(VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags, files.Length).ToArray();
                foreach (IVsTrackProjectDocumentsEvents2 sink in Sinks())
                {
                    ide.Try("OnAfterRemoveFiles", () => sink.OnAfterRemoveFiles(projects.Length, files.Length, rgProjects, first, files, flags));
                }
                ide.Selection.Forget(deleted.Select(t => Tuple.Create((IVsHierarchy)t.Item1, t.Item2.Id)).ToList());
            }
            if (bulk)
            {
                foreach (IVsTrackProjectDocumentsEvents3 sink in Sinks().OfType<IVsTrackProjectDocumentsEvents3>())
                {
                    ide.Try("HandsOnFiles", () => sink.HandsOnFiles(all.Length, all));
                }
            }
            return deleted.Count;
        }

        public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie)
        {
            lock (sinks)
            {
                pdwCookie = nextCookie++;
                sinks[pdwCookie] = pEventSink;
            }
            return VSConstants.S_OK;
        }

        public int UnadviseTrackProjectDocumentsEvents(uint dwCookie)
        {
            lock (sinks)
            {
                sinks.Remove(dwCookie);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Batching is not done here: these return E_NOTIMPL, unlike Visual Studio, which holds
        /// events between BeginBatch and EndBatch and sends them together.
        /// </summary>
        public int BeginBatch() { return VSConstants.E_NOTIMPL; }
        public int EndBatch() { return VSConstants.E_NOTIMPL; }
        public int Flush() { return VSConstants.E_NOTIMPL; }
        /// <summary>
        /// A project system's own reports of adds, renames, removals and status changes go nowhere
        /// here: each returns E_NOTIMPL and no sink hears of them, unlike Visual Studio, which
        /// passes them on to the advised sinks.
        /// </summary>
        public int OnQueryAddFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags, VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnAfterAddFilesEx(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnAfterAddFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments) { return VSConstants.E_NOTIMPL; }
        public int OnAfterAddDirectoriesEx(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSADDDIRECTORYFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnAfterAddDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments) { return VSConstants.E_NOTIMPL; }
        public int OnAfterRemoveFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSREMOVEFILEFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnAfterRemoveDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSREMOVEDIRECTORYFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnQueryRenameFiles(IVsProject pProject, int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEFILEFLAGS[] rgFlags, VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnQueryRenameFile(IVsProject pProject, string pszMkOldName, string pszMkNewName, VSRENAMEFILEFLAGS flags, out int pfRenameCanContinue) { pfRenameCanContinue = 0; return VSConstants.E_NOTIMPL; }
        public int OnAfterRenameFiles(IVsProject pProject, int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSRENAMEFILEFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnAfterRenameFile(IVsProject pProject, string pszMkOldName, string pszMkNewName, VSRENAMEFILEFLAGS flags) { return VSConstants.E_NOTIMPL; }
        public int OnQueryRenameDirectories(IVsProject pProject, int cDirs, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags, VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult, VSQUERYRENAMEDIRECTORYRESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnAfterRenameDirectories(IVsProject pProject, int cDirs, string[] rgszMkOldNames, string[] rgszMkNewNames, VSRENAMEDIRECTORYFLAGS[] rgFlags) { return VSConstants.E_NOTIMPL; }
        public int OnQueryAddDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSQUERYADDDIRECTORYFLAGS[] rgFlags, VSQUERYADDDIRECTORYRESULTS[] pSummaryResult, VSQUERYADDDIRECTORYRESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnQueryRemoveFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags, VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnQueryRemoveDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags, VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult, VSQUERYREMOVEDIRECTORYRESULTS[] rgResults) { return VSConstants.E_NOTIMPL; }
        public int OnAfterSccStatusChanged(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, uint[] rgdwSccStatus) { return VSConstants.E_NOTIMPL; }
    }
}

// Stand-in for Visual Studio 2022's IDE part: the open documents (running document table and editors, reduced to a
// path, pending text and a dirty flag) with query-edit before the first change and query-save before a save,
// both asked of the active provider's IVsQueryEditQuerySave2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class Document
    {
        public string Path;
        public string Text;
        public bool Dirty;
        public DocumentFrame Frame;
    }

    internal sealed class Documents
    {
        private readonly StandInIde ide;
        private readonly List<Document> open = new List<Document>();

        public Documents(StandInIde ide)
        {
            this.ide = ide;
        }

        public List<Document> All => open.ToList();

        public Document Find(string path) => open.FirstOrDefault(d => Paths.Same(d.Path, path));

        // Opens the file clean, if it is not open yet.
        public Document Open(string path)
        {
            Document doc = Find(path);
            if (doc == null)
            {
                doc = new Document { Path = Paths.In(path), Text = File.ReadAllText(Paths.In(path)) };
                doc.Frame = new DocumentFrame(doc);
                open.Add(doc);
            }
            return doc;
        }

        // `edit`: the first change to a clean document is queried; a later change to a dirty one is not.
        public void Edit(string path, string line)
        {
            if (!File.Exists(path))
            {
                throw new CommandException("no such file: " + path);
            }
            Document doc = Open(path);
            if (!doc.Dirty)
            {
                IVsQueryEditQuerySave2 qeqs = ide.Scc.QueryEditQuerySave;
                if (qeqs != null)
                {
                    qeqs.QueryEditFiles(0, 1, new[] { Paths.Out(doc.Path) }, null, null, out uint verdict, out uint moreInfo);
                    ide.Out.WriteLine("verdict " + Name(typeof(tagVSQueryEditResult), verdict) + ", more info " + Flags(typeof(tagVSQueryEditResultFlags), moreInfo));
                    if (verdict != (uint)tagVSQueryEditResult.QER_EditOK)
                    {
                        throw new CommandException("edit refused");
                    }
                }
                doc.Dirty = true;
            }
            if (line != null)
            {
                // Edits only append one line to the pending text; there is no editor buffer behind
                // the document, unlike a real editor.
                doc.Text += (doc.Text.Length > 0 && !doc.Text.EndsWith("\n") ? "\n" : "") + line + "\n";
            }
        }

        // `save` and SaveSolutionElement: one query for all the files, then the writes. False when a save was
        // cancelled, needs save-as, or failed.
        public bool Save(List<Document> docs)
        {
            docs = docs.Where(d => d.Dirty).ToList();
            if (docs.Count == 0)
            {
                return true;
            }
            uint result = (uint)tagVSQuerySaveResult.QSR_SaveOK;
            IVsQueryEditQuerySave2 qeqs = ide.Scc.QueryEditQuerySave;
            if (qeqs != null)
            {
                qeqs.QuerySaveFiles(0, docs.Count, docs.Select(d => Paths.Out(d.Path)).ToArray(), null, null, out result);
                ide.Out.WriteLine("query-save " + Name(typeof(tagVSQuerySaveResult), result));
            }
            switch ((tagVSQuerySaveResult)result)
            {
                case tagVSQuerySaveResult.QSR_SaveOK:
                    bool ok = true;
                    foreach (Document doc in docs)
                    {
                        if (File.Exists(doc.Path) && (File.GetAttributes(doc.Path) & FileAttributes.ReadOnly) != 0)
                        {
                            ide.Out.WriteLine("cannot save " + doc.Path + ": the file is read-only");
                            ok = false;
                            continue;
                        }
                        File.WriteAllText(doc.Path, doc.Text);
                        doc.Dirty = false;
                        ide.Out.WriteLine("saved " + doc.Path);
                    }
                    return ok;
                case tagVSQuerySaveResult.QSR_NoSave_Continue:
                    ide.Out.WriteLine("not saved (the documents stay dirty)");
                    return true;
                case tagVSQuerySaveResult.QSR_ForceSaveAs:
                    ide.Out.WriteLine("save-as required: not saved");
                    return false;
                default:
                    ide.Out.WriteLine("save cancelled");
                    return false;
            }
        }

        public void Renamed(string oldPath, string newPath)
        {
            Document doc = Find(oldPath);
            if (doc != null)
            {
                doc.Path = newPath;
            }
        }

        public void Discard(string path)
        {
            open.RemoveAll(d => Paths.Same(d.Path, path));
        }

        // On close: unsaved documents are discarded; returns how many.
        public int DiscardAll()
        {
            // Unlike Visual Studio, which asks whether to save changed documents before closing,
            // this drops every document unasked and only counts the dirty ones.
            int dirty = open.Count(d => d.Dirty);
            open.Clear();
            return dirty;
        }

        private static string Name(Type enumType, uint value) => Enum.GetName(enumType, (int)value) is string n ? n + " (" + value + ")" : value.ToString();

        private static string Flags(Type enumType, uint value)
        {
            if (value == 0)
            {
                return "0";
            }
            List<string> names = new List<string>();
            foreach (object v in Enum.GetValues(enumType))
            {
                uint bit = Convert.ToUInt32(v);
                if (bit != 0 && (value & bit) == bit)
                {
                    names.Add(Enum.GetName(enumType, v) + " " + bit);
                }
            }
            return string.Join(", ", names) + " (" + value + ")";
        }
    }
}

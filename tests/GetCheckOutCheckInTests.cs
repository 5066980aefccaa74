/*
 * Covers getting, checking out, checking in and undoing check outs on the added demo solution,
 * plus cancelled dialogs and batched operations. LocalCopies supplies two helpers. Stale makes a
 * local copy differ from the repository while staying read-only. Has matches output lines by
 * prefix and suffix. Repository records are folders whose numbered files hold revisions and whose
 * meta file logs actions, so tests read revision "2" or meta entries to tell whether a commit
 * happened. Options are set on the Demo before the IDE starts, and dialogs are driven by window
 * title and control label.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    internal static class LocalCopies
    {
        /// <summary>A local copy that differs from the repository but is still read-only (as after a lost edit).</summary>
        public static void Stale(this Demo demo, string item)
        {
            // The read-only flag is cleared to allow the write and set again afterwards, so the
            // file still looks untouched by the user.
            File.SetAttributes(demo.PathOf(item), FileAttributes.Normal);
            demo.Write(item, "stale\n");
            File.SetAttributes(demo.PathOf(item), FileAttributes.ReadOnly);
        }

        /// <summary>
        /// True when any line both starts with start and ends with end; an empty list gives false.
        /// </summary>
        public static bool Has(this List<string> lines, string start, string end) => lines.Any(line => line.StartsWith(start) && line.EndsWith(end));
    }

    /// <summary>Get latest version: the Get dialog, recursive get, get everything on open.</summary>
    public class GetLatestTests
    {
        [Fact]
        public void GetDialogReplacesTheSelectedFilesWithTheRepositoryVersion()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                demo.Stale("ProjA/A.cs");
                demo.Stale("ProjB/B.cs");
                // Both files are made stale and both selected, so the Get dialog must replace each
                // one.
                ide.Run("select ProjA/A.cs ProjB/B.cs");

                ide.RunAnswering("cmd Get", "Get", "Get");

                Assert.Equal("class A {}\n", demo.Read("ProjA/A.cs"));
                Assert.Equal("class B {}\n", demo.Read("ProjB/B.cs"));
                // Get restores the read-only flag along with the content.
                Assert.True(demo.IsReadOnly("ProjB/B.cs"));
                Assert.Contains("Checked in", ide.Glyph("ProjB/B.cs"));
                Assert.Contains("Get processing complete.", ide.Output());
            }
        }

        [Fact]
        public void GetLatestRecursiveGetsEveryFileOfTheSelectedProjectWithoutADialog()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                demo.Stale("ProjA/A.cs");
                demo.Stale("ProjA/Sub/S.cs");
                demo.Stale("ProjB/B.cs");
                // Selecting ProjA limits the recursive get to that project, including its Sub
                // folder.
                ide.Run("select ProjA");

                ide.Run("cmd GetLatestRecursive");

                Assert.Equal("class A {}\n", demo.Read("ProjA/A.cs"));
                Assert.Equal("class S {}\n", demo.Read("ProjA/Sub/S.cs"));
                // B.cs belongs to ProjB, outside the selection, so it keeps its stale text.
                Assert.Equal("stale\n", demo.Read("ProjB/B.cs"));
            }
        }

        [Fact]
        public void GetEverythingOnOpenGetsTheSolutionWhenItOpens()
        {
            Demo demo = new Demo();
            // The first session adds the solution and is closed at once, so the next start opens a
            // solution that is already controlled.
            Controlled.Start(demo).Dispose();
            demo.Stale("ProjA/Sub/S.cs");
            demo.Stale("ProjB/B.cs");
            // The option is set between sessions, before the start that must apply it.
            demo.Option("GetEverythingOnOpen", 1);

            using (Ide ide = demo.Start())
            {
                // No command runs, so the files are corrected by opening alone.
                Assert.Equal("class S {}\n", demo.Read("ProjA/Sub/S.cs"));
                Assert.Equal("class B {}\n", demo.Read("ProjB/B.cs"));
                Assert.Contains("Get processing complete.", ide.Output());
            }
        }
    }

    /// <summary>Check out: the Check Out dialog, on edit and on save for each option, and its failure.</summary>
    public class CheckOutTests
    {
        [Fact]
        public void CheckOutDialogChecksOutTheSelectedFilesWithTheComment()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs ProjB/B.cs");

                ide.Begin("cmd CheckOut");
                // Type fills the _textBoxComments box before Check Out is clicked, and meta later
                // shows that comment.
                ide.Type("Check Out", "_textBoxComments", "start work");
                ide.Click("Check Out", "Check Out");
                ide.End();

                Assert.False(demo.IsReadOnly("ProjA/A.cs"));
                Assert.False(demo.IsReadOnly("ProjB/B.cs"));
                Assert.Contains("Checked out", ide.Glyph("ProjB/B.cs"));
                Assert.True(ide.Output().Has("Check out | OK | Check Out ", @"ProjA\A.cs successfully."));
                Assert.Contains("\tcheckout\tstart work", Controlled.Meta(demo, "ProjB/B.cs"));
                // Meta logs the checkout with its comment, plus an out entry marking the file as
                // checked out.
                Assert.Contains("\nout\t", Controlled.Meta(demo, "ProjB/B.cs"));
            }
        }

        // The dialog shows for "Prompt for check out", not for "Check Out automatically".
        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public void EditingACheckedInFileChecksItOutForEachOnEditOption(int onEdit, bool dialog)
        {
            Demo demo = new Demo();
            demo.Option("OnEdit", onEdit);
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Begin("edit ProjA/A.cs \"// mine\"");
                // Only the prompting option raises the dialog, and clicking Check Out there
                // accepts it.
                if (dialog)
                {
                    ide.Click("Check Out", "Check Out");
                }

                // Both options end with the same edit verdict and check out; only the dialog
                // differs.
                Assert.Contains("verdict QER_EditOK (0), more info QER_MaybeCheckedout 1 (1)", ide.End());
                Assert.False(demo.IsReadOnly("ProjA/A.cs"));
                Assert.Contains("Checked out", ide.Glyph("ProjA/A.cs"));
            }
        }

        // "Do Nothing" on edit leaves an in-memory edit; saving it follows the On Save option.
        [Theory]
        [InlineData(0, false, true)]
        [InlineData(1, true, true)]
        [InlineData(2, false, false)]
        public void SavingAnInMemoryEditFollowsTheOnSaveOption(int onSave, bool dialog, bool saved)
        {
            Demo demo = new Demo();
            demo.Option("OnEdit", 3);
            demo.Option("AllowItemsToBeEdited", 1);
            demo.Option("OnSave", onSave);
            using (Ide ide = Controlled.Start(demo))
            {
                // The edit options let the edit stay in memory, as the QER_InMemoryEdit verdict
                // shows, while the file on disk stays read-only.
                Assert.Contains("verdict QER_EditOK (0), more info QER_InMemoryEdit 4 (4)", ide.Run("edit ProjA/A.cs \"// mine\""));
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));

                // Begin is used because one OnSave value raises a Check Out dialog that must be
                // clicked before End.
                ide.Begin("save");
                if (dialog)
                {
                    ide.Click("Check Out", "Check Out");
                }
                List<string> lines = ide.End();

                // The saved flag drives four checks together. For the row (2, false, false), no
                // dialog shows, the save does not end ok, and the disk text and glyph are
                // unchanged. The save is answered with QSR_ForceSaveAs instead.
                Assert.Equal(saved, lines.Last() == "ok");
                Assert.Equal(saved, demo.Read("ProjA/A.cs").Contains("// mine"));
                Assert.Equal(saved, ide.Glyph("ProjA/A.cs").Contains("Checked out"));
                Assert.Equal(!saved, lines.Contains("query-save QSR_ForceSaveAs (2)"));
            }
        }

        [Fact]
        public void CheckOutOfAFileLockedByAnotherUserFailsAndTheEditCanBeRefused()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Marks the file as checked out by bob in its record, and the check out below
                // fails against that entry.
                File.AppendAllText(Path.Combine(Controlled.Record(demo, "ProjB/B.cs"), "meta"), "out\tbob\t1\t1\n");
                ide.Run("select ProjB/B.cs");

                ide.Begin("cmd CheckOut");
                ide.Click("Check Out", "Check Out");
                // The failure raises a Checkout Error box that must be dismissed before End.
                ide.Click("Checkout Error", "OK");
                ide.End();

                Assert.Contains("Checkout failed: File is checked out by another user\tAll other checkouts were aborted.", ide.Output());
                // A failed check out leaves the file read-only.
                Assert.True(demo.IsReadOnly("ProjB/B.cs"));

                // Editing retries the check out; after the same error, answering No to Edit Local
                // File refuses the edit.
                ide.Begin("edit ProjB/B.cs \"// mine\"");
                ide.Click("Check Out", "Check Out");
                ide.Click("Checkout Error", "OK");
                ide.Click("Edit Local File", "No");
                Assert.Equal("error: edit refused", ide.End().Last());
            }
        }
    }

    /// <summary>Check in: the Check In dialog with a comment and new files, keep checked out, on close, missing files.</summary>
    public class CheckInTests
    {
        [Fact]
        public void CheckInDialogCommitsEditsAndAddsNewFilesWithTheComment()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Edit accepts the Check Out prompt, so A.cs is checked out with the appended
                // text.
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                ide.Run("add ProjA/New.cs \"class N {}\"");
                ide.Run("select ProjA/A.cs ProjA/New.cs");

                ide.Begin("cmd CheckIn");
                ide.Type("Check In", "_textBoxComments", "my change");
                ide.Click("Check In", "Check In");
                ide.End();

                List<string> output = ide.Output();
                Assert.True(output.Has("Check In | OK | ", @"ProjA\A.cs."));
                Assert.True(output.Has("Add | OK | ", @"ProjA\New.cs."));
                // Revision file 2 holds the committed text: the original line plus the appended
                // one.
                Assert.Equal("class A {}\n// mine\n", File.ReadAllText(Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "2")));
                Assert.Contains("\tcheckin\tmy change", Controlled.Meta(demo, "ProjA/A.cs"));
                // A new file's first revision is file 1.
                Assert.True(File.Exists(Path.Combine(Controlled.Record(demo, "ProjA/New.cs"), "1")));
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("Checked in", ide.Glyph("ProjA/New.cs"));
            }
        }

        [Fact]
        public void KeepAllCheckedOutCommitsAndLeavesTheFileCheckedOut()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                ide.Run("select ProjA/A.cs");

                ide.Begin("cmd CheckIn");
                // Keep all checked out still commits revision 2 but leaves the file writable and
                // checked out.
                ide.Click("Check In", "Keep all checked out");
                ide.Click("Check In", "Check In");
                ide.End();

                Assert.True(File.Exists(Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "2")));
                Assert.False(demo.IsReadOnly("ProjA/A.cs"));
                Assert.Contains("Checked out", ide.Glyph("ProjA/A.cs"));
            }
        }

        [Fact]
        public void CheckInEverythingOnCloseCommitsWhenTheSolutionCloses()
        {
            Demo demo = new Demo();
            // With this option set, closing the solution brings up a Check In dialog.
            demo.Option("CheckInEverythingOnClose", 1);
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjB/B.cs", "// mine");

                ide.Begin("close");
                // Ticking this box makes later closes check in silently, as the second half of the
                // test shows.
                ide.Click("Check In", "Check in silently and do not show this dialog again");
                ide.Click("Check In", "Check In");
                Assert.Equal("ok", ide.End().Last());

                Assert.Equal("class B {}\n// mine\n", File.ReadAllText(Path.Combine(Controlled.Record(demo, "ProjB/B.cs"), "2")));
                Assert.True(demo.IsReadOnly("ProjB/B.cs"));

                // Checked in silently from now on: the next close commits without the dialog.
                ide.Run("open");
                Controlled.Edit(ide, "ProjA/A.cs", "// closing");
                // Plain Run is used because no dialog is expected and so none is answered.
                ide.Run("close");
                Assert.Equal("class A {}\n// closing\n", File.ReadAllText(Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "2")));
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
            }
        }

        [Fact]
        public void CheckInOfAFileMissingOnDiskCommitsNothing()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                // Deleted after the check out, so the file is checked out but missing on disk.
                File.Delete(demo.PathOf("ProjA/A.cs"));
                ide.Run("select ProjA/A.cs");

                ide.Begin("cmd CheckIn");
                ide.Click("Check In", "Check In");
                // The error box raised by the missing file is dismissed with OK.
                ide.Click("Surround SCM", "OK");
                ide.End();

                // A checked-out file is listed as a content change, not as a new file, even when it is missing.
                Assert.Contains(ide.Transcript, line => line.StartsWith("  item checked A.cs | Content |"));
                // No revision 2 and no Check In output line show that nothing was committed.
                Assert.False(File.Exists(Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "2")));
                Assert.DoesNotContain(ide.Output(), line => line.StartsWith("Check In |"));
            }
        }
    }

    /// <summary>Undo check out.</summary>
    public class UndoCheckOutTests
    {
        [Fact]
        public void UndoCheckOutRevertsTheLocalEdits()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                Controlled.Edit(ide, "ProjB/B.cs", "// mine");
                // Saving puts both edits on disk, so the undo has local changes to revert.
                ide.Run("save");
                ide.Run("select ProjA/A.cs ProjB/B.cs");

                ide.RunAnswering("cmd UndoCheckOut", "Undo Check Out", "Undo Check Out");

                // Undo restores the repository text and the read-only state.
                Assert.Equal("class A {}\n", demo.Read("ProjA/A.cs"));
                Assert.Equal("class B {}\n", demo.Read("ProjB/B.cs"));
                Assert.True(demo.IsReadOnly("ProjB/B.cs"));
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("Undo checkout processing complete.", ide.Output());
            }
        }

        [Fact]
        public void UndoOfACheckOutUndoneElsewhereReportsTheError()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                string meta = Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "meta");
                // Dropping every out entry from meta leaves the record showing A.cs as not checked
                // out, while the package still treats it as checked out.
                File.WriteAllLines(meta, File.ReadAllLines(meta).Where(line => !line.StartsWith("out\t")));
                ide.Run("select ProjA/A.cs");

                ide.RunAnswering("cmd UndoCheckOut", "Undo Check Out", "Undo Check Out");

                // The undo reaches the repository, and its error appears in the output.
                Assert.Contains("Undo checkout aborted due to errors: File is not checked out", ide.Output());
            }
        }
    }

    /// <summary>Every dialog of these jobs, cancelled, leaves files, repository and output as they were.</summary>
    public class CancelledDialogTests
    {
        [Fact]
        public void CancelledDialogsChangeNothing()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                ide.Run("save");
                demo.Stale("ProjB/B.cs");
                // A.cs is checked out and saved, and B.cs is stale. The output captured here must
                // not change through the cancelled dialogs.
                List<string> before = ide.Output();

                // Each step holds the item to select, the command to run, and the title of the
                // dialog whose Cancel is clicked.
                foreach (string[] step in new[]
                {
                    new[] { "ProjB/B.cs", "cmd Get", "Get" },
                    new[] { "ProjB/B.cs", "cmd CheckOut", "Check Out" },
                    new[] { "ProjA/A.cs", "cmd CheckIn", "Check In" },
                    new[] { "ProjA/A.cs", "cmd UndoCheckOut", "Undo Check Out" },
                })
                {
                    ide.Run("select " + step[0]);
                    ide.RunAnswering(step[1], step[2], "Cancel");
                }

                // Nothing may have changed: the output, file text, read-only flag, glyph and the
                // absence of revision 2 are all checked.
                Assert.Equal(before, ide.Output());
                Assert.Equal("class A {}\n// mine\n", demo.Read("ProjA/A.cs"));
                Assert.Equal("stale\n", demo.Read("ProjB/B.cs"));
                Assert.True(demo.IsReadOnly("ProjB/B.cs"));
                Assert.Contains("Checked out", ide.Glyph("ProjA/A.cs"));
                Assert.False(File.Exists(Path.Combine(Controlled.Record(demo, "ProjA/A.cs"), "2")));
            }
        }
    }

    /// <summary>Batch operations: the batched commit's output per file, bulk delete.</summary>
    public class BatchCommitAndBulkDeleteTests
    {
        [Fact]
        public void BatchedCheckInPrintsOneLinePerFileAndTheErrorOfTheFileThatFailed()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                Controlled.Edit(ide, "ProjB/B.cs", "// mine");
                // someone else checked in A.cs meanwhile
                string record = Controlled.Record(demo, "ProjA/A.cs");
                File.WriteAllText(Path.Combine(record, "2"), "class A { int theirs; }\n");
                File.WriteAllText(Path.Combine(record, "meta"), File.ReadAllText(Path.Combine(record, "meta")).Replace("tip\t1", "tip\t2"));
                ide.Run("select ProjA/A.cs ProjB/B.cs");

                ide.RunAnswering("cmd CheckIn", "Check In", "Check In");

                List<string> output = ide.Output();
                Assert.True(output.Has("Check In | OK | ", @"ProjB\B.cs."));
                Assert.True(output.Has("Check In | Error | Check In failed for file ", @"ProjA\A.cs."));
                Assert.True(File.Exists(Path.Combine(Controlled.Record(demo, "ProjB/B.cs"), "2")));
                Assert.False(File.Exists(Path.Combine(record, "3")));
            }
        }

        // "Yes" answers one file and asks again; "Yes to All" then covers the rest; one native remove per project.
        [Fact]
        public void BulkDeleteAnsweredYesAsksAgainAndRemovesOncePerProject()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Begin keeps the remove running so its prompts can be answered one at a time.
                ide.Begin("remove ProjA/A.cs ProjA/Sub/S.cs ProjB/B.cs");
                // Yes covers only A.cs, and the next prompt, for S.cs, may appear after a delay.
                ide.Click("Surround SCM", "Yes");
                for (int i = 0; i < 100 && !ide.Run("dialogs").Any(line => line.Contains(@"Sub\S.cs is under Surround SCM control")); i++)
                {
                    System.Threading.Thread.Sleep(200);
                }
                // Yes to All answers S.cs and B.cs without further prompts.
                ide.Run("click \"Yes to All\"");
                Assert.Contains("removed 3 file(s)", ide.End());

                foreach (string item in new[] { "ProjA/A.cs", "ProjA/Sub/S.cs", "ProjB/B.cs" })
                {
                    Assert.True(Controlled.IsRemoved(demo, item));
                    Assert.False(File.Exists(demo.PathOf(item)));
                }
                // Two completion lines, one per project: ProjA's two files go in one remove and
                // ProjB's one file in another.
                Assert.Equal(2, ide.Output().Count(line => line == "Remove processing complete."));
            }
        }
    }
}

/*
 * Provides shared helpers for tests that need the demo solution already added to Surround. Also
 * tests how project file changes, exclusions, the ignore list and refresh reach glyphs, output and
 * repository records. Controlled.Start adds the solution. Record maps a solution-relative item to
 * its record folder under the Mainline branch, and Meta and IsRemoved read that folder's meta
 * file. Several tests edit records directly to represent work done outside the package, then run
 * the IDE command and assert. Until polls for results that background work produces after a
 * command returns.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// The demo solution added to Surround SCM, and the repository records of its files.
    /// </summary>
    internal static partial class Controlled
    {
        /// <summary>
        /// Starts the demo IDE and adds the whole solution, returning the session for the caller to
        /// dispose.
        /// </summary>
        public static Ide Start(Demo demo)
        {
            Ide ide = demo.Start();
            ide.Run("select .");
            ide.Run("cmd AddSolution");
            return ide;
        }

        /// <summary>Edits a checked-in file; On Edit prompts for the check out (the default), which the user accepts.</summary>
        public static void Edit(Ide ide, string item, string text = null) =>
            ide.RunAnswering("edit " + item + (text == null ? "" : " \"" + text + "\""), "Check Out", "Check Out");

        /// <summary>The repository record (folder) of a file of the demo solution.</summary>
        public static string Record(Demo demo, string item) => Path.Combine(demo.Repository, "branches", "Mainline", "Mainline", "Demo", item + ",v");

        /// <summary>
        /// Reads the record's meta file, whose tab-separated entries the tests search by text.
        /// </summary>
        public static string Meta(Demo demo, string item) => File.ReadAllText(Path.Combine(Record(demo, item), "meta"));

        /// <summary>
        /// A removed file keeps its record folder, and its meta gains a deleted entry, so tests
        /// look for "deleted\t1" rather than for a missing folder.
        /// </summary>
        public static bool IsRemoved(Demo demo, string item) => Meta(demo, item).Contains("deleted\t1");

        /// <summary>Lets the IDE's message loop run until the condition holds (background work).</summary>
        public static void Until(Ide ide, Func<bool> done)
        {
            // Checked once before waiting, so a condition that already holds costs no wait.
            bool holds = done();
            // Runs at most 100 rounds of "wait 200", rechecking the condition after each round.
            for (int i = 0; i < 100 && !holds; i++)
            {
                ide.Run("wait 200");
                holds = done();
            }
            // On timeout, the assertion message is the whole transcript joined line by line, to
            // show what the session did.
            Assert.True(holds, string.Join("\n", ide.Transcript));
        }
    }

    /// <summary>
    /// Files added to, removed from and renamed in a controlled project.
    /// </summary>
    public class TrackProjectFilesTests
    {
        [Fact]
        public void AddedFileBecomesAPendingAdd()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // The add command takes the item path and the quoted file text.
                ide.Run("add ProjA/New.cs \"class N {}\"");

                Assert.Contains("tip=\"Pending add\"", ide.Glyph("ProjA/New.cs"));
                ide.Run("cmd PendingChangesToolWindow");
                // The tool window fills in the background, so its listing is polled with Until
                // instead of being read once.
                Controlled.Until(ide, () => ide.Run("windows").Any(line => line.Contains("New.cs | Newly added file")));
            }
        }

        [Fact]
        public void AddedFileTheRepositoryAlreadyControlsIsCheckedOut()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Someone else added ProjA/New.cs to the repository.
                Directory.CreateDirectory(Controlled.Record(demo, "ProjA/New.cs"));
                // Copying every file of A.cs's record gives New.cs a full record, so the
                // repository already controls it.
                foreach (string file in Directory.GetFiles(Controlled.Record(demo, "ProjA/A.cs")))
                {
                    File.Copy(file, Path.Combine(Controlled.Record(demo, "ProjA/New.cs"), Path.GetFileName(file)));
                }

                // Finding an existing record, the package checks the file out instead of marking
                // it as a pending add.
                ide.Run("add ProjA/New.cs \"class A {}\"");

                Assert.Contains("tip=\"Checked out\"", ide.Glyph("ProjA/New.cs"));
                Assert.Contains(ide.Output(), line => line.StartsWith("Check out | OK |") && line.Contains(@"ProjA\New.cs"));
            }
        }

        [Fact]
        public void RemovingAControlledFileAsksAndRemovesItFromTheRepository()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // A No keeps the file and decides nothing for the next removal, which asks again.
                ide.RunAnswering("remove ProjB/B.cs", "Surround SCM", "No");
                ide.RunAnswering("remove ProjA/A.cs", "Surround SCM", "Yes");

                Assert.Contains("Remove processing complete.", ide.Output());
                // The glyphs command lists one line per item, starting with its path, so no such
                // line for A.cs means it left the project.
                Assert.DoesNotContain(ide.Run("glyphs"), line => line.StartsWith("ProjA/A.cs "));
            }
            // Checked after dispose: A.cs is marked deleted in its record and gone from disk,
            // while B.cs keeps both.
            Assert.True(Controlled.IsRemoved(demo, "ProjA/A.cs"));
            Assert.False(File.Exists(demo.PathOf("ProjA/A.cs")));
            Assert.False(Controlled.IsRemoved(demo, "ProjB/B.cs"));
            Assert.True(File.Exists(demo.PathOf("ProjB/B.cs")));
        }

        // One No covers every file of a bulk removal, across projects.
        [Fact]
        public void BulkRemovalAnsweredNoKeepsEveryFile()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Naming both files in one remove command makes it a single bulk removal.
                ide.RunAnswering("remove ProjA/A.cs ProjB/B.cs", "Surround SCM", "No");
            }
            foreach (string item in new[] { "ProjA/A.cs", "ProjB/B.cs" })
            {
                Assert.False(Controlled.IsRemoved(demo, item));
                Assert.True(File.Exists(demo.PathOf(item)));
            }
        }

        [Fact]
        public void RenamingACheckedInFileRenamesItInTheRepository()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // The rename command takes the item path and the new file name only.
                ide.Run("rename ProjA/Sub/S.cs S2.cs");

                Assert.Contains("tip=\"Checked in\"", ide.Glyph("ProjA/Sub/S2.cs"));
                Assert.Contains(ide.Output(), line => line.StartsWith("Rename | OK | Rename ") && line.EndsWith(@"ProjA\Sub\S2.cs successfully."));
            }
            // The record folder ends up under the new name, and no record remains under the old
            // one.
            Assert.True(Directory.Exists(Controlled.Record(demo, "ProjA/Sub/S2.cs")));
            Assert.False(Directory.Exists(Controlled.Record(demo, "ProjA/Sub/S.cs")));
        }

        [Fact]
        public void RenamingACheckedOutFileIsRefusedWithItsMessage()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                // Checking the file out first is what makes the rename below refused.
                ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");

                ide.Begin("rename ProjA/A.cs A2.cs");
                // The refusal message box is closed with OK.
                ide.Click("Surround SCM", "OK");

                // End's last line reports the refusal, while the message text itself appears only
                // in the transcript.
                Assert.Equal("error: rename refused", ide.End().Last());
                Assert.Contains(ide.Transcript, line => line.Contains(@"ProjA\A.cs is checked out and cannot be renamed."));
                Assert.Contains("tip=\"Checked out\"", ide.Glyph("ProjA/A.cs"));
            }
            Assert.True(File.Exists(demo.PathOf("ProjA/A.cs")));
            Assert.False(Directory.Exists(Controlled.Record(demo, "ProjA/A2.cs")));
        }
    }

    /// <summary>
    /// Excluding a file from Surround SCM and including it again; the repository's ignore list.
    /// </summary>
    public class ExcludeAndIgnoreTests
    {
        [Fact]
        public void ExcludedFileIsLeftOutKeptInTheSlnAndIncludedAgain()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("add ProjA/New.cs \"class N {}\"");
                // New.cs is the file checked in normally, while Gone.cs is the file to be
                // excluded.
                ide.Run("add ProjB/Gone.cs \"class G {}\"");
                ide.Run("select ProjB/Gone.cs");
                ide.Run("cmd ExcludeFromSurround");
                Assert.Contains("tip=\"Excluded from Surround SCM\"", ide.Glyph("ProjB/Gone.cs"));

                ide.Run("select .");
                // Checking in from the solution node adds New.cs but must skip the excluded
                // Gone.cs.
                ide.RunAnswering("cmd CheckIn", "Check In", "Check In");
            }
            Assert.True(Directory.Exists(Controlled.Record(demo, "ProjA/New.cs")));
            Assert.False(Directory.Exists(Controlled.Record(demo, "ProjB/Gone.cs")));
            string sln = File.ReadAllText(demo.PathOf("Demo.sln"));
            // The exclusion is stored in the .sln as a count plus indexed entries, with the path
            // lower-cased and its backslash doubled in the file text.
            Assert.Contains("SurroundNumberOfExcludedFiles = 1", sln);
            Assert.Contains(@"SurroundExcludedFile0 = projb\\gone.cs", sln);

            // A fresh session reads the exclusion back from the .sln.
            using (Ide ide = demo.Start())
            {
                Assert.Contains("tip=\"Excluded from Surround SCM\"", ide.Glyph("ProjB/Gone.cs"));
                ide.Run("select ProjB/Gone.cs");
                // BindToSurround on the excluded file brings it back as a pending add and drops
                // the stored count to 0.
                ide.Run("cmd BindToSurround");
                Assert.Contains("tip=\"Pending add\"", ide.Glyph("ProjB/Gone.cs"));
            }
            Assert.Contains("SurroundNumberOfExcludedFiles = 0", File.ReadAllText(demo.PathOf("Demo.sln")));
        }

        [Fact]
        public void NewFilesOnTheIgnoreListStartUnchecked()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("add ProjA/New.cs \"class N {}\"");
                // ProjA.csproj.user is on the ignore list, unlike New.cs, so the two should start
                // in opposite states.
                ide.Run("add ProjA/ProjA.csproj.user \"<Project/>\"");

                ide.Run("select .");
                // The dialog is cancelled, because only its item listing in the transcript
                // matters.
                ide.RunAnswering("cmd CheckIn", "Check In", "Cancel");
                // Dialog item lines show checked or unchecked, then the name, then the kind of
                // change.
                Assert.Contains(ide.Transcript, line => line.StartsWith("  item checked New.cs | Newly added file"));
                Assert.Contains(ide.Transcript, line => line.StartsWith("  item unchecked ProjA.csproj.user | Newly added file"));

                ide.Run("cmd PendingChangesToolWindow");
                // The tool window applies the same default once its background fill has listed the
                // item.
                Controlled.Until(ide, () => ide.Run("windows").Any(line => line.StartsWith("  item unchecked ProjA.csproj.user")));
                Assert.Contains(ide.Run("windows"), line => line.StartsWith("  item checked New.cs"));
            }
        }
    }

    /// <summary>
    /// Refreshing the status by hand, and in the background when the option is on.
    /// </summary>
    public class RefreshTests
    {
        static void CheckOutElsewhere(Demo demo, string item, string user)
        {
            // Appends an out entry to the record's meta, so the repository shows the item checked
            // out by user without the package having done it.
            File.AppendAllText(Path.Combine(Controlled.Record(demo, item), "meta"), "out\t" + user + "\t0\t1\n");
        }

        [Fact]
        public void RefreshShowsACheckOutMadeOutsideThePackage()
        {
            Demo demo = new Demo();
            // This is the same user name later passed to CheckOutElsewhere, so that check out
            // counts as the user's own.
            demo.Answer("user", "me");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("cmd PendingChangesToolWindow");
                CheckOutElsewhere(demo, "ProjB/B.cs", "me");
                // Before the refresh, the glyph still shows the cached checked-in state.
                Assert.Contains("tip=\"Checked in\"", ide.Glyph("ProjB/B.cs"));

                ide.Run("cmd SurroundRefresh");

                // The trailing space separates STATEICON_CHECKEDOUT from longer names such as
                // STATEICON_CHECKEDOUTSHAREDOTHER.
                Assert.Contains("STATEICON_CHECKEDOUT ", ide.Glyph("ProjB/B.cs"));
                // A.cs's record was not touched, so it stays checked in.
                Assert.Contains("tip=\"Checked in\"", ide.Glyph("ProjA/A.cs"));
                Controlled.Until(ide, () => ide.Run("windows").Any(line => line.StartsWith("  item checked B.cs | Content")));
            }
        }

        [Fact]
        public void WithBackgroundUpdatesOnTheRefreshRunsInTheBackground()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                ide.Begin("options");
                // Clicking the checkbox turns background updates on before the solution is added.
                ide.Click("Options - Source Control - Environment Settings", "Perform background status updates");
                ide.Click("Options - Source Control - Environment Settings", "OK");
                Assert.Contains("options applied", ide.End());
                ide.Run("select .");
                ide.Run("cmd AddSolution");
                // With background updates on, even the glyphs from the add arrive later, so they
                // are polled.
                Controlled.Until(ide, () => ide.Glyph("ProjB/B.cs").Contains("STATEICON_CHECKEDIN"));
                CheckOutElsewhere(demo, "ProjB/B.cs", "bob");

                ide.Run("cmd SurroundRefresh");

                // A check out by bob, a different user from the session's, shows the shared-other
                // icon once the background refresh finishes.
                Controlled.Until(ide, () => ide.Glyph("ProjB/B.cs").Contains("STATEICON_CHECKEDOUTSHAREDOTHER"));
                Assert.Contains("Refresh started.", ide.Output());
                Assert.Contains("Refresh processing complete.", ide.Output());
            }
        }
    }
}

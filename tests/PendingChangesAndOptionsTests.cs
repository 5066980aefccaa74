/*
 * End-to-end tests drive an IDE session over a demo solution through text commands. They check the
 * Pending Changes window, the options page, the advanced-option dialogs, disconnected work and the
 * per-user .suo stream. Each test builds a fresh Demo and starts a session, mostly through
 * Controlled.Start. It then issues commands with Run, with Begin, Click and End, or with
 * RunAnswering, and checks the returned control lines, the output pane, glyphs, and files under
 * the demo's repository and home. The static Steps class holds the shared helpers: it polls the
 * Pending Changes window until a predicate holds, drives the options dialog, and reads registry
 * values and repository meta records straight from disk. Its polling loops give up after 30
 * seconds and fail with the session transcript.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// Steps the tests of this file share: a controlled demo solution, the Pending Changes window as its
    /// user sees it, and the options page.
    /// </summary>
    internal static class Steps
    {
        /// <summary>
        /// Compared for exact equality with the 'dialog "..."' line that the dialogs command lists,
        /// and also passed as the dialog title to Click by tests that work in this dialog
        /// themselves.
        /// </summary>
        public const string OptionsTitle = "Options - Source Control - Environment Settings";

        /// <summary>What the Pending Changes window (frame 1) shows, once it shows what the test waits for.</summary>
        public static List<string> PendingChanges(Ide ide, Func<List<string>, bool> until)
        {
            // Deadline for the polling loop; once it passes, the Assert below fails with the whole
            // transcript instead of looping forever.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (true)
            {
                List<string> lines = ide.Run("window 1 controls");
                // Not while it says "Updating..." (its refresh ends on the UI thread a moment later).
                if (lines.Any(line => line.StartsWith("button \"Check In\"")) && until(lines))
                {
                    // The pause and the second read return the settled window rather than the
                    // snapshot that first matched; the caller's predicate is not checked again on
                    // this second read.
                    ide.Run("wait 300");
                    return ide.Run("window 1 controls");
                }
                Assert.True(DateTime.Now < end, string.Join("\n", ide.Transcript));
                // Sleeps on the test thread between reads; at 200 ms a step, that is roughly 150
                // reads before the deadline ends the wait.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Trims each line before the prefix test, so tree indentation does not matter: '   [x]
        /// A.cs | Content |' matches the text '[x] A.cs'.
        /// </summary>
        public static bool Row(this List<string> lines, string text) => lines.Any(line => line.Trim().StartsWith(text));

        /// <summary>Opens Tools > Options > Source Control > Environment Settings, clicks the boxes, chooses the combo
        /// items ("comboBoxOnEdit=Do Nothing") and presses OK.</summary>
        public static void SetOptions(Ide ide, params string[] changes)
        {
            // Begin sends the command without waiting for it to finish, because the dialog stays
            // open until OK; the End call at the bottom collects its lines.
            ide.Begin("options");
            DateTime end = DateTime.Now.AddSeconds(30);
            // Polls the open dialogs until the options dialog is listed, so no click is sent
            // before the page exists.
            while (!ide.Run("dialogs").Any(line => line == "dialog \"" + OptionsTitle + "\""))
            {
                Assert.True(DateTime.Now < end, string.Join("\n", ide.Transcript));
                Thread.Sleep(100);
            }
            foreach (string change in changes)
            {
                // An entry that splits into exactly two parts is a combo choice:
                // 'comboBoxOnEdit=Do Nothing' becomes choose comboBoxOnEdit "Do Nothing". Any
                // other entry, including one with two '=' signs, is sent as a click on the control
                // with that caption.
                string[] combo = change.Split('=');
                ide.Run(combo.Length == 2 ? "choose " + combo[0] + " \"" + combo[1] + "\"" : "click \"" + change + "\"");
            }
            ide.Run("click OK");
            // The lines returned by End must contain 'options applied', which shows that OK took
            // effect rather than the dialog just closing.
            Assert.Contains("options applied", ide.End());
        }

        /// <summary>A value the options wrote under HKCU (Mono keeps it in the HOME of the demo).</summary>
        public static string Registry(Demo demo, string name)
        {
            // Reads the values file straight from disk under demo.Home, not through the session,
            // so the test sees what was actually stored.
            string file = Path.Combine(demo.Home, ".mono/registry/CurrentUser/software/microsoft/visualstudio/8.0/sourcecontrol/surroundoptions/values.xml");
            // A missing file is read as empty text, so the match fails and null is returned. Only
            // int-typed entries with an optional minus sign match: name="OnSave" type="int">2<
            // yields "2".
            Match value = Regex.Match(File.Exists(file) ? File.ReadAllText(file) : "", "name=\"" + name + "\"\\s+type=\"int\">(-?\\d+)<");
            return value.Success ? value.Groups[1].Value : null;
        }

        /// <summary>
        /// The item path keeps the forward slashes it is given; the meta file sits inside the
        /// item's ',v' folder under branches/Mainline/Mainline/Demo.
        /// </summary>
        public static string Meta(Demo demo, string item) => File.ReadAllText(Path.Combine(demo.Repository, "branches/Mainline/Mainline/Demo", item + ",v", "meta"));

        /// <summary>The repository's check-out record of a file ("out user exclusive base"), or null.</summary>
        public static string CheckOut(Demo demo, string item) => Meta(demo, item).Split('\n').FirstOrDefault(line => line.StartsWith("out\t"));
    }

    /// <summary>The Pending Changes tool window.</summary>
    public class PendingChangesTests
    {
        [Fact]
        public void WindowListsCheckOutsAndAddsInTreeAndFlatViewsAndChecksThemIn()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                // RunAnswering runs the command and answers the dialog titled 'Check Out' with its
                // 'Check Out' button, the same pattern used for check-in below.
                ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");
                ide.Run("add ProjB/New.cs \"class N {}\"");

                // Waits on the row of the later change; the assertion then checks that the
                // check-out row is there as well, under its folder node.
                List<string> tree = Steps.PendingChanges(ide, lines => lines.Row("[x] New.cs"));
                Assert.Contains("tree Name | Change Type | Folder | Modified Time", tree);
                Assert.True(tree.Row("[x] Files below 'ProjA'") && tree.Row("[x] A.cs | Content |") && tree.Row("[x] New.cs | Newly added file |"), string.Join("\n", tree));

                // The flat view replaces the tree control with a list control that has the same
                // four columns.
                ide.Run("window 1 click \"Flat View\"");
                List<string> flat = ide.Run("window 1 controls");
                Assert.Contains("list Name | Change Type | Folder | Modified Time", flat);
                Assert.True(flat.Row("[x] A.cs | Content |") && flat.Row("[x] New.cs | Newly added file |"), string.Join("\n", flat));

                // Checked in from the solution node, the window empties itself.
                ide.Run("select .");
                ide.RunAnswering("cmd CheckIn", "Check In", "Check In");

                // Output returns the output pane's lines; the paths in them use backslashes, hence
                // the verbatim strings.
                List<string> output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Check In | OK |") && line.EndsWith(@"ProjA\A.cs."));
                Assert.Contains(output, line => line.StartsWith("Add | OK |") && line.EndsWith(@"ProjB\New.cs."));
                Assert.Contains("Checked in", ide.Glyph("ProjB/New.cs"));
                // Waits until no checked row is left; the assertion reads the settled window, so a
                // window that never empties fails at the 30-second deadline.
                Assert.False(Steps.PendingChanges(ide, lines => !lines.Row("[x]")).Row("[x]"));
            }
        }

        [Fact]
        public void CommentsAndKeepAllCheckedOutGoWithTheCheckIn()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// fixed");
                ide.Run("save");
                Steps.PendingChanges(ide, lines => lines.Row("[x] A.cs | Content |"));

                // The comment typed here and the 'Keep all checked out' box both apply to the
                // check-in pressed further down, which acts on the selected A.cs row.
                ide.Run("window 1 click Comments");
                ide.Run("window 1 type textBoxComments \"fixes A\"");
                ide.Run("window 1 click \"Keep all checked out\"");
                ide.Run("window 1 click \"Flat View\"");
                ide.Run("window 1 select A.cs");
                ide.Run("window 1 click \"Check In\"");

                string meta = Steps.Meta(demo, "ProjA/A.cs");
                // The history line must record version 2, the user, the checkin action and the
                // typed comment; the third field is only required to contain no tab.
                Assert.Matches("hist\t2\t[^\t]+\tuser\tcheckin\tfixes A", meta);
                // The file is still checked out after the check-in, now on base version 2, and
                // stays writable; the window keeps listing it.
                Assert.Equal("out\tuser\t0\t2", Steps.CheckOut(demo, "ProjA/A.cs"));
                Assert.False(demo.IsReadOnly("ProjA/A.cs"));
                Assert.True(Steps.PendingChanges(ide, lines => lines.Row("[x] A.cs")).Row("[x] A.cs | Content |"));
            }
        }

        [Fact]
        public void DifferencesOpenAndUndoCheckOutActOnTheSelectedRow()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                ide.Run("save");
                ide.Run("add ProjB/New.cs \"class N {}\"");
                Steps.PendingChanges(ide, lines => lines.Row("[x] A.cs") && lines.Row("[x] New.cs"));
                ide.Run("window 1 click \"Flat View\"");

                ide.Run("window 1 select A.cs");
                // The lines returned by the Differences click report a comparison of the selected
                // row against v1 of its repository path.
                Assert.Contains(ide.Run("window 1 click Differences"), line => line.StartsWith("Differences Mainline:Mainline/Demo/ProjA/A.cs v1"));

                ide.Run("window 1 open New.cs");
                // Opening the New.cs row must bring its file up as a visible document, found by
                // its absolute path.
                Assert.Contains(ide.Run("windows"), line => line.Contains("document " + demo.PathOf("ProjB/New.cs") + " visible"));

                // An unchecked row leaves its folder unchecked, and it is undone when selected.
                ide.Run("window 1 check A.cs");
                ide.Run("window 1 click \"Tree View\"");
                // A single unchecked file is enough to leave the 'Files below ProjA' folder box
                // unchecked.
                Assert.True(ide.Run("window 1 controls").Row("[ ] Files below 'ProjA'"), string.Join("\n", ide.Transcript));
                ide.Run("window 1 click \"Flat View\"");
                // Selection, not the checkbox, picks the row that Undo Check Out acts on; the
                // unchecked A.cs is still undone.
                ide.Run("window 1 select A.cs");
                ide.Run("window 1 click \"Undo Check Out\"");
                // Undo restores the repository text, dropping the local edit, and makes the file
                // read-only again.
                Assert.Equal("class A {}\n", demo.Read("ProjA/A.cs"));
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
                // Waits until A.cs no longer shows as a checked row; New.cs must still be listed,
                // because the undo touched only the selected row.
                List<string> rows = Steps.PendingChanges(ide, lines => !lines.Row("[x] A.cs"));
                Assert.True(rows.Row("[x] New.cs"), string.Join("\n", rows));
            }
        }

        [Fact]
        public void CheckInSkipsFilesMissingOnDiskAndSaysSo()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// a");
                Controlled.Edit(ide, "ProjB/B.cs", "// b");
                Steps.PendingChanges(ide, lines => lines.Row("[x] A.cs") && lines.Row("[x] B.cs"));
                // The file is deleted outside the IDE, so the explicit refresh below is needed
                // before the window shows it as not available.
                File.Delete(demo.PathOf("ProjA/A.cs"));
                ide.Run("select ProjA/A.cs");
                ide.Run("cmd SurroundRefresh");
                Steps.PendingChanges(ide, lines => lines.Row("[x] A.cs | File not available |"));
                ide.Run("window 1 click \"Flat View\"");
                // Both rows are selected so that the check-in is asked to handle the missing file
                // as well.
                ide.Run("window 1 select A.cs B.cs");

                // The message box titled 'Surround SCM' reports the skipped file and is dismissed
                // with OK; B.cs is still checked in.
                ide.RunAnswering("window 1 click \"Check In\"", "Surround SCM", "OK");

                List<string> output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Check In | OK |") && line.EndsWith(@"ProjB\B.cs."));
                Assert.DoesNotContain(output, line => line.EndsWith(@"ProjA\A.cs.") && line.StartsWith("Check In"));
                // A.cs was skipped, so its check-out record stays in the repository.
                Assert.NotNull(Steps.CheckOut(demo, "ProjA/A.cs"));
            }
        }

        [Fact]
        public void WindowIsShownOnTheNextStartOnlyIfItWasOpenAtClose()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Controlled.Start leaves the window visible; hiding it before the session is
                // disposed means the state saved at close is 'not shown'.
                Assert.Contains("1 tool window \"Pending Changes\" visible", ide.Run("windows"));
                ide.Run("window 1 hide");
            }
            using (Ide ide = demo.Start())
            {
                // demo.Start reopens the same demo without the control steps, and no tool window
                // is visible.
                Assert.DoesNotContain(ide.Run("windows"), line => line.Contains("visible"));
                // Opening the window by command before this session closes makes the third start
                // show it again.
                ide.Run("cmd PendingChangesToolWindow");
            }
            using (Ide ide = demo.Start())
            {
                Assert.Contains("1 tool window \"Pending Changes\" visible", ide.Run("windows"));
            }
        }
    }

    /// <summary>The options page (Tools > Options > Source Control > Environment Settings).</summary>
    public class OptionsPageTests
    {
        [Fact]
        public void OptionsAreSavedShownAgainAndTakeEffect()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Steps.SetOptions(ide, "Don't show Check Out dialog box when checking out items", "Don't show Check In dialog box when checking in items",
                    "Keep items checked out when checking in", "comboBoxOnSave=Save As");

                // The three checked boxes store 1, 'Save As' stores 2 under OnSave, and background
                // updates, which were not clicked, stay at 0.
                Assert.Equal(new[] { "1", "1", "1", "2", "0" }, new[] { "NoShowCheckOut", "NoShowCheckIn", "KeepItemsCheckedOut", "OnSave", "PerformBackground" }.Select(name => Steps.Registry(demo, name)));
                ide.Begin("options");
                // Clicks the background-updates box and then cancels; the registry check at the
                // end shows that a cancelled click is not stored.
                ide.Click(Steps.OptionsTitle, "Perform background status updates");
                // The page is read while the dialog is open, before Cancel, to show that the
                // stored choices are displayed again.
                List<string> page = ide.Run("dialogs");
                ide.Run("click Cancel");
                Assert.Contains("options cancelled", ide.End());
                Assert.Contains("  checkbox \"Keep items checked out when checking in\" checked", page);
                Assert.Contains("  combo comboBoxOnSave \"Save As\"", page);
                Assert.Equal("0", Steps.Registry(demo, "PerformBackground"));

                ide.Run("select ProjA/A.cs");
                // With the dialog-suppressing options set, check-out and check-in need no answers,
                // so plain Run is enough; keep-checked-out leaves the glyph at Checked out after
                // the check-in.
                ide.Run("cmd CheckOut");
                ide.Run("cmd CheckIn");
                Assert.Contains(ide.Output(), line => line.StartsWith("Check In | OK |") && line.EndsWith(@"ProjA\A.cs."));
                Assert.Contains("Checked out", ide.Glyph("ProjA/A.cs"));
            }
        }

        [Fact]
        public void CancelledCheckOutOnEditRefusesTheEditWhenCheckedInItemsMayNotBeEdited()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Steps.SetOptions(ide, "comboBoxOnEdit=Prompt for exclusive check outs");

                ide.Begin("edit ProjA/A.cs \"// x\"");
                // The check-out dialog shows for the prompts; the user cancels it.
                ide.Click("Check Out", "Cancel");
                // Cancelling the prompt refuses the edit: the last line of the begun command
                // carries the error, and the file stays checked in.
                Assert.Equal("error: edit refused", ide.End().Last());
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
            }
        }

        [Fact]
        public void BackgroundStatusUpdatesRefreshAfterTheCommand()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Without the suppressed dialog the check-out would wait for an answer; here it
                // returns at once and starts the background refresh.
                Steps.SetOptions(ide, "Perform background status updates", "Don't show Check Out dialog box when checking out items");
                ide.Run("select ProjA/A.cs");
                ide.Run("cmd CheckOut");

                Assert.Contains("Refresh started.", ide.Output());
                DateTime end = DateTime.Now.AddSeconds(30);
                // The refresh finishes after the command has returned, so the loop polls the
                // output, waiting inside the session between reads, until the completion line
                // appears or 30 seconds pass.
                while (!ide.Output().Contains("Refresh processing complete."))
                {
                    Assert.True(DateTime.Now < end, string.Join("\n", ide.Transcript));
                    ide.Run("wait 200");
                }
                Assert.Contains("Checked out", ide.Glyph("ProjA/A.cs"));
            }
        }
    }

    /// <summary>Advanced command options.</summary>
    public class AdvancedOptionsTests
    {
        [Fact]
        public void AdvancedOptionsFromTheCheckOutDialogAreUsedOnceByTheNextCheckOut()
        {
            Demo demo = new Demo();
            // Sets the demo's answer for advanced_checkout; clicking Advanced... below must report
            // exclusive=1 as the options taken.
            demo.Answer("advanced_checkout", "exclusive=1");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                ide.Begin("cmd CheckOut");
                // Click returns the lines produced by that click, which is where the chosen
                // advanced options are reported.
                Assert.Contains("Advanced options 2: exclusive=1", ide.Click("Check Out", "Advanced..."));
                ide.Click("Check Out", "Check Out");
                ide.End();
                ide.Run("select ProjB/B.cs");
                ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");

                // A.cs carries the exclusive flag (third field 1) while B.cs, checked out
                // afterwards with no Advanced click, has 0, so the options applied to one
                // check-out only.
                Assert.Equal("out\tuser\t1\t1", Steps.CheckOut(demo, "ProjA/A.cs"));
                Assert.Equal("out\tuser\t0\t1", Steps.CheckOut(demo, "ProjB/B.cs"));
            }
        }

        [Fact]
        public void AdvancedOptionsFromTheUndoDialogWaitThroughACancelAndKeepTheLocalFile()
        {
            Demo demo = new Demo();
            demo.Answer("advanced_undocheckout", "keeplocal=1");
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.Edit(ide, "ProjA/A.cs", "// mine");
                ide.Run("save");
                ide.Run("select ProjA/A.cs");
                ide.Begin("cmd UndoCheckOut");
                ide.Click("Undo Check Out", "Advanced...");
                // The dialog is cancelled after the advanced options are set; they must still
                // apply to the next undo.
                ide.Click("Undo Check Out", "Cancel");
                ide.End();

                // This undo takes keeplocal=1: the local edit remains on disk, while the
                // repository no longer holds a check-out record.
                ide.RunAnswering("cmd UndoCheckOut", "Undo Check Out", "Undo Check Out");

                Assert.Equal("class A {}\n// mine\n", demo.Read("ProjA/A.cs"));
                Assert.Null(Steps.CheckOut(demo, "ProjA/A.cs"));
            }
        }
    }

    /// <summary>Work disconnected.</summary>
    public class WorkDisconnectedTests
    {
        /// <summary>
        /// Title of the connection prompt that is answered Yes to work disconnected and No to
        /// decline.
        /// </summary>
        const string Title = "Surround SCM Connection Status";

        [Fact]
        public void WorkingDisconnectedCheckOutOnlyMakesTheFilesWritable()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Closes, then makes the login fail, so that reopening falls back to the
                // connection prompt answered below.
                ide.Run("close");
                demo.Answer("connect", "cancel");
                ide.RunAnswering("open", Title, "Yes");

                ide.Run("select ProjA/A.cs ProjB/B.cs");
                // While disconnected only Check Out is visible; Get, Check In, Undo Check Out and
                // Differences are all hidden for the selection.
                Assert.Contains(ide.Run("status CheckOut"), line => line.Contains(" visible"));
                Assert.All(new[] { "Get", "CheckIn", "UndoCheckOut", "Differences" }, command =>
                    Assert.DoesNotContain(ide.Run("status " + command), line => line.Contains(" visible")));

                // The disconnected check-out only clears the read-only flag of both files: the
                // repository gets no record and the pane gets no check-out line.
                ide.Run("cmd CheckOut");
                Assert.False(demo.IsReadOnly("ProjA/A.cs") || demo.IsReadOnly("ProjB/B.cs"));
                Assert.Null(Steps.CheckOut(demo, "ProjA/A.cs"));
                Assert.DoesNotContain(ide.Output(), line => line.StartsWith("Check out |"));
            }
        }

        [Fact]
        public void AfterDecliningToWorkDisconnectedAnEditOnlyMakesTheFileWritable()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("close");
                demo.Answer("connect", "cancel");
                // B.cs is made writable on disk before opening, so its glyph below shows as
                // editable.
                File.SetAttributes(demo.PathOf("ProjB/B.cs"), FileAttributes.Normal);
                ide.Begin("open");
                // Every call that needs the connection asks again (here the two refreshes of the open, then the edit's).
                ide.Click(Title, "No");
                ide.Click(Title, "No");
                ide.End();

                // A.cs keeps its read-only flag, which gives it the checked-in glyph.
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
                // Disconnected glyphs: a read-only file shows checked in, a writable one editable.
                Assert.Contains("STATEICON_CHECKEDIN", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("STATEICON_EDITABLE", ide.Glyph("ProjB/B.cs"));
                // Editing a read-only file asks for a disconnected check-out; after Yes, the
                // connection prompt appears once more and is declined.
                ide.Begin("edit ProjA/A.cs \"// offline\"");
                ide.Click("Disconnected check out", "Yes");
                ide.Click(Title, "No");
                Assert.Contains(ide.End(), line => line.StartsWith("verdict QER_EditOK"));
                // The edit is allowed and the file becomes writable, yet no check-out is recorded
                // in the repository.
                Assert.False(demo.IsReadOnly("ProjA/A.cs"));
                Assert.Null(Steps.CheckOut(demo, "ProjA/A.cs"));
            }
        }
    }

    /// <summary>The per-user options stream in the .suo.</summary>
    public class UserOptionsTests
    {
        [Fact]
        public void ControlledSolutionKeepsAnEmptyOfflineListInTheSuo()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
            }
            // A session that is not controlled writes no .suo.
            Assert.False(File.Exists(demo.PathOf("Demo.suo")));
            using (Ide ide = Controlled.Start(demo))
            {
            }
            // After a controlled session the whole .suo text is compared exactly, so any change to
            // the stream's layout breaks this test.
            Assert.Equal("SurroundSCMIntegration=AAAAAA==", File.ReadAllText(demo.PathOf("Demo.suo")).Trim());
            using (Ide ide = demo.Start())
            {
                // Reloading with that stream leaves ProjA online. In these tests Add Project is
                // visible only for a project that is offline.
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                ide.Run("select ProjA");
                Assert.DoesNotContain(ide.Run("status AddProject"), line => line.Contains(" visible"));
            }
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void ProjectNamedInTheSuoIsToggledOfflineOnLoadAndAnUnreadableStreamIsIgnored(bool readable, bool offline)
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
            }
            // Builds the stream by hand: a 4-byte int, then the project name as a length-prefixed
            // UTF-8 string, which is how BinaryWriter writes them.
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // With 1 the stream loads and ProjA is toggled offline; with 7 the expected result
                // is that the stream is ignored and ProjA stays online.
                writer.Write(readable ? 1 : 7);
                writer.Write(@"ProjA\ProjA.csproj");
            }
            // Written in the same 'SurroundSCMIntegration=<base64>' line form that the controlled
            // session leaves in the .suo.
            File.WriteAllText(demo.PathOf("Demo.suo"), "SurroundSCMIntegration=" + Convert.ToBase64String(stream.ToArray()) + "\n");

            using (Ide ide = demo.Start())
            {
                ide.Run("select ProjA");
                Assert.Equal(offline, ide.Run("status AddProject").Any(line => line.Contains(" visible")));
                ide.Run("select ProjB");
                // ProjB is not named in the stream, so in both cases it stays online and shows no
                // Add Project command.
                Assert.DoesNotContain(ide.Run("status AddProject"), line => line.Contains(" visible"));
            }
        }
    }
}

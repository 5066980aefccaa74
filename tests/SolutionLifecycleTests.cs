/*
 * End-to-end tests cover the solution-level behaviour: switching the source-control provider,
 * command-line builds, the bindings kept in the .sln, Solution Explorer glyphs and tooltips, the
 * output pane, and closing and reopening. Each test starts one or more sessions over a fresh Demo.
 * It checks the session's listed windows, command states, glyphs and output pane lines, or the
 * files left in the demo folder after the sessions are disposed. Steps.PendingChanges and the
 * Controlled helpers are shared with the other test files.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// Switching the source-control provider.
    /// </summary>
    public class ProviderSwitchTests
    {
        [Fact]
        public void SwitchingTheProviderOffHidesItsCommandsAndThePendingChangesWindow()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                // After this command the window list must show Pending Changes as visible, which
                // sets up the hide checked after switching off.
                ide.Run("cmd 0x12B");
                Assert.Contains(ide.Run("windows"), line => line.Contains("\"Pending Changes\" visible"));

                ide.Run("scc off");

                Assert.Contains(ide.Run("windows"), line => line.Contains("\"Pending Changes\" hidden"));
                // Every status line marked ' main' must read invisible once the provider is off.
                Assert.All(ide.Run("status").Where(line => line.Contains(" main")), line => Assert.Contains("invisible", line));
            }
        }

        [Fact]
        public void AnotherProviderCannotTakeOverWhileItemsAreUnderSurround()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Begin and End are used because the command ends in an error line instead of
                // returning normally; End's last line carries the refusal.
                ide.Begin("scc off");
                Assert.StartsWith("error: refused", ide.End().Last());
                // Command 0x116 is still visible after the refusal, which shows the provider
                // stayed active.
                Assert.Contains(ide.Run("status 0x116"), line => line.Contains(" visible"));
            }
        }
    }

    /// <summary>
    /// Command-line builds.
    /// </summary>
    public class CommandLineBuildTests
    {
        [Fact]
        public void CommandLineBuildOfAControlledSolutionNeitherConnectsNorTouchesIt()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
            }
            // Snapshot of the .sln left by the controlled session, compared after the build.
            string sln = File.ReadAllText(demo.PathOf("Demo.sln"));

            // The /rebuild start must not connect, must show no state glyph, and must leave the
            // .sln byte-for-byte as it was.
            using (Ide ide = demo.Start("/rebuild"))
            {
                Assert.DoesNotContain(ide.Output(), line => line.Contains("Connect"));
                Assert.Contains("STATEICON_NOSTATEICON", ide.Glyph("ProjA/A.cs"));
            }
            Assert.Equal(sln, File.ReadAllText(demo.PathOf("Demo.sln")));
        }
    }

    /// <summary>
    /// The bindings kept in the .sln.
    /// </summary>
    public class SolutionPersistenceTests
    {
        [Fact]
        public void BindingsAreSavedInTheSlnAndRestoredWhenTheSolutionIsOpenedAgain()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
            }

            // Lines are trimmed so the .sln's indentation does not affect the exact matches below.
            string[] sln = File.ReadAllLines(demo.PathOf("Demo.sln")).Select(line => line.Trim()).ToArray();
            int section = System.Array.IndexOf(sln, "GlobalSection(SurroundSCMIntegrationSolutionProperties) = preSolution");
            Assert.True(section >= 0, string.Join("\n", sln));
            // Takes the section body up to, but not including, its EndGlobalSection line.
            string[] props = sln.Skip(section + 1).TakeWhile(line => line != "EndGlobalSection").ToArray();
            Assert.Contains("SurroundSCMIntegrationSolutionIsControlled = True", props);
            Assert.Contains("SurroundSCMIntegrationSolutionBindings = Mainline/Demo", props);
            Assert.Contains("SurroundNumberOfProjects = 2", props);
            // Project keys carry a suffix, so only their start and end are checked; the verbatim
            // string has two backslashes because the value in the .sln contains a doubled
            // backslash.
            Assert.Contains(props, p => p.StartsWith("SurroundSCMIntegrationProjectUniqueName") && p.EndsWith(@" = ProjA\\ProjA.csproj"));
            Assert.Contains(props, p => p.StartsWith("SurroundSCMIntegrationProjectPath") && p.EndsWith(" = Mainline/Demo/ProjA"));

            // Reopening from these stored properties alone must connect and mark the solution and
            // files as checked in, including a file in a subfolder.
            using (Ide ide = demo.Start())
            {
                Assert.Contains(ide.Output(), line => line.StartsWith("Connect | OK |"));
                Assert.Contains("STATEICON_CHECKEDIN", ide.Glyph("Demo.sln"));
                Assert.Contains("tip=\"Checked in\"", ide.Glyph("ProjB/B.cs"));
                Assert.Contains("STATEICON_CHECKEDIN", ide.Glyph("ProjA/Sub/S.cs"));
            }
        }
    }

    /// <summary>
    /// Solution Explorer glyphs and tooltips.
    /// </summary>
    public class GlyphTests
    {
        static void AssertGlyph(Ide ide, string item, string glyph, string tip)
        {
            // The glyph line must contain the icon name and number surrounded by spaces, and end
            // with the tooltip.
            string line = ide.Glyph(item);
            Assert.Contains(" " + glyph + " ", line);
            Assert.EndsWith("tip=\"" + tip + "\"", line);
        }

        [Fact]
        public void GlyphAndTooltipFollowEachFileStatus()
        {
            Demo demo = new Demo();
            demo.Write("ProjB/C.cs", "class C {}\n");
            // As bob, the first session checks out B.cs; C.cs then gets a check-out for bob
            // written straight into its meta.
            demo.Answer("user", "bob");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjB/B.cs");
                ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");
            }
            // Appends an out record (user bob, exclusive 1, base 1) in the tab-separated layout
            // that Steps.CheckOut reads.
            File.AppendAllText(Path.Combine(Controlled.Record(demo, "ProjB/C.cs"), "meta"), "out\tbob\t1\t1\n");

            // Seen as carol, bob's two check-outs show as another user's; her own check-out and
            // pending add supply the other two states.
            demo.Answer("user", "carol");
            using (Ide ide = demo.Start())
            {
                ide.Run("select ProjA/A.cs");
                ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");
                ide.Run("add ProjA/N.cs \"class N {}\"");

                AssertGlyph(ide, "ProjA/Sub/S.cs", "STATEICON_CHECKEDIN 1", "Checked in");
                AssertGlyph(ide, "ProjA/A.cs", "STATEICON_CHECKEDOUT 2", "Checked out");
                AssertGlyph(ide, "ProjB/B.cs", "STATEICON_CHECKEDOUTSHAREDOTHER 9", "Checked out by another user");
                AssertGlyph(ide, "ProjB/C.cs", "STATEICON_CHECKEDOUTEXCLUSIVEOTHER 10", "Checked out exclusively by another user");
                AssertGlyph(ide, "ProjA/N.cs", "custom 12", "Pending add");
            }
        }
    }

    /// <summary>
    /// The "Surround SCM" output pane.
    /// </summary>
    public class OutputPaneTests
    {
        [Fact]
        public void OutputPaneReportsAFailedLoginAndTheOperationsOfTheNextTry()
        {
            Demo demo = new Demo();
            demo.Answer("connect", "cancel");
            using (Ide ide = Controlled.Start(demo))
            {
                // A cancelled login logs a Connect error and adds nothing to the repository.
                Assert.Contains(ide.Output(), line => line == "Connect | Error | Operation aborted due to user cancel or previous errors");
                Assert.False(Directory.Exists(Path.Combine(demo.Repository, "branches", "Mainline")));

                demo.Answer("connect", "yes");
                // Now the login succeeds; adding the solution logs its connect, each file add, and
                // a summary.
                ide.Run("cmd AddSolution");

                var output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Connect | OK | Connect to Surround SCM "));
                Assert.Contains(output, line => line.StartsWith("Add | OK | ") && line.EndsWith(@"\Demo\ProjB\B.cs."));
                // IndexOf needs a line exactly equal to this text; done > 0 also requires earlier
                // lines, and the line after the summary must be blank.
                int done = output.IndexOf("Add solution to Surround | OK | ");
                Assert.True(done > 0 && output[done + 1] == "", string.Join("\n", output));
            }
        }
    }

    /// <summary>
    /// Closing and opening solutions.
    /// </summary>
    public class SolutionLifecycleTests
    {
        [Fact]
        public void ClosingDisconnectsSoTheNextOpeningConnectsAnew()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // A removed project leaves the glyphs and the Pending Changes window until the solution opens again.
                Controlled.Edit(ide, "ProjB/B.cs");
                Steps.PendingChanges(ide, lines => lines.Row("[x] B.cs"));
                // Removing ProjB drops its glyphs, and its row leaves the Pending Changes window.
                ide.Run("removeproject ProjB");
                Assert.DoesNotContain(ide.Run("glyphs"), line => line.StartsWith("ProjB"));
                Steps.PendingChanges(ide, lines => !lines.Row("[x] B.cs"));

                ide.Run("close");
                ide.Run("open");

                // Exactly two Connect OK lines in the pane, one for the first opening and one for
                // the reopening; B.cs is still checked out after the reopen.
                Assert.Equal(2, ide.Output().Count(line => line.StartsWith("Connect | OK |")));
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("Checked out", ide.Glyph("ProjB/B.cs"));
            }
        }

        [Fact]
        public void CloseIsRefusedWhileABackgroundRefreshRuns()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Begin("options");
                // Switches on background status updates in the dialog directly, which is what lets
                // the refresh below run in the background.
                ide.Click("Options - Source Control - Environment Settings", "Perform background status updates");
                ide.Click("Options - Source Control - Environment Settings", "OK");
                ide.End();

                // typed at once, as a quick user would: the close arrives while the refresh is in flight
                ide.Begin("cmd SurroundRefresh\nclose");
                ide.End();
                // Two End calls follow the two-line input, and the last line of the second must
                // carry the veto of the close.
                Assert.Equal("error: close vetoed", ide.End().Last());

                ide.Run("wait 1000");
                // After a one-second wait inside the session a plain close is sent, and the pane
                // must hold a 'Close cancelled:' line.
                ide.Run("close");
                Assert.Contains(ide.Output(), line => line.StartsWith("Close cancelled:"));
            }
        }
    }
}

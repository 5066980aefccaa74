/*
 * Exercises the Bind/Unbind Settings dialog and the two open-from-Surround commands through
 * scripted IDE sessions. The dialog tests open the dialog with Begin and click its controls by
 * window title and label. They then call End, expect "ok" as its last line, and check glyphs and
 * the .sln text. The open tests queue answers on the Demo ("repository", "open_directory",
 * "open_repository") before running the command that asks for them, then check what was fetched
 * into the chosen folder. Most tests start from Controlled.Start, so the demo solution is already
 * added when the dialog opens.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// The Bind/Unbind settings dialog: bind, unbind, choose the repository, apply or cancel.
    /// </summary>
    public class BindUnbindSettingsTests
    {
        /// <summary>
        /// This is the window title passed to every Click in the bind tests.
        /// </summary>
        const string Title = "Bind/Unbind Settings";

        [Fact]
        public void UnbindingTheSolutionClearsItsSolutionSectionAndGlyphs()
        {
            Demo demo = new Demo();
            // Controlled.Start has already added the whole solution, so there are bindings to
            // remove.
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Begin("cmd BindUnbindSettings");
                ide.Click(Title, "Demo");
                ide.Click(Title, "Unbind");
                ide.Click(Title, "OK");
                Assert.Equal("ok", ide.End().Last());

                Assert.Contains("STATEICON_BLANK", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("STATEICON_BLANK", ide.Glyph("ProjB/B.cs"));
                string sln = File.ReadAllText(demo.PathOf("Demo.sln"));
                // Both the integration keys and the SccLocation section must be gone from the
                // .sln, not only the glyphs.
                Assert.DoesNotContain("SurroundSCMIntegration", sln);
                Assert.DoesNotContain("SccLocation", sln);
            }
        }

        [Fact]
        public void BrowsingForAnotherRepositoryBindsTheProjectThere()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                // Queued before the dialog opens, so the Browse... step receives this repository
                // path.
                demo.Answer("repository", "Mainline/Elsewhere");

                ide.Begin("cmd BindUnbindSettings");
                ide.Click(Title, "ProjB.csproj");
                ide.Click(Title, "Browse...");
                // ProjB.csproj is clicked again after Browse... so that it is the row Bind acts
                // on.
                ide.Click(Title, "ProjB.csproj");
                ide.Click(Title, "Bind");
                ide.Click(Title, "OK");
                Assert.Equal("ok", ide.End().Last());

                // ProjA keeps its old binding, while ProjB's file shows as a pending add under the
                // new repository.
                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("Pending add", ide.Glyph("ProjB/B.cs"));
                // The .sln was checked out before it was written, so a Get keeps the new binding.
                Assert.NotNull(Steps.CheckOut(demo, "Demo.sln"));
                ide.Run("select .");
                ide.Run("cmd GetLatestRecursive");
                string sln = File.ReadAllText(demo.PathOf("Demo.sln"));
                // The \d accepts whichever index the project path key was written under.
                Assert.Matches(@"SurroundSCMIntegrationProjectPath\d = Mainline/Elsewhere", sln);
                // The SccLocation section is keyed by the project's path relative to the solution.
                Assert.Contains("GlobalSection(SccLocation ProjB\\ProjB.csproj)", sln);
            }
        }

        [Fact]
        public void AProjectIsBoundOnlyTogetherWithItsSolution()
        {
            Demo demo = new Demo();
            // Plain demo.Start is used here, so nothing is bound yet.
            using (Ide ide = demo.Start())
            {
                ide.Run("select .");
                ide.Begin("cmd BindUnbindSettings");
                ide.Click(Title, "ProjA.csproj");
                // Only the project row is bound, while the solution is left unbound.
                ide.Click(Title, "Bind");
                ide.Click(Title, "OK");
                Assert.Equal("ok", ide.End().Last());

                // The glyph stays blank and the .sln has no integration key, which shows that
                // binding the project alone was not applied.
                Assert.Contains("STATEICON_BLANK", ide.Glyph("ProjA/A.cs"));
                Assert.DoesNotContain("SurroundSCMIntegration", File.ReadAllText(demo.PathOf("Demo.sln")));
            }
        }

        [Fact]
        public void CancelKeepsTheBindings()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Begin("cmd BindUnbindSettings");
                ide.Click(Title, "Demo");
                ide.Click(Title, "Unbind");
                // Cancel replaces OK, so the Unbind click must reach neither the .sln nor the
                // glyphs, even though End still reports ok.
                ide.Click(Title, "Cancel");
                Assert.Equal("ok", ide.End().Last());

                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("SurroundSCMIntegrationSolutionIsControlled = True", File.ReadAllText(demo.PathOf("Demo.sln")));
            }
        }
    }

    /// <summary>
    /// Open a controlled solution from Surround, add a project from Surround.
    /// </summary>
    public class OpenFromSurroundTests
    {
        [Fact]
        public void OpenFromSurroundFetchesTheSolutionIntoTheFolderAndOpensIt()
        {
            Demo demo = new Demo();
            // Target folder for the fetched solution, under the demo root; the test does not
            // create it.
            string work = Path.Combine(demo.Root, "Work");
            using (Ide ide = Controlled.Start(demo))
            {
                demo.Answer("open_directory", work);

                // Run returns the session lines, and the opened line lists the solution path and
                // both projects it loaded.
                Assert.Contains(ide.Run("cmd OpenFromSurround"), line => line == "opened " + work + "/Demo.sln (ProjA\\ProjA.csproj, ProjB\\ProjB.csproj)");

                Assert.Contains("Checked in", ide.Glyph("ProjA/Sub/S.cs"));
                Assert.Contains(ide.Output(), line => line.StartsWith("Open Solution from Surround | OK | Opened ") && line.EndsWith(@"\Work successfully."));
            }
            // Checked after the session ends: the fetched files hold the repository content, and
            // controlled files are read-only.
            Assert.Equal("class S {}\n", File.ReadAllText(Path.Combine(work, "ProjA", "Sub", "S.cs")));
            Assert.True((File.GetAttributes(Path.Combine(work, "ProjB", "B.cs")) & FileAttributes.ReadOnly) != 0);
        }

        [Fact]
        public void AFolderWithoutAControlledSolutionIsReportedAndTheSolutionStaysOpen()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                demo.Answer("open_directory", Path.Combine(demo.Root, "Work"));
                // The repository answer points at a project folder, not at one holding a solution,
                // so the command finds nothing to open.
                demo.Answer("open_repository", "Mainline/Demo/ProjA");

                // RunAnswering dismisses the "Open Solution from Surround SCM" message box with
                // OK.
                ide.RunAnswering("cmd OpenFromSurround", "Open Solution from Surround SCM", "OK");

                Assert.Contains(ide.Output(), line => line == "Open Solution from Surround | Error | Unknown error.");
                // The demo solution that was already open stays loaded with its glyphs.
                Assert.Contains("Checked in", ide.Glyph("ProjB/B.cs"));
            }
        }

        [Fact]
        public void AddProjectFromSurroundBringsTheProjectIntoTheOpenSolution()
        {
            Demo demo = new Demo();
            string other = Path.Combine(demo.Root, "Other");
            // A second solution, Other, with a single project Lib, is written to disk beside the
            // demo.
            Directory.CreateDirectory(Path.Combine(other, "Lib"));
            File.WriteAllText(Path.Combine(other, "Other.sln"), "");
            File.WriteAllText(Path.Combine(other, "Lib", "Lib.csproj"), "<Project/>\n");
            File.WriteAllText(Path.Combine(other, "Lib", "L.cs"), "class L {}\n");
            using (Ide ide = demo.Start())
            {
                ide.Run("open " + other);
                ide.Run("select .");
                // Adding Other puts Lib's files in the repository, which the later
                // Mainline/Other/Lib answer relies on.
                ide.Run("cmd AddSolution");
                // Plain open goes back to the demo solution, which is then added as well.
                ide.Run("open");
                ide.Run("select .");
                ide.Run("cmd AddSolution");
                demo.Answer("open_repository", "Mainline/Other/Lib");
                // The project is fetched into a Lib folder inside the demo folder, which the
                // output's \Demo\Lib path matches.
                demo.Answer("open_directory", demo.PathOf("Lib"));

                ide.Run("cmd AddProjectFromSurround");

                Assert.Contains("Checked in", ide.Glyph("Lib/L.cs"));
                Assert.Contains(ide.Output(), line => line.StartsWith("Open project from Surround | OK | Opened ") && line.EndsWith(@"\Demo\Lib successfully."));
                Assert.Equal("class L {}\n", demo.Read("Lib/L.cs"));

                // The solution remembers the project.
                ide.Run("close");
                // After the reopen the file is still checked in, so the project's binding was
                // saved with the solution.
                ide.Run("open");
                Assert.Contains("Checked in", ide.Glyph("Lib/L.cs"));
            }
        }

        [Fact]
        public void CancelledRepositoryBrowserOpensNothing()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                ide.Run("select .");
                // No answers are queued, so both commands end aborted, as the output checks below
                // show.
                ide.Run("cmd AddProjectFromSurround");
                // No "closed " line appears, so the open solution is not closed when the browse is
                // aborted.
                Assert.DoesNotContain(ide.Run("cmd OpenFromSurround"), line => line.StartsWith("closed "));

                var output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Open project from Surround | Error | Operation aborted"));
                Assert.Contains(output, line => line.StartsWith("Open Solution from Surround | Error | Operation aborted"));
            }
        }
    }
}

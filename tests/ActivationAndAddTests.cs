/*
 * Drives a demo IDE session through the package's add commands, then checks the results in glyphs,
 * output lines, file attributes, the repository folder and the .sln text. Each test builds a fresh
 * Demo, starts an Ide from it inside a using block, selects a node and runs one add command before
 * asserting.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// Add to Surround SCM.
    /// </summary>
    public class ActivationAndAddTests
    {
        [Fact]
        public void AddSolutionPutsEveryFileInTheRepositoryAndMarksThemCheckedIn()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                ide.Run("select .");
                // AddSolution runs against the "." selection, and the checks below cover both
                // projects and the Sub folder.
                ide.Run("cmd AddSolution");

                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("STATEICON_CHECKEDIN", ide.Glyph("ProjB/B.cs"));
                var output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Connect | OK |"));
                Assert.Contains(output, line => line.StartsWith("Add | OK |") && line.EndsWith(@"ProjA\Sub\S.cs."));
                Assert.Contains(output, line => line.StartsWith("Add solution to Surround | OK |"));
                // Checked-in local copies are left read-only.
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
            }
            // This is read after the using block disposes the Ide, so it sees the .sln text left
            // on disk once the session ended.
            Assert.Contains("SurroundSCMIntegrationSolutionIsControlled = True", File.ReadAllText(demo.PathOf("Demo.sln")));
        }

        [Fact]
        public void AddProjectAddsOnlyThatProject()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                ide.Run("select ProjB");
                ide.Run("cmd AddProject");

                Assert.Contains(ide.Output(), line => line.StartsWith("Add project to Surround | OK"));
                // Repository records are folders named after the file with ",v". Counting matching
                // folders shows which files were added: exactly one for B.cs and none for A.cs.
                Assert.Single(Directory.GetDirectories(demo.Repository, "B.cs,v", SearchOption.AllDirectories));
                Assert.Empty(Directory.GetDirectories(demo.Repository, "A.cs,v", SearchOption.AllDirectories));
            }
        }
    }
}

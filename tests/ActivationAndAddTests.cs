using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// The start of the package in the IDE and J3 add to Surround SCM.
    /// </summary>
    public class ActivationAndAddTests
    {
        [Fact]
        public void StartedInProcessTheIdeLoadsThePackageAsTheActiveProvider()
        {
            Demo demo = new Demo();
            StringWriter output = new StringWriter();
            int result = -1;
            Thread ui = new Thread(() =>
            {
                System.Environment.SetEnvironmentVariable("SSCM_REPO_ROOT", demo.Repository);
                result = VisualStudioStandIn.StandInIde.Run(new[] { demo.Folder }, new StringReader("status 0x116\nquit\n"), output);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(120000), output.ToString());

            Assert.Equal(0, result);
            Assert.True(!output.ToString().Contains("error"), output.ToString());
            Assert.Contains(output.ToString().Split('\n'), line => line.Contains("278") && line.Contains(" visible") && line.Contains(" enabled"));
        }

        [Fact]
        public void AddSolutionPutsEveryFileInTheRepositoryAndMarksThemCheckedIn()
        {
            Demo demo = new Demo();
            using (Ide ide = demo.Start())
            {
                ide.Run("select .");
                ide.Run("cmd AddSolution");

                Assert.Contains("Checked in", ide.Glyph("ProjA/A.cs"));
                Assert.Contains("STATEICON_CHECKEDIN", ide.Glyph("ProjB/B.cs"));
                var output = ide.Output();
                Assert.Contains(output, line => line.StartsWith("Connect | OK |"));
                Assert.Contains(output, line => line.StartsWith("Add | OK |") && line.EndsWith(@"ProjA\Sub\S.cs."));
                Assert.Contains(output, line => line.StartsWith("Add solution to Surround | OK |"));
                Assert.True(demo.IsReadOnly("ProjA/A.cs"));
            }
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
                Assert.Single(Directory.GetDirectories(demo.Repository, "B.cs,v", SearchOption.AllDirectories));
                Assert.Empty(Directory.GetDirectories(demo.Repository, "A.cs,v", SearchOption.AllDirectories));
            }
        }
    }
}

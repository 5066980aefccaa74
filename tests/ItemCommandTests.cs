using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>Steps shared by the item-command tests: a controlled demo solution and its repository records.</summary>
    static partial class Controlled
    {
        /// <summary>
        /// Selects the item first, because CheckOut acts on the current selection, then answers the
        /// modal Check Out dialog by clicking its button of the same name.
        /// </summary>
        public static void CheckOut(Ide ide, string item)
        {
            ide.Run("select " + item);
            // RunAnswering types the command without waiting, polls "dialogs" until the titled
            // dialog shows, clicks, and only then collects the command's lines up to "ok" or an
            // error.
            ide.RunAnswering("cmd CheckOut", "Check Out", "Check Out");
        }

        /// <summary>
        /// Matching on the id followed by a space keeps, for example, id 26 from picking up the
        /// line of 264. First throws if the IDE prints no such line.
        /// </summary>
        public static string Status(Ide ide, int id) => ide.Run("status " + id).First(line => line.StartsWith(id + " "));
    }

    /// <summary>History, differences, annotate, properties, changelists, show in Surround,
    /// launch the client: the client's window, printed by the client stand-in, for the selected item.</summary>
    public class ItemWindowTests
    {
        [Fact]
        public void HistoryShowsTheSelectedFilesHistory()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/Sub/S.cs");
                List<string> lines = ide.Run("cmd ViewHistory");

                Assert.Contains("History Mainline:Mainline/Demo/ProjA/Sub/S.cs", lines);
                // The demo file was added once when the solution was put under control, so its
                // history holds a version 1 whose action is add.
                Assert.Contains(lines, line => line.StartsWith("v1 ") && line.EndsWith(" add"));
            }
        }

        [Fact]
        public void DifferencesShowTheLocalChangeOfTheSelectedFile()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.CheckOut(ide, "ProjA/A.cs");
                // The file is checked out first so the edit and save can write to it.
                ide.Run("edit ProjA/A.cs \"// changed\"");
                ide.Run("save");

                List<string> lines = ide.Run("cmd Differences");
                // The differences are taken against the checked-out base, v1, and the saved line
                // shows as an addition.
                Assert.Contains(lines, line => line.StartsWith("Differences Mainline:Mainline/Demo/ProjA/A.cs v1 "));
                Assert.Contains("+// changed", lines);
            }
        }

        [Fact]
        public void AnnotateAttributesEachLineToTheVersionThatBroughtIt()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.CheckOut(ide, "ProjA/A.cs");
                ide.Run("edit ProjA/A.cs \"// changed\"");
                ide.Run("save");
                // Checking in creates v2, so annotate has two versions to attribute lines to.
                ide.RunAnswering("cmd CheckIn", "Check In", "Check In");

                List<string> lines = ide.Run("cmd Annotate");

                Assert.Contains("Annotate Mainline:Mainline/Demo/ProjA/A.cs v2", lines);
                // The untouched original line stays attributed to v1, while the edited line
                // belongs to v2.
                Assert.Contains(lines, line => line.StartsWith("v1 ") && line.EndsWith(": class A {}"));
                Assert.Contains(lines, line => line.StartsWith("v2 ") && line.EndsWith(": // changed"));
            }
        }

        [Fact]
        public void PropertiesShowTheFilesRecord()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.CheckOut(ide, "ProjB/B.cs");

                List<string> lines = ide.Run("cmd SurroundProperties");

                Assert.Contains("Properties Mainline:Mainline/Demo/ProjB/B.cs", lines);
                // The record names the user who checked the file out and the version the checkout
                // started from.
                Assert.Contains(lines, line => line.StartsWith("checked out by ") && line.EndsWith(" base v1"));
                Assert.Contains("state Development", lines);
            }
        }

        [Fact]
        public void ChangelistsListTheFilesCheckedOut()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                Controlled.CheckOut(ide, "ProjB/B.cs");
                // An empty select leaves no item chosen before the changelist view is asked for.
                ide.Run("select");

                List<string> lines = ide.Run("cmd ViewChangelists");

                Assert.Contains(lines, line => line.StartsWith("Pending changes for "));
                Assert.Contains("Mainline:Mainline/Demo/ProjB/B.cs base v1", lines);
            }
        }

        [Fact]
        public void ShowInSurroundShowsTheProjectsRepositoryLocation()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjB");

                // Selecting the project node resolves to its project file in the repository.
                Assert.Contains("Mainline:Mainline/Demo/ProjB/ProjB.csproj v1", ide.Run("cmd ShowInSurround"));
            }
        }

        [Fact]
        public void LaunchSurroundStartsTheClientOnTheRepository()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select");
                List<string> lines = ide.Run("cmd LaunchSurroundSCM");

                Assert.Contains("Repository " + demo.Repository, lines);
                // The client prints one indented line per repository folder with its file count.
                Assert.Contains("  Mainline/Demo/ProjA: 2 files", lines);
            }
        }
    }

    /// <summary>Label, merge, attach to an issue: they change the repository and print their outcome.</summary>
    public class LabelMergeAttachTests
    {
        [Fact]
        public void LabelMarksEverySelectedFile()
        {
            Demo demo = new Demo();
            // The label name is answered before the IDE starts, so the client's label dialog gets
            // REL1 without a click.
            demo.Answer("label", "REL1");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs ProjB/B.cs");
                ide.Run("cmd Label");

                Assert.Contains("Labeling completed successfully.", ide.Output());
            }
            // These checks run after the using block, once the IDE has quit. Each record line
            // holds the label name, then the version it marks, 1.
            Assert.Contains(Controlled.Meta(demo, "ProjA/A.cs").Split('\n'), line => line.StartsWith("label\tREL1\t1\t"));
            Assert.Contains(Controlled.Meta(demo, "ProjB/B.cs").Split('\n'), line => line.StartsWith("label\tREL1\t1\t"));
            // S.cs was not selected, so it must carry no label at all.
            Assert.DoesNotContain(Controlled.Meta(demo, "ProjA/Sub/S.cs").Split('\n'), line => line.StartsWith("label"));
        }

        [Fact]
        public void MergeNeedsTheFileCheckedOutAndSaysHowItWent()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                ide.Run("cmd Merge");
                // Run still requires "ok", so the refusal reaches the user through the output
                // pane, not as a failed command.
                Assert.Contains("Error merging file: File is not checked out", ide.Output());

                Controlled.CheckOut(ide, "ProjA/A.cs");
                // A checked-out file with no changes in the repository gives the nothing-to-merge
                // message.
                Assert.Contains("Merge Mainline:Mainline/Demo/ProjA/A.cs: nothing to merge", ide.Run("cmd Merge"));
                Assert.Contains("Merge completed successfully.", ide.Output());
            }
        }

        [Fact]
        public void AttachGoesThroughTheCommandTheClientReportsActive()
        {
            Demo demo = new Demo();
            demo.Answer("issue", "42");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs ProjB/B.cs");
                // The command reports itself invisible in the menu, yet running it by name must
                // still reach the client.
                Assert.Contains(" invisible", Controlled.Status(ide, 270));
                ide.Run("cmd AttachToTTPro");
                Assert.Contains("Attach to Helix ALM processing complete.", ide.Output());
                Assert.Contains(Controlled.Meta(demo, "ProjB/B.cs").Split('\n'), line => line.StartsWith("issue\t42\t1\t"));

                // The new answers are appended while the IDE runs, and the client picks them up at
                // the next attach.
                demo.Answer("issue_plugin", "1");
                demo.Answer("issue", "43");
                ide.Run("select ProjA/A.cs");
                // Attaching again targets the issue answered last, 43, on the one selected file.
                Assert.Contains(" invisible", Controlled.Status(ide, 269));
                ide.Run("cmd AttachToIssue");
                Assert.Contains(Controlled.Meta(demo, "ProjA/A.cs").Split('\n'), line => line.StartsWith("issue\t43\t1\t"));
            }
        }
    }

    /// <summary>Workflow states: the Change State menu built from the repository's workflow, and changing a state.</summary>
    public class WorkflowStateTests
    {
        [Fact]
        public void ChangeStateMenuListsTheTransitionsAndTheChosenOneChangesTheState()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                // The status lines carry menu text: the entries show the current state and the
                // states it can move to.
                Assert.Contains("text=\"Development\"", Controlled.Status(ide, 302));
                Assert.Contains("text=\"Review\"", Controlled.Status(ide, 593));
                Assert.Contains(" invisible", Controlled.Status(ide, 4353));

                // Running the id whose text was Review moves the file to state 2.
                ide.Run("cmd 593");

                Assert.Contains("Change state completed successfully.", ide.Output());
                Assert.Contains("state\t2", Controlled.Meta(demo, "ProjA/A.cs").Split('\n'));
                // After the change, the same ids are rebuilt from the new state, so their texts
                // shift by one step of the workflow.
                Assert.Contains("text=\"Review\"", Controlled.Status(ide, 302));
                Assert.Contains("text=\"Development\"", Controlled.Status(ide, 593));
                Assert.Contains("text=\"Released\"", Controlled.Status(ide, 594));
            }
        }

        [Fact]
        public void ChangeStateCommandTakesTheClientsChoiceAndAStateOutsideTheWorkflowIsRefused()
        {
            Demo demo = new Demo();
            // Released is not a transition from Development, so the first change must fail and
            // leave no state record.
            demo.Answer("state", "Released");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs");
                ide.Run("cmd ChangeState");
                Assert.Contains(ide.Output(), line => line.StartsWith("Error changing state: "));
                Assert.DoesNotContain(Controlled.Meta(demo, "ProjA/A.cs").Split('\n'), line => line.StartsWith("state"));

                // The second answer is appended after the first, and the test relies on the later
                // answer for the same key taking effect.
                demo.Answer("state", "Review");
                ide.Run("cmd ChangeState");
                Assert.Contains("state\t2", Controlled.Meta(demo, "ProjA/A.cs").Split('\n'));
                Assert.Contains("text=\"Review\"", Controlled.Status(ide, 302));
            }
        }

        [Fact]
        public void OverrideMenuOffersTheOtherStatesToAUserWhoMayOverride()
        {
            Demo demo = new Demo();
            // With override allowed, the menu group reported invisible in the previous test
            // becomes visible.
            demo.Answer("override", "1");
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs ProjB/B.cs");
                Assert.Contains(" visible", Controlled.Status(ide, 4353));
                Assert.Contains("text=\"Released\"", Controlled.Status(ide, 337));

                // The override command applies to both selected files, setting each to state 3.
                ide.Run("cmd 337");

                Assert.Contains("state\t3", Controlled.Meta(demo, "ProjA/A.cs").Split('\n'));
                Assert.Contains("state\t3", Controlled.Meta(demo, "ProjB/B.cs").Split('\n'));
                Assert.Contains("text=\"Released\"", Controlled.Status(ide, 302));
            }
        }
    }

    /// <summary>The enabling rules the item commands rest on.</summary>
    public class ItemCommandRuleTests
    {
        /// <summary>
        /// These ids are checked together: each must be disabled for a multi-item selection and
        /// enabled for a single one.
        /// </summary>
        static readonly int[] SingleItemCommands = { 264, 266, 267, 268, 275, 277 };

        [Fact]
        public void SingleItemCommandsNeedExactlyOneSelectedItem()
        {
            Demo demo = new Demo();
            using (Ide ide = Controlled.Start(demo))
            {
                ide.Run("select ProjA/A.cs ProjB/B.cs");
                Assert.All(SingleItemCommands, id => Assert.Contains(" disabled", Controlled.Status(ide, id)));
                // This id stays enabled with two items selected, unlike the single-item set.
                Assert.Contains(" enabled", Controlled.Status(ide, 263));

                ide.Run("select ProjB/B.cs");
                Assert.All(SingleItemCommands, id => Assert.Contains(" enabled", Controlled.Status(ide, id)));
            }
        }

        [Fact]
        public void ItemCommandsNeedAControlledItemAndChangelistsAControlledSolution()
        {
            Demo demo = new Demo();
            // demo.Start is used here instead of Controlled.Start, so the solution starts out not
            // under source control.
            using (Ide ide = demo.Start())
            {
                ide.Run("select ProjA/A.cs");
                Assert.Contains(" disabled", Controlled.Status(ide, 276));
                // "." selects the solution itself, which AddSolution needs before it puts
                // everything under control.
                ide.Run("select .");
                ide.Run("cmd AddSolution");
                Assert.Contains(" enabled", Controlled.Status(ide, 276));

                // N.cs is created after the solution was added, so it has no repository record.
                ide.Run("add ProjA/N.cs \"class N {}\"");
                ide.Run("select ProjA/N.cs");
                Assert.All(SingleItemCommands.Concat(new[] { 263, 269, 274 }), id => Assert.Contains(" disabled", Controlled.Status(ide, id)));
                ide.Run("select");
                // An empty selection leaves the same commands disabled as an uncontrolled file.
                Assert.All(SingleItemCommands.Concat(new[] { 263, 269, 274 }), id => Assert.Contains(" disabled", Controlled.Status(ide, id)));
            }
        }
    }
}

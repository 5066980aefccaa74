/*
 * Unit tests call the adapter's classes directly. They check the tooltip text chosen for
 * combinations of SSCMVSIPFileStatus flags, and how SSCMVSIPBindingInfo handles bind, unbind and
 * branch changes for a registered path and for an unregistered one.
 */
using Alrelia.SurroundSCM.VSIPAdapter;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    public class ToolTipAndBindingRulesTests
    {
        /// <summary>
        /// INVALID and NOTCONTROLLED both read as a pending add. CHECKEDOUT with OUTOTHER means
        /// multiple users, while OUTOTHER or OUTEXCLUSIVE without CHECKEDOUT means another user
        /// holds the file.
        /// </summary>
        [Theory]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_INVALID, "Pending add")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, "Pending add")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED, "Excluded from Surround SCM")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, "Checked in")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT, "Checked out")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT | SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE, "Checked out exclusively")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT | SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER, "Checked out by multiple users")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE, "Checked out exclusively by another user")]
        [InlineData(SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED | SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER, "Checked out by another user")]
        public void ToolTipFollowsTheFileStatus(SSCMVSIPFileStatus status, string expected)
        {
            Assert.Equal(expected, SSCMVSIPToolTipManager.GetToolTipForFileStatus(status));
        }

        [Fact]
        public void BindUnbindAndBranchChangeOnlyTouchKnownPaths()
        {
            SSCMVSIPBindingInfo info = new SSCMVSIPBindingInfo();
            // Only C:\Demo is registered; the calls on C:\Other must neither add a binding nor
            // fail.
            info.SetProjectBinding(@"C:\Demo", new SSCMVSIPProjectBinding { LocalPath = @"C:\Demo", IsSolution = true });

            info.Bind(@"C:\Demo");
            info.Bind(@"C:\Other");
            info.SetBranchRepository(@"C:\Demo", true, "Main", "Main/Demo");
            info.SetBranchRepository(@"C:\Other", true, "Main", "Main/Other");

            // Assert.Single shows the list still holds exactly one binding after the calls on the
            // unknown path, and it got the bind and the repository.
            SSCMVSIPProjectBinding demo = Assert.Single(info.BindingList);
            Assert.True(demo.Bound);
            Assert.Equal("Main/Demo", demo.Repository);
            Assert.Null(info.GetProjectBinding(@"C:\Other"));

            // Unbinding keeps the registered entry but clears its Bound flag.
            info.UnBind(@"C:\Demo");
            Assert.False(info.GetProjectBinding(@"C:\Demo").Bound);
        }
    }
}

/*
 * Turns an SSCMVSIPFileStatus bit set into the tooltip text for a file. Exclusion is tested before
 * control, and within a controlled file, checked out by this user is tested before the exclusive
 * and other-user flags.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.Runtime.InteropServices;

	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.OLE.Interop;


    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public static class SSCMVSIPToolTipManager
    {
        /// <summary>
        /// Example: CONTROLLED|CHECKEDOUT|OUTEXCLUSIVE gives "Checked out exclusively", and
        /// CONTROLLED|OUTOTHER without CHECKEDOUT gives "Checked out by another user".
        /// </summary>
        public static string GetToolTipForFileStatus(SSCMVSIPFileStatus status)
        {
            // This default is returned only when CONTROLLED is set together with other bits, but
            // none of CHECKEDOUT, OUTEXCLUSIVE or OUTOTHER.
            string final_tooltip = "Controlled";

            if (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
            {
                final_tooltip = "Pending add";
            }
            else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED) != 0)
            {
                final_tooltip = "Excluded from Surround SCM";
            }
            else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED) != 0)
            {
                if (status == SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED)
                {
                    final_tooltip = "Checked in";
                }
                else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) != 0)
                {
                    if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                    {
                        final_tooltip = "Checked out exclusively";
                    }
                    else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
                    {
                        final_tooltip = "Checked out by multiple users";
                    }
                    else
                    {
                        final_tooltip = "Checked out";
                    }
                }
                else
                {
                    if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                    {
                        final_tooltip = "Checked out exclusively by another user";
                    }
                    else if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
                    {
                        final_tooltip = "Checked out by another user";
                    }
                }
            }
            else
            {
                final_tooltip = "Pending add";
            }

            return final_tooltip;
        }
    }
}

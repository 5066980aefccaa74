namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Maps file status to Solution Explorer glyphs. The standard glyphs are those of VsStateIcon; the
    /// custom pending-add glyph sits at BaseIndex in the image list Visual Studio gets from GetImageList.
    /// </summary>
    public static class SSCMVSIPGlyphManager
    {
        #region Private Members
        /// <summary>
        /// The lock makes the lazy creation below happen once, even when calls overlap.
        /// </summary>
        private static readonly object _imageListLock = new object();
        private static ImageList _imageList = null;
        /// <summary>
        /// Until it is set, this is the first index past the standard state icons.
        /// </summary>
        private static uint _baseIndex = (uint)VsStateIcon.STATEICON_MAXINDEX;
        #endregion

        /// <summary>
        /// The index of the first custom glyph, as Visual Studio passes it to GetCustomGlyphList.
        /// </summary>
        public static uint BaseIndex
        {
            get { return _baseIndex; }
            set { _baseIndex = value; }
        }

        /// <summary>
        /// The custom glyphs: the pending-add glyph at BaseIndex.
        /// </summary>
        public static ImageList GetImageList()
        {
            lock (_imageListLock)
            {
                if (_imageList == null)
                {
                    ImageList imageList = new ImageList();
                    imageList.ColorDepth = ColorDepth.Depth32Bit;
                    imageList.ImageSize = new Size(16, 16);
                    // The pending-add icon must be the first image so that it sits at BaseIndex
                    // itself.
                    imageList.Images.Add(VSPackage.icon_PendingAdd);
                    _imageList = imageList;
                }
                return _imageList;
            }
        }

        /// <summary>
        /// The glyph for a file status, on the decision tree of SSCMVSIPToolTipManager.GetToolTipForFileStatus.
        /// </summary>
        public static uint GetGlyphIndexForFileStatus(SSCMVSIPFileStatus status)
        {
            // The order of the checks matters. INVALID comes first, EXCLUDED wins over every other
            // bit, and any status without CONTROLLED gets the pending-add glyph.
            if (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
            {
                return (uint)VsStateIcon.STATEICON_BLANK;
            }
            if ((status & SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED) != 0)
            {
                return (uint)VsStateIcon.STATEICON_EXCLUDEDFROMSCC;
            }
            if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED) == 0)
            {
                return BaseIndex;
            }

            // Only CONTROLLED with no other bit set counts as plainly checked in.
            if (status == SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED)
            {
                return (uint)VsStateIcon.STATEICON_CHECKEDIN;
            }
            // The file is checked out here. An exclusive checkout wins over a shared one with
            // others.
            if ((status & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) != 0)
            {
                if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
                {
                    return (uint)VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVE;
                }
                if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
                {
                    return (uint)VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER;
                }
                return (uint)VsStateIcon.STATEICON_CHECKEDOUT;
            }
            // The file is not checked out here, so these bits mean another user holds it.
            if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTEXCLUSIVE) != 0)
            {
                return (uint)VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVEOTHER;
            }
            if ((status & SSCMVSIPFileStatus.VSIP_STATUS_OUTOTHER) != 0)
            {
                return (uint)VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER;
            }
            // Any other combination of bits is shown as checked in.
            return (uint)VsStateIcon.STATEICON_CHECKEDIN;
        }

        /// <summary>
        /// The glyph for a file while the server cannot be reached, from the local file alone: a
        /// read-only file is checked in, a writable one was made editable (disconnected check out).
        /// </summary>
        public static uint GetGlyphIndexForFileInDisconnectedMode(string file)
        {
            try
            {
                // A null, empty or missing path gets no glyph.
                if (String.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    return (uint)VsStateIcon.STATEICON_BLANK;
                }
                if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    return (uint)VsStateIcon.STATEICON_CHECKEDIN;
                }
                return (uint)VsStateIcon.STATEICON_EDITABLE;
            }
            catch (Exception)
            {
                return (uint)VsStateIcon.STATEICON_BLANK;
            }
        }
    }
}

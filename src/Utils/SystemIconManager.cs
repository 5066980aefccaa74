/*
 * Fetches shell icons by file extension, or for a generic folder, without touching the disk.
 * GetFileIcon and GetFolderIcon build SHGetFileInfo flags from the Const values and call the
 * Shell32 import. They then clone the returned native handle into a managed Icon and free the
 * native handle with User32.DestroyIcon. The caller owns the returned Icon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public static class Shell32
    {
        [DllImport("Shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
              string pszPath,
              uint dwFileAttributes,
              ref SHFILEINFO psfi,
              uint cbfileInfo,
              uint uFlags);

        /// <summary>
        /// The sequential layout with fixed 260 and 80 character buffers mirrors the native
        /// structure, whose size is passed to SHGetFileInfo via Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }
    };

    public class User32
    {
        [DllImport("User32.dll")]
        public extern static int DestroyIcon(IntPtr hIcon);
    }

    public class SystemIconManager
    {
        #region Nested Types

        public enum IconSize
        {
            Large,
            Small
        }

        public enum FolderType
        {
            Open,
            Closed
        }

        #endregion // Nested Types

        #region Public Members

        public static System.Drawing.Icon GetFileIcon(String name, IconSize size, bool linkOverlay)
        {
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

            // SHGFI_USEFILEATTRIBUTES tells shell to not access disk, just check file extension.  Since file does not actually exist.
            uint flags = Const.SHGFI_ICON | Const.SHGFI_USEFILEATTRIBUTES;
            // Flags are combined with +=, which equals a bitwise OR here because each flag is a
            // distinct bit and each is added at most once.
            if (linkOverlay == true)
                flags += Const.SHGFI_LINKOVERLAY;

            // Check the size specified for return.
            if (IconSize.Small == size)
                flags += Const.SHGFI_SMALLICON;// include the small icon flag
            else
                flags += Const.SHGFI_LARGEICON;// include the large icon flag

            // With SHGFI_USEFILEATTRIBUTES, the normal-file attribute and the name's extension
            // decide the icon, so "a.txt" gets the text-file icon even if no such file exists.
            Shell32.SHGetFileInfo(name, Const.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to clean-up properly
            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();

            // The clone does not depend on the native handle, so destroying the handle here leaves
            // the returned icon usable.
            User32.DestroyIcon(shfi.hIcon);     // Cleanup

            return icon;
        }

        public static System.Drawing.Icon GetFolderIcon(IconSize size, FolderType folderType)
        {
            uint flags = Const.SHGFI_ICON | Const.SHGFI_USEFILEATTRIBUTES;

            if (FolderType.Open == folderType)
                flags += Const.SHGFI_OPENICON;

            if (IconSize.Small == size)
                flags += Const.SHGFI_SMALLICON;
            else
                flags += Const.SHGFI_LARGEICON;

            // Get the folder icon
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
            // A null path with the directory attribute asks for the generic folder icon;
            // SHGFI_OPENICON selects the open variant.
            Shell32.SHGetFileInfo(null, Const.FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

            System.Drawing.Icon.FromHandle(shfi.hIcon);

            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();

            User32.DestroyIcon(shfi.hIcon);

            return icon;
        }

        #endregion
    }

    /// <summary>
    /// Win32 constants for Shell32.SHGetFileInfo.
    /// </summary>
    public static class Const
    {
        // SHGetFileInfo flags
        public const uint SHGFI_ICON = 0x100;
        /// <summary>
        /// This value is zero, so adding it leaves the flags unchanged and large is the default
        /// size.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x0;
        public const uint SHGFI_SMALLICON = 0x1;
        public const uint SHGFI_OPENICON = 0x2;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint SHGFI_LINKOVERLAY = 0x8000;

        // file attributes
        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
    }
}

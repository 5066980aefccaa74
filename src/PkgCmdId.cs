/*
 * Declares the numeric identifiers for the adapter's commands and menus: an ordinal list of file
 * context-menu entries, two node property values, and a static table of uint command ids. All are
 * compile-time constants, so changing a value here changes it everywhere the name is compared or
 * looked up.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Entries take consecutive values from 0 in declaration order, so fileTotalAvailable is 23,
    /// the number of entries above it. Inserting or reordering an entry shifts every later value.
    /// </summary>
    public enum FileContextMenuItem
    {
        fileSeparator = 0,
        filePromoteFile,
        fileRebaseFile,
        fileGet,
        fileCheckIn,
        fileCheckOut,
        fileUndoCheckOut,
        fileCreateLabel,
        fileShareFiles,
        fileBreakShares,
        fileHistory,
        fileDifferences,
        fileMerge,
        fileView,
        fileEdit,
        fileRename,
        fileRemove,
        fileAttachToDefect,
        fileState,
        fileProperties,
        fileBulkFieldChange,
        fileOpenWorkingDir,
        fileAnnotate,
        fileTotalAvailable
    }

    public enum NodeProperty
    {
        /// <summary>
        /// Both values are explicit, so reordering the members leaves them unchanged.
        /// </summary>
        Add = 0,
        CheckedOut = 1
    }

    internal static class PkgCmdIDList
    {
        /// <summary>
        /// Ids run upward from 0x100, with 0x10F through 0x111 left unassigned, and each value
        /// stays distinct from the others in this class.
        /// </summary>
        public const uint cmdidAddSolution = 0x100;
        public const uint cmdidAddProject = 0x101;

        public const uint cmdidGet = 0x102;
        public const uint cmdidGetLatestRecursive = 0x103;
        public const uint cmdidCheckOut = 0x104;
        public const uint cmdidCheckIn = 0x105;
        public const uint cmdidUndoCheckOut = 0x106;
        public const uint cmdidLabel = 0x107;
        public const uint cmdidViewHistory= 0x108;
        public const uint cmdidSurroundRefresh= 0x109;
        public const uint cmdidDifferences = 0x10A;
        public const uint cmdidAnnotate = 0x10B;
        public const uint cmdidMerge = 0x10C;
        public const uint cmdidAttachToTTPro = 0x10D;
        public const uint cmdidAttachToIssue = 0x10E;
        public const uint cmdidChangeState = 0x112;
        public const uint cmdidSurroundProperties = 0x113;
        public const uint cmdidViewChangelists = 0x114;

        public const uint cmdidShowInSurround = 0x115;
        public const uint cmdidOpenFromSurround = 0x116;

        public const uint cmdidAddProjectFromSurround = 0x117;
        public const uint cmdidBindUnbindSettings = 0x118;
        public const uint cmdidLaunchSurroundSCM = 0x119;

        public const uint cmdidSurroundSCMOutput = 0x12A;
        public const uint cmdidPendingChangesToolWindow = 0x12B;

        public const uint cmdidExcludeFromSurround = 0x12C;
        public const uint cmdidBindToSurround = 0x12D;

        public const uint cmdidCurrentState = 0x12E;

        /// <summary>
        /// The override placeholder and the state list placeholder sit 0x100 apart.
        /// </summary>
        public const uint cmdidOverrideStateListPlaceholder = 0x151;

        public const uint cmdidStateListPlaceholder = 0x251;

        /// <summary>
        /// The two menu ids, 0x1100 and 0x1101, lie above every command id here.
        /// </summary>
        public const uint ChangeStateMenu = 0x1100;

        public const uint ChangeStateOverrideMenu = 0x1101;
    };
}

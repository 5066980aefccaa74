namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The context menu items of the Surround SCM server, as the native VsipGetContextMenuDefaults
    /// reports them. The keys of SSCMVSIPProvider._contextMenuDefaults are these boxed ints.
    /// </summary>
    internal static class SSCMPkgCmdIDList
    {
        public const int cmdidGet = (int)FileContextMenuItem.fileGet;
        public const int cmdidCheckIn = (int)FileContextMenuItem.fileCheckIn;
        public const int cmdidCheckOut = (int)FileContextMenuItem.fileCheckOut;
        public const int cmdidUndoCheckOut = (int)FileContextMenuItem.fileUndoCheckOut;
        public const int cmdidLabel = (int)FileContextMenuItem.fileCreateLabel;
        public const int cmdidViewHistory = (int)FileContextMenuItem.fileHistory;
        public const int cmdidDifferences = (int)FileContextMenuItem.fileDifferences;
        public const int cmdidMerge = (int)FileContextMenuItem.fileMerge;
        public const int cmdidAttachToIssue = (int)FileContextMenuItem.fileAttachToDefect;
        public const int cmdidProperties = (int)FileContextMenuItem.fileProperties;
        public const int cmdidAnnotate = (int)FileContextMenuItem.fileAnnotate;
    };
}

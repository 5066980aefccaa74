/*
 * Declares the managed entry points into one native library so managed code can call its
 * operations through platform invoke; the class holds no state and only static extern methods.
 * Nearly every call takes an opaque void* context as its first argument. VsipInitialize and
 * VsipResetProjectMappings take it by reference, so the native side can write the handle there,
 * and the other calls pass it by value, down to VsipUninitialize. Inputs go as ANSI strings,
 * string arrays with separate counts, and BOOL flags. Results come back as int values, filled int
 * or uint arrays, and StringBuilder buffers that the native code writes into.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using VSRESULT = System.Int32;
    using WPARAM = System.UInt32;
    using LPARAM = System.UInt32;
    using BOOL = System.Int32;
    using DWORD = System.UInt32;
    using WORD = System.UInt16;
    using BYTE = System.Byte;
    using VSPVOID = System.Int32;
    using LPVOID = System.UInt32;


    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPImportedFunctions
    {
        #region Import DLL functions
        /// <summary>
        /// The loader finds the library by this file name when one of these methods is first
        /// called, not when the class loads; if the file or an entry point is missing, that call
        /// throws DllNotFoundException or EntryPointNotFoundException. No CharSet is set, so
        /// strings default to ANSI.
        /// </summary>
        private const string VSPACKAGE_DLL = "SurroundSCMVSPackage.dll";

        /// <summary>
        /// LPArray sends only a pointer to the first element, so nFiles is the only length the
        /// native side receives, and lpFileNames and lpReturnCode both need at least nFiles
        /// elements. The int array is blittable and pinned, so values written into it appear in the
        /// caller's array. logMessage is marshaled as an ANSI buffer sized from the StringBuilder's
        /// capacity, so enough capacity must be reserved before the call for the text that comes
        /// back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipGet(void* pContext, IntPtr pWindow, int nFiles, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, [MarshalAs(UnmanagedType.LPStr)] string advancedOptions, [Out, In] int[] lpReturnCode, 
            [Out, In, MarshalAs(UnmanagedType.LPStr)] StringBuilder logMessage);

		/// <summary>
		/// The array rules of VsipGet apply here; comments and advancedOptions are input-only ANSI
		/// strings, so any change the native side makes to them is not copied back.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		unsafe public static extern int VsipCheckOut(
			void* pContext, IntPtr pWindow, int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, 
			[MarshalAs(UnmanagedType.LPStr)] string comments, 
			[MarshalAs(UnmanagedType.LPStr)] string advancedOptions, 
			[Out, In] int[] lpReturnCode
		);

		/// <summary>
		/// This is the same shape as VsipCheckOut without the comment, and lpReturnCode again needs
		/// at least nFiles entries.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		unsafe public static extern int VsipUndoCheckOut(
			void* pContext, IntPtr pWindow, int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, 
			[MarshalAs(UnmanagedType.LPStr)] string advancedOptions, 
			[Out, In] int[] lpReturnCode
		);

		/// <summary>
		/// bKeepCheckedOut is marshaled as a four-byte Win32 BOOL, so false arrives as 0 and true
		/// as 1.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		unsafe public static extern int VsipCheckIn(
			void* pContext, 
			IntPtr pWindow, 
			int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, 
			[MarshalAs(UnmanagedType.Bool)] bool bKeepCheckedOut, 
			[MarshalAs(UnmanagedType.LPStr)] string comments, 
			[MarshalAs(UnmanagedType.LPStr)] string advancedOptions, 
			[Out, In] int[] lpReturnCode
		);

		/// <summary>
		/// Only the file list and its return codes are passed, with no comment or options string,
		/// and the count and array pairing of VsipGet still holds.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		unsafe public static extern int VsipAdd(
			void* pContext,
			IntPtr pWindow,
			int nFiles,
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
			[Out, In] int[] lpReturnCode
		);

		[DllImport(VSPACKAGE_DLL)]
		unsafe public static extern int VsipRemove(
			void* pContext, IntPtr pWindow, int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, 
			[Out, In] int[] lpReturnCode
		);
		

		/// <summary>
		/// This is a single-file call: both names go as ANSI strings, and the returned int is the
		/// only result, with no per-file code array.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipRename(
			void* pContext, 
			IntPtr pWindow,
			[MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
			[MarshalAs(UnmanagedType.LPStr)] string lpNewFileName
		);
		

		/// <summary>
		/// There are no output parameters, so the returned int is the whole result; bIsFile crosses
		/// as a four-byte BOOL.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipDiff(
			void* pContext, 
			IntPtr pWindow, 
			[MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
			[MarshalAs(UnmanagedType.Bool)] bool bIsFile
		);
		

		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipMerge(
			void* pContext, 
			IntPtr pWindow,
			[MarshalAs(UnmanagedType.LPStr)] string lpFileName
		);
		

		/// <summary>
		/// lpStateName is one ANSI string sent with the whole list, and there is no return-code
		/// array, so only the int return reports the outcome.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipChangeState(
			void* pContext, 
			IntPtr pWindow,
			int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
			[MarshalAs(UnmanagedType.LPStr)] string lpStateName
		);
		

		/// <summary>
		/// Both flags are four-byte BOOL values on the native side.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipHistory(
			void* pContext, 
			IntPtr pWindow,
			[MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
			[MarshalAs(UnmanagedType.Bool)] bool bIsFile, 
			[MarshalAs(UnmanagedType.Bool)] bool bAllowChangeActions
		);
		

		/// <summary>
		/// The file list is passed without a return-code array, so nFiles must not exceed
		/// lpFileNames.Length.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipLabel(
			void* pContext, 
			IntPtr pWindow, 
			int nFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames
		);
		

		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipProperties(
			void* pContext, 
			IntPtr pWindow, 
			[MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
			[MarshalAs(UnmanagedType.Bool)] bool bIsFile
		);
		

		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipChangelist(
			void* pContext, 
			IntPtr pWindow
		);

		/// <summary>
		/// This is VsipChangelist with an extra bool* that the native code can write through. The
		/// pointer passes through with no marshaling, so it must address storage that stays in
		/// place for the whole call, such as a local.
		/// </summary>
		[DllImport(VSPACKAGE_DLL)]
		public unsafe static extern int VsipChangelist2(
			void* pContext, 
			IntPtr pWindow,
			[Out, In] bool* pbChangesWereMade
		);

        /// <summary>
        /// This call has no window handle parameter, and results come back only through
        /// lpReturnCode and the int return.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipQueryInfo(
            void* pContext, int nFiles, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames, 
            [Out, In] int[] lpReturnCode
        );

        /// <summary>
        /// Here nFiles is a uint, not an int as in the other calls. The three output arrays each
        /// need nFiles elements: the uint arrays are pinned, but Boolean is not blittable, so the
        /// marshaler copies lpCanOverrride into a native buffer and, because of Out, back after the
        /// call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipQueryStateInfo(
            void* pContext, uint nFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
            [Out, In, MarshalAs(UnmanagedType.LPArray)] uint[] lpWorkflowIDs,
            [Out, In, MarshalAs(UnmanagedType.LPArray)] uint[] lpCurrentStatesIDs,
            [Out, In, MarshalAs(UnmanagedType.LPArray)] Boolean[] lpCanOverrride
        );

        /// <summary>
        /// The count comes back through a ref uint; the caller's variable is also sent in, so it
        /// has to be assigned before the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetWorkflowStateCount(
            void* pContext, uint workflowID, [Out, In, MarshalAs(UnmanagedType.U4)] ref uint nStateCount
        );


        /// <summary>
        /// Each array crosses as a bare pointer, so each must hold at least nStateCount elements;
        /// VsipGetWorkflowStateCount yields a uint count for a workflowID in that form.
        /// lpStateNames receives raw IntPtr values, not strings, so the marshaler neither converts
        /// nor frees them, and reading the text is left to the caller.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetWorkflowStateInfos(
            void* pContext, uint workflowID, uint nStateCount,
            [Out, In, MarshalAs(UnmanagedType.LPArray)] uint[] lpStateIDs, 
            [Out, In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] lpStateNames, 
            [Out, In, MarshalAs(UnmanagedType.LPArray)] uint[] lpTransitionCounts
        );

        /// <summary>
        /// lpTransitionStateIDs must hold at least nTransitionCount entries; lpTransitionCounts
        /// from VsipGetWorkflowStateInfos supplies uint values of the same type per state.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetWorkflowStateTransitions(
            void* pContext, uint workflowID, uint stateID, uint nTransitionCount,
            [Out, In, MarshalAs(UnmanagedType.LPArray)] uint[] lpTransitionStateIDs
        );

        /// <summary>
        /// No length is passed with lpStates, so the array must already be large enough;
        /// VsipGetStateCount, below, returns an int and has no output parameter that could size it.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetStates(
            void* pContext, [In, Out, MarshalAs(UnmanagedType.LPArray)] string[] lpStates
        );

        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetStateCount(
            void* pContext
        );

        /// <summary>
        /// This is the only import with neither a context nor a window argument, so calling it
        /// needs nothing from VsipInitialize.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public static extern int VsipRunScc(   );
    
        /// <summary>
        /// Both StringBuilders are in/out: their current text is sent, whatever the native side
        /// writes is copied back, and their capacity bounds how much can come back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipOpenFromSCC(
            void* pContext, 
            IntPtr pWindow,
            [In, Out, MarshalAs( UnmanagedType.LPStr)]StringBuilder fileName,
            [In, Out, MarshalAs( UnmanagedType.LPStr)]StringBuilder branch
        );
        

        /// <summary>
        /// Passing pContext by ref sends the address of the caller's pointer variable, so the
        /// native code can store a new context there. nProjects is the only length sent with either
        /// array, so lpProjectNames and lpProjectPaths each need at least nProjects elements.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipInitialize(
            ref void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string lpCallername,
            int nProjects, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectNames, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectPaths
        );
        
        /// <summary>
        /// This call uses the same project array shape as VsipInitialize and again takes the
        /// context by reference, so the native side can replace the handle value the caller holds.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipResetProjectMappings(
            ref void* pContext, 
            int nProjects, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectNames, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectPaths
        );

        /// <summary>
        /// The context is passed by value, with a caller-name string of the same kind that
        /// VsipInitialize receives.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipUninitialize(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string lpCallername
        );

        /// <summary>
        /// connection_name and connection_server are in/out buffers bounded by their capacity,
        /// bForcePrompt is a BOOL passed by value, and bAllowLazyLocking is a raw pointer passed
        /// without marshaling, which the native side can read and write.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipConnect(
            void* pContext, 
            IntPtr pWindow,
            [In, Out, MarshalAs( UnmanagedType.LPStr)]StringBuilder connection_name, 
            [In, Out, MarshalAs( UnmanagedType.LPStr)]StringBuilder connection_server, 
            [MarshalAs(UnmanagedType.Bool)] bool bForcePrompt, 
            [In, Out] bool* bAllowLazyLocking);
      
        /// <summary>
        /// nMaxSize is the only length information sent with lpDefaults, so it must not exceed
        /// lpDefaults.Length.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipGetContextMenuDefaults(
            void* pContext, 
            int nMaxSize, 
            [Out, In] int[] lpDefaults
        );
 
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipDisconnect(
            void* pContext,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] string connection_name, 
            [In, Out, MarshalAs(UnmanagedType.LPStr)] string connection_server
        );
 
        /// <summary>
        /// lpFileName is input-only, while branch and repo are in/out buffers whose capacity has to
        /// cover the text written back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipSelectBranchRepository(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
            [In,Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder branch,
            [In,Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder repo, 
            [MarshalAs(UnmanagedType.Bool)] bool bShowNewPendingRepos
        );

        /// <summary>
        /// Unlike VsipSelectBranchRepository, branch and repo here are plain input strings, so
        /// nothing is returned through them.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipSetWorkingDirectory(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName, 
            [MarshalAs(UnmanagedType.LPStr)] string branch, 
            [MarshalAs(UnmanagedType.LPStr)] string repo
        );
        

        /// <summary>
        /// lpFileNames is a single ANSI string, not an array; isSoln, isWebSite and
        /// bShowNewPendingRepos each cross as four-byte BOOLs, and branch and repo are in/out
        /// buffers.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipBind(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileNames, 
            [MarshalAs(UnmanagedType.Bool)] bool isSoln, 
            [MarshalAs(UnmanagedType.Bool)] bool isWebSite,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder branch,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder repo,
            [MarshalAs(UnmanagedType.Bool)] bool bShowNewPendingRepos
        );
        
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipUnbind(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string lpFileNames
        );

        /// <summary>
        /// branch and repo are filled through StringBuilder buffers, so each needs enough capacity
        /// reserved before the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipRefreshBind(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string filePath,
            [Out, In, MarshalAs(UnmanagedType.LPStr)] StringBuilder branch,
            [Out, In, MarshalAs(UnmanagedType.LPStr)] StringBuilder repo
        );
        

        /// <summary>
        /// With out and UnmanagedType.Bool, the native side writes a four-byte BOOL, any nonzero
        /// value becomes true, and the caller's variable need not be assigned first.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipIsMultiCheckoutEnabled(
            void* pContext, 
            [MarshalAs(UnmanagedType.Bool)] out bool pbMultiCheckout
        );
        
        
        /// <summary>
        /// commandType is a plain int whose meaning is not defined in this class; advancedOptions
        /// is an in/out buffer, so its existing text is sent and the result is copied back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipShowAdvancedDlg(
            void* pContext, 
            IntPtr pWindow,
            int commandType,
            [MarshalAs(UnmanagedType.LPStr)] string projectName,
            [Out, In, MarshalAs(UnmanagedType.LPStr)] StringBuilder advancedOptions
        );
      
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipCreateDirectoryForProject(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string projectBranch, 
            [MarshalAs(UnmanagedType.LPStr)] string projectRepo,
            [MarshalAs(UnmanagedType.LPStr)] string projectPath
        );
        

        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipShowInSurround(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName
        );
        

        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipAnnotate(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName
        );
        

        /// <summary>
        /// The file list is passed without a return-code array, so only the int return reports the
        /// outcome.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipAttachToTTPro(
            void* pContext, 
            IntPtr pWindow, 
            int nFiles, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames
        );

        /// <summary>
        /// A ref bool marshaled as BOOL sends the caller's value as 0 or 1 and converts the result
        /// back, with any nonzero value becoming true.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipIsIssuePlugInActive(
            void* pContext, 
            [In,Out,MarshalAs(UnmanagedType.Bool)] ref bool bActive
        );
        

        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipIsTestTrackIntegrationEnabled(
            void* pContext, 
            [In,Out,MarshalAs(UnmanagedType.Bool)] ref bool bEnabled
        );
        

        /// <summary>
        /// advancedOptions is filled through a StringBuilder, so its capacity must be set large
        /// enough before the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipGetDefaultOptions(
            void* pContext, 
            [In,Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder advancedOptions
        );
        

        /// <summary>
        /// projectPath is input-only, while comment and advancedOptions are both in/out buffers
        /// that the native side can rewrite.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipMakeOptionsValid(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string projectPath,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder comment,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder advancedOptions
        );
        

        /// <summary>
        /// Two independent file lists are passed, each with its own count and return-code array:
        /// nAddFiles sizes lpAddFileNames and lpAddReturnCode, and nCheckinFiles sizes the check-in
        /// pair, so the two counts may differ. No comment or options string is taken here.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe static extern int VsipBatchCommit(
            void* pContext, 
            IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string projectName, 
            int nAddFiles, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpAddFileNames, 
            [Out, In] int[] lpAddReturnCode,
            int nCheckinFiles, 
			[MarshalAs(UnmanagedType.LPArray)] string[] lpCheckinFileNames,
            [Out, In] int[] lpCheckInReturnCode, 
            [MarshalAs(UnmanagedType.Bool)] bool bKeepCheckedOut);
       

        /// <summary>
        /// This call takes the comments and advancedOptions strings that VsipCheckOut and
        /// VsipCheckIn otherwise take per call, but no window handle; VsipEndBatch takes a window
        /// handle and no strings.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipBeginBatch(
             void* pContext, 
             [MarshalAs(UnmanagedType.LPStr)] string comments, 
             [MarshalAs(UnmanagedType.LPStr)] string advancedOptions
        );
        

        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipEndBatch(
            void* pContext, 
            IntPtr pWindow
        );

        /// <summary>
        /// extensions and names are both in/out buffers, so each needs capacity for the lists
        /// written back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipGetIgnoreLists(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string projectPath, 
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder extensions,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder names
        );
        
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipRefreshIgnoreFileSession(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string projectPath
        );
        
        /// <summary>
        /// pbShouldIgnore is a raw pointer passed unmarshaled, so it must point to storage that
        /// stays in place during the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipShouldIgnorePath(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string path, 
            [In, Out] bool* pbShouldIgnore
        );
        

        /// <summary>
        /// Only the context is passed, so the returned int is the call's sole result.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        unsafe public static extern int VsipRefreshConnection(
            void* pContext
        );
        #endregion
    }
}

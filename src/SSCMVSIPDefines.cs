using System;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.VSIPAdapter
{

  /***********************
      Common Data Types
  ***********************/
  /// <summary>Flags control status of files:controlled/uncontrolled/checked out/exclusively checked out/visually excluded</summary>
  [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
  public enum SSCMVSIPControlStatus
  {
    /// <summary>
    /// These values are plain ordinals 0 to 3, not bits, so compare them with == rather than
    /// combining or masking them.
    /// </summary>
    scsUncontrolled = 0,  //!< File is not under source code control
    scsControlled = 1,  //!< File is under source code control
    scsCheckedOut = 2,  //!< File is checked out to the specified user
    /// <summary>
    /// Keep this member and its value of 3 even if nothing sets it, because stored or exchanged
    /// values of 3 must still map to a member.
    /// </summary>
    scsExcluded = 3  //!< File is excluded from source code control through the use of a syscontrol file. Retained for backwards compatibility.
  }

  /// <summary>Flags status of server connections</summary>
  public enum SSCMVSIPConnectionStatus
  {
    /// <summary>
    /// This member is 0, so a field of this type that is never assigned starts out as
    /// workingDisconnected.
    /// </summary>
    workingDisconnected,  //!< Server connection not yet confirmed for the current item
    validConnection,  //!< The server connection was confirmed to be working
    invalidConnection,  //!< The server connection was confirmed to NOT be working
    idleConnection  //!< Currently not connected the server. A connection is only opened when it is needed.
  }

  /***********************
      Plug-In Constants
  ***********************/
  /// <summary>Supported file extensions</summary>
  public enum SSCMVSIPExtensionIndex
  {
    /// <summary>
    /// The members are numbered from 0 with no gaps (eSolution 0 through eSmartDevDump 22). This
    /// keeps eTotal equal to the count of real members, 23, so add any new extension before eTotal.
    /// </summary>
    eSolution = 0,  //!< Visual Studio Solutions
    eCSharp,  //!< C# Visual Studio Projects
    eCPlusPlus,  //!< C++ Visual Studio Projects
    eVSDeployment,  //!< Visual Studio Deployment Projects
    eVSDeployment2,  //!< Visual Studio Deployment Projects
    eDatabase,  //!< Visual Studio Database Projects
    eExecutable,  //!< Visual Studio Executables
    eWorkbenchInfo,  //!< Visual Studio Workbench Information
    eVBasic,  //!< Visual Basic Visual Studio Projects
    eVBasic2,  //!< Visual Basic Visual Studio Projects (web based)
    eVBDevice,  //!< Visual Basic Device Visual Studio Projects
    eJSharp,  //!< J# Visual Studio Projects
    eJPlusPlus,  //!< J++ Visual Studio Projects
    eSmartDevice,  //!< Smart Device Visual Studio Projects
    eSmartDevCAB,  //!< Smart Device Visual Studio CAB Projects
    eDeveloperStudio,  //!< Visual Developer Studio Projects
    eDeveloperStudio2,  //!< Visual Developer Studio Projects (legacy)
    eDevStudioWorkspace,  //!< Visual Developer Studio Workspaces
    ePropertySheet,  //!< Visual Developer Studio Property Sheets
    eProjectSettings,  //!< Visual Studio Project Settings
    eMemoryDump,  //!< Memory Dump Files
    eMiniDump,  //!< Mini Dump Files
    eSmartDevDump,  //!< Smart Device Copy Files
    /// <summary>
    /// eTotal is a count, not an extension, so it must stay last.
    /// </summary>
    eTotal  //!< The total number of supported extensions
  }

  /// <summary>SCM Plug-in Error Values. All error values will be returned as negative values.</summary>
  public enum SSCMVSIPErrorCode
  {
    /// <summary>Unknown Error</summary>
    cmdStat_UnknownErr = -1,
    /// <summary>Command Sent Successfully</summary>
    cmdStat_OK = 0,
    /// <summary>Invalid Database Specified</summary>
    cmdStat_InvalidDatabase,
    /// <summary>Missing Parameter</summary>
    cmdStat_MissingParam,
    /// <summary>Unknown user sent in structFixedUserCmdInfo</summary>
    cmdStat_UnknownUser,
    /// <summary>Invalid password sent in structFixedUserCmdInfo</summary>
    cmdStat_InvalidPassword,
    /// <summary>Command not allowed. Caused by invalid information in the fields</summary>
    cmdStat_NotAllowed,
    /// <summary>Record with specified number not found</summary>
    cmdStat_RecordNotFound,
    /// <summary>Record with specified number not found</summary>
    cmdStat_EditRecordNotFound,
    /// <summary>User Already Logged On</summary>
    cmdStat_UserAlreadyLoggedIn,
    /// <summary>Specified server not listed in hosts file on non-MAC systems or workstation ID is always required, not using LS configuration in test client</summary>
    cmdStat_ServerNotFound,
    /// <summary>Communication Error between client and server</summary>
    cmdStat_CommunicationErr,
    /// <summary>One of the parameters had an invalid value</summary>
    cmdStat_InvalidParameter,
    /// <summary>Internal Database Error</summary>
    cmdStat_DatabaseError,
    /// <summary>The number of concurrent users has exceeded the number specified in the license</summary>
    cmdStat_MaxConcurrentUsers,
    /// <summary>Web server cannot find the CGI program specified in the URL</summary>
    cmdStat_MissingWebPage,
    /// <summary>The specified command is not supported</summary>
    cmdStat_UnsupportedCommand,
    /// <summary>The server returned a general error</summary>
    cmdStat_GeneralError,
    /// <summary>This structure has a command that cannot be issued when a user is logon on</summary>
    cmdStat_NotLoggedIn,
    /// <summary>At least two of the actions could not complete</summary>
    cmdStat_MultiActionWarning,
    /// <summary>No user license for the license server you are trying to access</summary>
    cmdStat_NoLicenseFound,
    /// <summary>The license you specified to access the license server with is not valid</summary>
    cmdStat_InvalidLicense,
    /// <summary>Specified license is in use</summary>
    cmdStat_LicenseInUse,
    /// <summary>Data record is locked</summary>
    cmdStat_RecordLocked,
    /// <summary>One of the required fields has no data</summary>
    cmdStat_DataValidationError,
    /// <summary>Merge conflict creating merge file</summary>
    cmdStat_MergeConflictWarning,
    /// <summary>Server had an error when getting MAPI profiles.</summary>
    cmdStat_ErrorGettingMAPIProfiles,
    /// <summary>Error writing to the registry</summary>
    cmdStat_ErrorWritingToRegistry,
    /// <summary>Error creating database directory</summary>
    cmdStat_ErrorCreatingDirectory,
    /// <summary>Database with the same name already exists</summary>
    cmdStat_ErrorDatabaseAlreadyExists,
    /// <summary>Error copying files for database creation</summary>
    cmdStat_ErrorCopyingFiles,
    /// <summary>Mail could not be sent because SMTP server is unavailable or MAPI is not set up.</summary>
    cmdStat_SendMailNoMailEnabled,
    /// <summary>Mail could not be sent to all users because the SMTP server was unable to relay a message to at least one user.</summary>
    cmdStat_SendMailSomeUsersUnreachable,
    /// <summary>Not allowed in Demo Mode</summary>
    cmdStat_DemoModeLimitation,
    /// <summary>License is in use for this database and is not available until server connections are closed</summary>
    cmdStat_LicenseInUseForDB,
    /// <summary>Error a duplicate number exists.</summary>
    cmdStat_DuplicateNumber,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_AdminLockOverrideAllowed,
    /// <summary>An error occurred while attempting to add a file to the repository.</summary>
    cmdStat_SCM_AddFailed,
    /// <summary>An error occurred while attempting to remove a file from the repository.</summary>
    cmdStat_SCM_RemoveFailed,
    /// <summary>An error occurred while attempting to check out a file from the repository.</summary>
    cmdStat_SCM_CheckoutFailed,
    /// <summary>An error occurred while attempting to check in a file from the repository.</summary>
    cmdStat_SCM_CheckinFailed,
    /// <summary>An error occurred while attempting to undo a checkout of a file from the repository.</summary>
    cmdStat_SCM_UnCheckoutFailed,
    /// <summary>No attach actions are allowed for user</summary>
    cmdStat_SCM_NoAttachActions,
    /// <summary>An error occurred while attempting to obtain history information from the repository.</summary>
    cmdStat_SCM_HistoryFailed,
    /// <summary>An error occurred while attempting to obtain a context for communicating with the defect tracking database server.</summary>
    cmdStat_SCM_NoTTServerSession,
    /// <summary>An error occurred while attempting lock a defect in the defect tracking database.</summary>
    cmdStat_SCM_UnableToLockDefect,
    /// <summary>An invalid branch was specified. Branch may not exist or was set to Deleted, Old or Error</summary>
    cmdStat_SCM_InvalidBranch,
    /// <summary>Checkout dialog no working directory exception</summary>
    cmdStat_SCM_NoWorkingDir,
    /// <summary>Admin lock conflict obtaining or checking, tcm only </summary>
    cmdStat_MaintConflict,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_NoMaintConflict,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_NoDedicatedMaint,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_MaxDedicatedMaint,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_InvalidMaintenanceLicense,	//	51
    /// <summary>The file is already checked out</summary>
    cmdStat_SCM_FileAlreadyCheckedOut,
    /// <summary>An attempt to check in an unchanged file has been made.</summary>
    cmdStat_SCM_FileNotCheckedOut,
    /// <summary>The file is locked to another branch and can not be changed or checked out.</summary>
    cmdStat_SCM_FileLocked,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_SCM_InvalidAncestor,
    /// <summary>The specified version is invalid.</summary>
    cmdStat_SCM_InvalidFileVersion,
    /// <summary>The file already exists.</summary>
    cmdStat_SCM_FileAlreadyExists,
    /// <summary>The branch already exists.</summary>
    cmdStat_SCM_BranchAlreadyExists,
    /// <summary>The repository already exists.</summary>
    cmdStat_SCM_RepositoryAlreadyExists,
    /// <summary>The deleted file already exists.</summary>
    cmdStat_SCM_DeletedFileAlreadyExists,
    /// <summary>The deleted repository already exists.</summary>
    cmdStat_SCM_DeletedRepositoryAlreadyExists,
    /// <summary>The deleted branch already exists.</summary>
    cmdStat_SCM_DeletedBranchAlreadyExists,
    /// <summary>The database could not be read</summary>
    cmdStat_DatabaseUnreadable,	//	63
    /// <summary>Merge requires text or cpp files</summary>
    cmdStat_SCM_InvalidFileTypeForMerge,
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_SCM_RepositoryNotDeleted,		// 65
    /// <summary>Deprecated Command Status.</summary>
    cmdStat_SCM_FileNotDeleted,
    /// <summary>An error occurred performing a command that is not allowed on snapshot branches.</summary>
    cmdStat_SCM_NotAllowedOnSnapshotBranch,
    /// <summary>An error occurred while attempting to retrieve release notes.</summary>
    cmdStat_NoReleaseNotesExist,
    /// <summary>Repository can not be deleted because it is not empty</summary>
    cmdStat_SCM_DeleteFailedRepoNotEmpty,
    /// <summary>File can not be deleted, because it is checked out</summary>
    cmdStat_SCM_DeleteFailedFileCheckedOut,
    /// <summary>License server has not been initialized with user licenses and needs to be restarted.</summary>
    cmdStat_NotInitialized,
    /// <summary>The maximum number of concurrent SOAP users has been reached</summary>
    cmdStat_MaxSoapUsers,	//	72
    /// <summary>The base repository is already using the specified shadow directory.</summary>
    cmdStat_SCM_RepositoryDirectoryAlreadyUsed,
    /// <summary>Multiple records exist with the same number. The default was used.</summary>
    cmdStat_MultipleRecordsFound,
    /// <summary>Unable to obtain an admin lock. Server connection is still open and will need to be closed prior to applying changes or attempting to obtain an admin lock again. The changes were not applied.</summary>
    cmdStat_AdminLockNotObtained,
    /// <summary>User cancelled the operation</summary>
    cmdStat_OperationCancelled,
    /// <summary>Unknown table specified in column name</summary>
    cmdStat_InvalidTable,
    /// <summary>
    /// Every member after cmdStat_OK takes its predecessor's value plus one. Only
    /// cmdStat_UnknownErr is negative. Inserting, removing or reordering a member shifts every
    /// later code, so append new codes after the last member. The trailing numbers mark known
    /// values: these three are 78, 79 and 80.
    /// </summary>
    cmdStat_SCM_LabelNotFound,
    cmdStat_SCM_FileAlreadyLabeled,
    cmdStat_SCM_HiddenFileNotFound,// 80
    /// <summary>Name contains invalid character(s)</summary>
    cmdStat_SCM_InvalidName,
    /// <summary>User name, group name, repository name, branch name or file name already exists</summary>
    cmdStat_SCM_DuplicateName,
    /// <summary>
    /// This member is 83. cmdStat_SCM_DuplicateName above is 82 and is a different code from
    /// cmdStat_DuplicateName at 86, so match on the exact member.
    /// </summary>
    cmdStat_SCM_CannotEditHiddenFile,
    cmdStat_SCM_DeleteOfMainBranchNotAllowed,
    cmdStat_SCM_DeleteOfBranchWithChildNotAllowed,// 85
    /// <summary>User name or group name already exists</summary>
    cmdStat_DuplicateName,// 86
    /// <summary>
    /// These nine members run from 87 to 95, one per line, as their trailing numbers show.
    /// </summary>
    cmdStat_SCM_DeleteFailedRepoIsRoot, // 87
    cmdStat_SCM_DeleteFailedRepoIsMainRoot, // 88
    cmdStat_SCMWarning_CheckinNotDoneFileUnchanged, // 89
    cmdStat_SCMWarning_TTDefectAttachFailed, // 90
    cmdStat_SCM_CheckoutFailedNoWorkingDir, // 91
    cmdStat_SCM_CheckoutFailedNotAllowed, // 92
    cmdStat_SCM_FileCheckedOutToAnother, // 93
    cmdStat_SCM_OldDbFormat, // 94
    cmdStat_SCM_DirDoesNotContainValidRepoDb, // 95

    /// <summary>
    /// This member is 96 and continues the sequence despite the blank line above it.
    /// </summary>
    cmdStat_SCM_DbConversionNotNeeded, // 96
    /// <summary>Recursive share attempt.</summary>
    cmdStat_SCM_Invalid_Recusive_Share,
    /// <summary>
    /// This member is 98, since cmdStat_SCM_Invalid_Recusive_Share above takes 97.
    /// </summary>
    cmdStat_SCM_FileAlreadyExistsAndIsDeleted,
    /// <summary>Operation cannot complete because conversion is current underway.</summary>
    cmdStat_SCM_DbActiveOnConversion,
    /// <summary>
    /// The report codes start here at 100 and run through 105 at cmdStat_Reports_GraphDataInvalid.
    /// </summary>
    cmdStat_Reports_FailedCreatingTempFile,
    /// <summary>The report stylesheet no longer exists on the server.</summary>
    cmdStat_Reports_StylesheetNoLongerExists,
    /// <summary>The report stylesheet is invalid.</summary>
    cmdStat_Reports_InvalidStylesheet,
    cmdStat_Reports_ReportGenerationFailed,
    cmdStat_Reports_ReportTooLarge,
    cmdStat_Reports_GraphDataInvalid,
    /// <summary>
    /// This member is 106, followed by cmdStat_BulkChangeError at 107 and cmdStat_InactiveUser at
    /// 108.
    /// </summary>
    cmdStat_CacheLockFailed,
    cmdStat_BulkChangeError,
    cmdStat_InactiveUser,
    /// <summary>
    /// These two members are 109 and 110, and cmdStat_DbVersionMismatch below is 111.
    /// </summary>
    cmdStat_SCM_ExistingMainlineSecurityChanged,
    cmdStat_SCM_BreakSharesWarningRepoInaccessible,
    /// <summary>Server/database version mismatch; upgrade caused by server patch</summary>
    cmdStat_DbVersionMismatch,
    /// <summary>
    /// The shadow directory codes run from 112 here to 118 at
    /// cmdStat_SCM_ShadowMultipleShadowsExist.
    /// </summary>
    cmdStat_SCM_GroupSavedExcludingUsers,
    cmdStat_SCM_ShadowDirectoryDoesNotExist,
    cmdStat_SCM_ShadowDirectoryIsAFile,
    cmdStat_SCM_ShadowDirectoryNotWriteable,
    cmdStat_SCM_ShadowDirectoryNotEmpty,
    cmdStat_SCM_ShadowBranchErrorOnBranch,
    cmdStat_SCM_ShadowMultipleShadowsExist,
    /// <summary>
    /// The rollback codes are 119 through 122, and cmdStat_SCM_NotAllowedOnFrozenBranch is 123.
    /// </summary>
    cmdStat_SCM_RollbackToSameVersion,
    cmdStat_SCM_RollbackToInvalidVersion,
    cmdStat_SCM_RollbackToDeletedVersion,
    cmdStat_SCM_RollbackFileCheckedOut,
    cmdStat_SCM_NotAllowedOnFrozenBranch,
    cmdStat_SCM_ShadowServerPathAlreadyInUse,
    /// <summary>
    /// This member is 125 and cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch is 126, which keeps
    /// the next member at the 127 its comment records.
    /// </summary>
    cmdStat_Workflow_FailedCreatingEditObj,
    /// <summary>An error occurred when executing a command that would add new files on a frozen or snapshot branch.</summary>
    cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch,
    cmdStat_CommunicationErrorToLS,		// 127
    cmdStat_NoAdminUsers,			// 128
    cmdStat_SuperUserSession,		// 129
    /// <summary>
    /// This member is 130 and cmdStat_SCMShadowFolderNotFound below is 131.
    /// </summary>
    cmdStat_SCMShadowFolderDirectoryHasBeenRemoved,
    /// <summary>The back-end team server has not been initialized with user licenses and needs to be restarted.</summary>
    cmdStat_SCMShadowFolderNotFound,
    /// <summary>
    /// These two members are 132 and 133, leaving cmdStat_DuplicatedLicense at the 134 its comment
    /// gives.
    /// </summary>
    cmdStat_NoNamedLicenseAvailable,
    cmdStat_InvalidSecurityGroupName,
    /// <summary>The license key you have entered has already been used to license another server for this product.</summary>
    cmdStat_DuplicatedLicense,		// 134
    cmdStat_NotAllowedLicenseServer,				         // 135
    cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch,	// 136
    /// <summary>Renaming the mainline branch is not allowed.</summary>
    cmdStat_SCM_NotAllowedToRenameMainlineBranch,
    /// <summary>
    /// The members from here to cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch are 138 through 143.
    /// </summary>
    cmdStat_SCM_RenameSharedFileWarning,
    cmdStat_NoFloatingLicenseAvailable,
    cmdStat_NoLicenseTypeAssigned,
    cmdStat_SCM_ShareConflictsWithExistingFile,
    cmdStat_SCM_ActionNotAllowedOnMainlineBranch,
    cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch,
    cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents,		// 144
    cmdStat_SCM_DeleteNotAllowedOnDeletedBranch,	// 145
    /// <summary>
    /// These two members are 146 and 147. cmdStat_PasswordChangeRequired is 148 and
    /// cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut is 149.
    /// </summary>
    cmdStat_SCM_RenameNotAllowedFileCheckedOut,
    cmdStat_SCM_PreTriggerAbortedCommand,
    /// <summary>Password must be changed for admin account</summary>
    cmdStat_PasswordChangeRequired,
    /// <summary>Repository Rename is not allowed, some files were checked out to some users. Please check in or undo those files and try again.</summary>
    cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut,
    /// <summary>Not allowed to Rename Root at RepoPath of a branch.</summary>
    cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch,		// 150
    /// <summary>
    /// These four rename codes are 151 through 154. The two cache-related rename codes below are
    /// 155 and 156.
    /// </summary>
    cmdStat_SCM_RenameFileWithSameNameAlreadyExists,
    cmdStat_SCM_RenameRepoWithSameNameAlreadyExists,
    cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch,
    cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch,
    /// <summary>Rename cannot proceed because some branches decended from this branch encountered errors when loading into the cache</summary>
    cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading,
    /// <summary>Rename cannot proceed because the required branch is not currently loaded into the cache.</summary>
    cmdStat_SCM_RenameErrorLoadingNonCachedBranch,
    /// <summary>The password complexity rules have changed and your password needs to be updated.</summary>
    cmdStat_PasswordConflict,
    /// <summary>The specified user is already doesn't need to be promoted</summary>
    cmdStat_UserAlreadyGlobal,
    /// <summary>
    /// This member is 159 and cmdStat_SCM_DestroyOfBranchWithChildNotAllowed is 160.
    /// cmdStat_ServerMemoryAllocFailure takes 161.
    /// </summary>
    cmdStat_SCM_WorkspaceBranchAlreadyExists,		// 159
    cmdStat_SCM_DestroyOfBranchWithChildNotAllowed,
    /// <summary>The server encountered an error while allocating memory</summary>
    cmdStat_ServerMemoryAllocFailure,
    /// <summary>
    /// The owner and workspace branch codes here are 162 through 165.
    /// </summary>
    cmdStat_SCM_InvalidNewOwner,
    cmdStat_SCM_InvalidPreviousOwner,
    cmdStat_SCM_WSBranchRequired,
    cmdStat_SCM_BranchNameInvalid,
    cmdStat_SCM_BranchNameConflict,		// 166
    /// <summary>
    /// These four members are 167 through 170. The documented members after them run from 171 to
    /// 178.
    /// </summary>
    cmdStat_SCM_AncestorBranchNameConflict,
    cmdStat_SCM_DescendantBranchNameConflict,
    cmdStat_SCM_CurrentAndNewBranchOwnersSame,
    cmdStat_SCM_BranchHasAncestorsThatAreWSBranches,
    /// <summary>Spell checking not enabled for Web Access</summary>
    cmdStat_TT_WebSpellCheckingDisabled,
    /// <summary>No Commit events can pass the specified filter.</summary>
    cmdStat_SCM_NoEventsCanPassEventFilter,
    /// <summary>The specified start date/time is later than the end date/time.</summary>
    cmdStat_SCM_StartDateTimeLaterThanEndDateTime,
    /// <summary>Hyperlink is invalid</summary>
    cmdStat_TT_InvalidHyperlink,
    /// <summary>You cannot log on using a hyperlink because manual logins are disabled</summary>
    cmdStat_TT_HyperlinkLoginDisabled,
    /// <summary>You cannot view specified record without logging on</summary>
    cmdStat_TT_HyperlinkRequiresLogin,
    /// <summary>Record is being edited by another user and cannot be viewed at this time</summary>
    cmdStat_TT_HyperlinkUserEditingRecord,
    /// <summary>unsername and /or password are incorrect</summary>
    cmdStat_TT_HyperlinkInvalidUnamePword,
    /// <summary>
    /// This member is 179, and the lexicon codes that follow are 180 through 182.
    /// </summary>
    cmdStat_TT_HyperlinkUsernameNotMatch,	// 179
    cmdStat_TT_LexiconGeneralError,
    cmdStat_TT_LexiconCouldNotCreate,
    cmdStat_TT_LexiconAddWordFailed,		// 182
    /// <summary>
    /// This member is 183 and keeps cmdStat_TT_ValidCGIURL at 184.
    /// </summary>
    cmdStat_TT_RelationalFieldConflict,
    /// <summary>The redirectTo url passed in is not valid</summary>
    cmdStat_TT_ValidCGIURL,		// 184
    /// <summary>The electronic signature provided is invalid</summary>
    cmdStat_InvalidElectronicSignature,
    /// <summary>Autologon is not allowed if electronic signature is required to logon</summary>
    cmdStat_TTAutoLogonDisabledForElectronicSignature,
    /// <summary>
    /// This member is 187. The two members between it and cmdStat_TT_ValidCGIURL are 185 and 186.
    /// </summary>
    cmdStat_TT_PasswordMismatch,	//			187
    /// <summary>
    /// The members from here to cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch are 188
    /// through 192.
    /// </summary>
    cmdStat_CouldNotCreateTempFile,
    cmdStat_SCM_CorruptFileVersionInfoList,
    cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion,
    cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch,
    cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch,		// 192
    /// <summary>
    /// These four members are 193 through 196, and the two LDAP codes are 197 and 198.
    /// </summary>
    cmdStat_SCM_VersionAlreadyRolledBack,
    cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback,
    cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase,
    cmdStat_ServerIsBusy,
    /// <summary>LDAP support is not allowed</summary>
    cmdStat_LDAPSupportNotAllowed,
    /// <summary>An error occurred within the LDAP library</summary>
    cmdStat_LDAPError,		// 198
    /// <summary>A problem occurred creating the database</summary>
    cmdStat_TT_ServerDbInitErr,
    /// <summary>The specified file does not exist</summary>
    cmdStat_SCM_FileNotFound,
    /// <summary>RDBMS projects can be accessed using Client Administrator applications on any operating system</summary>
    cmdStat_TT_ProjUsingRDBMSErr,
    /// <summary>
    /// These three members are 202 through 204. The three documented codes above them are 199
    /// through 201.
    /// </summary>
    cmdStat_TT_TooManyListItems,
    cmdStat_TT_AlreadyUpgrading,
    cmdStat_TT_ProjBeingLoadedUpgradedOrConverted,
    cmdStat_TT_ServerDbAdminLock,	//  205
    cmdStat_TT_ServerDbAdminLockAttemptFailed,
    /// <summary>
    /// This member is 207, with the admin lock codes just above at 205 and 206.
    /// </summary>
    cmdStat_ServerNeedsRestarted,
    cmdStat_ServerDbIsBeingConverted,
    cmdStat_RDBMSTestConnFailed,
    cmdStat_SCM_RepoRenameConflictsWithExistingName,
    cmdStat_TT_NoTablesExist,
    cmdStat_TT_UsersLoggedIn,
    cmdStat_PromptToAddLicense,
    cmdStat_SCM_AlreadyInPendingChangelist,
    cmdStat_QTDatabaseCommunicationFailed,
    /// <summary>
    /// This member is 216, as noted. The members from cmdStat_ServerDbIsBeingConverted up to here
    /// fill 208 through 215.
    /// </summary>
    cmdStat_NoAvailableConnections,	// 216
    cmdStat_DBConnectionPoolBusy,
    cmdStat_LS_AttemptingToStartConversion,
    cmdStat_TT_ProjectAlreadyExists,
    cmdStat_TT_PathTooLong,
    /// <summary>Link definitions currently being used cannot be deleted.</summary>
    cmdStat_LinkDefCantDeleteInUse,
    /// <summary>Project is active for a database conversion; conversion must complete before any other commands can be issued</summary>
    cmdStat_TT_ProjectActive,
    /// <summary>
    /// This member is 223. The two documented members above it are 221 and 222.
    /// </summary>
    cmdStat_TT_ConnUUIDNotUnique,	// 223
    /// <summary>
    /// These four members are 224 through 227, and cmdStat_InvalidDateTimeRange is 228.
    /// </summary>
    cmdStat_SCM_SpecifiedBranchIsDeleted,
    cmdStat_SCM_SpecifiedRepositoryIsDeleted,
    cmdStat_SCM_SpecifiedBranchNotFound,
    cmdStat_SCM_SpecifiedRepositoryNotFound,
    cmdStat_InvalidDateTimeRange,
    cmdStat_MaxLoginsReached,	// 229
    /// <summary>
    /// These three members are 230 through 232, filling the gap up to cmdStat_DuplicateItemName at
    /// 233.
    /// </summary>
    cmdStat_NoSoapLicenseAvailable,
    cmdStat_SCM_CheckinSkipped,
    cmdStat_NoForceCloseSessionIPCheckFailed,
    cmdStat_DuplicateItemName,	// 233
    cmdStat_CacheIsReadOnly,		// 234
    cmdStat_ConflictingCustomField,		// 235
    cmdStat_ConflictingWorkflow,		// 236
    cmdStat_NoWorkflowDefined,		// 237
    cmdStat_MaxTCMLoginsReached,	// 238
    /// <summary>
    /// This is the highest code at 239. New codes go after it so that no existing value changes.
    /// </summary>
    cmdStat_AuditLoggingEnabled		// 239
  }

}

/*
 * Tracks one native batch session of file adds and check-ins and drives it through a fixed
 * sequence of native calls: a connection context is set, options and a comment are chosen or
 * defaulted, the options are validated, a batch is begun, the queued files are committed, and the
 * batch is ended. Progress is held in a single ordered state value that each setter and step
 * checks before acting, and that value falls back to Uninitialized whenever the context pointer is
 * null. CommitChanges is the main entry: it begins the batch itself, sends both file lists with
 * parallel result arrays, writes per-file results to the output window on success, then empties
 * the lists. The commit and end-batch calls are bracketed by the provider service's solution-close
 * blocking calls. Each native call sits in a try block whose exceptions are dropped, so callers
 * learn the outcome only through returned codes and the resulting state.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alrelia.SurroundSCM.VSIPAdapter {
    /// <summary>
    /// One instance holds one session. The file lists last only until CommitChanges clears them,
    /// while the options and comment last until EndBatch resets them; Uninitialize leaves the
    /// comment and both lists as they are.
    /// </summary>
    class SSCMVSIPBatchManager {
        /// <summary>
        /// The order of these members is part of the logic, because every guard compares states
        /// with &lt; or &gt;= rather than testing for one value. For example, MakeOptionsValid acts
        /// only for Initialized, OptionsSet and Validated. Inserting a member in the middle would
        /// shift every one of those ranges.
        /// </summary>
        enum SSCMVSIPBatchState { Uninitialized = 0, Initialized, OptionsSet, Validated, Batching }

        /// <summary>
        /// Opaque native connection pointer handed to each native call. A null value forces State
        /// back to Uninitialized through the State setter, so this field gates every step.
        /// </summary>
        unsafe void *_connectionContext = null;

        /// <summary>
        /// Passed to the native validate and commit calls. Uninitialize resets it to the empty
        /// string.
        /// </summary>
        private string                                      _rootPath = "";
        /// <summary>
        /// May be null. The constructor, BeginCloseBlocking and EndCloseBlocking each check for
        /// that before using it.
        /// </summary>
        private SSCMVSIPProviderService                     _providerService;
        /// <summary>
        /// Destination for PrintResults. While it is null, commit results are not written anywhere.
        /// </summary>
        private SSCMVSIPOutputToolWindow                    _outputWindow;
        /// <summary>
        /// Options text sent to the native validate and begin calls. The Options setter does not
        /// store a null or empty value directly; it asks the native layer for defaults instead.
        /// </summary>
        private string                                      _options = "";
        /// <summary>
        /// Comment text sent to the native validate and begin calls. The setter turns null into the
        /// empty string, so this field is not null.
        /// </summary>
        private string                                      _comment = "";

        /// <summary>
        /// Passed unchanged as the last argument of the native commit call; Uninitialize sets it
        /// back to false.
        /// </summary>
        private bool                                        _keepCheckedOut;

        /// <summary>
        /// Files queued for adding. The setter deduplicates and sorts the list, but names added
        /// through the list the getter returns skip that step.
        /// </summary>
        private List<string>                                _listAddFiles = new List<string>();

        /// <summary>
        /// Per-file native codes for the add list, matched to FilesToAdd by index. They are filled
        /// only after a successful commit and set back to null right after printing.
        /// </summary>
        int[]                                               _addReturnCodes;

        /// <summary>
        /// Files queued for check-in, kept under the same rules as the add list.
        /// </summary>
        private List<string>                                _listCheckInFiles = new List<string>();
        /// <summary>
        /// Per-file native codes for the check-in list, matched to FilesToCheckIn by index.
        /// </summary>
        int[]                                               _checkInReturnCodes;

        /// <summary>
        /// Current step of the session. It is written only through the State property, so the
        /// null-context rule always applies.
        /// </summary>
        private SSCMVSIPBatchState                          _state;

        /// <summary>
        /// Takes the output window from the service's Provider when a service is given. With a null
        /// service, both the service and the window stay null: close blocking is skipped, and
        /// results are not printed unless OutputWindow is set later.
        /// </summary>
        public unsafe SSCMVSIPBatchManager(SSCMVSIPProviderService providerService) {
            _providerService = providerService;
            if (ProviderService != null)
            {
                this.OutputWindow = ProviderService.Provider.OutputWindow;
            }
        }

        /// <summary>
        /// Ends the session by dropping the context, which forces State to Uninitialized, and
        /// resets the root path and the keep-checked-out flag. The comment and file lists keep
        /// their contents. The options text also stays, but the next session's validation replaces
        /// it with native defaults unless the caller sets Options first.
        /// </summary>
        public unsafe void Uninitialize() {
            try {
                // Setting null reaches Uninitialized from any state. From Uninitialized it goes
                // through the first branch of the Context setter, where the State setter sees the
                // null pointer; otherwise it goes through the null branch.
                this.Context = null;
                this.RootPath = "";
                this.KeepCheckedOut = false;
            }
            catch { }
        }

        /// <summary>
        /// Accepts a new pointer only while Uninitialized, or when the new pointer is null. A
        /// different non-null pointer given to an initialized manager is ignored, so switching
        /// connections needs a null first. Example: from Uninitialized, setting p moves the state
        /// to Initialized; setting q afterwards keeps p and the state; setting null stores null and
        /// drops to Uninitialized.
        /// </summary>
        public unsafe void *Context {
            get { return _connectionContext; }
            set {
                // Setting null while already Uninitialized also lands here. The State setter then
                // sees the null pointer and stores Uninitialized instead of Initialized.
                if (this.State < SSCMVSIPBatchState.Initialized) {
                    _connectionContext = value;
                    this.State = SSCMVSIPBatchState.Initialized;
                }
                else if (value == (void *)0) {
                    _connectionContext = value;
                    this.State = SSCMVSIPBatchState.Uninitialized;
                }
            }
        }

        public SSCMVSIPProviderService ProviderService {
            get {
                return _providerService;
            }
            set {
                _providerService = value;
            }
        }

        public SSCMVSIPOutputToolWindow OutputWindow {
            get {
                return _outputWindow;
            }
            set {
                _outputWindow = value;
            }
        }

        /// <summary>
        /// Not guarded by state, so it can change between validation and commit; each native call
        /// reads the value current at that moment.
        /// </summary>
        public string RootPath {
            get {
                return _rootPath;
            }
            set {
                _rootPath = value;
            }
        }

        /// <summary>
        /// Not guarded by state. CommitChanges reads the backing field at commit time.
        /// </summary>
        public bool KeepCheckedOut {
            get { return _keepCheckedOut; }
            set { _keepCheckedOut = value; }
        }

        /// <summary>
        /// Accepted only before Batching. A non-empty value is stored as given, while null or empty
        /// asks the native layer for defaults. Either way the state is then set to OptionsSet,
        /// which also moves a Validated session back, so the next StartBatch validates again.
        /// </summary>
        public string Options {
            get { return _options; }
            set {
                // While Batching the value is dropped without notice, so the options stay those
                // the batch was begun with.
                if (this.State < SSCMVSIPBatchState.Batching) {                
                    if (value != null && value.Length > 0) {
                        _options = value;
                    }
                    else {
                        // If the native default lookup fails, _options keeps its previous text,
                        // yet the next line still marks the state OptionsSet. While the context is
                        // null, both calls leave the state at Uninitialized.
                        this.SetWithDefaultOptions();
                    }
                    this.State = SSCMVSIPBatchState.OptionsSet;
                }
            }
        }

        /// <summary>
        /// Guarded by state like Options but never changes State. The empty string that replaces
        /// null is what the native begin call receives.
        /// </summary>
        public string Comment {
            get { return _comment; }
            set {
                if (this.State < SSCMVSIPBatchState.Batching) {
                    if (value != null) {
                        _comment = value;
                    }
                    else
                    {
                        _comment = "";
                    }
                }
            }
        }

        /// <summary>
        /// Setting stores a deduplicated, sorted new list. The caller's own list is left unchanged,
        /// and later edits to it are not seen here. Null stands for an empty list, which is how
        /// CommitChanges clears the queue.
        /// </summary>
        public List<string> FilesToAdd {
            get {
                return _listAddFiles;
            }
            set {
                if (value != null) {
                    _listAddFiles = value;
                    this.RemoveDuplicatesAndSort(ref _listAddFiles);
                }
                else {
                    _listAddFiles = new List<string>();
                }
            }
        }

        /// <summary>
        /// Set only by CommitChanges after a successful commit and read by PrintResults, which
        /// pairs entry i with FilesToAdd entry i.
        /// </summary>
        int[] AddResults {
            get {
                return _addReturnCodes;
            }
            set {
                _addReturnCodes = value;
            }
        }

        /// <summary>
        /// Same rules as FilesToAdd: sorted and deduplicated on set, empty on null, cleared by
        /// CommitChanges.
        /// </summary>
        public List<string> FilesToCheckIn {
            get {
                return _listCheckInFiles;
            }
            set {
                if (value != null) {
                    _listCheckInFiles = value;
                    this.RemoveDuplicatesAndSort(ref _listCheckInFiles);
                }
                else {
                    _listCheckInFiles = new List<string>();
                }
            }
        }

        /// <summary>
        /// Check-in counterpart of AddResults, paired by index with FilesToCheckIn.
        /// </summary>
        int[] CheckInResults {
            get {
                return _checkInReturnCodes;
            }
            set {
                _checkInReturnCodes = value;
            }
        }

        /// <summary>
        /// Every write passes through here, and a null context forces Uninitialized whatever value
        /// is asked for, so no step can advance without a connection. Example: writing Batching
        /// while Context is null stores Uninitialized.
        /// </summary>
        unsafe SSCMVSIPBatchState State {
            get {
                return _state;
            }
            set {
                try {
                    if (this.Context == (void *)0) {
                        _state = SSCMVSIPBatchState.Uninitialized;
                    }
                    else {
                        _state = value;
                    }
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Runs a full commit: it makes sure a batch is begun, sends both lists to the native
        /// commit, prints per-file results on success, and then empties the lists and results
        /// whatever the outcome. It returns cmdStat_NotInitialized without a context and
        /// cmdStat_UnknownErr if the batch could not be begun; otherwise it returns the code held
        /// in commitError, which the native commit call sets. The batch stays open afterwards;
        /// EndBatch closes it.
        /// </summary>
        public unsafe SSCMVSIPErrorCode CommitChanges(IntPtr pWindow) {
            SSCMVSIPErrorCode commitError = SSCMVSIPErrorCode.cmdStat_OK;

            if (this.State < SSCMVSIPBatchState.Initialized) {
                return SSCMVSIPErrorCode.cmdStat_NotInitialized;
            }

            // starting a batch auto-validates options
            this.StartBatch(pWindow);

            // StartBatch reports nothing, so the state is the only sign that the native begin call
            // succeeded.
            if (this.State < SSCMVSIPBatchState.Batching) {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }

            try {
                // These are the internal list objects, not copies; ToArray below takes a snapshot
                // of each for the native call.
                var addArray = this.FilesToAdd;
                var checkinArray = this.FilesToCheckIn;

                // The result arrays match the list lengths so that code i can be paired with file
                // i later. Example: three files to add and none to check in give arrays of length
                // three and zero.
                var addRet = new int[addArray.Count];
                var checkinRet = new int[checkinArray.Count];                

                // Close blocking brackets the native commit. The matching release runs after the
                // try block, so it happens even when the call throws.
                this.BeginCloseBlocking();
                // Each count is passed beside its array, and addRet and checkinRet are afterwards
                // read back as the per-file codes.
                commitError = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBatchCommit(this.Context, pWindow, this.RootPath, addArray.Count, addArray.ToArray(), addRet, checkinArray.Count, checkinArray.ToArray(), checkinRet, this._keepCheckedOut);

                // On any other code the per-file arrays are dropped unread and nothing is printed.
                if (commitError == SSCMVSIPErrorCode.cmdStat_OK) {
                    this.AddResults = addRet;
                    this.CheckInResults = checkinRet;
                    // This must run before the lists are cleared below, because it reads file
                    // names by index from FilesToAdd and FilesToCheckIn.
                    this.PrintResults();
                }
            }
            catch { }

            // Runs outside the try block so the release follows the block even after an exception.
            // The clearing that follows runs whatever the commit returned, so queued files are
            // also discarded when the commit fails, and callers must queue them again to retry.
            this.EndCloseBlocking();

            // clear instances -- so it is like we started from start
            this.FilesToAdd = null;
            this.AddResults = null;
            this.FilesToCheckIn = null;
            this.CheckInResults = null;

            return commitError;
        }

        /// <summary>
        /// Closes an open batch and prepares the next one. It acts only in Batching: it calls the
        /// native end under close blocking, then lowers the state to Validated before resetting the
        /// comment and options. Lowering comes first because both setters ignore writes while
        /// Batching. Resetting Options to empty pulls native defaults and leaves the state at
        /// OptionsSet, so the next StartBatch validates again.
        /// </summary>
        public unsafe void EndBatch(IntPtr pWindow) {
            if (this.State >= SSCMVSIPBatchState.Batching) {
                try {
                    this.BeginCloseBlocking();
                    // Exceptions from the native end call are dropped and the state still moves
                    // on, so the manager treats the batch as closed either way.
                    SSCMVSIPImportedFunctions.VsipEndBatch(this.Context, pWindow);
                }
                catch {
                }
                this.EndCloseBlocking();

                this.State = SSCMVSIPBatchState.Validated;
                this.Comment = "";
                this.Options = "";
            }
        }

        /// <summary>
        /// Acts from Initialized through Validated. If no options were chosen, it first pulls the
        /// native defaults. It then passes the current options and comment, in growable buffers, to
        /// the native validator together with the root path and window handle. On a zero return it
        /// copies both back and marks the state Validated. On a nonzero return or an exception, the
        /// state and texts stay as they were.
        /// </summary>
        unsafe void MakeOptionsValid(IntPtr pWindow) {
            if (this.State < SSCMVSIPBatchState.Batching && this.State >= SSCMVSIPBatchState.Initialized) {
                // A session still at Initialized has no options chosen yet. If the default lookup
                // fails, the current text, possibly left from an earlier session, goes to
                // validation as it is.
                if (this.State < SSCMVSIPBatchState.OptionsSet) {
                    this.SetWithDefaultOptions();
                }

                try {
                    // Starts with room for 256 characters and is passed so the native validator
                    // can rewrite its contents; the result is read back with ToString.
                    StringBuilder option = new StringBuilder(256);
                    option.Append(this.Options);
                    StringBuilder comment = new StringBuilder(256);
                    comment.Append(this.Comment);

                    if (SSCMVSIPImportedFunctions.VsipMakeOptionsValid(this.Context, pWindow, this.RootPath, comment, option) == 0) {
                        // Writing Options moves the state to OptionsSet, and an empty result would
                        // pull defaults again. Validated is written last so that it is the state
                        // that remains.
                        this.Options = option.ToString();
                        this.Comment = comment.ToString();
                        this.State = SSCMVSIPBatchState.Validated;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Public, so callers can reset the options to the native defaults; it uses the same state
        /// window as MakeOptionsValid. On success it stores the text through the Options setter and
        /// leaves the state at OptionsSet, which moves a Validated session back. On failure nothing
        /// changes.
        /// </summary>
        public unsafe void SetWithDefaultOptions() {
            if (this.State < SSCMVSIPBatchState.Batching && this.State >= SSCMVSIPBatchState.Initialized) {
                try {
                    StringBuilder option = new StringBuilder(256);

                    // A zero return means success here, the same convention used by the validate
                    // and begin calls in this class.
                    if (SSCMVSIPImportedFunctions.VsipGetDefaultOptions(this.Context, option) == 0) {
                        this.Options = option.ToString();
                        this.State = SSCMVSIPBatchState.OptionsSet;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Begins a native batch for any state from Initialized through Batching. Options not yet
        /// validated go through MakeOptionsValid first, but its outcome is not checked, so the
        /// begin call proceeds with whatever options and comment are current. Only a zero return
        /// moves the state to Batching. A manager already in Batching passes the guard and calls
        /// the native begin again with the same texts, which is the case when CommitChanges is
        /// called twice before EndBatch.
        /// </summary>
        public unsafe void StartBatch(IntPtr pWindow) {
            if (this.State >= SSCMVSIPBatchState.Initialized && this.State <= SSCMVSIPBatchState.Batching) {
                try {
                    if (this.State < SSCMVSIPBatchState.Validated) {
                        this.MakeOptionsValid(pWindow);
                    }

                    // Comment may be the empty string here, since its setter never stores null.
                    if (SSCMVSIPImportedFunctions.VsipBeginBatch(this.Context, this.Comment, this.Options) == 0) {
                        this.State = SSCMVSIPBatchState.Batching;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes one line per file to the output window. For adds, only cmdStat_OK counts as OK;
        /// for check-ins, a file that was not checked out is also reported OK. A failure shows the
        /// mapped message and the file name: an add code of cmdStat_SCM_AddFailed for x.cs prints
        /// "Add failed for file x.cs." under Add and Error. An exception stops the remaining lines
        /// without notice.
        /// </summary>
        private void PrintResults()
        {
            // Without a window there is nowhere to write, so the results are simply skipped;
            // CommitChanges still clears them afterwards.
            if (OutputWindow == null)
            {
                return;
            }

            try {
                SSCMVSIPErrorCode commitError = SSCMVSIPErrorCode.cmdStat_OK;
                string filename = "";
                string msg = "";

                // 0 is OK for VsipAddFile function results
                for (int i = 0; i < this.AddResults.Length; ++i) {
                    // The loop runs over the result array and indexes the file list with the same
                    // i. It relies on both having the same length, which CommitChanges ensures by
                    // sizing the array from that list just before the commit.
                    commitError = (SSCMVSIPErrorCode)this.AddResults[i];
                    filename = this.FilesToAdd[i];

                    // A non-OK code becomes readable text through the mapper. Codes without their
                    // own message print as "Unknown error" followed by the code's enum text.
                    if (commitError != SSCMVSIPErrorCode.cmdStat_OK) {
                        msg = SCMGetDefaultErrorTextForCmdStatus(commitError);
                        OutputWindow.AppendStatusMessage("Add", "Error", msg + " for file " + filename + ".");
                    }
                    else {
                        OutputWindow.AppendStatusMessage("Add", "OK", filename + ".");
                    }
                }

                // cmdStat_OK, cmdStat_SCM_FileNotCheckedOut are OK for VsipCheckInFile function results
                for (int i = 0; i < this.CheckInResults.Length; ++i) {
                    // Same pairing rule as the add loop, applied to FilesToCheckIn and
                    // CheckInResults.
                    commitError = (SSCMVSIPErrorCode)this.CheckInResults[i];
                    filename = this.FilesToCheckIn[i];

                    // A check-in of a file that was not checked out is printed as OK, so in the
                    // output it looks the same as a real check-in.
                    if (commitError != SSCMVSIPErrorCode.cmdStat_OK && commitError != SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut)
                    {
                        msg = SCMGetDefaultErrorTextForCmdStatus(commitError);
                        OutputWindow.AppendStatusMessage("Check In", "Error", msg + " for file " + filename + ".");
                    }
                    else {
                        OutputWindow.AppendStatusMessage("Check In", "OK", filename + ".");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Asks the provider service to start blocking solution close. CommitChanges and EndBatch
        /// use it around their native batch calls and pair it with EndCloseBlocking; a null service
        /// makes both methods do nothing.
        /// </summary>
        void BeginCloseBlocking() {
            if (this.ProviderService != null) {
                this.ProviderService.StartBlockingSolutionClose();
            }
        }

        /// <summary>
        /// Counterpart release. Callers place it after their try blocks so it runs even if the
        /// native call throws.
        /// </summary>
        void EndCloseBlocking() {
            if (this.ProviderService != null) {
                this.ProviderService.ReleaseSolutionCloseBlocking();
            }
        }

        /// <summary>
        /// Maps a native status code to user-facing text with a single switch. Codes that share a
        /// label group, and codes not listed at all, get "Unknown error" joined directly to the
        /// enum's ToString text. In this class it is called only by PrintResults, and only for
        /// codes that PrintResults treats as failures.
        /// </summary>
        string SCMGetDefaultErrorTextForCmdStatus(SSCMVSIPErrorCode cmdStatByte) {
            string errStr = "Unknown error";

            switch (cmdStatByte) {
                // cmdStat_OK has a message too, though PrintResults never passes that code here.
                case SSCMVSIPErrorCode.cmdStat_OK: // ok
                    errStr = "OK";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDatabase: // invalid repository
                    errStr = "Invalid repository";
                    break;
                case SSCMVSIPErrorCode.cmdStat_OperationCancelled: // cancelled by user on failure
                    errStr = "Operation aborted due to user cancel or previous errors";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingParam: // missing parameter
                    errStr = "Missing parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnknownUser: // unknown user
                    errStr = "Unknown user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidPassword: // invalid password
                    errStr = "Invalid password";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotAllowed: // invalid access
                    errStr = "You do not have proper security access to perform the selected action or server cannot get your security information due to cache lock or other reason";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordNotFound: // item not found
                    errStr = "Record not found; the selected item may not exist.";
                    break;
                // Both record-not-found codes share one message, so the output does not show which
                // of the two codes occurred.
                case SSCMVSIPErrorCode.cmdStat_EditRecordNotFound: // item not found while editing
                    errStr = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UserAlreadyLoggedIn: // user already logged in
                    errStr = "User already logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNotFound:
                    errStr = "Server not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErr: // no connection
                    errStr = "Communication error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidParameter:
                    errStr = "Invalid parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseError:
                    errStr = "Database error";
                    break;
                // The line breaks in this and several later messages are passed unchanged into the
                // text that PrintResults builds.
                case SSCMVSIPErrorCode.cmdStat_MaxConcurrentUsers: // not enough licenses
                    errStr = "The maximum number of users for your license number has been\nreached.  Contact Alrelia Software to obtain additional licenses.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingWebPage: //need to get last web page configured
                    errStr = "Missing web page";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnsupportedCommand:
                    errStr = "Unsupported Command";
                    break;
                case SSCMVSIPErrorCode.cmdStat_GeneralError: //general error used for web page failure
                    errStr = "General error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotLoggedIn: //not logged in yet, probably auto-login failed
                    errStr = "Not logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MultiActionWarning:
                    errStr = "One or more operations on a selection has failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseFound:
                    errStr = "No license found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoNamedLicenseAvailable:
                    errStr = "No named license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoFloatingLicenseAvailable:
                    errStr = "No floating license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseTypeAssigned:
                    errStr = "No license type associated with the user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidLicense:
                    errStr = "The serial number entered is not a valid Surround SCM\nserial number.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LicenseInUse:
                    errStr = "License in use";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordLocked:
                    errStr = "Record locked";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DataValidationError:
                    errStr = "Data validation error";
                    break;
                // If an add result carries this code, PrintResults prints "Add failed for file"
                // followed by the name.
                case SSCMVSIPErrorCode.cmdStat_SCM_AddFailed: // scm add failed
                    errStr = "Add failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RemoveFailed: // scm remove failed
                    errStr = "Remove failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailed: // scm checkout failed
                    errStr = "Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNoWorkingDir: // scm checkout failed
                    errStr = "Working directory not specified, so check out could not be performed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNotAllowed: // scm checkout failed
                    errStr = "Not allowed to check out file, so check out was not performed ";
                    break;
                // If a check-in result carries this code, PrintResults reports it under Check In
                // and Error with the file name.
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinFailed: // scm checkin failed
                    errStr = "Check In failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnCheckoutFailed: // scm uncheckout failed
                    errStr = "Undo Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoAttachActions:
                    errStr = "No attached actions";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_HistoryFailed:
                    errStr = "History failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoTTServerSession:
                    errStr = "No TT server session";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidBranch:
                    errStr = "Invalid branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaintConflict:
                    errStr = "Maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoMaintConflict:
                    errStr = "No maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoDedicatedMaint:
                    errStr = "No dedicated maintenance";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxDedicatedMaint:
                    errStr = "Maximum dedicated maintenance reached";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidMaintenanceLicense:
                    errStr = "Invalid maintenance license";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileVersion:
                    errStr = "Invalid file version specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoWorkingDir:
                    errStr = "No working directory specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyCheckedOut:
                    errStr = "You already have the file checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileCheckedOutToAnother:
                    errStr = "File is checked out by another user";
                    break;
                // PrintResults reports this code as OK for check-ins, so from there this message
                // can appear only for an add result.
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut:
                    errStr = "File is not checked out";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileLocked:
                    errStr = "File is exclusively locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidAncestor:
                    errStr = "Invalid ancestor branch specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExists:
                    errStr = "File already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchAlreadyExists:
                    errStr = "Branch already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryAlreadyExists:
                    errStr = "Repository already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedFileAlreadyExists:
                    errStr = "A removed file of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedRepositoryAlreadyExists:
                    errStr = "A removed repository of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedBranchAlreadyExists:
                    errStr = "A removed branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WorkspaceBranchAlreadyExists:
                    errStr = "A Workspace branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileTypeForMerge:
                    errStr = "Only text files can be merged";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryNotDeleted:
                    errStr = "Repository not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotDeleted:
                    errStr = "File not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnSnapshotBranch:
                    errStr = "Action not allowed on snapshot branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnFrozenBranch:
                    errStr = "Action not allowed on frozen branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoNotEmpty:
                    errStr = "A repository that contains files and/or child repositories \ncannot be removed. Please remove all files and child repositories \nbefore attempting to remove the repository. To force the removal, \nselect the \"Force recursive remove\" option.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedFileCheckedOut:
                    errStr = "The file is currently checked out and cannot be removed.\nPlease check in the file or undo the check out before\nattempting to remove the file again.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryDirectoryAlreadyUsed:
                    errStr = "The given directory has already\nbeen used on the server. You must give a unique directory name\nfor each mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCreatingDirectory:
                    errStr = "Error creating directory";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCopyingFiles:
                    errStr = "Error copying files";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_LabelNotFound:
                    errStr = "Label not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyLabeled:
                    errStr = "One or more files had pre-existing label";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidName:
                    errStr = "Invalid name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DuplicateName:
                    errStr = "Duplicate name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CannotEditHiddenFile:
                    errStr = "Cannot edit SCM hidden file";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MergeConflictWarning:
                    errStr = "Unresolved conflicts during merge";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfMainBranchNotAllowed:
                    errStr = "Not allowed to remove mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfBranchWithChildNotAllowed:
                    errStr = "The branch cannot be removed because it has child branches.\nYou must first remove all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DestroyOfBranchWithChildNotAllowed:
                    errStr = "The branch cannot be destroyed because it has child branches.\nYou must first destroy all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsRoot:
                    errStr = "Not allowed to remove root repository of a branch.\nYou must remove the branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsMainRoot:
                    errStr = "Not allowed to remove root repository of the mainline branch.\nYou must remove the mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OldDbFormat: // failed to open database, need upgrade db
                    errStr = "Old database format. The mainline branch must be upgraded to\nthe current format before use.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseUnreadable: //database unreadable, probably permissions
                    errStr = "Mainline repository cache not initialized. Check server log for errors.";
                    break;
                // CommitChanges returns this same code itself when the state is below Initialized,
                // before making any native call.
                case SSCMVSIPErrorCode.cmdStat_NotInitialized: // command called before VsipInitialize
                    errStr = "Mainline repository is inactive or is loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingCustomField:
                    errStr = "Custom fields in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingWorkflow:
                    errStr = "Workflow/States in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoWorkflowDefined:
                    errStr = "The repository is not set with workflow.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DirDoesNotContainValidRepoDb:
                    errStr = "Directory does not contain a valid mainline repository database.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbConversionNotNeeded:
                    errStr = "Database in directory does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_Invalid_Recusive_Share: //sharing known bug number 3238
                    errStr = "Invalid destination path.  Destination is a child of source.\nCould lead to infinite recursive sharing loop.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExistsAndIsDeleted: //sharing known bug number 3474
                    errStr = "Sharing failed because one or more of the selected files conflicts with a \ndeleted file or deleted repository name in the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShareConflictsWithExistingFile: //sharing known bug number 5013 and 6789
                    errStr = "Sharing failed because one or more of the selected files conflicts with an \n existing file or share in a branch of the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbActiveOnConversion:
                    errStr = "Database is in current format and does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheLockFailed: //scm lock failed
                    errStr = "The server cache is busy. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheIsReadOnly:
                    errStr = "You cannot make any changes because the database is currently locked. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerIsBusy: // resource busy
                    errStr = "Server is busy. Try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ExistingMainlineSecurityChanged:
                    errStr = "When the mainline branch was added some security group overrides were removed because they no longer exist.\n\nPlease review security for this base repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BreakSharesWarningRepoInaccessible:
                    errStr = "Warning, some shares were not broken because they are inacessible due to security.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_GroupSavedExcludingUsers:
                    errStr = "Warning, the security group was saved successfully, however, when\nattempting to add users to the group an error occurred.\n\nEdit the security group again and attempt to add users.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryDoesNotExist:
                    errStr = "The specified server directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryIsAFile:
                    errStr = "The specified directory is actually a file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotWriteable:
                    errStr = "The specified directory is not writeable.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotEmpty:
                    errStr = "the specified directory must be empty.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowBranchErrorOnBranch:
                    errStr = "The specified branch is either inactive, of an old format, or had an error when loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowMultipleShadowsExist:
                    errStr = "Multiple shadow folders exist for the given branch and repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToSameVersion:
                    errStr = "Rollback to current version, nothing to rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToInvalidVersion:
                    errStr = "Invalid revision for rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToDeletedVersion:
                    errStr = "Unable to rollback to a deleted version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackFileCheckedOut:
                    errStr = "Unable to rollback while file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowServerPathAlreadyInUse:
                    errStr = "The shadow path is already in use by another shadow folder.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderDirectoryHasBeenRemoved:
                    errStr = "The shadow folder directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch:
                    errStr = "Shadow folders cannot be created on snapshot branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderNotFound:
                    errStr = "The specified shadow folder does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidSecurityGroupName:
                    errStr = "Invalid security group name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InactiveUser:
                    errStr = "The selected user is inactive.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErrorToLS:
                    errStr = "The Helix ALM License Server is not running or \nthe connection settings are incorrect.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch:
                    errStr = "Action not allowed on a branch that is either inactive, old, or had an error loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedToRenameMainlineBranch:
                    errStr = "Not allowed to rename mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameSharedFileWarning:
                    errStr = "The rename operation on shared files is not allowed to be part of a changelist. Remove this rename operation from the changelist and execute the rename separately.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnMainlineBranch:
                    errStr = "Action not allowed on mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch:
                    errStr = "Restore not allowed on non-deleted branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents:
                    errStr = "Unable to restore branch because the branch specified has a parent which is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteNotAllowedOnDeletedBranch:
                    errStr = "The branch specified has already been deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedFileCheckedOut:
                    errStr = "Not allowed to rename file while the file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_PreTriggerAbortedCommand:
                    errStr = "A script associated with a trigger could not be found or did not successfully finish.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut:
                    errStr = "You cannot rename a repository when a file is checked out from the repository or one of its child repositories.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch:
                    errStr = "Not allowed to rename the root path of a branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameAlreadyExists:
                    errStr = "A file with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameAlreadyExists:
                    errStr = "A repository with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch:
                    errStr = "A file with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch:
                    errStr = "A repository with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading:
                    errStr = "Rename not allowed because a branch had problems loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameErrorLoadingNonCachedBranch:
                    errStr = "An error occurred while attempting to load a non-cached branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PasswordChangeRequired:
                    errStr = "Your password has expired.  You will need to enter a new password.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameInvalid:
                    errStr = "Branch name contains illegal characters \"\\/:*?\"<>|\".";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerMemoryAllocFailure://server memory alloc failure
                    errStr = "Server memory allocation failure.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WSBranchRequired:
                    errStr = "A workspace branch is required for this operation.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchHasAncestorsThatAreWSBranches:
                    errStr = "The branch specified has one or more ancestor branches that are also workspace branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CurrentAndNewBranchOwnersSame:
                    errStr = "The current and new branch owners cannot be the same.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameConflict:
                    errStr = "The selected branch's name is not unique. Please specify a different branch name.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AncestorBranchNameConflict:
                    errStr = "An ancestor of the selected branch has a name conflict with another branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidNewOwner:
                    errStr = "An invalid user id was specified for the branch's new owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidPreviousOwner:
                    errStr = "An invalid user id was specified for the branch's previous owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DescendantBranchNameConflict:
                    errStr = "A descendant of the selected branch has a name conflict with another branch.";
                    break;



                // old codes added from pqlock and tt2003 backend

                case SSCMVSIPErrorCode.cmdStat_ErrorGettingMAPIProfiles:
                // These codes have no message of their own and share one branch, producing the
                // same text form as the default branch: "Unknown error" followed directly by the
                // enum's text for the code.
                case SSCMVSIPErrorCode.cmdStat_ErrorWritingToRegistry:
                case SSCMVSIPErrorCode.cmdStat_ErrorDatabaseAlreadyExists:
                case SSCMVSIPErrorCode.cmdStat_SendMailNoMailEnabled:
                case SSCMVSIPErrorCode.cmdStat_SendMailSomeUsersUnreachable:
                case SSCMVSIPErrorCode.cmdStat_DemoModeLimitation:
                case SSCMVSIPErrorCode.cmdStat_LicenseInUseForDB:
                case SSCMVSIPErrorCode.cmdStat_DuplicateNumber:
                case SSCMVSIPErrorCode.cmdStat_AdminLockOverrideAllowed:
                    errStr = "Unknown error" + cmdStatByte.ToString();
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnableToLockDefect:          // unable to lock defect
                    errStr = "Unable to lock defect";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoEventsCanPassEventFilter:          // No events can pass the specified event filter
                    errStr = "No events can pass the specified event filter.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_StartDateTimeLaterThanEndDateTime:          // Start date time must be less than or equal to end date time.
                    errStr = "The start date time must be less than or equal to the end date time.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CouldNotCreateTempFile:          // Could not create temp file.
                    errStr = "Could not create temporary file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion:          // Can't rollback changes to binary file unless tip version.
                    errStr = "Unable to rollback changes made to binary file because the version to rollback is not the most recent version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CorruptFileVersionInfoList:          // Corrupt file version info list.
                    errStr = "File's version info list is corrupted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch:          // Rollback rebase version date times don't match.
                    errStr = "The date time this file was rebased doesn't match the most recent rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch:          // Rollback promote version date times don't match.
                    errStr = "The date time this file was promoted doesn't match the most recent promote from this branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_VersionAlreadyRolledBack:          // Version already rolled back.
                    errStr = "Changes to the version specified have already been rolled out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback:          // User has file checked out already for rebase promote rollback.
                    errStr = "File is already checked out for a rollback rebase or promote action.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase:          // Other user already rolling back version for promote/rebase.
                    errStr = "Another user already has the file checked out for rolling back a promote or rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotFound:          // File not found.
                    errStr = "One or more files were not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepoRenameConflictsWithExistingName:          // repo rename conflicts with existing name
                    errStr = "Name conflicts with existing renamed repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AlreadyInPendingChangelist:          // already in pending changelist
                    errStr = "The selected item is already in a pending changelist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_TT_ServerDbAdminLock:          // TT Admin Lock
                    errStr = "You cannot logon to corresponding TestTrack Server while an administrative user has the server database locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNeedsRestarted:          // Server Needs Restarted
                    errStr = "Users cannot login to this server until it is restarted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerDbIsBeingConverted:          // Server Db Is Being Converted
                    errStr = "Users cannot login to this server while the server database is being converted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LS_AttemptingToStartConversion:          // Another user is attempting to start the database conversion process on the license server
                    errStr = "Another user is attempting to start the server database conversion process on the license server. Logins are not allowed.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PromptToAddLicense:          // Prompt to add licenses to the user connecting
                    errStr = "No license found. Please add serial number from License Server Admin Utility.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchIsDeleted:          // Specified branch is deleted
                    errStr = "The specified branch is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryIsDeleted:          // Specified repository is deleted
                    errStr = "The specified repository is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchNotFound:          // Specified branch not found.
                    errStr = "The specified branch was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryNotFound:          // Specified repository not found
                    errStr = "The specified repository was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDateTimeRange:          // Invalid date-time range
                    errStr = "An invalid date-time range was specified.";
                    break;
                // This code is not on the PrintResults list of OK check-in codes, so a skipped
                // check-in prints as an error with this message.
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped:         // Skipped by SCC API
                    errStr = "File skipped";
                    break;


                // Any value outside the listed cases lands here, including numbers the enum does
                // not name, and the code's own text is appended.
                default:
                    errStr = "Unknown error" + cmdStatByte.ToString();
                    break;
            }

            return errStr;
        }

        /// <summary>
        /// Replaces the referenced list with a new one that holds each name once, keeping the first
        /// occurrence, and then sorts it. Duplicates are matched by exact, case-sensitive equality,
        /// so names that differ only in case are both kept. The sort uses the default string
        /// comparer, which is culture-sensitive. Example: [b.cs, a.cs, b.cs] becomes [a.cs, b.cs].
        /// </summary>
        private void RemoveDuplicatesAndSort(ref List<string> filenames) {
            var filteredList = new List<string>();

            // Contains compares each name against those already kept, so a name is added only on
            // its first appearance.
            foreach (var file in filenames) {
                if (!filteredList.Contains(file)) {
                    filteredList.Add(file);
                }
            }

            // Assigning through ref points the caller's field at the new list; the list originally
            // passed in is not modified.
            filenames = filteredList;
            // Sorting happens after deduplication, so the result holds sorted, distinct names; an
            // empty input stays empty.
            filenames.Sort();
        }
    }
}

/*
 * Keeps an in-memory cache of source-control state for a solution, its projects and the files in
 * each project, so that several threads can read it at once while writes are exclusive.
 * SSCMVSIPLockableCachedObject holds a file status and a control status behind a per-instance
 * reader-writer lock, and the solution and project entries extend it and guard their own fields
 * with that same lock. A project entry keeps its files in an SSCMVSIPLockableHashtable keyed by
 * file name, whose overrides take a second pair of reader-writer locks. The table's Keys, Values
 * and enumerator hand out copies, so callers can iterate without holding a lock. The solution
 * entry also keeps a case-insensitive list of excluded files, guarded by a plain monitor lock.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.OLE.Interop;
    using System.Threading;


#pragma warning disable CA1506 // Avoid excessive class coupling
    /// <summary>
    /// One cached status pair. A new instance reports VSIP_STATUS_INVALID and scsUncontrolled, the
    /// same values the project lookups below return for a file they do not know.
    /// </summary>
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPLockableCachedObject
    {
        /// <summary>
        /// Protected so that derived classes guard their own fields with this same lock, which
        /// means one writer on an instance blocks readers of every property on it. Each accessor
        /// waits with Timeout.Infinite and releases in a finally block, so an exception inside
        /// cannot leave the lock held.
        /// </summary>
        protected ReaderWriterLock _objectLock = new ReaderWriterLock();

        private SSCMVSIPFileStatus _statusFile = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
        private SSCMVSIPControlStatus _statusControl = SSCMVSIPControlStatus.scsUncontrolled;

        public SSCMVSIPLockableCachedObject()
        {
        }

        ~SSCMVSIPLockableCachedObject()
        {
            // make sure we lock out other threads.
            _objectLock.AcquireWriterLock(0);

            // we don't need to unlock it since we are destructed.
        }

        /// <summary>
        /// The get and set each take the lock separately. Reading FileStatus and then ControlStatus
        /// is two acquisitions, so another thread can change one value between the two reads.
        /// </summary>
        public SSCMVSIPFileStatus FileStatus
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _statusFile;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _statusFile = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public SSCMVSIPControlStatus ControlStatus
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _statusControl;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    _statusControl = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }
    }

    /// <summary>
    /// Cached state for the open solution. The name, path, repository and branch properties use the
    /// inherited _objectLock, while the exclusion list is guarded by lock(excludedFiles), a
    /// separate monitor that does not coordinate with _objectLock.
    /// </summary>
    public class SSCMVSIPCachedSolutionObject : SSCMVSIPLockableCachedObject
    {
        /// <summary>
        /// The path is lowercased with the current culture, so exclusion matching ignores case, and
        /// a duplicate is not added again. For example, adding "C:\Src\A.cs" and then "c:\src\a.cs"
        /// leaves the single entry "c:\src\a.cs". A null path throws at ToLower before the lock is
        /// taken.
        /// </summary>
        public void excludeFile(string file)
        {
            string _file = file.ToLower();

            lock (excludedFiles)
            {
                if (!excludedFiles.Contains(_file))
                {
                    excludedFiles.Add(_file);
                }
            }
        }

        /// <summary>
        /// Removes the lowercased path from the exclusion list. List.Remove on an absent entry just
        /// returns false, so binding a file that was never excluded changes nothing.
        /// </summary>
        public void bindFile(string file)
        {
            string _file = file.ToLower();

            lock (excludedFiles)
            {
                excludedFiles.Remove(_file);
            }
        }

        /// <summary>
        /// Matches against the lowercased entries written by excludeFile, so any casing of an
        /// excluded path returns true.
        /// </summary>
        public bool isFileExcluded(string file)
        {
            string _file = file.ToLower();

            lock (excludedFiles)
            {
                return excludedFiles.Contains(_file);
            }
        }

        /// <summary>
        /// The caller's list is emptied before the lock is taken and then filled under it, so it
        /// ends up as a snapshot of the lowercased entries. The list passed in must not be null.
        /// </summary>
        public void getExcludedFilesList(ref List<string> files)
        {
            files.Clear();

            lock (excludedFiles)
            {
                foreach (string file in excludedFiles)
                {
                    files.Add(file);
                }
            }
        }

        public void clearExcludedFilesList()
        {
            lock (excludedFiles)
            {
                excludedFiles.Clear();
            }
        }

        private string _solutionName = "";
        private string _solutionFilePath = "";
        private string _solutionRepoPath = "";
        private string _solutionBranchName = "";
        /// <summary>
        /// Serves both as the exclusion store and as the monitor object that every exclusion method
        /// locks on. It holds only lowercased paths.
        /// </summary>
        List<string> excludedFiles = new List<string>();


        /// <summary>
        /// Stays null until a caller assigns the solution's hierarchy. The lock covers only reading
        /// or replacing this reference, not calls made on the object it points to.
        /// </summary>
        private IVsHierarchy _solutionHierarchy = null;

        public SSCMVSIPCachedSolutionObject()
        {
            excludedFiles.Clear();
        }

        public string SolutionName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return _solutionName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    _solutionName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string SolutionFilePath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return _solutionFilePath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
           
                try
                {
                    _solutionFilePath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }


        public string SolutionRepoPath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
               
                try
                {
                    return _solutionRepoPath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                
                try
                {
                    _solutionRepoPath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string SolutionBranchName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return _solutionBranchName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    _solutionBranchName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Get and set are serialized with the other solution properties through _objectLock.
        /// </summary>
        public IVsHierarchy SolutionHierarchy
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
               
                try
                {
                    return _solutionHierarchy;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    _solutionHierarchy = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }
    }


    /// <summary>
    /// Cached state for one project: name, paths, branch and web flags behind the inherited
    /// _objectLock, plus a per-file table of SSCMVSIPLockableCachedObject entries keyed by the file
    /// name exactly as passed in.
    /// </summary>
    public class SSCMVSIPCachedProjectObject : SSCMVSIPLockableCachedObject
    {

        /// <summary>
        /// The file table is created only here, which is why the ProjectFileObjects getter can
        /// return it without locking.
        /// </summary>
        public SSCMVSIPCachedProjectObject()
        {
            _projectFileObjects = new SSCMVSIPLockableHashtable();
        }

        /// <summary>
        /// Returns E_FAIL when the name is already cached instead of letting Hashtable.Add throw
        /// for a duplicate key. The monitor on the table makes the check and the add atomic against
        /// other AddFileToProject calls, but Clear, Remove and the indexer take only the table's
        /// reader-writer lock and not this monitor. Both statuses are set before the entry is
        /// added, so no reader sees it with the default values. Returns S_OK on success.
        /// </summary>
        public int AddFileToProject(string filename, SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
        {
            lock (_projectFileObjects)
            {
                if (_projectFileObjects.ContainsKey(filename))
                {
                    return VSConstants.E_FAIL;
                }

                SSCMVSIPLockableCachedObject newCachedFile = new SSCMVSIPLockableCachedObject();

                if (newCachedFile != null)
                {
                    newCachedFile.FileStatus = statusFile;
                    newCachedFile.ControlStatus = statusControl;
                    _projectFileObjects.Add(filename, newCachedFile);
                }
                else
                {
                    return VSConstants.E_FAIL;
                }

                return VSConstants.S_OK;
            }
        }

        /// <summary>
        /// Removes all file entries under the table's writer lock. It does not take the monitor
        /// used by AddFileToProject.
        /// </summary>
        public void ClearFileCache()
        {
            _projectFileObjects.Clear();
        }

        /// <summary>
        /// Returns null for an unknown name. Keys use Hashtable's default string equality, so
        /// unlike the exclusion list, the match is case-sensitive.
        /// </summary>
        public SSCMVSIPLockableCachedObject GetFileObjectByFilename(String filename)
        {
            if (!_projectFileObjects.ContainsKey(filename))
            {
                return null;
            }

            return _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;
        }

        /// <summary>
        /// Any name ending in ".MySCMServerInfo" is reported as excluded before the table is
        /// checked, whether or not it is cached. A name that is not cached gives
        /// VSIP_STATUS_INVALID, which GetToolTipForFileStatus shows as "Pending add". For example,
        /// "a.cs" that has never been added yields INVALID, while "x.MySCMServerInfo" yields
        /// VSIP_STATUS_EXCLUDED.
        /// </summary>
        public SSCMVSIPFileStatus GetFileStatusForFile(String filename)
        {
            if (filename.EndsWith(".MySCMServerInfo"))
            {
                return SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
            }

            if (!_projectFileObjects.ContainsKey(filename))
            {
                return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
            }

            SSCMVSIPLockableCachedObject fileObject = _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;

            if (fileObject != null)
            {
                return fileObject.FileStatus;
            }

            return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
        }

        /// <summary>
        /// Follows the same order as GetFileStatusForFile: the ".MySCMServerInfo" suffix gives
        /// scsExcluded, and a name that is not cached gives scsUncontrolled.
        /// </summary>
        public SSCMVSIPControlStatus GetControlStatusForFile(String filename)
        {
            if (filename.EndsWith(".MySCMServerInfo"))
            {
                return SSCMVSIPControlStatus.scsExcluded;
            }

            if (!_projectFileObjects.ContainsKey(filename))
            {
                return SSCMVSIPControlStatus.scsUncontrolled;
            }

            SSCMVSIPLockableCachedObject fileObject = _projectFileObjects[filename] as SSCMVSIPLockableCachedObject;

            if (fileObject != null)
            {
                return fileObject.ControlStatus;
            }

            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        public string ProjectName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
               
                try
                {
                    return _projectName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                
                try
                {
                    _projectName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectFilePath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return _projectFilePath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
               
                try
                {
                    _projectFilePath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectRepoPath
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return _projectRepoPath;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
                
                try
                {
                    _projectRepoPath = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public string ProjectBranchName
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return _projectBranchName;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
               
                try
                {
                    _projectBranchName = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public bool IsWebProject
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
               
                try
                {
                    return _isWebProject;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
               
                try
                {
                    _isWebProject = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        public bool IsLocalWebProject
        {
            get
            {
                _objectLock.AcquireReaderLock(Timeout.Infinite);
               
                try
                {
                    return _isLocalWebProject;
                }
                finally
                {
                    _objectLock.ReleaseReaderLock();
                }
            }

            set
            {
                _objectLock.AcquireWriterLock(Timeout.Infinite);
               
                try
                {
                    _isLocalWebProject = value;
                }
                finally
                {
                    _objectLock.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Exposes the live table itself, not a copy, so changes callers make through it go through
        /// the locking overrides below.
        /// </summary>
        public SSCMVSIPLockableHashtable ProjectFileObjects
        {
            get
            {
                return _projectFileObjects;
            }
        }

        private bool _isWebProject = false;
        private bool _isLocalWebProject = false;
        private String _projectName = "";
        private String _projectFilePath = "";
        private String _projectRepoPath = "";
        private String _projectBranchName = "";
        private SSCMVSIPLockableHashtable _projectFileObjects;
    }

    /// <summary>
    /// A Hashtable whose overridden reads take _hashtableLock as reader and whose Add, Clear and
    /// Remove take it as writer.
    /// </summary>
    public class SSCMVSIPLockableHashtable : Hashtable
    {
        private ReaderWriterLock _hashtableLock = new ReaderWriterLock();
        /// <summary>
        /// Used only by the indexer. A set takes this lock as writer while holding _hashtableLock
        /// only as reader. Index sets therefore exclude each other and exclude index gets, and any
        /// index access still blocks Add, Remove and Clear.
        /// </summary>
        private ReaderWriterLock _getsetValueLock = new ReaderWriterLock();

        public SSCMVSIPLockableHashtable()
        {
        }

        ~SSCMVSIPLockableHashtable()
        {
            // make sure we lock out other threads.
            _hashtableLock.AcquireWriterLock(0);

            // we don't need to unlock it since we are destructed.
        }

        public override void Add(Object key, Object value)
        {
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            
            try
            {
                base.Add(key, value);
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

        public override void Clear()
        {
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            
            try
            {
                base.Clear();
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Both accessors take _hashtableLock before _getsetValueLock and release them in reverse
        /// order. Keeping that same order in both avoids one thread holding the inner lock while it
        /// waits for the outer one. A get for a missing key returns null, as Hashtable does.
        /// </summary>
        public override Object this[Object key]
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                _getsetValueLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return base[key];
                }
                finally
                {
                    _getsetValueLock.ReleaseReaderLock();
                    _hashtableLock.ReleaseReaderLock();
                }
            }

            set
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                _getsetValueLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    base[key] = value;
                }
                finally
                {
                    _getsetValueLock.ReleaseWriterLock();
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// The copy is taken under the reader lock, so it is not torn by a concurrent Add, Remove
        /// or Clear.
        /// </summary>
        public override Object Clone()
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            
            try
            {
                return base.Clone();
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override bool ContainsKey(Object key)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            
            try
            {
                return base.ContainsKey(key);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override bool ContainsValue(Object value)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            
            try
            {
                return base.ContainsValue(value);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override bool Contains(Object key)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
           
            try
            {
                return base.Contains(key);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        public override void CopyTo(Array array, int arrayIndex)
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            
            try
            {
                base.CopyTo(array, arrayIndex);
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns a new ArrayList copied under the lock, so a caller can enumerate the keys later
        /// without holding any lock, and Add or Remove cannot invalidate that enumeration. The copy
        /// reflects the table at the moment of the call.
        /// </summary>
        public override System.Collections.ICollection Keys
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return new ArrayList(base.Keys);
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Same copy-on-read approach as Keys. The values are the same cached object references,
        /// not copies of them.
        /// </summary>
        public override System.Collections.ICollection Values
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return new ArrayList(base.Values);
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        public override int Count
        {
            get
            {
                _hashtableLock.AcquireReaderLock(Timeout.Infinite);
                
                try
                {
                    return base.Count;
                }
                finally
                {
                    _hashtableLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Enumerates a shallow clone taken under the reader lock, so a foreach over the table
        /// walks a snapshot that later changes do not affect. The lock is released before the
        /// caller starts iterating.
        /// </summary>
        public override IDictionaryEnumerator GetEnumerator()
        {
            _hashtableLock.AcquireReaderLock(Timeout.Infinite);
            
            try
            {
                return ((Hashtable)base.Clone()).GetEnumerator();
            }
            finally
            {
                _hashtableLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing, as in Hashtable.
        /// </summary>
        public override void Remove(Object key)
        {
            _hashtableLock.AcquireWriterLock(Timeout.Infinite);
            
            try
            {
                base.Remove(key);
            }
            finally
            {
                _hashtableLock.ReleaseWriterLock();
            }
        }

    }
#pragma warning restore CA1506 // Avoid excessive class coupling

}

/*
 * Keeps a table of project bindings keyed by local path, where each entry records whether a
 * solution or project is bound, plus its branch, repository and working-directory flag. Callers
 * register an entry with SetProjectBinding first; Bind, UnBind and SetBranchRepository change only
 * an entry that already exists and do nothing otherwise. BindingList copies the current entries
 * into a new list, so changing that list leaves the table alone, though the entry objects
 * themselves are shared references.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPBindingInfo
    {
        /// <summary>
        /// Keys are local path strings compared with default string equality, so paths differing
        /// only in letter case are separate entries.
        /// </summary>
        private Hashtable _bindings = new Hashtable();

        public void Clear()
        {
            _bindings.Clear();
        }

        public List<SSCMVSIPProjectBinding> BindingList
        {
            get
            {
                List<SSCMVSIPProjectBinding> list = new List<SSCMVSIPProjectBinding>();

                IDictionaryEnumerator iter = _bindings.GetEnumerator();
                SSCMVSIPProjectBinding sscminfo = null;
                // Hashtable enumeration order is not defined, so callers should not rely on the
                // order of the returned list.
                while (iter.MoveNext())
                {
                    sscminfo = iter.Value as SSCMVSIPProjectBinding;
                    // A null value stored through SetProjectBinding is skipped, so the list can
                    // hold fewer items than the table has keys.
                    if (sscminfo != null)
                    {
                        list.Add(sscminfo);
                    }
                }

                return list;
            }
        }

        public void SetProjectBinding(string localpath, SSCMVSIPProjectBinding info)
        {
            // Hashtable.Add throws on a duplicate key, so an existing entry is removed first to
            // let this call replace it; a null path throws ArgumentNullException.
            if (_bindings.Contains(localpath))
            {
                _bindings.Remove(localpath);
            }
            _bindings.Add(localpath, info);
        }

        public SSCMVSIPProjectBinding GetProjectBinding(string localpath)
        {
            // The Hashtable indexer yields null for an unknown path, so this returns null instead
            // of throwing.
            return (SSCMVSIPProjectBinding)_bindings[localpath];
        }

        /// <summary>
        /// Sets bound to true
        /// </summary>
        public void Bind(string localpath)
        {
            // An unknown path yields null here, which makes the whole call a no-op.
            SSCMVSIPProjectBinding info = (SSCMVSIPProjectBinding)_bindings[localpath];
            if (info != null)
            {
                info.Bound = true;
                _bindings.Remove(localpath);
                _bindings.Add(localpath, info);
            }
        }
        /// <summary>
        /// Sets bound to false
        /// </summary>
        public void UnBind(string localpath)
        {
            SSCMVSIPProjectBinding info = (SSCMVSIPProjectBinding)_bindings[localpath];
            if (info != null)
            {
                info.Bound = false;
                _bindings.Remove(localpath);
                _bindings.Add(localpath, info);
            }
        }

        public void SetBranchRepository(string localpath, bool isworkdir, string branch, string repository)
        {
            // Like Bind, this changes nothing when no entry exists for the path.
            SSCMVSIPProjectBinding info = (SSCMVSIPProjectBinding)_bindings[localpath];
            if (info != null)
            {
                info.IsWorkingDirectory = isworkdir;
                info.Branch = branch;
                info.Repository = repository;
                _bindings.Remove(localpath);
                _bindings.Add(localpath,info);
            }
        }

    }


    /// <summary>
    /// Holds one binding's data; every property reads or writes its backing field with no
    /// validation.
    /// </summary>
    public class SSCMVSIPProjectBinding
    {
        private bool _isSolution = false;
        private string _shortName;
        private string _localPath;
        /// <summary>
        /// New entries start unbound until Bind sets this to true.
        /// </summary>
        private bool _bound = false;
        private bool _iswrkdir;
        private string _branch;
        private string _repository;

        public bool IsSolution
        {
            get
            {
                return _isSolution;
            }
            set
            {
                _isSolution = value;
            }
        }
        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                _shortName = value;
            }
        }
        public string LocalPath
        {
            get
            {
                return _localPath;
            }
            set
            {
                _localPath = value;
            }
        }

        public bool Bound
        {
            get
            {
                return _bound;
            }
            set
            {
                _bound = value;
            }
        }

        public bool IsWorkingDirectory
        {
            get
            {
                return _iswrkdir;
            }
            set
            {
                _iswrkdir = value;
            }
        }

        public string Branch
        {
            get
            {
                return _branch;
            }
            set
            {
                _branch = value;
            }
        }
        public string Repository
        {
            get
            {
                return _repository;
            }
            set
            {
                _repository = value;
            }
        }

    }
}

using System;
using System.Collections;

// This required reference to Generic namespace is for the List<> collections
using System.Collections.Generic;
using System.Linq;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Per-file cache of workflow and state IDs plus a cache of workflow definitions keyed by
    /// workflow ID. Files not yet recorded are treated as unknown: name lookups give null and
    /// override checks give false.
    /// </summary>
    class SSCMVSIPStateCache
    {
        public SSCMVSIPStateCache(SSCMVSIPCache cache)
        {
            _cache = cache;
        }

        private SSCMVSIPCache Cache
        {
            get { return _cache; }
        }

        public void ClearCache()
        {
            _statescache.Clear();
            _workflowscache.Clear();
        }

        /// <summary>
        /// Queries the whole list again if even one file is missing from the cache. An empty list
        /// never triggers a query.
        /// </summary>
        public void SoftRefresh(List<String> files)
        {
            bool queryCache = false;

            foreach (String file in files)
            {
                // if we don't find a file then we need
                // to query the SSCMVSIPCache for more information.
                if (!_statescache.ContainsKey(file))
                {
                    queryCache = true;
                    break;
                }
            }

            if (queryCache == true)
                Cache.QueryStateInfo(files);
        }

        /// <summary>
        /// Reuses the existing entry when the file is already cached, so a second call overwrites
        /// its IDs rather than adding a duplicate key.
        /// </summary>
        public void SetStateForFile(String file, uint workflowID, uint stateID, bool canOverride)
        {
            SSCMVSIPState fileState = null;

            if (_statescache.ContainsKey(file))
                fileState = (SSCMVSIPState)_statescache[file];
            else
            {
                fileState = new SSCMVSIPState();
                _statescache.Add(file, fileState);
            }

            fileState.SetState(workflowID, stateID, canOverride);
        }

        /// <summary>
        /// The Hashtable indexer yields null for a missing key, which is how an uncached workflow
        /// is detected. A failed query caches nothing, so the next call asks again, and null is
        /// returned meanwhile.
        /// </summary>
        private SSCMVSIPWorkflow GetWorkflow(uint workflowID)
        {
            // attempt to retreive the workflow from the cache
            SSCMVSIPWorkflow workflow = (SSCMVSIPWorkflow)_workflowscache[workflowID];

            // if no workflow found then query surround for the workflow
            if (workflow == null)
            {
                // create a place holder for the state names
                Hashtable stateNames = new Hashtable();
                Hashtable transitions = new Hashtable();

                if (Cache.GetWorkflowInfo(workflowID, stateNames, transitions))
                {
                    workflow = new SSCMVSIPWorkflow(stateNames, transitions);

                    // add this workflow to the cache.
                    _workflowscache.Add(workflowID, workflow);
                }
            }

            return workflow;
        }

        public String GetCurrentFileState(String file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];

                SSCMVSIPWorkflow workflow = GetWorkflow(state.WorkflowID);
                if (workflow == null)
                    return null;

                return workflow.GetStateName(state.StateID);
            }

            return null;
        }

        /// <summary>
        /// Returns null for an empty list. If any file is uncached, the placeholder text is
        /// returned. Example: two files both in state 3 give the name of state 3, while states 3
        /// and 5 give the placeholder.
        /// </summary>
        public String GetCurrentStateForFileList(List<String> files)
        {
            if (files.Count <= 0)
                return null;

            // assume that the states are NOT the same. If yhey are, then
            // the below loop will fix the display to be the name of the state.
            String displayName = MULTIPLE_SELECTED;
            bool allSame = true;
            bool first = true;
            SSCMVSIPState state = null;
            // Only a starting value; the first file overwrites it before any comparison.
            uint currentState = UInt32.MaxValue;

            // interate throught the files and see if their current state is the same.
            foreach (string file in files)
            {
                state = (SSCMVSIPState)_statescache[file];
                if (state == null)
                    return displayName;

                // first state is just like default state. This allows
                // us to iterate through the list and find the common state.
                if (first)
                {
                    currentState = state.StateID;
                    first = false;
                }
                else if (currentState != state.StateID)
                {
                    // if the states are not the same break out and return the display name.
                    allSame = false;
                    break;
                }
            }

            if (allSame == true)
                displayName = GetCurrentFileState(files[0]);

            return displayName;
        }

        public List<String> GetAllStatesForFile(String file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];

                SSCMVSIPWorkflow workflow = GetWorkflow(state.WorkflowID);
                if (workflow != null)
                    return workflow.States;
            }

            return new List<String>();
        }

        public List<String> GetStateTransionsForFile(String file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];

                SSCMVSIPWorkflow workflow = GetWorkflow(state.WorkflowID);
                if (workflow != null)
                    return workflow.GetTransitionsForState(state.StateID);
            }

            return new List<String>();
        }

        /// <summary>
        /// Can return the workflow's stored list itself, so callers must never modify the result.
        /// </summary>
        List<uint> GetValidTranstionIDsForFile(String file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];

                SSCMVSIPWorkflow workflow = GetWorkflow(state.WorkflowID);
                if (workflow != null)
                    return workflow.GetTransitionIDsForState(state.StateID);
            }

            return new List<uint>();
        }

        /// <summary>
        /// Intersects the transition IDs of all files, then turns the IDs into names. Example:
        /// {2,4,7} with {4,7,9} leaves {4,7}, and a third file with {7} leaves {7}.
        /// </summary>
        public List<String> GetValidTransitionsForFileList(List<String> files)
        {
            List<String> transitions = new List<String>();
            
            if (files.Count <= 0)
                return transitions;

            // a current state transisition is represented by the transisting state id.
            List<uint> workflowIDs = new List<uint>();

            String firstFile = files[0];

            // add the workflow ID to the list for future lookups of transisition state names.
            if (_statescache.ContainsKey(firstFile))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[firstFile];
                // The first file's workflow is only a name source when the file is cached.
                workflowIDs.Add(state.WorkflowID);
            }

            // get the sorted list of transitions for the first file
            // we are going to iterate throug this list and delete any ids that
            // are not in the other files list of state IDs.
            List<uint> transisionStateIDs = GetValidTranstionIDsForFile(firstFile);
            List<uint> leftoverTransisionStateIDs = null;
            List<uint> fileStateIDs = null;

            // iterate through every file and find equal transitions
            for (int i = 1; i < files.Count; i++)
            {
                // no transistion states in the leftover list, then just return.
                if (transisionStateIDs.Count <= 0)
                    return transitions;

                // get the sorted list of transitions for this file.
                fileStateIDs = GetValidTranstionIDsForFile(files[i]);

                // create a new transition state ID array for the "leftover" transisitions.
                // these are the transisitions that remain in the list of transition IDs
                // once we finish iterating through.
                leftoverTransisionStateIDs = new List<uint>();

                if (fileStateIDs == null || fileStateIDs.Count <= 0)
                {
                    // no transistion states. just return.
                    return transitions;
                }
                else
                {
                    // add the workflowID to the "lookup" list of workflowIDs 
                    // we will use this list to find the display name of the state.
                    if (workflowIDs.Contains(((SSCMVSIPState)_statescache[files[i]]).WorkflowID) == false &&
                        _statescache.ContainsKey(files[i]))
                    {
                        workflowIDs.Add(((SSCMVSIPState)_statescache[files[i]]).WorkflowID);
                    }

                    // find the equal transitions. we know that the new list is not empty
                    foreach (uint transisitionState in transisionStateIDs)
                    {
                        if (fileStateIDs.Contains(transisitionState))
                            leftoverTransisionStateIDs.Add(transisitionState);
                    }
                }
                // A new list replaces the old one rather than items being removed in place, which
                // leaves the workflow's stored list untouched.
                transisionStateIDs = leftoverTransisionStateIDs;
            }

            // now iterate over the list of transistion state ids and
            // and find the display names
            String displayName = null;
            SSCMVSIPWorkflow workflow = null;
            foreach(uint transisiton in transisionStateIDs)
            {
                // Files may use different workflows, so each ID takes its name from the first
                // collected workflow that knows it. IDs no workflow names are dropped.
                foreach (uint workflowID in workflowIDs)
                {
                    workflow = GetWorkflow(workflowID);
                    if (workflow != null)
                    {
                        // break out of the "lookup" list of workflowIDs
                        // when we find the first display name. We should
                        // only have one non-null display name per transisitonID
                        displayName = workflow.GetStateName(transisiton);
                        if (displayName != null )
                        {
                            transitions.Add(displayName);
                            break;
                        }
                    }
                }
            }
            return transitions;
        }

        /// <summary>
        /// Requires at least one file, because files[0] is read without a check. The only caller
        /// has already rejected an empty list.
        /// </summary>
        List<uint> GetValidTransitionIDsForFileList(List<String> files)
        {
            String firstFile = files[0];

            // get the sorted list of transitions for the first file
            // we are going to iterate through this list and delete any ids that
            // are not in the other files list of state IDs.
            List<uint> transitionIDs = GetValidTranstionIDsForFile(firstFile);
            List<uint> leftoverTransisionStateIDs = null;
            List<uint> fileStateIDs = null;

            // iterate through every file and find equal transitions
            for (int i = 1; i < files.Count; i++)
            {
                // no transistion states in the leftover list, then just return.
                if (transitionIDs.Count <= 0)
                    return new List<uint>();

                // get the sorted list of transitions for this file.
                fileStateIDs = GetValidTranstionIDsForFile(files[i]);

                // create a new transition state ID array for the "leftover" transisitions.
                // these are the transisitions that remain in the list of transition IDs
                // once we finish iterating through.
                leftoverTransisionStateIDs = new List<uint>();

                if (fileStateIDs == null || fileStateIDs.Count <= 0)
                {
                    // no transistion states. just return an empty list.
                    return new List<uint>();
                }
                else
                {

                    // find the equal transitions. we know that the new list is not empty
                    foreach (uint transisitionState in transitionIDs)
                    {
                        if (fileStateIDs.Contains(transisitionState))
                            leftoverTransisionStateIDs.Add(transisitionState);
                    }
                }
                transitionIDs = leftoverTransisionStateIDs;
            }

            return transitionIDs;
        }

        public bool CanOverrideStateForFile(String file)
        {
            if (_statescache.ContainsKey(file))
            {
                SSCMVSIPState state = (SSCMVSIPState)_statescache[file];
                if (state != null)
                {
                    return state.CanOverride;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty list, or any file that is uncached or not overridable, gives false.
        /// </summary>
        public bool CanOverrideStateForFileList(List<String> files)
        {
            if (files.Count <= 0)
                return false;

            foreach (String file in files)
            {
                if (CanOverrideStateForFile(file) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the state names offered as overrides for the selection. These are workflow
        /// states, minus those already reachable by a normal transition and minus the current
        /// shared state.
        /// </summary>
        public List<String> GetOverrideTransisionsForFileList(List<String> files)
        {
            List<String> transisions = new List<string>();

            // make sure that we can override this state
            if (CanOverrideStateForFileList(files) == false)
                return transisions;

            List<uint> workflowIDs = new List<uint>();

            SSCMVSIPState state = null;
            // iterate through the files and find the "list" of workflowIDs.
            foreach (String file in files)
            {
                state = (SSCMVSIPState)_statescache[file];
                if (state != null && workflowIDs.Contains(state.WorkflowID) == false)
                    workflowIDs.Add(state.WorkflowID);
            }

            if (workflowIDs.Count <= 0)
                return transisions;

            // the state IDs have to be greater than our most current state and all the
            // transisions can not in our current transisiton state list.

            // stateIDs is the "leftover" list of IDs we need as override states
            // we then need to read the current transisiton list and remove states
            // that already exist (that in effect states < leftoverStateIDs)
            // this logic is only valid if the state IDs are always greater than
            // the transisiton IDs. which they should always be.

            List<uint> stateIDs = GetAllStateIDsForWorkflow(workflowIDs[0]);

            // work through the loop for the rest of the worflows. Every time we iterate
            // we should have less state IDs to be added as a "true" override state.
            List<uint> leftoverStateIDs;
            List<uint> fileStateIDs;
            for (int i = 1; i < workflowIDs.Count; i++)
            {
                if (stateIDs.Count <= 0)
                    break;

                fileStateIDs = GetAllStateIDsForWorkflow(workflowIDs[i]);
                leftoverStateIDs = new List<uint>();

                foreach (uint stateID in stateIDs)
                {
                    if (fileStateIDs.Contains(stateID) == false)
                        leftoverStateIDs.Add(stateID);
                }

                stateIDs = leftoverStateIDs;
            }

            // Example: candidates {1,3,6} with normal transitions {3} leave {1,6} as override
            // states.
            fileStateIDs = GetValidTransitionIDsForFileList(files);

            // prune the current state transisitions from this list.
            leftoverStateIDs = new List<uint>();
            foreach (uint stateID in stateIDs)
            {
                if (fileStateIDs.Contains(stateID) == false)
                    leftoverStateIDs.Add(stateID);
            }

            stateIDs = leftoverStateIDs;
            SSCMVSIPWorkflow workflow = null;
            String displayName = null;

            // now iterate over the list of state ids and find the correct trantision 
            // state name for it. We need set property so the menus activate the correct calls.
            if (stateIDs.Count > 0)
            {
                foreach (uint stateID in stateIDs)
                {
                    foreach (uint workflowID in workflowIDs)
                    {
                        workflow = GetWorkflow(workflowID);
                        if (workflow != null)
                        {
                            // break out of the "lookup" list of workflowIDs
                            // when we find the first display name. We should
                            // only have one non-null display name per transistionID
                            displayName = workflow.GetStateName(stateID);
                            if (displayName != null)
                            {
                                transisions.Add(displayName);
                                break;
                            }
                        }
                    }
                }
            }
            // Filter out any state matching the current state display name in case it was still in the list.
            if (transisions.Count > 0)
            {
                displayName = GetCurrentStateForFileList(files);
                // The placeholder is not a real state name and must never be removed. Remove only
                // drops the first matching name.
                if (displayName != null && displayName.CompareTo(MULTIPLE_SELECTED) != 0)
                {
                    transisions.Remove(displayName);
                }
            }
            return transisions;
        }

        private List<uint> GetAllStateIDsForWorkflow(uint workflowID)
        {
            SSCMVSIPWorkflow workflow = GetWorkflow(workflowID);
            if (workflow != null)
                return workflow.GetAllStateIDs();
            else
                return new List<uint>();
        }

        /// <summary>
        /// Returned in place of a state name when the selected files differ, and compared against
        /// later to recognise that case.
        /// </summary>
        private static String MULTIPLE_SELECTED = "<Multiple file states selected>";

        private SSCMVSIPCache _cache;
        private Hashtable _statescache = new Hashtable();
        private Hashtable _workflowscache = new Hashtable();
    }

    /*
      SSCMVSIPState stores the information about a "file"'s
       workflowID, and stateID
    */
    class SSCMVSIPState
    {
        public SSCMVSIPState()
        {
        }

        public void SetState(uint workflowID, uint stateID, bool canOverride)
        {
            _workflowID = workflowID;
            _stateID = stateID;
            _canOverride = canOverride;
        }

        public uint WorkflowID
        {
            get { return _workflowID; }
        }

        public uint StateID
        {
            get { return _stateID; }
        }

        public bool CanOverride
        {
            get { return _canOverride; }
        }

        private bool _canOverride;
        /// <summary>
        /// UInt32.MaxValue marks an entry whose IDs were never set.
        /// </summary>
        private uint _workflowID = UInt32.MaxValue, _stateID = UInt32.MaxValue;
    }

    /*
     SSCMVSIPWorkflow encapsulates the unique workflow
     name and state names for each "file" transition.  
    */
    class SSCMVSIPWorkflow
    {
        /// <summary>
        /// Both tables are keyed by boxed uint state IDs: names map to String, transitions to
        /// List&lt;uint&gt;. Lookups with an int key would never match, because a boxed int does
        /// not equal a boxed uint.
        /// </summary>
        public SSCMVSIPWorkflow(Hashtable stateNames, Hashtable transitions)
        {
            _statesNames = stateNames;
            _transitions = transitions;
        }

        public String GetStateName(uint stateID)
        {
            if (_statesNames.ContainsKey(stateID))
                return (String)_statesNames[stateID];

            return null;
        }

        public List<String> States
        {
            get
            {
                // Order follows the Hashtable's internal order, not the state IDs.
                return new List<String>(_statesNames.Values.Cast<String>());
            }
        }

        public List<uint> GetTransitionIDsForState(uint stateID)
        {
            // The stored list is returned directly, not copied.
            if (_transitions.ContainsKey(stateID))
                return (List<uint>)_transitions[stateID];

            return new List<uint>();
        }

        public List<String> GetTransitionsForState(uint stateID)
        {
            List<String> stateTransisions = new List<String>();
            
            if (_transitions.Contains(stateID))
            {
                foreach (uint transitionID in (List<uint>)_transitions[stateID])
                {
                    stateTransisions.Add(this.GetStateName(transitionID));
                }
            }

            return stateTransisions;
        }

        public List<uint> GetAllStateIDs()
        {
            List<uint> states = new List<uint>();
            IEnumerator enumerator = _statesNames.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The unboxing cast only succeeds because the keys were stored as uint. A boxed
                // int key would throw InvalidCastException.
                states.Add((uint)enumerator.Current);
            }
            return states;
        }

        private Hashtable _statesNames;
        private Hashtable _transitions;
    }
}

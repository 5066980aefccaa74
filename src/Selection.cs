/*
 * Tracks the Visual Studio selection through IVsSelectionEvents, keeps the selected hierarchy
 * items under a reader-writer lock, and from that selection and the provider's connection and
 * control state decides which source-control menu commands are visible, enabled and shown on the
 * context menu. InitializeCommands registers the fixed commands with the OleMenuCommandService and
 * must run before anything else. Each OnSelectionChanged replaces the stored selection and calls
 * UpdateCommandEnabling. That method collects the controlled files in the selection, which
 * BuildChangeStateMenus passes to the provider's cache to get the current state and the lists of
 * state transitions. Those lists back dynamically added commands whose labels and visibility are
 * set in OnStateItemQueryStatus; running one changes the file state and recomputes the menus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Shell.Interop; using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using System.Diagnostics.CodeAnalysis;

// This file contains related functionality for the adapter and the selection management

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	// I am not using a bunch of these methods right now - however should we need one of these we
	// could quickly organize one of these into place....
	public class SSCMVSIPSelectionManager : IVsSelectionEvents
	{
		/// <summary>
		/// The provider supplies the Exec handlers wired in InitializeCommands and answers every
		/// control, connection and file-status question asked in UpdateCommandEnabling.
		/// </summary>
		private SSCMVSIPProvider _provider = null;
		/// <summary>
		/// Every command, fixed or dynamic, is added to this service; when it is null
		/// InitializeCommands creates nothing.
		/// </summary>
		private OleMenuCommandService _mcs = null;

		/// <summary>
		/// Each field below holds one registered command so UpdateCommandEnabling can set its
		/// Visible, Enabled and EnabledContext flags on every selection change.
		/// </summary>
		private SSCMVSIPMenuCommand _cmdItemAddSolution = null;
		/// <summary>
		/// Both Add items are hidden at the start of each active update and shown again only by the
		/// folder-node and hierarchy checks in UpdateCommandEnabling.
		/// </summary>
		private SSCMVSIPMenuCommand _cmdItemAddProject = null;

		private SSCMVSIPMenuCommand _cmdItemGet = null;
		private SSCMVSIPMenuCommand _cmdItemGetLatestRecursive = null;
		private SSCMVSIPMenuCommand _cmdItemCheckOut = null;
		private SSCMVSIPMenuCommand _cmdItemCheckIn = null;
		private SSCMVSIPMenuCommand _cmdItemUndoCheckOut = null;
		private SSCMVSIPMenuCommand _cmdItemLabel = null;
		private SSCMVSIPMenuCommand _cmdItemViewHistory = null;
		private SSCMVSIPMenuCommand _cmdItemRefresh = null;
		private SSCMVSIPMenuCommand _cmdItemDifferences = null;
		private SSCMVSIPMenuCommand _cmdItemMerge = null;
		private SSCMVSIPMenuCommand _cmdItemChangeState = null;
		private SSCMVSIPMenuCommand _cmdItemProperties = null;
		private SSCMVSIPMenuCommand _cmdItemViewChangelists = null;
		private SSCMVSIPMenuCommand _cmdItemOpenFromSurround = null;
		private SSCMVSIPMenuCommand _cmdItemAddProjectFromSurround = null;
		private SSCMVSIPMenuCommand _cmdItemBindUnbindSettings = null;
		private SSCMVSIPMenuCommand _cmdItemLaunchSurround = null;
		private SSCMVSIPMenuCommand _cmdItemPendingChangesToolWin = null;
		private SSCMVSIPMenuCommand _cmdItemAnnotate = null;
		private SSCMVSIPMenuCommand _cmdItemAttachToTTPro = null;
		private SSCMVSIPMenuCommand _cmdItemShowInSurround = null;
		private SSCMVSIPMenuCommand _cmdItemAttachToIssue = null;
		private SSCMVSIPMenuCommand _cmdItemExcludeFromSurround = null;
		private SSCMVSIPMenuCommand _cmdItemBindToSurround = null;

		/// <summary>
		/// Item count of the current selection: 0 when nothing or Nil is selected, 1 for a single
		/// item, otherwise the count returned by GetSelectionInfo. CanSingleFileActionsBeEnabled
		/// and the folder-node branch need it to be exactly 1.
		/// </summary>
		private uint _selectionCount = 0;

		/// <summary>
		/// Only stores the two references; no command exists until InitializeCommands is called.
		/// </summary>
		public SSCMVSIPSelectionManager(SSCMVSIPProvider provider, OleMenuCommandService mcs)
		{
			_provider = provider;
			_mcs = mcs;
		}

		private SSCMVSIPProvider Provider
		{
			get { return _provider; }
		}

		private OleMenuCommandService MCS
		{
			get { return _mcs; }
		}

		/// <summary>
		/// Creates one SSCMVSIPMenuCommand per fixed command, binding its command ID to a provider
		/// handler. UpdateCommandEnabling writes to every one of these fields, so it must only run
		/// after this method has created them with a non-null service.
		/// </summary>
		public void InitializeCommands()
		{
			if (_mcs != null)
			{
				// Process Item on the Pending Changes Solution List
				_cmdItemAddSolution = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAdd),
				(int)PkgCmdIDList.cmdidAddSolution, true, true);

                // Process Item on the Pending Changes Project List
				_cmdItemAddProject = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAdd),
				(int)PkgCmdIDList.cmdidAddProject, true, true);

				// Process Item on the Solution Explorer
				_cmdItemGet = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecGet),
				(int)PkgCmdIDList.cmdidGet, true, true);

				_cmdItemGetLatestRecursive = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecGetLatestRecursive),
				(int)PkgCmdIDList.cmdidGetLatestRecursive, true, true);

				_cmdItemCheckOut = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecCheckOut),
				(int)PkgCmdIDList.cmdidCheckOut, true, true);

				_cmdItemCheckIn = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecCheckIn),
				(int)PkgCmdIDList.cmdidCheckIn, true, true);

				_cmdItemUndoCheckOut = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecUndoCheckOut),
				(int)PkgCmdIDList.cmdidUndoCheckOut, true, true);

				_cmdItemLabel = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecLabel),
				(int)PkgCmdIDList.cmdidLabel, true, true);

				_cmdItemViewHistory = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecViewHistory),
				(int)PkgCmdIDList.cmdidViewHistory, true, true);

				_cmdItemRefresh = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecRefresh),
				(int)PkgCmdIDList.cmdidSurroundRefresh, false, true);

				_cmdItemDifferences = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecDifferences),
				(int)PkgCmdIDList.cmdidDifferences, true, true);

				_cmdItemAnnotate = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAnnotate),
				(int)PkgCmdIDList.cmdidAnnotate, true, true);

				_cmdItemMerge = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecMerge),
				(int)PkgCmdIDList.cmdidMerge, true, true);

				_cmdItemAttachToTTPro = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAttachToTTPro),
				(int)PkgCmdIDList.cmdidAttachToTTPro, true, true);

				// Both attach items call the same provider handler, ExecAttachToTTPro;
				// UpdateCommandEnabling makes only one of the two visible at a time, depending on
				// IsIssuePlugInActive.
				_cmdItemAttachToIssue = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAttachToTTPro),
				(int)PkgCmdIDList.cmdidAttachToIssue, true, true);

				_cmdItemChangeState = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecChangeState),
				(int)PkgCmdIDList.cmdidChangeState, false, true);

				_cmdItemProperties = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecProperties),
				(int)PkgCmdIDList.cmdidSurroundProperties, true, true);

				_cmdItemShowInSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecShowInSurround),
				(int)PkgCmdIDList.cmdidShowInSurround, true, true);

				// Miscelaneous items

				_cmdItemViewChangelists = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecViewChangelists),
				(int)PkgCmdIDList.cmdidViewChangelists, false, true);

				_cmdItemOpenFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecOpenFromSurround),
				(int)PkgCmdIDList.cmdidOpenFromSurround, false, true);

				_cmdItemAddProjectFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAddProjectFromSurround),
				(int)PkgCmdIDList.cmdidAddProjectFromSurround, false, true);

				_cmdItemBindUnbindSettings = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecBindUnbind),
				(int)PkgCmdIDList.cmdidBindUnbindSettings, false, true);

				_cmdItemLaunchSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecLaunchSurround),
				(int)PkgCmdIDList.cmdidLaunchSurroundSCM, false, true);

				// For opening and editing changelists
				_cmdItemPendingChangesToolWin = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ShowPendingChangesToolWindow),
				(int)PkgCmdIDList.cmdidPendingChangesToolWindow, false, true);

				// Process Item on the Solution Explorer + 'CanDelete'
				_cmdItemExcludeFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExcludeFromSurround),
				(int)PkgCmdIDList.cmdidExcludeFromSurround, true, false);

				_cmdItemBindToSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.BindToSurround),
				(int)PkgCmdIDList.cmdidBindToSurround, true, false);
			}
		}

		/// <summary>
		/// Rebuilds the stored selection from the new-side arguments only; the old hierarchy, item
		/// and container are not read. The Selection item ID means a multi-selection read through
		/// multiItemSelect, Nil means nothing is selected, and any other ID is a single item in
		/// pHierNew. Returns S_OK whenever no interop call has thrown.
		/// </summary>
		public int OnSelectionChanged([In] IVsHierarchy pHierOld, [In] uint itemidOld, [In] IVsMultiItemSelect pMISOld, [In] ISelectionContainer pSCOld, [In]IVsHierarchy pHierNew, [In] uint itemidNew, [In] IVsMultiItemSelect multiItemSelect, [In] ISelectionContainer pSCNew)
		{
			// This code locks while the node selection list is updated and keeps selection
			// information.
			_selectionLock.AcquireWriterLock(Timeout.Infinite);
			// The list is cleared before the interop calls, so if GetSelectionInfo or
			// GetSelectedItems throws, the finally still releases the lock, the list stays empty
			// and UpdateCommandEnabling is not reached.
			try
			{
				_selectionCount = 0;
				_selectedNodes.Clear();
				if (itemidNew == (uint)VSConstants.VSITEMID.Selection)
				{
					// Multiple items are selected.
					if (multiItemSelect != null)
					{
						int isSingleHierarchyInt;
						// Get the number of items selected and also determine if the items selected are part of a single hierarchy.
						Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(multiItemSelect.GetSelectionInfo(out _selectionCount, out isSingleHierarchyInt));

						// A multi-selection that reports zero items leaves the list empty, the
						// same outcome as a Nil selection.
						if (_selectionCount > 0)
						{
							// Get the collection of selected items and type guid.
							VSITEMSELECTION[] vsItemSelections = new VSITEMSELECTION[_selectionCount];

							// Fetches every item from index 0 into an array sized by the count
							// just read; for example, three selected files yield three entries,
							// each pairing a hierarchy with an item ID.
							Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(multiItemSelect.GetSelectedItems(0, _selectionCount, vsItemSelections));

							for (int x = 0; x < vsItemSelections.Length; x++)
							{
								_selectedNodes.Add(vsItemSelections[x]);
							}
						}
					}
				}
				else if (itemidNew != (uint)VSConstants.VSITEMID.Nil)
				{
					// There is a hierarchy item selected; add that item to the certain kind of selection container.
					VSITEMSELECTION vsItemSel;
					// The struct is filled by hand so that single and multiple selections store
					// entries of the same shape.
					vsItemSel.pHier = pHierNew;
					vsItemSel.itemid = itemidNew;
					_selectedNodes.Add(vsItemSel);
					_selectionCount = 1;

				}
			}
			finally
			{
				_selectionLock.ReleaseWriterLock();
			}

			// Runs after the writer lock is released; the enabling logic reads the selection back
			// through GetSelectedNodes, which takes the reader lock.
			UpdateCommandEnabling();
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Command UI context and element value changes are not used here; both handlers return
		/// E_NOTIMPL.
		/// </summary>
		public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
		{
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		/// Filled during UpdateCommandEnabling with each selected file whose status is controlled
		/// or checked out, then passed to the provider's cache by BuildChangeStateMenus. It is
		/// cleared at the start of every update, so it stays empty when the file-level pass does
		/// not run.
		/// </summary>
		private List<string> _controlledSelectedFiles = new List<string>();

		/// <summary>
		/// Recomputes command state from scratch in tiers: an inactive provider hides everything;
		/// no solution or a working-disconnected connection shows a small fixed set; otherwise all
		/// connected items are shown, mostly disabled, then re-enabled by the folder-node,
		/// hierarchy and per-file checks that follow. Called on each selection change and after a
		/// state-change command runs.
		/// </summary>
		public void UpdateCommandEnabling()
		{
			_controlledSelectedFiles.Clear();

			// Set once the selection involves a folder node or a project or solution root, or once
			// an Add item is shown. At the end of the method it disables Exclude and Bind.
			bool bFolderNodeFileCommand = false;

			// With the provider inactive, every command is hidden and the method returns at once,
			// so BuildChangeStateMenus is not called and the state lists keep their previous
			// contents.
			if (!_provider.ProviderService.Active)
			{
				_cmdItemAddSolution.Visible = false;
				_cmdItemAddProject.Visible = false;

				_cmdItemGet.Visible = false;
				_cmdItemGetLatestRecursive.Visible = false;
				_cmdItemCheckOut.Visible = false;
				_cmdItemCheckIn.Visible = false;
				_cmdItemUndoCheckOut.Visible = false;
				_cmdItemLabel.Visible = false;
				_cmdItemViewHistory.Visible = false;
				_cmdItemRefresh.Visible = false;
				_cmdItemDifferences.Visible = false;
				_cmdItemMerge.Visible = false;
				_cmdItemChangeState.Visible = false;
				_cmdItemProperties.Visible = false;
				_cmdItemViewChangelists.Visible = false;
				_cmdItemOpenFromSurround.Visible = false;
				_cmdItemAddProjectFromSurround.Visible = false;
				_cmdItemBindUnbindSettings.Visible = false;
				_cmdItemLaunchSurround.Visible = false;
				_cmdItemPendingChangesToolWin.Visible = false;
				_cmdItemAnnotate.Visible = false;
				_cmdItemAttachToTTPro.Visible = false;
				_cmdItemAttachToIssue.Visible = false;
				_cmdItemShowInSurround.Visible = false;
				_cmdItemExcludeFromSurround.Visible = false;
				_cmdItemBindToSurround.Visible = false;
				return;
			}
			else
			{
				// These are all the items we need to enable all the time if we are controlled
				_cmdItemAddSolution.Visible = false;
				_cmdItemAddProject.Visible = false;

				// These four stay visible in both active branches; only Bind/Unbind is hidden
				// again just below when there is no solution.
				_cmdItemOpenFromSurround.Visible = true;
				_cmdItemBindUnbindSettings.Visible = true;
				_cmdItemLaunchSurround.Visible = true;
				_cmdItemPendingChangesToolWin.Visible = true;

				// Reached with no solution or a working-disconnected connection. Check Out is
				// shown only when disconnected: an open disconnected solution shows Open,
				// Bind/Unbind, Launch, Pending Changes and Check Out, while no solution with any
				// other status shows only Open, Launch and Pending Changes.
				if (!_provider.IsThereASolution() || _provider.ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
				{
					if (!_provider.IsThereASolution())
					{
						_cmdItemBindUnbindSettings.Visible = false;
					}

					if (_provider.ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
					{
						_cmdItemCheckOut.Visible = true;
					}
					else
					{
						_cmdItemCheckOut.Visible = false;
					}

					_cmdItemGet.Visible = false;
					_cmdItemGetLatestRecursive.Visible = false;
					_cmdItemCheckIn.Visible = false;
					_cmdItemUndoCheckOut.Visible = false;
					_cmdItemLabel.Visible = false;
					_cmdItemViewHistory.Visible = false;
					_cmdItemRefresh.Visible = false;
					_cmdItemDifferences.Visible = false;
					_cmdItemMerge.Visible = false;
					_cmdItemChangeState.Visible = false;
					_cmdItemProperties.Visible = false;
					_cmdItemViewChangelists.Visible = false;
					_cmdItemAddProjectFromSurround.Visible = false;
					_cmdItemAnnotate.Visible = false;
					_cmdItemAttachToTTPro.Visible = false;
					_cmdItemAttachToIssue.Visible = false;
					_cmdItemShowInSurround.Visible = false;
					_cmdItemExcludeFromSurround.Visible = false;
					_cmdItemBindToSurround.Visible = false;
				}
				else
				{
					// We need to enable these items because we are connected
					_cmdItemGet.Visible = true;
					_cmdItemGetLatestRecursive.Visible = true;
					_cmdItemCheckOut.Visible = true;
					_cmdItemCheckIn.Visible = true;
					_cmdItemUndoCheckOut.Visible = true;
					_cmdItemLabel.Visible = true;
					_cmdItemViewHistory.Visible = true;
					_cmdItemRefresh.Visible = true;
					_cmdItemDifferences.Visible = true;
					_cmdItemMerge.Visible = true;
					_cmdItemChangeState.Visible = true;
					_cmdItemProperties.Visible = true;
					_cmdItemViewChangelists.Visible = true;
					_cmdItemAddProjectFromSurround.Visible = true;
					_cmdItemAnnotate.Visible = true;
					// Both flags are read once per update and reused for every attach decision
					// below; whenever the issue plug-in is active, the Issue item is the one
					// offered and the TTPro item is turned off.
					bool isPlugInInstalled = _provider.IsIssuePlugInActive();
					bool isTestTrackIntegrationEnabled = _provider.IsTestTrackIntegrationEnabled();
					if (isPlugInInstalled)
					{
						_cmdItemAttachToTTPro.Visible = false;
						_cmdItemAttachToIssue.Visible = true;
					}
					else
					{
						_cmdItemAttachToTTPro.Visible = true;
						_cmdItemAttachToIssue.Visible = false;
					}
					// Visibility is settled at this point; what follows changes only Enabled and
					// EnabledContext, except that the Add items may still be shown.
					_cmdItemShowInSurround.Visible = true;
					_cmdItemExcludeFromSurround.Visible = true;
					_cmdItemBindToSurround.Visible = true;

					// All these items are initially disabled.
					_cmdItemGet.Enabled = false;
					_cmdItemGetLatestRecursive.Enabled = false;
					_cmdItemCheckOut.Enabled = false;
					_cmdItemCheckIn.Enabled = false;
					_cmdItemUndoCheckOut.Enabled = false;
					_cmdItemLabel.Enabled = false;
					_cmdItemViewHistory.Enabled = false;
					_cmdItemDifferences.Enabled = false;
					_cmdItemMerge.Enabled = false;
					_cmdItemChangeState.Enabled = false;
					_cmdItemProperties.Enabled = false;
					_cmdItemAnnotate.Enabled = false;
					_cmdItemAttachToTTPro.Enabled = false;
					_cmdItemAttachToIssue.Enabled = false;
					_cmdItemShowInSurround.Enabled = false;
					_cmdItemExcludeFromSurround.Enabled = false;
					_cmdItemBindToSurround.Enabled = false;

					// Except for refresh(if we are in solution explorer, and the view changelists
					if (!_provider.ProviderService.IsProjectControlled(null))
					{
						// When IsProjectControlled(null) is false, Refresh and View Changelists
						// stay disabled whatever is selected.
						_cmdItemRefresh.Enabled = false;
						_cmdItemViewChangelists.Enabled = false;
					}
					else
					{
						_cmdItemRefresh.Enabled = true;
						_cmdItemViewChangelists.Enabled = true;
					}

					bool isFolderNodeSelected = false;
					//Now, decide if we have an uncontrolled project or solution selected (we can accomidate a range of projects/solutions here)
					IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
					// GetSelectedHierarchies takes the selection copy by ref and reports through
					// the out flag whether a folder node is among it; the keys of the returned
					// table are the hierarchies walked below.
					Hashtable hash = _provider.GetSelectedHierarchies(ref selectedNodes, out isFolderNodeSelected);
					if (isFolderNodeSelected)
					{
						// Any folder node puts the update into folder mode, which skips the
						// file-level pass and disables Exclude and Bind at the end.
						bFolderNodeFileCommand = true;
						if (_provider.ProviderService.IsProjectControlled(null)) // Not necessary, but just to be complete...
						{
							_cmdItemGetLatestRecursive.Enabled = true;
							// Only a single folder node gets the full set; for example, two folder
							// nodes in a controlled solution enable just Get Latest Recursive.
							if (_selectionCount == 1)
							{
								_cmdItemViewHistory.Enabled = true;
								_cmdItemDifferences.Enabled = true;
								_cmdItemMerge.Enabled = true;
								_cmdItemProperties.Enabled = true;
								_cmdItemAnnotate.Enabled = true;
								_cmdItemShowInSurround.Enabled = true;
								_cmdItemGet.Enabled = true;
								_cmdItemGetLatestRecursive.Enabled = true;
								_cmdItemCheckOut.Enabled = true;
								_cmdItemCheckIn.Enabled = true;
								_cmdItemUndoCheckOut.Enabled = true;
								_cmdItemLabel.Enabled = true;
								_cmdItemChangeState.Enabled = true;
								if (isPlugInInstalled)
								{
									_cmdItemAttachToTTPro.Enabled = false;
									_cmdItemAttachToIssue.Enabled = true;
								}
								else
								{
									_cmdItemAttachToTTPro.Enabled = isTestTrackIntegrationEnabled;
									_cmdItemAttachToIssue.Enabled = false;
								}
							}
						}
						else
						{
							// A folder-node selection that is not controlled offers Add Solution
							// instead of the version commands.
							_cmdItemAddSolution.Visible = true;
						}
					}

					// Check to see if we need to show the "Add To Solution" option. For empty solution we need 
					// to show the option only for the solution.
					if (hash != null && hash.Keys != null && hash.Keys.Count > 0)
					{
						// For each selected hierarchy, an uncontrolled one may show Add Project,
						// while a controlled one may enable commands for its selected root node.
						foreach (IVsHierarchy hier in hash.Keys)
						{
							// Leaves the loop early once an Add item is visible and Get Latest
							// Recursive is already enabled; the remaining hierarchies are then not
							// examined.
							if (_cmdItemAddSolution.Visible || _cmdItemAddProject.Visible)
							{
								if (_cmdItemGetLatestRecursive.Enabled)
								{
									break;
								}
							}

							if (!_provider.ProviderService.IsProjectControlled(hier)) // NOT CONTROLLED
							{
								// If the solution is not controlled, enable the "Add Solution" option.
								// NOTE:  We cannot Add Projects to Controlled Solutions yet in a Web Project
								if (!_cmdItemAddSolution.Visible) // Lazy...
								{
									// Add Project is shown only when Add Solution is not, so this
									// check never offers both.
									_cmdItemAddProject.Visible = true;
								}

								// Special case...
								if (_provider.ProviderService.IsProjectWebProject(hier))
								{
									// A web project hides Add Project again within this same pass.
									_cmdItemAddProject.Visible = false;
								}

							}
							else // CONTROLLED
							{
								// Only root entries of this very hierarchy match, so selecting
								// files inside a controlled project does not enter this branch.
								foreach (VSITEMSELECTION item in selectedNodes)
								{
									// Determine if all the selected project and/or solution nodes are controlled so that
									// additional menu items can be enabled.
									if (item.itemid == (uint)VSConstants.VSITEMID.Root && item.pHier == hier)
									{

										// This shouldn't need to happen, but projects in solutions can be "orphaned" prior to the view being updated
										// Add it here anyway....
										bFolderNodeFileCommand = true;

										_cmdItemGetLatestRecursive.Enabled = true;
										// A single selected root enables the per-item commands
										// listed here; the count comes from the selection list's
										// size.
										if (selectedNodes.Count == 1)
										{
											_cmdItemViewHistory.Enabled = true;
											_cmdItemDifferences.Enabled = true;
											_cmdItemProperties.Enabled = true;
											_cmdItemAnnotate.Enabled = true;
											_cmdItemShowInSurround.Enabled = true;

											_cmdItemGet.Enabled = true;
											_cmdItemGetLatestRecursive.Enabled = true;
											_cmdItemCheckOut.Enabled = true;
											_cmdItemCheckIn.Enabled = true;
											_cmdItemUndoCheckOut.Enabled = true;
											_cmdItemLabel.Enabled = true;
											_cmdItemChangeState.Enabled = true;
										}
									}
								}
							}
						}
					}

					// I need to determine if we should show the add to solution item if _cmdItemsAddSolution is not visible
					if (_cmdItemAddProject.Visible || _cmdItemAddSolution.Visible)
					{
						// Showing either Add item also counts as folder mode, so Exclude and Bind
						// end up disabled.
						bFolderNodeFileCommand = true;
					}

					// Now check to see if we have an project/solution selected..then exit if so...
					if (!(isFolderNodeSelected && bFolderNodeFileCommand))
					{
						// If we get here, no solutions or projects were uncontrolled in selections
						bool isSpecial = false;
						// Because a folder node always sets bFolderNodeFileCommand too, this pass
						// runs exactly when no folder node is selected, even if a project root or
						// an Add item set the flag. isSpecial comes back from the provider and
						// gates the file-only commands below.
						IList<string> selectedFiles = _provider.GetSelectedFilesInControlledProjects(out isSpecial);
						if (selectedFiles.Count > 0)
						{
							// Computed once, before the loop: true only for a one-item selection
							// whose first node IsFolderNodeCurrentSelection does not report as a
							// folder node.
							bool canEnableWhatsLeft = CanSingleFileActionsBeEnabled(isSpecial);
							foreach (string file in selectedFiles)
							{
								// Each file's status is looked up separately and only ever turns
								// commands on, so a mixed selection gets the union; with isSpecial
								// false, one controlled and one checked-out file enable both Check
								// Out and Undo Check Out.
								switch (_provider.ProviderService.GetFileStatus(file))
								{
									case SSCMVSIPControlStatus.scsExcluded:
									{
										// Outside folder mode an excluded file enables Bind To
										// Surround.
										if (!bFolderNodeFileCommand) // NEW
										{
											_cmdItemBindToSurround.Enabled = true;
										}
										break;
									}
									case SSCMVSIPControlStatus.scsControlled:
									{
										// Recorded so BuildChangeStateMenus can ask the cache for
										// this file's state and transitions.
										_controlledSelectedFiles.Add(file);
										if (!bFolderNodeFileCommand) // NEW
										{
											_cmdItemExcludeFromSurround.Enabled = true;
										}

										// Do not restore File specific commands/commands that don't belong.
										if (!isSpecial)
										{
											_cmdItemGet.Enabled = true;
											_cmdItemGetLatestRecursive.Enabled = true;
											_cmdItemCheckOut.Enabled = true;
											_cmdItemLabel.Enabled = true;
											// The next line keeps Check In on if an earlier file
											// enabled it, in folder mode, or when the solution
											// cache allows lazy locking; otherwise a plain
											// controlled file does not enable it.
											_cmdItemChangeState.Enabled = true;
											// Need to handle the lazy lock feature here
											_cmdItemCheckIn.Enabled = _cmdItemCheckIn.Enabled || bFolderNodeFileCommand || _provider.ProviderService.SolutionCache.AllowLazyLocking;
											if (isPlugInInstalled)
											{
												_cmdItemAttachToTTPro.Enabled = false;
												_cmdItemAttachToIssue.Enabled = true;
											}
											else
											{
												_cmdItemAttachToTTPro.Enabled = isTestTrackIntegrationEnabled;
												_cmdItemAttachToIssue.Enabled = false;
											}

											// This code modifies the context mennu.
											_cmdItemGet.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidGet);
											// Each context flag requires the command's ID to be
											// among the provider's context menu defaults, so a
											// command can be enabled in the menu yet absent from
											// the context menu.
											_cmdItemCheckOut.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidCheckOut);
											_cmdItemLabel.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidLabel);
											// Repeats the Check In condition from above and adds
											// the context-default test.
											_cmdItemCheckIn.EnabledContext = (_cmdItemCheckIn.Enabled || bFolderNodeFileCommand || _provider.ProviderService.SolutionCache.AllowLazyLocking)
												&& _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidCheckIn);
											if (isPlugInInstalled)
											{
												_cmdItemAttachToTTPro.EnabledContext = false;
												_cmdItemAttachToIssue.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAttachToIssue);
											}
											else
											{
												_cmdItemAttachToIssue.EnabledContext = false;
												// The TTPro context flag is keyed on the
												// attach-to-issue command ID, combined with the
												// integration setting.
												_cmdItemAttachToTTPro.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAttachToIssue) && isTestTrackIntegrationEnabled;
											}
										}

										// Also turn these commands on regardless
										if (canEnableWhatsLeft)
										{
											// These commands depend on the single non-folder test
											// made before the loop, not on the individual file.
											_cmdItemViewHistory.Enabled = true;
											_cmdItemDifferences.Enabled = true;
											_cmdItemMerge.Enabled = true;
											_cmdItemProperties.Enabled = true;
											_cmdItemAnnotate.Enabled = true;
											_cmdItemShowInSurround.Enabled = true;

											// This code modifies the context menu.
											_cmdItemViewHistory.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidViewHistory);
											_cmdItemDifferences.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidDifferences);
											_cmdItemMerge.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidMerge);
											_cmdItemProperties.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidProperties);
											_cmdItemAnnotate.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAnnotate);
											// Show In Surround is put on the context menu without
											// a context-default lookup.
											_cmdItemShowInSurround.EnabledContext = true;
										}
										break;
									}
									// Checked-out files enable Check In and Undo Check Out
									// directly, but not Check Out.
									case SSCMVSIPControlStatus.scsCheckedOut:
									{
										_controlledSelectedFiles.Add(file);
										if (!bFolderNodeFileCommand)
										{
											_cmdItemExcludeFromSurround.Enabled = true;
										}

										// Do not restore File specific commands/commands that don't belong.
										if (!isSpecial)
										{
											_cmdItemGet.Enabled = true;
											_cmdItemGetLatestRecursive.Enabled = true;
											_cmdItemCheckIn.Enabled = true;
											_cmdItemUndoCheckOut.Enabled = true;
											_cmdItemLabel.Enabled = true;
											_cmdItemChangeState.Enabled = true;
											if (isPlugInInstalled)
											{
												_cmdItemAttachToTTPro.Enabled = false;
												_cmdItemAttachToIssue.Enabled = true;
											}
											else
											{
												_cmdItemAttachToTTPro.Enabled = isTestTrackIntegrationEnabled;
												_cmdItemAttachToIssue.Enabled = false;
											}

											// This code modifies the context mennu.
											_cmdItemGet.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidGet);
											_cmdItemCheckIn.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidCheckIn);
											_cmdItemUndoCheckOut.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidUndoCheckOut);
											_cmdItemLabel.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidLabel);
											if (isPlugInInstalled)
											{
												_cmdItemAttachToTTPro.EnabledContext = false;
												_cmdItemAttachToIssue.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAttachToIssue);
											}
											else
											{
												_cmdItemAttachToIssue.EnabledContext = false;
												_cmdItemAttachToTTPro.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAttachToIssue) && isTestTrackIntegrationEnabled;
											}
										}

										if (canEnableWhatsLeft)
										{
											_cmdItemViewHistory.Enabled = true;
											_cmdItemDifferences.Enabled = true;
											_cmdItemMerge.Enabled = true;
											_cmdItemProperties.Enabled = true;
											_cmdItemAnnotate.Enabled = true;
											_cmdItemShowInSurround.Enabled = true;

											// This code modifies the context menu.
											_cmdItemViewHistory.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidViewHistory);
											_cmdItemDifferences.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidDifferences);
											_cmdItemMerge.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidMerge);
											_cmdItemProperties.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidProperties);
											_cmdItemAnnotate.EnabledContext = _provider._contextMenuDefaults.ContainsKey(SSCMPkgCmdIDList.cmdidAnnotate);
											_cmdItemShowInSurround.EnabledContext = true;
										}
										break;
									}
									// Any other status, including uncontrolled, enables Check In,
									// and Exclude outside folder mode, only when some controlled
									// project contains the file.
									case SSCMVSIPControlStatus.scsUncontrolled:
									default:
									{
										if (_provider.ProviderService.GetControlledProjectsContainingFile(file).Count > 0)
										{
											_cmdItemCheckIn.Enabled = true;
											if (!bFolderNodeFileCommand)
											{
												_cmdItemExcludeFromSurround.Enabled = true;
											}
										}
										break;
									}
								}
							}
						}
					}
				}
			}

			// In folder mode Exclude and Bind end disabled, regardless of the earlier steps.
			if (bFolderNodeFileCommand)
			{
				_cmdItemExcludeFromSurround.Enabled = false;
				_cmdItemBindToSurround.Enabled = false;
			}

			// Runs last so it sees _controlledSelectedFiles as filled by the file-level pass.
			BuildChangeStateMenus();
		}

		/// <summary>
		/// Returns a copy of the stored selection, taken under the reader lock, so callers can read
		/// it while OnSelectionChanged replaces the list. The copy is an array, so Add or Remove
		/// through the returned IList throws NotSupportedException.
		/// </summary>
		public IList<VSITEMSELECTION> GetSelectedNodes()
		{
			_selectionLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return (_selectedNodes.ToArray().Clone() as IList<VSITEMSELECTION>);
			}
			finally
			{
				_selectionLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// With _selectionCount at 1 and IsFolderNodeCurrentSelection returning false, the result
		/// is true; any other count gives false without calling that method.
		/// </summary>
		private bool CanSingleFileActionsBeEnabled(bool isSpecial)
		{
			return _selectionCount == 1 && !IsFolderNodeCurrentSelection(isSpecial);
		}

		/// <summary>
		/// Looks at the first selected node only. Returns true only when that node is below the
		/// root of a hierarchy implementing IVsSccProject2, GetSccFiles succeeds and reports no
		/// files, and isSpecial is false; every other path returns false.
		/// </summary>
		public bool IsFolderNodeCurrentSelection(bool isSpecial)
		{
			// This is the test to see if a solution folder or project FILE(not folder!) is selected
			IList<VSITEMSELECTION> selNodes = GetSelectedNodes();
			if (selNodes.Count > 0)
			{
				VSITEMSELECTION curNode = selNodes[0];
				if (null != curNode.pHier && curNode.itemid != (uint)VSConstants.VSITEMID.Root && curNode.itemid != (uint)VSConstants.VSITEMID.Nil)
				{
					IVsSccProject2 sccProj = curNode.pHier as IVsSccProject2;
					if (null != sccProj)
					{
						// Single-element arrays receive the counted string array and flag array
						// that GetSccFiles fills.
						CALPOLESTR[] caStr = new CALPOLESTR[1];
						CADWORD[] caElems = new CADWORD[1];

						if (VSConstants.S_OK == sccProj.GetSccFiles(curNode.itemid, caStr, caElems))
						{
							// When files are returned the node stands for real files, so it is not
							// treated as a folder node.
							if (caStr[0].cElems > 0)
							{
								// Each string pointer sits at offset i * IntPtr.Size in pElems and
								// is freed first, then both arrays, following the COM rule that
								// the caller frees memory the callee allocated.
								for (int i = 0; i < caStr[0].cElems; i++)
									System.Runtime.InteropServices.Marshal.FreeCoTaskMem(System.Runtime.InteropServices.Marshal.ReadIntPtr(caStr[0].pElems, i * IntPtr.Size));
								System.Runtime.InteropServices.Marshal.FreeCoTaskMem(caElems[0].pElems);
								System.Runtime.InteropServices.Marshal.FreeCoTaskMem(caStr[0].pElems);
								return false;
							}
							else if (isSpecial)
							{
								// With no files returned, isSpecial turns the result to false.
								return false;
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Text of the non-clickable current-state item, set by BuildChangeStateMenus and shown by
		/// OnStateItemQueryStatus.
		/// </summary>
		private string _currentState = "";

		/// <summary>
		/// Exposes the count stored by the last OnSelectionChanged.
		/// </summary>
		public uint SelectionCount
		{
			get { return _selectionCount; }
		}

		// Add a lock
		private ReaderWriterLock _selectionLock = new ReaderWriterLock();

		/// <summary>
		/// Written under the writer lock in OnSelectionChanged; readers in this class go through
		/// GetSelectedNodes for a locked copy.
		/// </summary>
		internal List<VSITEMSELECTION> _selectedNodes = new List<VSITEMSELECTION>(); // This is used to keep track of multiple hierarchies to solve the
																					 // different cross-platform solution issue.

		#region State Changers Cache
		// big fat cache for generating state changing menu items

		const int _currentStateItemId = (int)PkgCmdIDList.cmdidCurrentState;
		/// <summary>
		/// Fixed command IDs for the Change State submenu and its Override submenu, then the first
		/// ID of each range of dynamically created state items.
		/// </summary>
		const int _stateParentItemId = (int)PkgCmdIDList.ChangeStateMenu;
		const int _overrideParentItemId = (int)PkgCmdIDList.ChangeStateOverrideMenu;
		const int _stateItemStartId = (int)PkgCmdIDList.cmdidStateListPlaceholder;
		const int _overrideItemStartId = (int)PkgCmdIDList.cmdidOverrideStateListPlaceholder;

		/// <summary>
		/// Base items are created first, then the current state and the two transition lists are
		/// fetched for the controlled files. Each list is sorted because OnStateItemQueryStatus
		/// maps a command ID minus its range start straight to a list index.
		/// </summary>
		private void BuildChangeStateMenus()
		{
			CreateBaseItems();
			// Establish our "current state"
			_currentState = Provider.Service.Cache.GetCurrentStateForFileList(_controlledSelectedFiles, ref _checkmarkCurrentState);
			// Get the list of valid state changes for this file. Since a file could be in multiple projects/archives we'll union them all together
			// We'll disable (but leave visible) for easy reference.

			// Switched to cache
			_validStateTransitions = Provider.Service.Cache.GetValidTransitionsForFileList(_controlledSelectedFiles);
			// Sorted with the default string comparer; that order is the order of items in the
			// submenu.
			_validStateTransitions.Sort();
			CreateChangeStateItems();

			// Build override state commands
			_overrideStateTransitions = Provider.Service.Cache.GetOverrideTransisionsForFileList(_controlledSelectedFiles);
			_overrideStateTransitions.Sort();

			CreateOverrideStateItems();

		}

		/// <summary>
		/// Number of range commands added so far. They only grow, since commands are never removed;
		/// items beyond the current list length are hidden at query time.
		/// </summary>
		int _stateItemCount = 0;
		int _overrideItemCount = 0;
		/// <summary>
		/// At most 256 override commands exist; transitions beyond that index get no command and
		/// are never shown.
		/// </summary>
		const uint _maxOverrideItems = 256;

		/// <summary>
		/// Guards CreateBaseItems so the three fixed commands are added to the service only once.
		/// </summary>
		bool _baseItemsCreated = false;
		private void CreateBaseItems()
		{
			if (_baseItemsCreated)
				return;

			// We need to create a non-clickable item to display the current state
			CommandID commandIDParent = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, _currentStateItemId);
			// Has no execute handler; only its query-status handler gives it text, visibility and
			// a check mark.
			OleMenuCommand mcaParent = new OleMenuCommand(null, commandIDParent);
			mcaParent.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
			MCS.AddCommand(mcaParent);
			// We also want to create a non-clickable 'parent' item
			commandIDParent = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, _stateParentItemId);
			mcaParent = new OleMenuCommand(null, commandIDParent);
			mcaParent.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
			MCS.AddCommand(mcaParent);

			commandIDParent = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, _overrideParentItemId);
			mcaParent = new OleMenuCommand(null, commandIDParent);
			mcaParent.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
			MCS.AddCommand(mcaParent);

			_baseItemsCreated = true;
		}

		/// <summary>
		/// Adds commands only for indices not yet created. With start ID S, a first selection with
		/// 3 transitions creates S, S+1 and S+2; a later one with 2 creates nothing and S+2 is
		/// hidden at query time; one with 5 then adds S+3 and S+4.
		/// </summary>
		private void CreateChangeStateItems()
		{
			int startCommandID = _stateItemStartId;
			while (_stateItemCount < _validStateTransitions.Count)
			{
				CommandID commandID = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, startCommandID + _stateItemCount);
				OleMenuCommand mca = new OleMenuCommand((new EventHandler(OnStateItemExec)), commandID);
				mca.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
				MCS.AddCommand(mca);
				_stateItemCount++;
			}
		}

		private void CreateOverrideStateItems()
		{
			int startCommandID = _overrideItemStartId;
			while (_overrideItemCount < _overrideStateTransitions.Count)
			{
				// Returning here leaves any later transitions without a command.
				if (_overrideItemCount >= _maxOverrideItems)
					return; // We are MAXED OUT!
				CommandID commandID = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, startCommandID + _overrideItemCount);
				OleMenuCommand mca = new OleMenuCommand((new EventHandler(OnStateItemExec)), commandID);
				mca.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
				MCS.AddCommand(mca);
				_overrideItemCount++;
			}
		}



		/// <summary>
		/// All range commands share this handler; the target state is the command's current Text,
		/// which OnStateItemQueryStatus set from the sorted list. Afterwards the provider refreshes
		/// states and the menus are recomputed for the same selection.
		/// </summary>
		private void OnStateItemExec(Object sender, EventArgs e)
		{
			// This is executed for EVERY on those state menu items.
			OleMenuCommand mc = sender as OleMenuCommand;
			if (null != mc)
			{
				Provider.ExecChangeStateTo(sender, e, mc.Text);
				Provider.Service.ExecRefreshStates();
				UpdateCommandEnabling();
			}
		}

		/// <summary>
		/// Handles the fixed and the range items by command ID. These handlers are attached only
		/// inside BuildChangeStateMenus, which assigns both lists in the same call.
		/// </summary>
		void OnStateItemQueryStatus(object sender, EventArgs e)
		{
			OleMenuCommand mc = sender as OleMenuCommand;
			if (mc != null)
			{
				int id = mc.CommandID.ID;
				// See what parent element we want to control 
				if (id == _stateParentItemId)
				{
					// The Change State submenu is shown when either list has entries.
					if (_validStateTransitions.Count > 0 || _overrideStateTransitions.Count > 0)
					{
						mc.Visible = true;
					}
					else
					{
						mc.Visible = false;
					}
				}
				else if (id == _overrideParentItemId)
				{
					if (_overrideStateTransitions.Count > 0)
					{
						mc.Visible = true;
					}
					else
					{
						mc.Visible = false;
					}
				}
				else if (id == _currentStateItemId)
				{
					// Always shown but disabled, so it acts as a label, with a check mark taken
					// from the cache.
					mc.Visible = true;
					mc.Enabled = false;
					mc.Text = _currentState;
					mc.Checked = _checkmarkCurrentState;
				}
				else if (id >= _stateItemStartId && id < _stateItemStartId + _validStateTransitions.Count)
				{
					mc.Visible = true;
					// With _stateItemStartId S, command S+1 shows the second sorted transition.
					mc.Text = _validStateTransitions[id - _stateItemStartId];
				}
				else if (id >= _overrideItemStartId && id < _overrideItemStartId + _overrideStateTransitions.Count)
				{
					mc.Visible = true;
					mc.Text = _overrideStateTransitions[id - _overrideItemStartId];
				}
				else
				{
					// IDs past the current list lengths, left over from an earlier larger
					// selection, are hidden.
					mc.Visible = false;
				}
			}
		}

		/// <summary>
		/// Both lists are null until the first BuildChangeStateMenus call replaces them with
		/// results from the provider's cache.
		/// </summary>
		List<string> _validStateTransitions = null;
		List<string> _overrideStateTransitions = null;
		/// <summary>
		/// Set by reference when the cache computes the current state; it drives the check mark on
		/// the current-state item.
		/// </summary>
		bool _checkmarkCurrentState = false;

		#endregion
	}
}

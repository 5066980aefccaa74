namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// What to do when a checked in file is edited: the values of SSCMVSIPOptions.OnEdit, in the
    /// order of the "On Edit" combo box of the options page.
    /// </summary>
    public enum SSCMVSIPOnEditType
    {
        SSCM_Option_PromptForCheckOut = 0,  //!< Prompt for check out
        SSCM_Option_PromptForExclusiveCheckOut = 1,  //!< Prompt for exclusive check outs
        SSCM_Option_AutoCheckOut = 2,  //!< Check out automatically
        SSCM_Option_DoNothing = 3,  //!< Do nothing
        /// <summary>
        /// This value has no combo box entry, and ReadIndex caps OnEdit at DoNothing, so a stored 4
        /// is read back as the default.
        /// </summary>
        SSCM_Option_EditInMemory = 4  //!< Edit in memory when AllowItemsToBeEdited is set (no combo box entry)
    }
}

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// What to do when a checked in file is saved: the values of SSCMVSIPOptions.OnSave, in the
    /// order of the "On Save" combo box of the options page.
    /// </summary>
    public enum SSCMVSIPOnSaveType
    {
        SSCM_Option_PromptForCheckOut = 0,  //!< Prompt for check out
        SSCM_Option_AutoCheckOut = 1,  //!< Check out automatically
        SSCM_Option_AllowDiskSave = 2,  //!< Save As
        /// <summary>
        /// This value has no combo box entry, and ReadIndex caps OnSave at AllowDiskSave, so a
        /// stored 3 is read back as the default.
        /// </summary>
        SSCM_Option_DoNothing = 3  //!< Do nothing (no combo box entry)
    }
}

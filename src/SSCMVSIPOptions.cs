namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.Diagnostics;

    using Microsoft.Win32;

    /// <summary>
    /// The user options of the integration (Tools > Options > Source Control > Environment Settings).
    /// They are kept under HKCU\Software\Microsoft\VisualStudio\8.0\SourceControl\SurroundOptions, read
    /// when the object is created and written by WriteSettingsToRegistry.
    /// </summary>
    public class SSCMVSIPOptions
    {
        #region Private Members
        /// <summary>
        /// The path is constant, so every instance reads and writes this one key under
        /// HKEY_CURRENT_USER.
        /// </summary>
        private const string registryPath = "Software\\Microsoft\\VisualStudio\\8.0\\SourceControl\\SurroundOptions";

        private bool _performBackground = false;
        private bool _getEverythingOnOpen = false;
        private bool _checkInEverythingOnClose = false;
        private bool _noShowCheckOut = false;
        private bool _noShowCheckIn = false;
        private bool _keepItemsCheckedOut = false;
        /// <summary>
        /// OnSave and OnEdit are kept as plain ints because they are combo box indexes, stored and
        /// read back as numbers.
        /// </summary>
        private int _onSave = (int)SSCMVSIPOnSaveType.SSCM_Option_PromptForCheckOut;
        private int _onEdit = (int)SSCMVSIPOnEditType.SSCM_Option_PromptForCheckOut;
        private bool _allowItemsToBeEdited = false;
        #endregion

        /// <summary>
        /// Creates the options from the stored settings; settings not stored keep their defaults.
        /// </summary>
        public SSCMVSIPOptions()
        {
            // A missing key leaves every default in place. A failure partway through keeps the
            // values read before it and the defaults after it.
            ReadSettingsFromRegistry();
        }

        #region Properties

        /// <summary>Refresh status in the background.</summary>
        public bool PerformBackground
        {
            get { return _performBackground; }
            set { _performBackground = value; }
        }

        /// <summary>Get the latest files when a controlled solution opens.</summary>
        public bool GetEverythingOnOpen
        {
            get { return _getEverythingOnOpen; }
            set { _getEverythingOnOpen = value; }
        }

        /// <summary>Check in the checked out files when the solution closes.</summary>
        public bool CheckInEverythingOnClose
        {
            get { return _checkInEverythingOnClose; }
            set { _checkInEverythingOnClose = value; }
        }

        /// <summary>Check out without showing the check out dialog.</summary>
        public bool NoShowCheckOut
        {
            get { return _noShowCheckOut; }
            set { _noShowCheckOut = value; }
        }

        /// <summary>Check in without showing the check in dialog.</summary>
        public bool NoShowCheckIn
        {
            get { return _noShowCheckIn; }
            set { _noShowCheckIn = value; }
        }

        /// <summary>Keep files checked out after check in.</summary>
        public bool KeepItemsCheckedOut
        {
            get { return _keepItemsCheckedOut; }
            set { _keepItemsCheckedOut = value; }
        }

        /// <summary>What to do when a checked in file is saved (SSCMVSIPOnSaveType, 0-2).</summary>
        public int OnSave
        {
            get { return _onSave; }
            set { _onSave = value; }
        }

        /// <summary>What to do when a checked in file is edited (SSCMVSIPOnEditType, 0-3).</summary>
        public int OnEdit
        {
            get { return _onEdit; }
            set { _onEdit = value; }
        }

        /// <summary>Allow checked in files to be edited in memory.</summary>
        public bool AllowItemsToBeEdited
        {
            get { return _allowItemsToBeEdited; }
            set { _allowItemsToBeEdited = value; }
        }

        #endregion

        #region Registry

        /// <summary>
        /// Stores the nine settings.
        /// </summary>
        public void WriteSettingsToRegistry()
        {
            try
            {
                // CreateSubKey opens the key or creates it if it is absent.
                using (RegistryKey optionsKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    // Booleans are stored as 0 or 1. Convert.ToBoolean reads any nonzero int back
                    // as true.
                    optionsKey.SetValue("PerformBackground", Convert.ToInt32(_performBackground));
                    optionsKey.SetValue("GetEverythingOnOpen", Convert.ToInt32(_getEverythingOnOpen));
                    optionsKey.SetValue("CheckInEverythingOnClose", Convert.ToInt32(_checkInEverythingOnClose));
                    optionsKey.SetValue("NoShowCheckOut", Convert.ToInt32(_noShowCheckOut));
                    optionsKey.SetValue("NoShowCheckIn", Convert.ToInt32(_noShowCheckIn));
                    optionsKey.SetValue("KeepItemsCheckedOut", Convert.ToInt32(_keepItemsCheckedOut));
                    // The indexes are written without a range check. ReadIndex turns an
                    // out-of-range value back into the default when it is read.
                    optionsKey.SetValue("OnSave", _onSave);
                    optionsKey.SetValue("OnEdit", _onEdit);
                    optionsKey.SetValue("AllowItemsToBeEdited", Convert.ToInt32(_allowItemsToBeEdited));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception has been thrown in SSCMVSIPOptions::WriteSettingsToRegistry() of type " + exception.ToString());
            }
        }

        private void ReadSettingsFromRegistry()
        {
            try
            {
                using (RegistryKey optionsKey = Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    if (optionsKey == null)
                    {
                        return;
                    }

                    // When a value is missing, GetValue returns the current field value. A string
                    // value such as "1" makes Convert.ToBoolean throw FormatException, which ends
                    // the read and leaves the later settings at their defaults.
                    _performBackground = Convert.ToBoolean(optionsKey.GetValue("PerformBackground", _performBackground));
                    _getEverythingOnOpen = Convert.ToBoolean(optionsKey.GetValue("GetEverythingOnOpen", _getEverythingOnOpen));
                    _checkInEverythingOnClose = Convert.ToBoolean(optionsKey.GetValue("CheckInEverythingOnClose", _checkInEverythingOnClose));
                    _noShowCheckOut = Convert.ToBoolean(optionsKey.GetValue("NoShowCheckOut", _noShowCheckOut));
                    _noShowCheckIn = Convert.ToBoolean(optionsKey.GetValue("NoShowCheckIn", _noShowCheckIn));
                    _keepItemsCheckedOut = Convert.ToBoolean(optionsKey.GetValue("KeepItemsCheckedOut", _keepItemsCheckedOut));
                    // The current field value is the fallback. For example, a stored OnSave of 5
                    // keeps 0, PromptForCheckOut.
                    _onSave = ReadIndex(optionsKey, "OnSave", _onSave, (int)SSCMVSIPOnSaveType.SSCM_Option_AllowDiskSave);
                    _onEdit = ReadIndex(optionsKey, "OnEdit", _onEdit, (int)SSCMVSIPOnEditType.SSCM_Option_DoNothing);
                    _allowItemsToBeEdited = Convert.ToBoolean(optionsKey.GetValue("AllowItemsToBeEdited", _allowItemsToBeEdited));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception has been thrown in SSCMVSIPOptions::ReadSettingsFromRegistry() of type " + exception.ToString());
            }
        }

        /// <summary>
        /// Reads a combo box index; a value outside 0..maxIndex gives the default.
        /// </summary>
        private static int ReadIndex(RegistryKey optionsKey, string name, int defaultIndex, int maxIndex)
        {
            // A value that is not numeric makes Convert.ToInt32 throw. The caller catches it, so
            // this setting and all later ones keep their defaults.
            int index = Convert.ToInt32(optionsKey.GetValue(name, defaultIndex));
            // With maxIndex 2, a stored 2 is kept, while 3 or -1 gives defaultIndex.
            return (index >= 0 && index <= maxIndex) ? index : defaultIndex;
        }

        #endregion
    }
}

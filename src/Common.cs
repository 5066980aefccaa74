/*
 * Declares the enumerations shared by the adapter: command kinds, message-box button groups, the
 * results those boxes can return, and the icons they can show.
 */
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    #region Enumerations

    public enum SSCMVSIPCommandType
    {
        /// <summary>
        /// Set to -1 so the real commands count up from 0.
        /// </summary>
        cmdInvalid = -1, // no command
        cmdGet, // cmdGetLatest
        cmdCheckIn, // cmdCheckIn
        cmdCheckOut, // cmdCheckOut
        cmdUndoCheckOut // cmdUndoCheckOut
    }

    public enum SSCMButtonGroup
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        YesYesAllNoCancel,
        YesYesAllNoNoAllCancel
    } ;

    public enum SSCMMessageBoxResult
    {
        OK,
        Yes,
        YesAll,
        No,
        NoAll,
        Cancel
    } ;

    public enum SSCMMessageIcon
    {
        Warning,
        Error
    } ;
    #endregion
}

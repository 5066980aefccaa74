using System;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
  /// <summary>Flags Actions For Files</summary>
  [Flags]
  public enum SSCMVSIPFileStatus
  {
    /// <summary>
    /// Because this is 0, HasFlag(VSIP_STATUS_NOTCONTROLLED) is true for every value, so test it
    /// with ==.
    /// </summary>
    VSIP_STATUS_NOTCONTROLLED = 0,  //!< File is not under source code control
    VSIP_STATUS_CONTROLLED = 1,  //!< File is under source code control
    VSIP_STATUS_CHECKEDOUT = 2,  //!< A source control user has checked out a file
    /// <summary>
    /// This shares the value 2 with VSIP_STATUS_CHECKEDOUT, so the two cannot be told apart at
    /// runtime.
    /// </summary>
    VSIP_STATUS_OUTBYUSER = 2,  //!< A source control user has checked out a file
    VSIP_STATUS_OUTOTHER = 4,  //!< SCM_OUTOTHER
    VSIP_STATUS_OUTMULTIPLE = 8,  //!< One or more source control user has checked out a file and checks out are shared
    VSIP_STATUS_OUTEXCLUSIVE = 0x0040,  //!< SCM_OUTEXCLUSIVE
    VSIP_STATUS_SHARED = 0x0080,  //!< File is shared
    VSIP_STATUS_MODIFIED = 0x0200,  //!< File was modified
    VSIP_STATUS_NOMERGE = 0x2000,  //!< SCM_NOMERGE
    VSIP_STATUS_EXCLUDED = 0x4000,  //!< File is excluded from source control
    VSIP_STATUS_RESERVED_2 = 0x8000,  //!< Reserved
    VSIP_STATUS_RESERVED_3 = 0x0010000,  //!< Reserved
    /// <summary>
    /// Because -1 has every bit set, every HasFlag test passes on it, so check for this value
    /// first.
    /// </summary>
    VSIP_STATUS_INVALID = -1
  }

}

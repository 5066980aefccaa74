namespace Alrelia.SurroundSCM.VSIPAdapter
{
  /// <summary>The file extensions of the solution and project kinds named by SSCMVSIPExtensionIndex</summary>
  public static class SSCMVSIPExtensions
  {
    /// <summary>Extensions in SSCMVSIPExtensionIndex order, with the leading dot as FileInfo.Extension gives them</summary>
    private static readonly string[] _extensions =
    {
      ".sln",  //!< eSolution
      ".csproj",  //!< eCSharp
      ".vcxproj",  //!< eCPlusPlus
      ".vdproj",  //!< eVSDeployment
      ".vdp",  //!< eVSDeployment2
      ".dbp",  //!< eDatabase
      ".exe",  //!< eExecutable
      ".vcw",  //!< eWorkbenchInfo
      ".vbproj",  //!< eVBasic
      ".vbp",  //!< eVBasic2
      ".vbdproj",  //!< eVBDevice
      ".vjsproj",  //!< eJSharp
      ".vjp",  //!< eJPlusPlus
      ".csdproj",  //!< eSmartDevice
      ".vddproj",  //!< eSmartDevCAB
      ".dsp",  //!< eDeveloperStudio
      ".mdp",  //!< eDeveloperStudio2
      ".dsw",  //!< eDevStudioWorkspace
      ".vsprops",  //!< ePropertySheet
      ".props",  //!< eProjectSettings
      ".dmp",  //!< eMemoryDump
      ".mdmp",  //!< eMiniDump
      ".kdmp"  //!< eSmartDevDump
    };

    /// <summary>Returns the extension of a kind (".sln" for eSolution); eTotal is no kind</summary>
    public static string GetExtensionForExtensionIndex(SSCMVSIPExtensionIndex index)
    {
      // The array order must follow the enum order, and adding an enum value in the middle shifts
      // every later extension. Indexes past the 23 entries, eTotal among them, throw
      // IndexOutOfRangeException.
      return _extensions[(int)index];
    }
  }
}

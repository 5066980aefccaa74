using System;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The GUIDs of the package and of its two command sets. The command-set GUIDs must match the
    /// command table (.vsct) of the package.
    /// </summary>
    internal static class GuidList
    {
        /// <summary>
        /// The package, which is also the source control provider id.
        /// </summary>
        public static readonly Guid guidSSCMVSIPAdapterPkg = new Guid("965dac25-0ce4-471a-94e6-74a9859e7e64");

        /// <summary>
        /// The command set of the Surround SCM menu.
        /// </summary>
        public static readonly Guid guidSSCMVSIPAdapterCmdSet = new Guid("7854e648-760a-4ff7-998c-8ab0926e2a70");

        /// <summary>
        /// The command set of the Surround SCM items in the Solution Explorer context menu.
        /// </summary>
        public static readonly Guid guidSSCMVSIPAdapterContextCmdSet = new Guid("019d7ff6-4349-49af-9626-6cc34d5651f5");
    };
}

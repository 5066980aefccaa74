using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Scope = "member", Target = "Alrelia.SurroundSCM.VSIPAdapter.VSPackage.#.ctor()")]

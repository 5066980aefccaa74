// Stand-in for the registration attributes of Microsoft.VisualStudio.Shell.15.0 17.14 that the package carries
// (InstalledProductRegistration, PackageRegistration, ProvideLoadKey, ProvideMenuResource, ProvideToolWindow,
// ProvideToolWindowVisibility, ProvideOptionPage, ProvideService, ProvideAutoLoad, ProvideSourceControlProvider)
// and PackageAutoLoadFlags. Registration never runs here: each attribute holds only the constructor and the named
// properties the package uses, so that reading the package type's attributes finds them.
using System;

namespace Microsoft.VisualStudio.Shell
{
    public enum PackageAutoLoadFlags
    {
        None = 0,
        SkipWhenUIContextRulesActive = 1,
        BackgroundLoad = 2,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class InstalledProductRegistrationAttribute : RegistrationAttribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string productName, string productDetails, string productId) { }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class PackageRegistrationAttribute : RegistrationAttribute
    {
        public PackageRegistrationAttribute() { }

        public bool UseManagedResourcesOnly { get; set; }

        public bool AllowsBackgroundLoading { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ProvideLoadKeyAttribute : RegistrationAttribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideMenuResourceAttribute : RegistrationAttribute
    {
        public ProvideMenuResourceAttribute(short resourceID, int version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolWindowAttribute : RegistrationAttribute
    {
        public ProvideToolWindowAttribute(Type toolType) { }

        public VsDockStyle Style { get; set; }

        public string Window { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolWindowVisibilityAttribute : RegistrationAttribute
    {
        public ProvideToolWindowVisibilityAttribute(object toolWindow, string commandUIGuid) { }
    }

    // The real one derives from ProvideOptionDialogPageAttribute; the package uses nothing of that class.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideOptionPageAttribute : RegistrationAttribute
    {
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation) { }
    }

    // The real one derives from ProvideServiceAttributeBase, which declares ServiceName and IsAsyncQueryable; named
    // attribute arguments are found by name, so here they sit on the class itself.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideServiceAttribute : RegistrationAttribute
    {
        public ProvideServiceAttribute(object serviceType) { }

        public string ServiceName { get; set; }

        public bool IsAsyncQueryable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideAutoLoadAttribute : RegistrationAttribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid, PackageAutoLoadFlags flags) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideSourceControlProviderAttribute : RegistrationAttribute
    {
        public ProvideSourceControlProviderAttribute(string registeredName, string displayNameResourceId, string registeredProvider, string displayNamePackage, string sccProviderService) { }
    }
}

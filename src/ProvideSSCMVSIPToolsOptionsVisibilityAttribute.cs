using System;
using System.Globalization;

using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Registers a UI context under which a Tools > Options page is visible, so the options page of the
    /// integration shows only while the Surround SCM provider is the active source control provider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ProvideSSCMVSIPToolsOptionsVisibilityAttribute : RegistrationAttribute
    {
        #region Private Members
        private string _categoryName;
        private string _pageName;
        private Guid _commandUIGuid;
        #endregion

        public ProvideSSCMVSIPToolsOptionsVisibilityAttribute(string categoryName, string pageName, string commandUIGuid)
        {
            _categoryName = categoryName;
            _pageName = pageName;
            _commandUIGuid = new Guid(commandUIGuid);
        }

        /// <summary>
        /// ToolsOptionsPages\category\page\VisibilityCmdUIContexts
        /// </summary>
        private string RegKeyName
        {
            get { return String.Format(CultureInfo.InvariantCulture, "ToolsOptionsPages\\{0}\\{1}\\VisibilityCmdUIContexts", _categoryName, _pageName); }
        }

        /// <summary>
        /// Writes the UI context as a value of the page's VisibilityCmdUIContexts key.
        /// </summary>
        public override void Register(RegistrationContext context)
        {
            using (Key childKey = context.CreateKey(RegKeyName))
            {
                childKey.SetValue(_commandUIGuid.ToString("B"), 1);
            }
        }

        /// <summary>
        /// Removes the UI context value.
        /// </summary>
        public override void Unregister(RegistrationContext context)
        {
            context.RemoveValue(RegKeyName, _commandUIGuid.ToString("B"));
        }
    }
}

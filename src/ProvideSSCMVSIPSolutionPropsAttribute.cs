using System;
using System.Globalization;

using Microsoft.VisualStudio.Shell;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Registers the package as the owner of a solution properties section, so Visual Studio calls its
    /// IVsPersistSolutionProps members to read and write that section of the .sln.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ProvideSSCMVSIPSolutionPropsAttribute : RegistrationAttribute
    {
        private string _propName;

        public ProvideSSCMVSIPSolutionPropsAttribute(string propName)
        {
            _propName = propName;
        }

        /// <summary>
        /// SolutionPersistence\propName
        /// </summary>
        private string RegKeyName
        {
            get { return String.Format(CultureInfo.InvariantCulture, "SolutionPersistence\\{0}", _propName); }
        }

        /// <summary>
        /// Writes SolutionPersistence\propName = the package GUID.
        /// </summary>
        public override void Register(RegistrationContext context)
        {
            using (Key childKey = context.CreateKey(RegKeyName))
            {
                childKey.SetValue(string.Empty, context.ComponentType.GUID.ToString("B"));
            }
        }

        /// <summary>
        /// Removes the SolutionPersistence\propName key.
        /// </summary>
        public override void Unregister(RegistrationContext context)
        {
            context.RemoveKey(RegKeyName);
        }
    }
}

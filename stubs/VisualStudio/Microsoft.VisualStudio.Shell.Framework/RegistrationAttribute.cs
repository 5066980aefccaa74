// Stand-in for Microsoft.VisualStudio.Shell.RegistrationAttribute (Microsoft.VisualStudio.Shell.Framework 17.14),
// the base of every Provide* attribute. Registration (pkgdef writing) never runs here, so Register and
// Unregister are virtual no-ops (the real ones are abstract) and the nested types are empty.
using System;

namespace Microsoft.VisualStudio.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class RegistrationAttribute : Attribute
    {
        protected RegistrationAttribute() { }

        public virtual void Register(RegistrationContext context) { }

        public virtual void Unregister(RegistrationContext context) { }

        public abstract class RegistrationContext
        {
            protected RegistrationContext() { }
        }

        public abstract class Key : IDisposable
        {
            protected Key() { }

            void IDisposable.Dispose() { }
        }
    }
}

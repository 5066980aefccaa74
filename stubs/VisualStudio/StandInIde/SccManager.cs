// Stand-in for Visual Studio 2022's IDE part: the source-control manager (IVsRegisterScciProvider): activation of the
// provider, routing of project registrations to it, and the glyph, tooltip and query-edit/query-save calls that
// go to the active provider only.
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class SccManager : IVsRegisterScciProvider
    {
        private readonly StandInIde ide;
        private object active;
        private Guid activeGuid;

        public SccManager(StandInIde ide)
        {
            this.ide = ide;
        }

        public object Active => active;
        public Guid ActiveGuid => active == null ? Guid.Empty : activeGuid;

        // Idempotent: the package calls it from InitializeAsync and again from ReadSolutionProps.
        public int RegisterSourceControlProvider(Guid guidProviderService)
        {
            if (active != null && activeGuid == guidProviderService)
            {
                return VSConstants.S_OK;
            }
            Func<object> factory = ide.FindPublished(guidProviderService);
            object provider = factory?.Invoke();
            if (provider == null)
            {
                return VSConstants.E_FAIL;
            }
            object previous = active;
            if (previous is IVsSccProvider old)
            {
                ide.Try("SetInactive", () => old.SetInactive());
            }
            if (provider is IVsSccGlyphs glyphs)
            {
                try
                {
                    glyphs.GetCustomGlyphList((uint)VsStateIcon.STATEICON_MAXINDEX, out IntPtr handle);
                }
                catch (Exception)
                {
                    // As Visual Studio: a provider without a custom glyph list keeps the standard glyphs.
                }
            }
            active = provider;
            activeGuid = guidProviderService;
            if (provider is IVsSccProvider scc)
            {
                ide.Try("SetActive", () => scc.SetActive());
            }
            return VSConstants.S_OK;
        }

        // `scc off`: as when the user picks another provider in Tools/Options.
        public void SwitchOff()
        {
            if (!(active is IVsSccProvider scc))
            {
                throw new CommandException("no provider is active");
            }
            ErrorHandler.ThrowOnFailure(scc.AnyItemsUnderSourceControl(out int any));
            if (any != 0)
            {
                throw new CommandException("refused: items are under source control");
            }
            active = null;
            ide.Try("SetInactive", () => scc.SetInactive());
        }

        public void RegisterProject(Project project)
        {
            if (active is IVsSccManager2 manager)
            {
                string[] loc = project.SccLocation;
                ide.Try("RegisterSccProject", () => manager.RegisterSccProject(project, loc[0], loc[1], loc[2], loc[3]));
                project.Registered = true;
            }
        }

        public void UnregisterProject(Project project)
        {
            if (active is IVsSccManager2 manager)
            {
                ide.Try("UnregisterSccProject", () => manager.UnregisterSccProject(project));
            }
            project.Registered = false;
        }

        // The glyphs of the given files from the active provider, or null without one.
        public VsStateIcon[] GetGlyphs(string[] paths, out uint[] status)
        {
            status = new uint[paths.Length];
            if (!(active is IVsSccManager2 manager) || paths.Length == 0)
            {
                return null;
            }
            VsStateIcon[] glyphs = new VsStateIcon[paths.Length];
            return manager.GetSccGlyph(paths.Length, paths, glyphs, status) >= 0 ? glyphs : null;
        }

        public string Tooltip(IVsHierarchy hierarchy, uint itemid)
        {
            if (!(active is IVsSccManagerTooltip tooltip))
            {
                return "";
            }
            tooltip.GetGlyphTipText(hierarchy, itemid, out string text);
            return text ?? "";
        }

        public IVsQueryEditQuerySave2 QueryEditQuerySave => active as IVsQueryEditQuerySave2;
    }
}

// Stand-in for Visual Studio 2022's IDE part: the Tools > Options dialog showing the package's one DialogPage,
// with OK and Cancel.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace VisualStudioStandIn
{
    internal sealed class OptionsPageHost
    {
        private readonly StandInIde ide;
        private DialogPage page;

        public OptionsPageHost(StandInIde ide)
        {
            this.ide = ide;
        }

        // Modal; returns what happened.
        public string Show()
        {
            if (ide.PackageType == null || ide.Scc.ActiveGuid != ide.PackageType.GUID)
            {
                return "the options page is hidden: the Surround SCM provider is not active";
            }
            if (page == null)
            {
                // The one concrete DialogPage in the package assembly, found without reading attributes.
                Type type = Types(ide.PackageType.Assembly).Single(t => !t.IsAbstract && typeof(DialogPage).IsAssignableFrom(t));
                page = (DialogPage)Activator.CreateInstance(type);
            }
            // Read once per showing: the page makes a new control on every read, and OnApply uses the last one.
            Control control = page.StandInWindow() as Control;
            // A bare form holding only the page and two buttons stands in for the whole dialog,
            // which in Visual Studio also lists the other option pages in a tree.
            using (Form form = new Form { Text = "Options - Source Control - Environment Settings", Width = 640, Height = 480, ShowInTaskbar = false })
            {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                if (control != null)
                {
                    control.Dock = DockStyle.Fill;
                    form.Controls.Add(control);
                }
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                page.StandInActivate();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    page.StandInApply();
                    page.StandInDeactivate();
                    page.StandInClosed();
                    form.Controls.Clear();
                    return "options applied";
                }
                page.StandInClosed();
                form.Controls.Clear();
                return "options cancelled";
            }
        }

        public static Type[] Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

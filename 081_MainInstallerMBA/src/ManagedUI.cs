/*
 * Collects the dialog list, the start index and the runtime and bootstrapper objects. Start passes
 * all of them to a new UIShell, which runs the dialog loop. Dialogs must be added to
 * InstallDialogs before Start, because the shell receives this same list.
 */
using System.Windows.Forms;
using MainInstallerMBA.CustomDialogs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA
{
    /// <summary>
    /// Managed UI main logic
    /// </summary>
    public class ManagedUI 
    {
        public ManagedDialogs InstallDialogs { get; set; }
        /// <summary>
        /// Never changed here, so the shell always starts at the first registered dialog.
        /// </summary>
        private int currentViewIndex = 0;
        public AppRuntime managedRuntime;
        private Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapperApp;

        public ManagedUI(AppRuntime runtime, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapper)
        {
            InstallDialogs = new ManagedDialogs();
            managedRuntime = runtime;
            bootstrapperApp = bootstrapper;
        }

        internal void Start()
        {            
            UIShell shell = new UIShell(currentViewIndex, InstallDialogs, managedRuntime, bootstrapperApp);
            shell.Start();
        }
    }
}

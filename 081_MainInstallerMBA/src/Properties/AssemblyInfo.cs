// Names the BA class for WiX's BootstrapperApplicationFactory (the file is not in the part).
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(MainInstallerMBA.MainInstaller))]

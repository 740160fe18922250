// Stand-in for the COM class WScript.Shell (IWshRuntimeLibrary.WshShell; there is no COM here):
// CreateShortcut gives a shortcut whose Save writes its properties as "Name=value" lines to the
// .lnk path. Built into Security.dll (072 declares the IWshShortcut interface it implements).
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink) { return new Shortcut { FullName = pathLink }; }

        class Shortcut : IWshShortcut
        {
            public string FullName { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }
            public string Hotkey { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public int WindowStyle { get; set; }
            public string WorkingDirectory { get; set; }
            void IWshShortcut._VtblGap1_1() { }
            void IWshShortcut._VtblGap2_1() { }
            public void Save()
            {
                File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory, "IconLocation=" + IconLocation, "WindowStyle=" + WindowStyle });
            }
        }
    }
}

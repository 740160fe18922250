// IniHelper joins 024's IniFile (the kernel32 profile-file wrapper, compiled in here): WriteValue is its WriteIniValue.
namespace AlmeZo.CALLEDOR.ExportAccountInfo
{
    class IniHelper : PHPHelper.IniFile
    {
        public IniHelper(string path) : base(path) { }
        public void WriteValue(string section, string key, string value) { WriteIniValue(section, key, value); }
    }
}

using System.Reflection;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.ServiceProcess;


namespace WidgetSettingReplicator
{
    /// <summary>
    /// System processor architecture
    /// </summary>
    enum ProcessorArchitecture
    {
        /// <summary>
        /// 32-bit operating system
        /// </summary>
        x86 = 0,
        /// <summary>
        /// 64-bit operating system
        /// </summary>
        x64
    }

}

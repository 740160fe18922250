/*
 * Plain data holder for facts about one SQL Server instance, such as its location, its version and
 * whether it is local or clustered. It has no logic.
 */
using System;
using System.Timers;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Data.SqlClient;

namespace MainInstallerMBA.Modules
{
    /// <summary>
    /// SQLServerInfo
    /// </summary>
    public class SQLServerInfo
    {
        public string Name { get; set; }
        public string Server { get; set; }
        public string Instance { get; set; }
        public string Version { get; set; }
        public bool IsLocal { get; set; }
        public bool IsClustered { get; set; }
    }
}

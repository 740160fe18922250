/*
 * Registers the current process in the process info table with a host name and a listen port,
 * using the first port from a base that can be bound on loopback. CreatebyFindingValidPort drives
 * this: it probes ports, then writes or updates the process row. Only on success does it remember
 * the port for GetListenPort. The constructor loads the table once through a system connection
 * string, and every method reuses it.
 */
using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Net;
using System.Net.Sockets;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using System.Diagnostics;
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class IPCProcessInfo
  {
    // For IPC service
    public const int MAX_PORT = 65000;
    public const string PROCESS_NET_LOG_PROCESSPR       = "ID_LOG_PROCESSOR_NET";
    public const string PROCESS_NET_SCLOUD_PROCESSPR    = "ID_SCLOUD_PROCESSOR_NET";
    public const string PROCESS_NET_CMD_PROCESSOR       = "ID_CMD_PROCESSOR_NET";

    // For Query ProcessInfoTable
    private const string FORMAT_SQL_IS_EXISTED_SSS = "SELECT COUNT(*) FROM %s WHERE %s = '%s'";

    private string m_processName;
    private int    m_port;
    private ProcessInfoTable procInfoTable;
    private bool m_bfind = false;

    public IPCProcessInfo()
    {
      IConnectionString sosConn = new SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString");
      procInfoTable = ProcessInfoTable.GetProcessInfoTable(sosConn);
    }

    /// <summary>
    /// Check the specified name process is existed.
    /// </summary>
    public bool IsExistedInDB(string processName)
    {
      // Looks the name up in ProcessesInfo of the table loaded by the constructor.
      return procInfoTable.ProcessesInfo.ContainsKey(processName);
    }


    /// <summary>
    /// Create a record in process info table using specified process name and updating the host name and port.
    /// </summary>
    public bool Create(string processName,
                        string hostName,
                        int port)
    {
      bool bRet = false;

      try
      {
        // A new name gets a new row. An existing name has its first matching row overwritten, so
        // repeated calls update rather than duplicate.
        if (!IsExistedInDB(processName))
        {
          DataRow row = procInfoTable.ProcessesInfoTable.NewRow();
          row["PI_Name"]              = processName;
          row["PI_State"]             = 0;
          row["PI_FileName"]          = Process.GetCurrentProcess().ProcessName + ".exe";
          row["PI_ListenPort"]        = port;
          row["PI_HostName"]          = hostName;

          procInfoTable.ProcessesInfoTable.Rows.Add(row);
          procInfoTable.Update();
        }
        else
        {
          // Single quotes are doubled, so a name containing ' stays a valid literal in the filter
          // expression.
          DataRow[] rowArray = procInfoTable.ProcessesInfoTable.Select("PI_Name = '" + processName.Replace("'", "''") + "'");
          rowArray[0]["PI_Name"]        = processName;
          rowArray[0]["PI_State"]       = 0;
          rowArray[0]["PI_FileName"]    = Process.GetCurrentProcess().ProcessName + ".exe";
          rowArray[0]["PI_ListenPort"]  = port;
          rowArray[0]["PI_HostName"]    = hostName;
          procInfoTable.Update();
        }
        bRet = true;
      }
      catch
      {
        // Any exception from either path, including one from Update, is reported only as false.
        bRet = false;
      }

      return bRet;
    }

    public bool CreatebyFindingValidPort(string processsName, int basePort)
    {
      int port = 0;
      // Reset first so that a failed attempt makes GetListenPort report no port, even after an
      // earlier success.
      m_bfind = false;
      // Get listen port of IPC communications
      if (FindAvailableLocalPort(basePort, MAX_PORT, out port))
      {
        // Create thr row of process
        if (Create(processsName, Dns.GetHostName(), port))
        {
          m_bfind = true;
          m_port = port;
          m_processName = processsName;
        }
      }
      return m_bfind;
    }
    
    /// <summary>
    /// Sets port to 0 and returns false when no CreatebyFindingValidPort call has succeeded since
    /// the last reset.
    /// </summary>
    public bool GetListenPort(out int port)
    {
      port = 0;
      if (m_bfind)
      {
        port = m_port;
      }
      return m_bfind;
    }

    /// <summary>
    /// Find an availalbe port by the specified range.
    /// </summary>
    private bool FindAvailableLocalPort(int startFromPort,
                                        int endToPort,
                                        out int port)
    {
      bool bRet = false;
      port = 0;

      // Tries each port from start to end inclusive. A successful bind and listen means the port
      // was free at that moment, and the socket is closed right away. For example, with a base of
      // 5000 that is busy and 5001 free, the result is 5001.
      for (int i = startFromPort; i <= endToPort; i++)
      {
        Socket _serverSocket = null;
        try
        {
          _serverSocket = new Socket(AddressFamily.InterNetwork,
                                      SocketType.Stream,
                                      ProtocolType.Tcp);
          IPEndPoint _listenEP = new IPEndPoint(IPAddress.Loopback, i);
          _serverSocket.Bind(_listenEP);
          _serverSocket.Listen(5);
          _serverSocket.Close();
          bRet = true;
          port = i;
          break;
        }
        catch (SocketException)
        {
          // A failed bind or listen disposes the socket and moves on to the next port.
          _serverSocket.Dispose();
          continue;
        }
      }
      return bRet;
    }

  }
}

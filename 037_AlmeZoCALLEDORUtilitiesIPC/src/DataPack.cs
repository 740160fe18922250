/*
 * Holds three values for callers: a server settings XML string, a cascade status, and an access
 * time parsed from a semicolon-separated string.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class DataPack
  {
    string m_strServerSettingXml = null;
    int m_iCasStatus = 0;
    DateTime m_dtAccesssCMTime = new DateTime();

    public DataPack()
    {

    }

    /// <summary>
    /// Expects year, month, day, hour, minute and second as integers separated by ';' and builds a
    /// local time. An empty string leaves the default DateTime. A null string, or fewer than six
    /// fields, throws.
    /// </summary>
    public void SetAccessCMTime(string strTimeFromIPC)
    {
      if (strTimeFromIPC != string.Empty)
      {
        string[] strDateTime = strTimeFromIPC.Split(new char[] { ';' });
        m_dtAccesssCMTime = new DateTime(Int32.Parse(strDateTime[0]), Int32.Parse(strDateTime[1]), Int32.Parse(strDateTime[2]),
                                              Int32.Parse(strDateTime[3]), Int32.Parse(strDateTime[4]), Int32.Parse(strDateTime[5]),
                                              DateTimeKind.Local);
      }
    }

    public DateTime GetAccessCMTime()
    {
      return m_dtAccesssCMTime;          
    }
    
    public int CascadeStatus
    {
        set { m_iCasStatus = value; }
        get { return m_iCasStatus; }
    }

    public string ServerSettingXML
    {
        set { m_strServerSettingXml = value; }
        get { return m_strServerSettingXml; }
    }
  };


}

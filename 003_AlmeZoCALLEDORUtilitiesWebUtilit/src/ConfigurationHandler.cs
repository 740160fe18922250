/*
 * Looks up AD query filter strings in BaseADSyncFilter.config beside the entry assembly.
 * GetADFilterString scans the file line by line for key=value entries, and the user, group and
 * group-member methods each pick a fixed key and return its value, or an empty string when it is
 * absent.
 */
using System;
using System.Reflection;
using System.IO;
using log4net;
using log4net.Config;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ConfigurationHandler
    {
        #region Const Variable Definition

        private static ILog m_log = log4net.LogManager.GetLogger(typeof(ConfigurationHandler));

        private const string AD_QUERY_STRING_FILENAME = "BaseADSyncFilter.config";
        private const string AD_QUERY_USER_ENABLED_STRING_KEY = "ADSyncUser_Enabled";
        private const string AD_QUERY_USER_STRING_KEY = "ADSyncUser";
        private const string AD_QUERY_GROUP_STRING_KEY = "ADSyncGroupList";
        private const string AD_QUERY_GROUPMEMNER_STRING_KEY = "ADSyncGroupMember";

        #endregion // Const Variable Definition

        #region Member Variable Definition
        /// <summary>
        /// Taken once from the entry assembly's location when the class is first used; the config
        /// path is this folder plus a backslash and the file name.
        /// </summary>
        private static string m_execPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        #endregion // Member Variable Definition

        #region Functions

        /// <summary>
        /// Skips blank lines and lines starting with ';'. A line matches only when it starts with
        /// key and its first '=' sits right after it: for key ADSyncUser, "ADSyncUser=x" matches
        /// but "ADSyncUser_Enabled=x" does not, since its '=' is at index 18, not 10. The value is
        /// the rest of the line after that '='; when several lines match, the last wins. A missing
        /// file or a read error gives an empty string.
        /// </summary>
        public string GetADFilterString(string key)
        {
            string strQueryFilter = string.Empty;

            StreamReader fr = null;
            string strLine = string.Empty;

            try
            {
                if (File.Exists(m_execPath + "\\" + AD_QUERY_STRING_FILENAME))
                {
                    using (fr = new StreamReader(m_execPath + "\\" + AD_QUERY_STRING_FILENAME))
                    {
                        while ((strLine = fr.ReadLine()) != null)
                        {
                            strLine = strLine.Trim();
                            if (0 == strLine.Length || strLine.StartsWith(";"))
                            {
                                continue;
                            }
                            else
                            {
                                if (strLine.StartsWith(key) && strLine.IndexOf("=") == key.Length)
                                {
                                    int intLoctation = strLine.IndexOf("=");
                                    strQueryFilter = strLine.Substring(intLoctation + 1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_log.InfoFormat("[BaseADSync]: AD search filter does not in {0}!!",
                                     m_execPath + "\\" + AD_QUERY_STRING_FILENAME);
                }
            }
            catch (Exception e)
            {
                m_log.Error("[BaseADSync]: Access " + m_execPath + "\\" + AD_QUERY_STRING_FILENAME + " failed");
                m_log.Error(e.ToString());
            }
            finally
            {
                if (fr != null)
                {
                    fr.Close();
                }
            }

            return strQueryFilter;
        }

        public string GetADUserFilterString(bool enabledOnly)
        {
            string strUserQueryFilter = string.Empty;


            // enabledOnly picks the ADSyncUser_Enabled entry over the ADSyncUser one.
            string result = enabledOnly? GetADFilterString(AD_QUERY_USER_ENABLED_STRING_KEY) : GetADFilterString(AD_QUERY_USER_STRING_KEY);
            if (String.Empty != result)
            {
                strUserQueryFilter = result;
            }
            return strUserQueryFilter;
        }

        public string GetADGroupFilterString()
        {
            string strGroupQueryFilter = string.Empty;

            string result = GetADFilterString(AD_QUERY_GROUP_STRING_KEY);
            if (String.Empty != result)
            {
                strGroupQueryFilter = result;
            }

            return strGroupQueryFilter;
        }
		
		public string GetADGroupMembersFilterString()
        {
            string strGroupMemberQueryFilter = string.Empty;

            string result = GetADFilterString(AD_QUERY_GROUPMEMNER_STRING_KEY);
            if (String.Empty != result)
            {
                strGroupMemberQueryFilter = result;
            }

            return strGroupMemberQueryFilter;
        }
		
        #endregion // Functions
    }


}

/*
 * Loads a report template profile XML from the install's language resource folder, plus an
 * optional BIF companion file, and answers lookups keyed by a report group's Type. Both
 * constructors open one XmlQuery on the main profile and one on the BIF file. When the BIF file is
 * absent, the second XmlQuery reads the main profile instead. Any failure is wrapped in an
 * Exception that names the path. The lookups query Document/MSG[@Type='XML_REPORT_PROFILE']/Group,
 * most of them with the caller's id spliced into the Type predicate; GetIDByTitle alone searches
 * groups under every MSG. GetParamItemByID fills a ParamItem from the main profile, then takes
 * only the report title from the BIF file.
 */
using System;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using System.Xml.XPath;
using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard {
public class TemplateProfileQuery
{
    private readonly ILog m_Log = LogManager.GetLogger(typeof(TemplateProfileQuery));

    private XmlQuery query = null; // for normal CM product version
    private XmlQuery queryBIF = null; // for BIF product version
    /// <summary>
    /// File name of the BIF profile, looked up in the same folder as the main profile; when it is
    /// missing, queryBIF reads the main profile instead.
    /// </summary>
    private const string templateProfile4BIF = "ReportTemplateProfile.bif.xml";
    /// <summary>
    /// Loaded only by the parameterless constructor; the other constructor never reads it.
    /// </summary>
    private SystemConfigurationXmlWrapper m_SysConfig = new SystemConfigurationXmlWrapper();

    /// <summary>
    /// Trimmed value of the m_ID_CTD_N_ENDPOINT_TOP_N system setting; when non-empty it replaces
    /// the profile's TOP_N value for the ID_CTD_N_ENDPOINT report. It stays empty under the second
    /// constructor, which skips the configuration, so the profile value is used there.
    /// </summary>
    private string m_ID_CTD_N_ENDPOINT_TOP_N = string.Empty;

    /// <summary>
    /// Folder holding the profiles and the prefix of every template file path built in
    /// GetParamItemByID; it ends in a backslash when GetStortedFolder builds it.
    /// </summary>
    private string strRptTempDir;
    private string strCMDir;
    public TemplateProfileQuery()
    {
        m_SysConfig.LoadFromFile(SystemConfigurationXmlWrapper.DefaultPath);
        m_ID_CTD_N_ENDPOINT_TOP_N = m_SysConfig.GetValueByParameterName("m_ID_CTD_N_ENDPOINT_TOP_N").Trim();

        m_Log.DebugFormat("__TemplateProfileQuery__:TemplateProfileQuery>> m_ID_CTD_N_ENDPOINT_TOP_N = {0}", m_ID_CTD_N_ENDPOINT_TOP_N);

        // Sets strRptTempDir, which both file paths below are built from, so it must run first.
        GetStortedFolder();
        string filepath = strRptTempDir + "ReportTemplateProfile.xml";
        string bifRelationFile = strRptTempDir + templateProfile4BIF;

        try
        {
            // The missing-file exception thrown in the else branch is caught by the catch below
            // and rethrown wrapped, so callers see a plain Exception whose inner exception carries
            // the detail.
            if (System.IO.File.Exists(filepath))
            {

                query = new XmlQuery(filepath); // for normal CM product version

                // Choose query's path
                // if Xml file doesn't exist that for BIF version's reason => use normal CM XML instead. (query = queryBIF)
                if (!System.IO.File.Exists(bifRelationFile))
                    bifRelationFile = filepath;

                m_Log.DebugFormat("__TemplateProfileQuery__:TemplateProfileQuery>> bifRelationFile = {0}", bifRelationFile);
                // After the fallback above, queryBIF is set whenever construction succeeds; when
                // both queries read the same file, GetParamItemByID's enTitle equals its Title.
                queryBIF = new XmlQuery(bifRelationFile); // for BIF product version
            }
            else
            {
                throw new TemplateProfileQueryException("Cannot find the ReportTemplateProfile at <" + filepath + ">");
            }
        }
        catch (Exception xee)
        {
            throw new Exception("Fail to read ReportTemplateProfile at <" + filepath + ">.", xee);
        }

    }

    public TemplateProfileQuery(string dirpath, string profilepath)
    {

        // Called for its effect on strCMDir; the folder it computes is overwritten on the next
        // line by dirpath. dirpath must end with a separator because profilepath is appended
        // directly, e.g. "C:\T\" plus "P.xml" gives "C:\T\P.xml".
        GetStortedFolder();
        strRptTempDir = dirpath;
        string filepath = strRptTempDir + profilepath;
        string bifRelationFile = strRptTempDir + templateProfile4BIF;

        try
        {
            if (System.IO.File.Exists(filepath))
            {

                query = new XmlQuery(filepath); // for normal CM product version

                // Choose query's path
                // if Xml file doesn't exist that for BIF version's reason => use normal CM XML instead. (query = queryBIF)
                if (!System.IO.File.Exists(bifRelationFile))
                    bifRelationFile = filepath;

                m_Log.DebugFormat("__TemplateProfileQuery__:TemplateProfileQuery>> bifRelationFile = {0}", bifRelationFile);
                queryBIF = new XmlQuery(bifRelationFile); // for BIF product version
            }
            else
            {
                throw new TemplateProfileQueryException("Cannot find the ReportTemplateProfile at <" + filepath + ">");
            }

        }
        catch (Exception xee)
        {
            throw new Exception("Fail to read ReportTemplateProfile at <" + filepath + ">.", xee);
        }
    }

    /// <summary>
    /// Builds the folder as install path + "Resource\" + install language + "\". No separator is
    /// inserted after the install path, so the result is a valid folder only when that path already
    /// ends in one.
    /// </summary>
    private void GetStortedFolder()
    {
        strCMDir = ReportUtility.GetInstallPath();
        string installLang = ReportUtility.GetInstallLanguage();
        strRptTempDir = String.Format("{0}Resource\\{1}\\", strCMDir, installLang);
    }

    /// <summary>
    /// Returns the distinct Type values of the profile groups in document order; a repeated Type is
    /// kept once, and a null iterator yields an empty list.
    /// </summary>
    public List<string> GetAllIDs()
    {
        string sql = "Document/MSG[@Type='XML_REPORT_PROFILE']/Group";
        List<string> results = new List<string>();
        new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
        {
            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    string id = nodeIt.Current.GetAttribute("Type", "");
                    if (!results.Contains(id))
                    {
                        results.Add(id);
                    }

                }
            }
        }).Invoke(query.Select(sql));

        return results;
    }

    /// <summary>
    /// Returns the Value of the group's ID_REPORT_TITLE parameter, or an empty string when the
    /// callback is never invoked; if it is invoked more than once, the last value wins.
    /// </summary>
    public string GetTitleByID(string input)
    {
        string sql = "Document/MSG[@Type='XML_REPORT_PROFILE']/Group[@Type='?type']/P[@Name='ID_REPORT_TITLE']/@Value";
        sql = sql.Replace("?type", input);
        string outputTitle = string.Empty;
        query.Select(sql, delegate(string value)
        {
            outputTitle = value;
        });

        return outputTitle;
    }

    /// <summary>
    /// Builds a ParamItem from every P of the group whose Type equals input, then fills enTitle
    /// from the BIF profile. For input "ID_X", the key "ID_X_GROUP_PERIOD" sets HasGroup and
    /// "ID_X_TOP_N" sets HasTopN. Both of those write GroupValue and GroupKey, so in a group that
    /// has both, the one later in the file wins. Keys that match no branch go to AddToOther.
    /// </summary>
    public ParamItem GetParamItemByID(string input)
    {
        string sql = "Document/MSG[@Type='XML_REPORT_PROFILE']/Group[@Type='?type']/P";
        sql = sql.Replace("?type", input);
        ParamItem item = new ParamItem();

        new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
        {
            if (nodeIt != null)
            {
                // ID is set whenever the iterator is non-null, even if no P matches.
                item.ID = input; // Store report id please!

                while (nodeIt.MoveNext())
                {
                    XPathNavigator xpathNav = nodeIt.Current;
                    string key = xpathNav.GetAttribute("Name", "");
                    if (key == "ID_REPORT_TITLE")
                    {
                        item.Title = xpathNav.GetAttribute("Value", "");
                    }
                    else if (key == "ID_TEMPLATE_NAME")
                    {
                        // The template file path is the profile folder plus the file name in the
                        // Value attribute.
                        item.Filepath = strRptTempDir + xpathNav.GetAttribute("Value", "");
                    }
                    else if (key == input + "_GROUP_PERIOD")
                    {
                        item.HasGroup = true;
                        item.GroupValue = xpathNav.GetAttribute("Value", "");
                        item.GroupKey = input + "_GROUP_PERIOD";
                    }
                    else if (key == input + "_TOP_N")
                    {
                        item.HasTopN = true;
                        m_Log.DebugFormat("__TemplateProfileQuery__:GetParamItemByID>> key = {0}", key);
                        m_Log.DebugFormat("__TemplateProfileQuery__:GetParamItemByID>> xpathNav.GetAttribute().Value = {0}", xpathNav.GetAttribute("Value", ""));

                        // For the ID_CTD_N_ENDPOINT report, a non-empty configured value replaces
                        // the profile's value; e.g. config "20" with profile "10" gives GroupValue
                        // "20".
                        if (input == "ID_CTD_N_ENDPOINT" && !string.IsNullOrEmpty(m_ID_CTD_N_ENDPOINT_TOP_N))
                        {
                            m_Log.Debug("__TemplateProfileQuery__:GetParamItemByID>> Report Type is ID_CTD_N_ENDPOINT");
                            item.GroupValue = m_ID_CTD_N_ENDPOINT_TOP_N;
                        } 
                        else
                        {
                            item.GroupValue = xpathNav.GetAttribute("Value", "");
                        }

                        m_Log.DebugFormat("__TemplateProfileQuery__:GetParamItemByID>> item.GroupValue = {0}", item.GroupValue);
                        item.GroupKey = input + "_TOP_N";
                    }
                    else if (key == input + "_IP_FROM")
                    {
                        item.HasIP = true;
                        item.IPFrom = xpathNav.GetAttribute("Value", "");
                    }
                    else if (key == input + "_IP_END")
                    {
                        item.HasIP = true;
                        item.IPEnd = xpathNav.GetAttribute("Value", "");
                    }

                    else if (key == "ID_OVL_N_MostInfected_GROUP_IMPORTANT")
                    {
                        item.HasGroupImportant = true;
                        item.GroupImportant = xpathNav.GetAttribute("Value", "");
                    }
                    else if (key == "ID_OVL_N_MostInfected_GROUP_TYPE")
                    {
                        item.HasGroupType = true;
                        item.GroupType = xpathNav.GetAttribute("Value", "");
                    }

                    else
                    {
                        item.AddToOther(key, xpathNav.GetAttribute("Value", ""));
                    }

                }
            }

        }).Invoke(query.Select(sql));

        // Runs the same XPath against the BIF profile and takes only ID_REPORT_TITLE, into
        // enTitle. The last match wins, and enTitle is left untouched when there is no match.
        if (queryBIF != null) // query for BIF product version
        {
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        string key = xpathNav.GetAttribute("Name", "");
                        if (key == "ID_REPORT_TITLE")
                        {
                            item.enTitle = xpathNav.GetAttribute("Value", "");
                        }
                    }
                    m_Log.DebugFormat("__TemplateProfileQuery__:GetParamItemByID>> item.enTitle = {0}", item.enTitle);
                }

            }).Invoke(queryBIF.Select(sql));
        }

        return item;
    }

    /// <summary>
    /// Finds the Type of the group containing a P whose Value equals input, under any MSG. The
    /// predicate checks only Value, so a P of any Name matches. With several matches the last in
    /// document order wins, and with none the result is empty. The value is spliced between double
    /// quotes, so it must not contain one itself.
    /// </summary>
    public string GetIDByTitle(string input)
    {
        string sql = "Document/MSG/Group/P[@Value=\"?value\"]";
        sql = sql.Replace("?value", input);
        string output = string.Empty;
        new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
        {

            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    XPathNavigator xpathNav = nodeIt.Current;
                    // Moves from the matching P to its enclosing Group, whose Type attribute is
                    // the report id.
                    xpathNav.MoveToParent();
                    output = xpathNav.GetAttribute("Type", "");
                }

            }
        }).Invoke(query.Select(sql));

        return output;
    }

    /// <summary>
    /// Returns the group's sub-parameter key, and _GROUP_PERIOD takes precedence over _TOP_N:
    /// "ID_X" with both gives "ID_X_GROUP_PERIOD". With neither, the result is an empty string.
    /// Each test runs its own query.
    /// </summary>
    public string GetSubIDbyID(string input)
    {

        if (HasGroupID(input))
        {
            return input + "_GROUP_PERIOD";

        }
        else if (HasTopID(input))
        {
            return input + "_TOP_N";
        }
        else
        {
            return string.Empty;
        }

    }

    /// <summary>
    /// True when the group for input has a P named input + "_GROUP_PERIOD"; one MoveNext is enough
    /// to know that a match exists.
    /// </summary>
    public bool HasGroupID(string input)
    {
        string sql = "Document/MSG[@Type='XML_REPORT_PROFILE']/Group[@Type='?type']/P[@Name='?groupid']";
        sql = sql.Replace("?type", input);
        sql = sql.Replace("?groupid", input + "_GROUP_PERIOD");
        bool output = false;
        new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
        {
            if (nodeIt != null)
            {
                if (nodeIt.MoveNext())
                {
                    output = true;
                }
            }

        }).Invoke(query.Select(sql));

        return output;
    }

    /// <summary>
    /// Same test as HasGroupID, for the parameter named input + "_TOP_N".
    /// </summary>
    public bool HasTopID(string input)
    {
        string sql = "Document/MSG[@Type='XML_REPORT_PROFILE']/Group[@Type='?type']/P[@Name='?topid']";
        sql = sql.Replace("?type", input);
        sql = sql.Replace("?topid", input + "_TOP_N");
        bool output = false;
        new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
        {
            if (nodeIt != null)
            {
                if (nodeIt.MoveNext())
                {
                    output = true;
                }
            }

        }).Invoke(query.Select(sql));
        return output;
    }
}
}

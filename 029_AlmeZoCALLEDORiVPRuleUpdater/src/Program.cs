using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using log4net;
using AlmeZo.CALLEDOR.iVP.CommonUtil;
using AlmeZo.CALLEDOR.iVP.Database;
using AlmeZo.CALLEDOR.iVP.RuleUpdater.DSRuleUpdateXMLModel;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;

namespace AlmeZo.CALLEDOR.iVP.RuleUpdater
{
    class Program
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The text between the end of this marker and the next comma in the ini file is taken as
        /// the zip file name. For example, an entry of "...=rules/upd.zip,1,2" yields
        /// "rules/upd.zip".
        /// </summary>
        private const String TMVP_PATTERN_SECTION = "P.48040231=";
        /// <summary>
        /// Folder name appended directly to AppDomain.BaseDirectory. Both the extraction and the
        /// decrypter's output go there, and CleanUp deletes it.
        /// </summary>
        private const String TEMP_FOLDER = "temp";

        /// <summary>
        /// Main Entry of RuleUpdater.
        /// </summary>
        /// <param name="args">Arguments[0:server.ini]</param>
        static void Main(string[] args)
        {
            log.Info("--Begin Rule Updater.");
            log.Info("Parsing server.ini...");
            // args[0] is the full path of the ini file. Its directory is reused later to locate
            // the zip.
            log.Debug("path of server.ini: " + args[0]);
            String iniFile;
            try
            {
                // Any read failure logs and exits here, before the temp folder is touched, so no
                // CleanUp is needed on this path.
                iniFile = File.ReadAllText(args[0]);
            }
            catch (Exception e)
            {
                log.Error("Unable to find server.ini", e);
                return;
            }

            // An empty string means "not found". It stays empty if the marker is missing or has no
            // comma after it.
            String tmVPDSRUFileName = String.Empty;
            int idx = iniFile.IndexOf(TMVP_PATTERN_SECTION);
            if (idx != -1)
            {
                // contents holds everything after the marker, so the following IndexOf finds the
                // first comma that comes after the name.
                string contents = iniFile.Substring(idx + TMVP_PATTERN_SECTION.Length);
                idx = contents.IndexOf(",");
                if (idx != -1)
                {
                    // Takes the characters up to the comma, but not the comma itself.
                    tmVPDSRUFileName = contents.Substring(0, idx);
                }
            }

            // With no name there is nothing to extract. The run stops before any temp folder or
            // database work.
            if (tmVPDSRUFileName.Equals(String.Empty))
            {
                log.Warn("Unable to find DSRU in server.ini");
                return;
            }

            // Decode DSRU
            String dsruPath = args[0].Substring(0, args[0].LastIndexOf('\\'));
            tmVPDSRUFileName = String.Format("{0}\\{1}", dsruPath, tmVPDSRUFileName);
            log.Debug("path of DSRU zip: " + tmVPDSRUFileName);

            // unzip to a folder that is accessible for DSRUDecrypter
            String tempFolder = AppDomain.CurrentDomain.BaseDirectory + TEMP_FOLDER;
            log.Debug("temp folder: " + tempFolder);
            // ZipFile.ExtractToDirectory throws if an extracted file already exists, so a folder
            // left from an earlier run is deleted first.
            if (Directory.Exists(tempFolder))
            {
                CleanUp();
            }
            // Unpacks the zip so the encrypted .dsru file lies in the temp folder under a path the
            // decrypter can read.
            ZipFile.ExtractToDirectory(tmVPDSRUFileName, tempFolder);

            // The .dsru name is the 22 characters after the last '\\' (the separator the path was
            // joined with) or '/' (the separator inside the server.ini entry), whichever comes last.
            String dsruName = tmVPDSRUFileName.Substring(tmVPDSRUFileName.LastIndexOfAny(new[] { '\\', '/' }) + 1, 22) + ".dsru";
            log.Info("Decrypting DSRU...");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            // With UseShellExecute off, the process is started directly, and WaitForExit and
            // ExitCode below can be used on it.
            startInfo.UseShellExecute = false;
            startInfo.FileName = "DSRUDecrypter.exe";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The first argument is the encrypted file inside the temp folder and the second is
            // the output DSRU.temp in the same folder. Both are quoted so that spaces in
            // BaseDirectory do not split them.
            startInfo.Arguments = String.Format("\"{0}/{1}\" \"{2}/DSRU.temp\"", tempFolder, dsruName, tempFolder);
            try
            {
                using (Process exeProcess = Process.Start(startInfo))
                {
                    // Blocks until the decrypter finishes, because DSRU.temp must be complete
                    // before it is deserialized.
                    exeProcess.WaitForExit();
                    // A nonzero exit code is treated as a failed decryption. The temp folder is
                    // removed and nothing is written to the database.
                    if (exeProcess.ExitCode != 0)
                    {
                        log.Error("Unable to decrypt DSRU. Return code: " + exeProcess.ExitCode);
                        CleanUp();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to decrypt DSRU.", e);
                CleanUp();
                return;
            }

            // Update database
            log.Info("--Begin Apply DSRU.");
            // Sets up the shared database instance. Both SqlConnections below read their
            // connection string back from it through getInstance.
            DatabaseInstance.initInstance(ConnectionStringService.GetConnectionString());
            // These dictionaries form a snapshot of the current table contents. The write phase
            // uses them to tell new, changed and removed entries apart.
            Dictionary<String, ConnectionType> tmVPConnectionTypes = new Dictionary<String, ConnectionType>();
            Dictionary<String, PayloadFilter2> tmVPPayloadFilter2s = new Dictionary<String, PayloadFilter2>();
            Dictionary<String, PayloadFilter2Metadata> tmVPPayloadFilter2Metadatas = new Dictionary<String, PayloadFilter2Metadata>();
            Dictionary<String, Vulnerability> tmVPVulnerabilities = new Dictionary<String, Vulnerability>();
            // Links are grouped by the TBUID of their vulnerability and then keyed by a hash of
            // their content, because links have no TBUID of their own.
            Dictionary<String, Dictionary<String, VulnerabilityLink>> tmVPVulnerabilityLinks = new Dictionary<String, Dictionary<String, VulnerabilityLink>>();
            // Filter associations are grouped by the vulnerability TBUID and then keyed by
            // PayloadFilter2TBUID, so each filter appears once per vulnerability.
            Dictionary<String, Dictionary<String, VulnerabilityPayloadFilter2>> tmVPVulnerabilityPayloadFilter2s = new Dictionary<String, Dictionary<string, VulnerabilityPayloadFilter2>>();
            log.Debug("Locking DSRU UpgradeableReadLock...");
            // Only one thread can hold the upgradeable read lock at a time, while plain readers
            // can still enter. It is kept through reading and writing and upgraded to the write
            // lock only around the commit.
            dsruLock.EnterUpgradeableReadLock();
            try
            {
                // This connection is used only to read the snapshot. It is disposed before the
                // separate write connection is opened.
                using (SqlConnection sqlCon = new SqlConnection(DatabaseInstance.getInstance().ConnectionString))
                {
                    sqlCon.Open();
                    
                    // Retrieve current ConnectionType.
                    try
                    {
                        // Reads every connection type row. The casts require ConnectionTypeID to
                        // come back as a 64-bit integer, or InvalidCastException is thrown and
                        // handled below.
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        cmd.CommandText = "SELECT * FROM ";
                        cmd.CommandText += "OSCE_iVP.connectiontypes";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            ConnectionType connectionType = new ConnectionType();
                            connectionType.ConnectionTypeID = (Int64)dataTable.Rows[i]["ConnectionTypeID"];
                            connectionType.TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            connectionType.Name = dataTable.Rows[i]["Name"].ToString();
                            connectionType.Tags = dataTable.Rows[i]["Tags"].ToString();
                            // Keyed by TBUID, which is the value matched against the DSRU entries.
                            // A duplicate TBUID makes Add throw and ends the run through the catch
                            // below.
                            tmVPConnectionTypes.Add(connectionType.TBUID, connectionType);
                        }
                        log.Debug(String.Format("Seleted {0} connection type(s).", tmVPConnectionTypes.Count));
                    }
                    catch (Exception e)
                    {
                        // Only the exception type and message are logged. The return still passes
                        // through the outer finally, so the upgradeable read lock is released.
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }

                    // Retrieve current PayloadFilter2.
                    try
                    {
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        cmd.CommandText = "SELECT * FROM ";
                        cmd.CommandText += "OSCE_iVP.payloadfilter2s";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            // Each column is copied into the object so that an unchanged filter
                            // can be left as is, and a changed one updated, without rereading it.
                            PayloadFilter2 payloadFilter2 = new PayloadFilter2();
                            payloadFilter2.PayloadFilter2ID = (Int64)dataTable.Rows[i]["PayloadFilter2ID"];
                            payloadFilter2.TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            payloadFilter2.Identifier = dataTable.Rows[i]["Identifier"].ToString();
                            payloadFilter2.Name = dataTable.Rows[i]["Name"].ToString();
                            payloadFilter2.Description = dataTable.Rows[i]["Description"].ToString();
                            payloadFilter2.Type = (Int32)dataTable.Rows[i]["Type"];
                            payloadFilter2.Priority = (Int32)dataTable.Rows[i]["Priority"];
                            payloadFilter2.ConnectionTypeID = (Int64)dataTable.Rows[i]["ConnectionTypeID"];
                            payloadFilter2.GDL = dataTable.Rows[i]["GDL"].ToString();
                            payloadFilter2.Severity = (Int32)dataTable.Rows[i]["Severity"];
                            // Issued may be NULL in the table. The check leaves the nullable
                            // property at its default instead of casting DBNull.
                            if (!dataTable.Rows[i]["Issued"].Equals(DBNull.Value))
                            {
                                payloadFilter2.Issued = (DateTime?)dataTable.Rows[i]["Issued"];
                            }
                            payloadFilter2.Mode = (Int32)dataTable.Rows[i]["Mode"];
                            payloadFilter2.AssignByDefault = (Boolean)dataTable.Rows[i]["AssignByDefault"];
                            payloadFilter2.RequiresConfiguration = (Boolean)dataTable.Rows[i]["RequiresConfiguration"];
                            payloadFilter2.RequiresTBUIDs = dataTable.Rows[i]["RequiresTBUIDs"].ToString();
                            payloadFilter2.RecommendationsMode = (Int32)dataTable.Rows[i]["RecommendationsMode"];
                            payloadFilter2.CvssScore = (Int32)dataTable.Rows[i]["CvssScore"];
                            payloadFilter2.Flags = dataTable.Rows[i]["Flags"].ToString();
                            payloadFilter2.Tags = dataTable.Rows[i]["Tags"].ToString();
                            // Same NULL guard as for Issued, applied to OriginalIssue.
                            if (!dataTable.Rows[i]["OriginalIssue"].Equals(DBNull.Value))
                            {
                                payloadFilter2.OriginalIssue = (DateTime?)dataTable.Rows[i]["OriginalIssue"];
                            }
                            payloadFilter2.SECUNIACache = dataTable.Rows[i]["SECUNIACache"].ToString();
                            payloadFilter2.BUGTRAQCache = dataTable.Rows[i]["BUGTRAQCache"].ToString();
                            payloadFilter2.MSCache = dataTable.Rows[i]["MSCache"].ToString();
                            payloadFilter2.CVECacheClob = dataTable.Rows[i]["CVECacheClob"].ToString();
                            // Version is read because the write phase rewrites an existing filter
                            // only when this string differs from the DSRU's.
                            payloadFilter2.Version = dataTable.Rows[i]["Version"].ToString();
                            // Keyed by the filter's TBUID. This is also the key that vulnerability
                            // filter lists and the aggregate dictionaries use.
                            tmVPPayloadFilter2s.Add(payloadFilter2.TBUID, payloadFilter2);
                        }
                        log.Debug(String.Format("Seleted {0} payload filter(s).", tmVPPayloadFilter2s.Count));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }

                    // Retrieve current PayloadFilter2Metadata.
                    try
                    {
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        cmd.CommandText = "SELECT * FROM ";
                        cmd.CommandText += "OSCE_iVP.payloadfilter2metadatas";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            PayloadFilter2Metadata payloadFilter2Metadata = new PayloadFilter2Metadata();
                            payloadFilter2Metadata.PayloadFilter2MetadataID = (Int64)dataTable.Rows[i]["PayloadFilter2MetadataID"];
                            payloadFilter2Metadata.PayloadFilter2TBUID = dataTable.Rows[i]["PayloadFilter2TBUID"].ToString();
                            payloadFilter2Metadata.TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            payloadFilter2Metadata.Name = dataTable.Rows[i]["Name"].ToString();
                            payloadFilter2Metadata.Value = dataTable.Rows[i]["Value"].ToString();
                            // Metadata is keyed by its own TBUID, not by PayloadFilter2TBUID, so
                            // several metadata entries of one filter can coexist.
                            tmVPPayloadFilter2Metadatas.Add(payloadFilter2Metadata.TBUID, payloadFilter2Metadata);
                        }
                        log.Debug(String.Format("Seleted {0} payload filter metadata(s).", tmVPPayloadFilter2Metadatas.Count));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }

                    // Retrieve current Vulnerability.
                    try
                    {
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        cmd.CommandText = "SELECT * FROM ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            Vulnerability vulnerability = new Vulnerability();
                            vulnerability.VulnerabilityID = (Int64)dataTable.Rows[i]["VulnerabilityID"];
                            vulnerability.TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            vulnerability.DateReported = (DateTime)dataTable.Rows[i]["DateReported"];
                            vulnerability.Type = (Int32)dataTable.Rows[i]["Type"];
                            vulnerability.DescriptionExternal = dataTable.Rows[i]["DescriptionExternal"].ToString();
                            vulnerability.Solution = dataTable.Rows[i]["Solution"].ToString();
                            vulnerability.Severity = (Int32)dataTable.Rows[i]["Severity"];
                            vulnerability.CvssScore = (Int32)dataTable.Rows[i]["CvssScore"];
                            vulnerability.PublicVulnerabilityTitle = dataTable.Rows[i]["PublicVulnerabilityTitle"].ToString();
                            // Keyed by TBUID. The later link and filter-association lookups use
                            // the same TBUID to find this vulnerability's children.
                            tmVPVulnerabilities.Add(vulnerability.TBUID, vulnerability);
                        }
                        log.Debug(String.Format("Seleted {0} vulnerability(s).", tmVPVulnerabilities.Count));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }

                    // Retrieve current VulnerabilityLink.
                    try
                    {
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        // The LEFT JOIN adds the owning vulnerability's TBUID to every link row,
                        // so links can be grouped by TBUID rather than by numeric ID.
                        cmd.CommandText = "SELECT ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities.TBUID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.VulnerabilityLinkID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.VulnerabilityID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.Type, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.ExternalLink, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.Url, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.Description";
                        cmd.CommandText += " FROM ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks";
                        cmd.CommandText += " LEFT JOIN ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities";
                        cmd.CommandText += " ON ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitylinks.VulnerabilityID";
                        cmd.CommandText += " = ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities.VulnerabilityID";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            VulnerabilityLink vulnerabilityLink = new VulnerabilityLink();
                            vulnerabilityLink.VulnerabilityLinkID = (Int64)dataTable.Rows[i]["VulnerabilityLinkID"];
                            vulnerabilityLink.VulnerabilityID = (Int64)dataTable.Rows[i]["VulnerabilityID"];
                            vulnerabilityLink.Type = (Int32)dataTable.Rows[i]["Type"];
                            vulnerabilityLink.ExternalLink = dataTable.Rows[i]["ExternalLink"].ToString();
                            vulnerabilityLink.Url = dataTable.Rows[i]["Url"].ToString();
                            vulnerabilityLink.Description = dataTable.Rows[i]["Description"].ToString();

                            String TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            Dictionary<String, VulnerabilityLink> existVulnerabilityLinks;
                            // Creates the per-vulnerability link map the first time a TBUID is
                            // seen.
                            if (!tmVPVulnerabilityLinks.TryGetValue(TBUID, out existVulnerabilityLinks))
                            {
                                existVulnerabilityLinks = new Dictionary<string, VulnerabilityLink>();
                                tmVPVulnerabilityLinks.Add(TBUID, existVulnerabilityLinks);
                            }
                            // The key concatenates Type, ExternalLink, Url and Description and
                            // hashes the result. For example, Type 2 with "A", "u" and "d" hashes
                            // the string "2Aud". The same key is rebuilt from the XML link fields
                            // in the write phase. Both hashes are computed in the same run, so
                            // equal content yields equal keys.
                            String hashcode = (vulnerabilityLink.Type.ToString() + vulnerabilityLink.ExternalLink + vulnerabilityLink.Url
                                + vulnerabilityLink.Description).GetHashCode().ToString();
                            // When two rows give the same key, only the first is kept in the map.
                            if (!existVulnerabilityLinks.ContainsKey(hashcode))
                            {
                                existVulnerabilityLinks.Add(hashcode, vulnerabilityLink);
                            }
                        }
                        // Logs the number of rows read, which can be larger than the number of map
                        // entries kept.
                        log.Debug(String.Format("Seleted {0} vulnerability link(s).", dataTable.Rows.Count));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }

                    // Retrieve current vulnerability PayloadFilter2.
                    try
                    {
                        SqlCommand cmd = sqlCon.CreateCommand();
                        cmd.Connection = sqlCon;
                        cmd.CommandText = "SELECT ";
                        // Joined like the links, so that filter associations can be grouped by the
                        // vulnerability TBUID.
                        cmd.CommandText += "OSCE_iVP.vulnerabilities.TBUID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitypayloadfilter2s.VulnerabilityPayloadFilter2ID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitypayloadfilter2s.VulnerabilityID, ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitypayloadfilter2s.PayloadFilter2TBUID ";
                        cmd.CommandText += " FROM ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitypayloadfilter2s";
                        cmd.CommandText += " LEFT JOIN ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities";
                        cmd.CommandText += " ON ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilitypayloadfilter2s.VulnerabilityID";
                        cmd.CommandText += " = ";
                        cmd.CommandText += "OSCE_iVP.vulnerabilities.VulnerabilityID";
                        log.Debug("SQL command: " + cmd.CommandText);
                        DataTable dataTable = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        sda.Fill(dataTable);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            VulnerabilityPayloadFilter2 vulnerabilityPayloadFilter2 = new VulnerabilityPayloadFilter2();
                            vulnerabilityPayloadFilter2.VulnerabilityPayloadFilter2ID = (Int64)dataTable.Rows[i]["VulnerabilityPayloadFilter2ID"];
                            vulnerabilityPayloadFilter2.VulnerabilityID = (Int64)dataTable.Rows[i]["VulnerabilityID"];
                            vulnerabilityPayloadFilter2.PayloadFilter2TBUID = dataTable.Rows[i]["PayloadFilter2TBUID"].ToString();

                            String TBUID = dataTable.Rows[i]["TBUID"].ToString();
                            Dictionary<String, VulnerabilityPayloadFilter2> existVulnerabilityPayloadFilter2s;
                            if (!tmVPVulnerabilityPayloadFilter2s.TryGetValue(TBUID, out existVulnerabilityPayloadFilter2s))
                            {
                                existVulnerabilityPayloadFilter2s = new Dictionary<string, VulnerabilityPayloadFilter2>();
                                tmVPVulnerabilityPayloadFilter2s.Add(TBUID, existVulnerabilityPayloadFilter2s);
                            }
                            // A filter TBUID named twice for one vulnerability keeps only its
                            // first association row.
                            if (!existVulnerabilityPayloadFilter2s.ContainsKey(vulnerabilityPayloadFilter2.PayloadFilter2TBUID))
                            {
                                existVulnerabilityPayloadFilter2s.Add(vulnerabilityPayloadFilter2.PayloadFilter2TBUID, vulnerabilityPayloadFilter2);
                            }
                        }
                        log.Debug(String.Format("Seleted {0} vulnerability PayloadFilter(s).", dataTable.Rows.Count));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        CleanUp();
                        return;
                    }
                }
                
                // Read from the decrypted DSRU file.
                log.Debug(String.Format("DSRU path: {0}/DSRU.temp", tempFolder));
                String path = String.Format("{0}/DSRU.temp", tempFolder);
                // XmlSerializer maps the decrypted XML onto DSRuleUpdate. Malformed XML throws,
                // and the outer catch handles it.
                System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(DSRuleUpdateXMLModel.DSRuleUpdate));
                StreamReader file = new StreamReader(path);
                DSRuleUpdateXMLModel.DSRuleUpdate dsru =
                    (DSRuleUpdateXMLModel.DSRuleUpdate)serializer.Deserialize(file);
                file.Close();
                // A null result is treated as a failed update, and nothing is written.
                if (dsru == null)
                {
                    log.Error("Unable to deserialize DSRU.");
                    CleanUp();
                    return;
                }

                // For the need to post-process DSRU data.
                Dictionary<String, Int64> retrievedConnectionType = new Dictionary<String, Int64>();
                // Holds, per vulnerability ID, the links that remain after this update. The filter
                // aggregation below reads it right after the links are processed.
                Dictionary<Int64, List<VulnerabilityLink>> filteredVulnerabilityLink = new Dictionary<Int64, List<VulnerabilityLink>>();
                // These maps are keyed by filter TBUID and accumulate over every vulnerability
                // that names the filter. CVE, BUGTRAQ and MS hold comma-joined reference lists,
                // and Severity and CvssScore hold the highest values seen.
                Dictionary<String, String> CVE = new Dictionary<String, String>();
                Dictionary<String, String> BUGTRAQ = new Dictionary<String, String>();
                Dictionary<String, String> MS = new Dictionary<String, String>();
                Dictionary<String, Int32> Severity = new Dictionary<String, Int32>();
                Dictionary<String, Int32> CvssScore = new Dictionary<String, Int32>();

                // Write to database.
                using (SqlConnection sqlCon = new SqlConnection(DatabaseInstance.getInstance().ConnectionString))
                {
                    sqlCon.Open();
                    // All inserts, updates and deletes share this transaction, so none of them is
                    // committed unless the commit below succeeds.
                    SqlTransaction sqlTrans = sqlCon.BeginTransaction("ConnectionTypeInsertTransaction");

                    // Starts with every existing connection type. Each one matched by the DSRU is
                    // removed from the set, and whatever is left is deleted. Remove is passed the
                    // same instance taken from the dictionary.
                    HashSet<ConnectionType> removedConnectionType = new HashSet<ConnectionType>(tmVPConnectionTypes.Values);
                    // Update ConnectionType.
                    for (int i = 0; i < dsru.ConnectionTypes.Length; i++)
                    {
                        ConnectionTypeXMLModel dsruConnectionType = dsru.ConnectionTypes[i];
                        ConnectionType connectionType;
                        // An unknown TBUID becomes an insert. A known one has its fields
                        // overwritten and is always updated, with no change check.
                        if (!tmVPConnectionTypes.TryGetValue(dsruConnectionType.TBUID, out connectionType))
                        {
                            connectionType = new ConnectionType();
                            connectionType.TBUID = dsruConnectionType.TBUID;
                            connectionType.Name = dsruConnectionType.Name;
                            connectionType.Tags = dsruConnectionType.Tags;
                            connectionType.insert(sqlCon, sqlTrans);
                        }
                        else
                        {
                            connectionType.TBUID = dsruConnectionType.TBUID;
                            connectionType.Name = dsruConnectionType.Name;
                            connectionType.Tags = dsruConnectionType.Tags;
                            connectionType.update(sqlCon, sqlTrans);
                        }
                        // Add throws if the DSRU lists the same connection type TBUID twice, which
                        // aborts the run through the outer catch.
                        retrievedConnectionType.Add(connectionType.TBUID, connectionType.ConnectionTypeID);

                        // For a newly inserted instance this Remove finds nothing, which is
                        // harmless.
                        removedConnectionType.Remove(connectionType);
                    }

                    // Connection types no longer in the DSRU are deleted inside the same
                    // transaction.
                    foreach (ConnectionType connectionType in removedConnectionType)
                    {
                        connectionType.delete(sqlCon, sqlTrans);
                    }
                    log.Debug("Done parsing ConnectionTypes.");

                    // Same keep-or-delete set as for connection types, applied to vulnerabilities.
                    HashSet<Vulnerability> removedVulnerability = new HashSet<Vulnerability>(tmVPVulnerabilities.Values);
                    // Update Vulnerability.
                    for (int i = 0; i < dsru.Vulnerabilities.Length; i++)
                    {
                        // Reset for each vulnerability. They stay null for a new vulnerability, so
                        // it starts with no existing links or filters.
                        Dictionary<String, VulnerabilityLink> existVulnerabilityLinks = null;
                        Dictionary<String, VulnerabilityPayloadFilter2> existVulnerabilityPayloadFilter2s = null;
                        VulnerabilityXMLModel dsruVulnerability = dsru.Vulnerabilities[i];
                        Vulnerability vulnerability;
                        if (!tmVPVulnerabilities.TryGetValue(dsruVulnerability.TBUID, out vulnerability))
                        {
                            vulnerability = new Vulnerability();
                            vulnerability.TBUID = dsruVulnerability.TBUID;
                            vulnerability.DateReported = DateTimeUtil.ToDateTime(dsruVulnerability.DateReported);
                            vulnerability.Type = dsruVulnerability.Type;
                            vulnerability.DescriptionExternal = dsruVulnerability.DescriptionExternal;
                            vulnerability.Solution = dsruVulnerability.Solution;
                            vulnerability.Severity = dsruVulnerability.Severity;
                            // CVSS arrives as text, is parsed with the invariant culture and is
                            // stored times ten as an integer. For example, "7.5" becomes 75.
                            // Convert.ToInt32 rounds a decimal to the nearest even integer.
                            vulnerability.CvssScore = Convert.ToInt32(Decimal.Parse(dsruVulnerability.CVSS, CultureInfo.InvariantCulture) * 10);
                            vulnerability.PublicVulnerabilityTitle = dsruVulnerability.VulnerabilityTitle;
                            vulnerability.insert(sqlCon, sqlTrans);
                        }
                        else
                        {
                            vulnerability.TBUID = dsruVulnerability.TBUID;
                            vulnerability.DateReported = DateTimeUtil.ToDateTime(dsruVulnerability.DateReported);
                            vulnerability.Type = dsruVulnerability.Type;
                            vulnerability.DescriptionExternal = dsruVulnerability.DescriptionExternal;
                            vulnerability.Solution = dsruVulnerability.Solution;
                            vulnerability.Severity = dsruVulnerability.Severity;
                            vulnerability.CvssScore = Convert.ToInt32((Decimal.Parse(dsruVulnerability.CVSS, CultureInfo.InvariantCulture)) * 10);
                            vulnerability.PublicVulnerabilityTitle = dsruVulnerability.VulnerabilityTitle;
                            vulnerability.update(sqlCon, sqlTrans);
                            // Existing links and filter associations are looked up only for
                            // vulnerabilities already in the database.
                            tmVPVulnerabilityLinks.TryGetValue(vulnerability.TBUID, out existVulnerabilityLinks);
                            tmVPVulnerabilityPayloadFilter2s.TryGetValue(vulnerability.TBUID, out existVulnerabilityPayloadFilter2s);
                        }
                        // The list is filled by the link loop below and read by the filter loop of
                        // the same vulnerability.
                        filteredVulnerabilityLink.Add(vulnerability.VulnerabilityID, new List<VulnerabilityLink>());

                        removedVulnerability.Remove(vulnerability);
                        log.Debug("Done parsing vulnerability: " + vulnerability.PublicVulnerabilityTitle);

                        if (existVulnerabilityLinks == null)
                        {
                            existVulnerabilityLinks = new Dictionary<String, VulnerabilityLink>();
                        }
                        // Holds this vulnerability's current links. Any link not found again in
                        // the DSRU is deleted afterwards.
                        HashSet<VulnerabilityLink> removedVulnerabilityLinks =
                            new HashSet<VulnerabilityLink>(existVulnerabilityLinks.Values);
                        // Update VulnerabilityLink.
                        if (dsruVulnerability.VulnerabilityLinks != null)
                        {
                            for (int j = 0; j < dsruVulnerability.VulnerabilityLinks.Length; j++)
                            {
                                VulnerabilityLinkXMLModel dsruVulnerabilityLink = dsruVulnerability.VulnerabilityLinks[j];
                                // Built like the key used when the links were loaded, with the XML
                                // ID in the place of ExternalLink. A matching key means that link
                                // is kept unchanged, with no write.
                                String hashcode = (dsruVulnerabilityLink.Type.ToString() + dsruVulnerabilityLink.ID + dsruVulnerabilityLink.Url 
                                    + dsruVulnerabilityLink.Description).GetHashCode().ToString();
                                VulnerabilityLink vulnerabilityLink;
                                // Only links whose content is new are inserted. A change in any
                                // hashed field turns into one insert plus the delete of the old
                                // link.
                                if (!existVulnerabilityLinks.TryGetValue(hashcode, out vulnerabilityLink))
                                {
                                    vulnerabilityLink = new VulnerabilityLink();
                                    vulnerabilityLink.VulnerabilityID = vulnerability.VulnerabilityID;
                                    vulnerabilityLink.Type = dsruVulnerabilityLink.Type;
                                    vulnerabilityLink.ExternalLink = dsruVulnerabilityLink.ID;
                                    vulnerabilityLink.Url = dsruVulnerabilityLink.Url;
                                    vulnerabilityLink.Description = dsruVulnerabilityLink.Description;
                                    vulnerabilityLink.insert(sqlCon, sqlTrans);
                                }
                                // Both reused and newly inserted links are collected here for
                                // building the filter caches.
                                filteredVulnerabilityLink[vulnerability.VulnerabilityID].Add(vulnerabilityLink);

                                removedVulnerabilityLinks.Remove(vulnerabilityLink);
                            }
                        }
                        // Deletes links whose content no longer appears for this vulnerability.
                        foreach (VulnerabilityLink vulnerabilityLink in removedVulnerabilityLinks)
                        {
                            vulnerabilityLink.delete(sqlCon, sqlTrans);
                        }
                        log.Debug("Done parsing links of vulnerability: " + vulnerability.PublicVulnerabilityTitle);

                        if (existVulnerabilityPayloadFilter2s == null)
                        {
                            existVulnerabilityPayloadFilter2s = new Dictionary<String, VulnerabilityPayloadFilter2>();
                        }
                        // A copy keyed by filter TBUID. Each filter named in the DSRU is removed
                        // from it, and the associations left are deleted.
                        Dictionary<String, VulnerabilityPayloadFilter2> removedVulnerabilityPayloadFilter2s =
                            new Dictionary<String, VulnerabilityPayloadFilter2>(existVulnerabilityPayloadFilter2s);
                        // Update VulnerabilityPayloadFilter2.
                        String[] requiredTBUID = dsruVulnerability.Filters.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        Collection<String> InsertedRequiredTBUID = new Collection<String>();
                        foreach (String dsruFilterTBUID in requiredTBUID)
                        {
                            if (!InsertedRequiredTBUID.Contains(dsruFilterTBUID))
                            {
                                VulnerabilityPayloadFilter2 vulnerabilityPayloadFilter2;
                                // Inserts an association only when this vulnerability does not
                                // already have one for the filter.
                                if (!existVulnerabilityPayloadFilter2s.TryGetValue(dsruFilterTBUID, out vulnerabilityPayloadFilter2))
                                {
                                    vulnerabilityPayloadFilter2 = new VulnerabilityPayloadFilter2();
                                    vulnerabilityPayloadFilter2.VulnerabilityID = vulnerability.VulnerabilityID;
                                    vulnerabilityPayloadFilter2.PayloadFilter2TBUID = dsruFilterTBUID;
                                    vulnerabilityPayloadFilter2.insert(sqlCon, sqlTrans);
                                }
                                InsertedRequiredTBUID.Add(dsruFilterTBUID);
                                removedVulnerabilityPayloadFilter2s.Remove(dsruFilterTBUID);

                                Int32 severity = vulnerability.Severity;
                                // Keeps the highest severity over all vulnerabilities that name
                                // the filter. For example, severities 2 and 4 on F1 give 4.
                                if (!Severity.ContainsKey(dsruFilterTBUID) || (severity > Severity[dsruFilterTBUID]))
                                {
                                    Severity[dsruFilterTBUID] = severity;
                                }

                                Int32 cvssScore = vulnerability.CvssScore;
                                // Keeps the highest stored (times ten) CVSS score for the filter
                                // in the same way.
                                if (!CvssScore.ContainsKey(dsruFilterTBUID) || (cvssScore > CvssScore[dsruFilterTBUID]))
                                {
                                    CvssScore[dsruFilterTBUID] = cvssScore;
                                }

                                // Continues any list already built for this filter by earlier
                                // vulnerabilities, so references from all of them accumulate.
                                String CVEs = CVE.ContainsKey(dsruFilterTBUID) ? CVE[dsruFilterTBUID] : "";
                                String BUGTRAQs = BUGTRAQ.ContainsKey(dsruFilterTBUID) ? BUGTRAQ[dsruFilterTBUID] : "";
                                String MSs = MS.ContainsKey(dsruFilterTBUID) ? MS[dsruFilterTBUID] : "";
                                // Only this vulnerability's links are appended. The ones for
                                // earlier vulnerabilities are already in the strings.
                                foreach (VulnerabilityLink vLink in filteredVulnerabilityLink[vulnerability.VulnerabilityID])
                                {
                                    switch (vLink.Type)
                                    {
                                        // CVE IDs gain a "CVE-" prefix. For example, links
                                        // "1111-2" and "3333-4" give "CVE-1111-2, CVE-3333-4".
                                        case (int)DSRuleUpdateVulnerabilityLinkType.CVE:
                                            if (CVEs.Length > 0)
                                            {
                                                CVEs += ", ";
                                            }
                                            CVEs += "CVE-" + vLink.ExternalLink;
                                            break;
                                        // Bugtraq IDs are appended as they are, separated by ", ".
                                        case (int)DSRuleUpdateVulnerabilityLinkType.Bugtraq:
                                            if (BUGTRAQs.Length > 0)
                                            {
                                                BUGTRAQs += ", ";
                                            }
                                            BUGTRAQs += vLink.ExternalLink;
                                            break;
                                        // Bulletin IDs are upper-cased and prefixed with "MS" when
                                        // they lack it. For example, "ms12" becomes "MS12" and
                                        // "x7" becomes "MSX7". Link types other than these three
                                        // add nothing.
                                        case (int)DSRuleUpdateVulnerabilityLinkType.MS_BULLETIN:
                                            if (MSs.Length > 0)
                                            {
                                                MSs += ", ";
                                            }
                                            if (!vLink.ExternalLink.ToUpper().StartsWith("MS"))
                                            {
                                                MSs += "MS";
                                            }
                                            MSs += vLink.ExternalLink.ToUpper();
                                            break;
                                    }
                                }
                                // The accumulated strings are stored back so that the next
                                // vulnerability naming the same filter extends them.
                                CVE[dsruFilterTBUID] = CVEs;
                                BUGTRAQ[dsruFilterTBUID] = BUGTRAQs;
                                MS[dsruFilterTBUID] = MSs;
                            }
                        }
                        // Deletes associations to filters this vulnerability no longer names.
                        foreach (VulnerabilityPayloadFilter2 payloadFilter2 in removedVulnerabilityPayloadFilter2s.Values)
                        {
                            payloadFilter2.delete(sqlCon, sqlTrans);
                        }
                        log.Debug("Done parsing filters of vulnerability: " + vulnerability.PublicVulnerabilityTitle);
                    }
                    
                    // Delete removed Vulnerabilities
                    foreach (Vulnerability vulnerability in removedVulnerability)
                    {
                        Dictionary<String, VulnerabilityLink> vulnerabilityLinks;
                        if (tmVPVulnerabilityLinks.TryGetValue(vulnerability.TBUID, out vulnerabilityLinks))
                        {
                            foreach (VulnerabilityLink vLink in vulnerabilityLinks.Values)
                            {
                                vLink.delete(sqlCon, sqlTrans);
                            }
                        }
                        Dictionary<String, VulnerabilityPayloadFilter2> payloadFilter2s;
                        if (tmVPVulnerabilityPayloadFilter2s.TryGetValue(vulnerability.TBUID, out payloadFilter2s))
                        {
                            foreach (VulnerabilityPayloadFilter2 payloadFilter2 in payloadFilter2s.Values)
                            {
                                payloadFilter2.delete(sqlCon, sqlTrans);
                            }
                        }
                        vulnerability.delete(sqlCon, sqlTrans);
                    }
                    log.Debug("Done parsing Vulnerabilities.");

                    // Payload filters are handled after all vulnerabilities, because their
                    // Severity, CvssScore and caches come from the aggregates built above.
                    HashSet<PayloadFilter2> removedPayloadFilter2 = new HashSet<PayloadFilter2>(tmVPPayloadFilter2s.Values);
                    for (int i = 0; i < dsru.PayloadFilter2s.Length; i++)
                    {
                        // 0 means the filter is kept as is, 1 means it is new and inserted, and 2
                        // means its Version differs and it is updated. An existing filter with an
                        // equal Version keeps its stored scores and caches, even if the aggregates
                        // changed.
                        int updateFlag = 0;
                        PayloadFilter2XMLModel dsruPayloadFilter2 = dsru.PayloadFilter2s[i];
                        PayloadFilter2 payloadFilter2;
                        if (!tmVPPayloadFilter2s.TryGetValue(dsruPayloadFilter2.TBUID, out payloadFilter2))
                        {
                            payloadFilter2 = new PayloadFilter2();
                            updateFlag = 1;
                        }
                        else if (!payloadFilter2.Version.Equals(dsruPayloadFilter2.Version))
                        {
                            updateFlag = 2;
                        }
                        if (updateFlag != 0)
                        {
                            payloadFilter2.TBUID = dsruPayloadFilter2.TBUID;
                            payloadFilter2.Identifier = dsruPayloadFilter2.Identifier;
                            payloadFilter2.Name = dsruPayloadFilter2.Name;
                            payloadFilter2.Description = dsruPayloadFilter2.Description;
                            payloadFilter2.Type = dsruPayloadFilter2.Type;
                            payloadFilter2.Priority = dsruPayloadFilter2.Priority;
                            // The connection type must be among those in this DSRU. An unknown
                            // TBUID throws KeyNotFoundException, which aborts the run through the
                            // outer catch.
                            payloadFilter2.ConnectionTypeID = retrievedConnectionType[dsruPayloadFilter2.ConnectionTypeTBUID];
                            payloadFilter2.GDL = dsruPayloadFilter2.GDL;
                            // An empty Issued string leaves Issued untouched. Otherwise the text
                            // is parsed as an Int64 and converted by DateTimeUtil.
                            if (!dsruPayloadFilter2.Issued.Equals(""))
                            {
                                payloadFilter2.Issued = DateTimeUtil.ToDateTime(Convert.ToInt64(dsruPayloadFilter2.Issued));
                            }
                            payloadFilter2.Mode = dsruPayloadFilter2.Mode;
                            payloadFilter2.AssignByDefault = dsruPayloadFilter2.AssignByDefault;
                            payloadFilter2.RequiresConfiguration = dsruPayloadFilter2.RequiresConfiguration;
                            payloadFilter2.RequiresTBUIDs = dsruPayloadFilter2.RequiresTBUIDs;
                            payloadFilter2.Flags = dsruPayloadFilter2.Flags;
                            payloadFilter2.Tags = dsruPayloadFilter2.Tags;
                            if (!dsruPayloadFilter2.Issued.Equals(""))
                            {
                                // OriginalIssue is set from the same DSRU Issued value as Issued.
                                payloadFilter2.OriginalIssue = DateTimeUtil.ToDateTime(Convert.ToInt64(dsruPayloadFilter2.Issued));
                            }
                            payloadFilter2.Version = dsruPayloadFilter2.Version;

                            // Every filter that is written gets RecommendationsMode NEVER,
                            // whatever value the table held before.
                            payloadFilter2.RecommendationsMode = (int)DSRuleUpdatePayloadFilter2RecommendationsMode.NEVER;
                            // -10 marks a filter that no vulnerability names. Severity then falls
                            // back to the value given in the DSRU filter.
                            payloadFilter2.CvssScore = (CvssScore.ContainsKey(dsruPayloadFilter2.TBUID)) ? CvssScore[dsruPayloadFilter2.TBUID] : -10;
                            payloadFilter2.Severity = (Severity.ContainsKey(dsruPayloadFilter2.TBUID)) ? Severity[dsruPayloadFilter2.TBUID] : dsruPayloadFilter2.Severity;
                            // SECUNIACache is cleared, and the other three caches take the
                            // reference lists built from the vulnerability links.
                            payloadFilter2.SECUNIACache = "";
                            payloadFilter2.BUGTRAQCache = (BUGTRAQ.ContainsKey(dsruPayloadFilter2.TBUID)) ? BUGTRAQ[dsruPayloadFilter2.TBUID] : "";
                            payloadFilter2.MSCache = (MS.ContainsKey(dsruPayloadFilter2.TBUID)) ? MS[dsruPayloadFilter2.TBUID] : "";
                            payloadFilter2.CVECacheClob = (CVE.ContainsKey(dsruPayloadFilter2.TBUID)) ? CVE[dsruPayloadFilter2.TBUID] : "";
                        }
                        if (updateFlag == 1)
                        {
                            payloadFilter2.insert(sqlCon, sqlTrans);
                        }
                        else if (updateFlag == 2)
                        {
                            payloadFilter2.update(sqlCon, sqlTrans);
                        }
                        // Unchanged filters are removed from the set too, so only filters missing
                        // from the DSRU are deleted.
                        removedPayloadFilter2.Remove(payloadFilter2);
                    }

                    foreach (PayloadFilter2 payloadFilter2 in removedPayloadFilter2)
                    {
                        payloadFilter2.delete(sqlCon, sqlTrans);
                    }
                    log.Debug("Done parsing PayloadFilter2s.");

                    // Metadata follows the keep-or-delete pattern, keyed by its own TBUID.
                    // Existing entries are always updated, with no version check.
                    HashSet<PayloadFilter2Metadata> removedPayloadFilter2Metadata = new HashSet<PayloadFilter2Metadata>(tmVPPayloadFilter2Metadatas.Values);
                    // Update PayloadFilter2MetaData.
                    foreach (PayloadFilter2MetadataXMLModel dsruPayloadFilter2Metadata in dsru.PayloadFilter2Metadatas)
                    {
                        PayloadFilter2Metadata payloadFilter2Metadata;
                        if (!tmVPPayloadFilter2Metadatas.TryGetValue(dsruPayloadFilter2Metadata.TBUID, out payloadFilter2Metadata))
                        {
                            payloadFilter2Metadata = new PayloadFilter2Metadata();
                            payloadFilter2Metadata.TBUID = dsruPayloadFilter2Metadata.TBUID;
                            payloadFilter2Metadata.PayloadFilter2TBUID = dsruPayloadFilter2Metadata.PayloadFilter2TBUID;
                            payloadFilter2Metadata.Name = dsruPayloadFilter2Metadata.Name;
                            payloadFilter2Metadata.Value = dsruPayloadFilter2Metadata.Value;
                            payloadFilter2Metadata.insert(sqlCon, sqlTrans);
                        }
                        else
                        {
                            payloadFilter2Metadata.TBUID = dsruPayloadFilter2Metadata.TBUID;
                            payloadFilter2Metadata.PayloadFilter2TBUID = dsruPayloadFilter2Metadata.PayloadFilter2TBUID;
                            payloadFilter2Metadata.Name = dsruPayloadFilter2Metadata.Name;
                            payloadFilter2Metadata.Value = dsruPayloadFilter2Metadata.Value;
                            payloadFilter2Metadata.update(sqlCon, sqlTrans);
                        }
                        removedPayloadFilter2Metadata.Remove(payloadFilter2Metadata);
                    }
                    foreach (PayloadFilter2Metadata payloadFilter2Metadata in removedPayloadFilter2Metadata)
                    {
                        payloadFilter2Metadata.delete(sqlCon, sqlTrans);
                    }
                    log.Debug("Done parsing PayloadFilter2Metadata.");

                    // Synchronize threads' return
                    log.Debug("Locking DSRU WriteLock...");
                    // The upgrade waits until other readers of dsruLock have left. Only the commit
                    // runs while the lock is held exclusively.
                    dsruLock.EnterWriteLock();
                    try
                    {
                        // The transaction becomes visible only here. The counts logged afterwards
                        // are DSRU entry counts, not numbers of changed rows.
                        sqlTrans.Commit();
                        log.Debug(String.Format("Total {0} connection type(s).", dsru.ConnectionTypes.Length));
                        log.Debug(String.Format("Total {0} vulnerabilit(y-ies).", dsru.Vulnerabilities.Length));
                        log.Debug(String.Format("Total {0} payload filter2(s).", dsru.PayloadFilter2s.Length));
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Commit Exception Type: {0}", e.GetType());
                        log.ErrorFormat("  Message: {0}", e.Message);
                        try
                        {
                            sqlTrans.Rollback();
                        }
                        catch (Exception e2)
                        {
                            log.ErrorFormat("Rollback Exception Type: {0}", e2.GetType());
                            log.ErrorFormat("  Message: {0}", e2.Message);
                        }
                    }
                    finally
                    {
                        // The write lock is released here, while the upgradeable read lock stays
                        // held until the outer finally.
                        dsruLock.ExitWriteLock();
                        log.Debug("Unlocked DSRU WriteLock...");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to apply DSRU.", e);
                return;
            }
            finally
            {
                // Runs for every exit from the try, including the early returns in the read phase,
                // so the upgradeable read lock is always released.
                dsruLock.ExitUpgradeableReadLock();
                log.Debug("Unlocked DSRU UpgradeableReadLock...");
            }
            log.Info("--End Rule Updater.");
            // Removes the extracted zip contents and DSRU.temp after a completed run.
            CleanUp();
        }

        /// <summary>
        /// Deletes the temp folder and everything in it. A failure is logged and then rethrown, so
        /// an undeletable folder ends Main with that exception.
        /// </summary>
        private static void CleanUp()
        {
            try
            {
                Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + TEMP_FOLDER, true);
            }
            catch (Exception e)
            {
                log.Error("Unable to clean up.", e);
                throw e;
            }
        }

        /// <summary>
        /// Static, so every use within this process shares the same lock. Main enters it as an
        /// upgradeable reader and upgrades it only for the commit.
        /// </summary>
        private static ReaderWriterLockSlim dsruLock = new ReaderWriterLockSlim();
    }
}

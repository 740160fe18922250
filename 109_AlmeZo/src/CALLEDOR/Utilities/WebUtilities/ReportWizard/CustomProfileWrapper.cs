/*
 * Stores, reads, copies and edits report subscriptions for the CM50 template version in SQL
 * Server, through stored procedures and the tb_ReportSubscriptionTask table, using a connection, a
 * command and a connection-string source inherited from ProfileWrapper. An insert goes down one of
 * two paths by report type. Both paths write the subscription row, the selected entity list and
 * the template map, and the one-time path also creates a report instance. A successful insert or
 * update calls ReloadSchedule. A read selects one row by ID and by whether its frequency is zero,
 * maps fixed column positions into a ReportProfile, and then fills in the entity list, the
 * templates and, for one-time reports, the date range. Each database method clears the parameters
 * and resets CommandText on the one shared command, and opens and closes the one shared
 * connection, so calls on a single instance must not overlap.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class CustomProfileWrapper : ProfileWrapper
	{
        /// <summary>
        /// Keeps connStr in m_ConnStr as well as copying its string into the new connection,
        /// because TemplateWrapper, InstanceWrapper and SelectedTreeNodeTable are all built from
        /// m_ConnStr rather than from m_Conn.
        /// </summary>
        public CustomProfileWrapper(IConnectionString connStr)
		{
			m_ConnStr = connStr;
			m_Conn = new SqlConnection();
            m_Conn.ConnectionString = m_ConnStr.GetConnectionString();
			m_Scmd = new SqlCommand();
			m_Scmd.Connection = m_Conn;
            this.GetStortedFolder();
		}

		/// <summary>
		/// Builds the connection and the command and links them, but assigns neither m_ConnStr nor
		/// a connection string. GetStortedFolder still runs.
		/// </summary>
		public CustomProfileWrapper()
		{
			m_Conn = new SqlConnection();
			m_Scmd = new SqlCommand();
			m_Scmd.Connection = m_Conn;
            this.GetStortedFolder();
		}
        /// <summary>
        /// get the ReportExportDirectory
        /// </summary>
        protected override void GetStortedFolder()
        {
            // Stores the export directory from ReportUtility in m_strPhPath. Both constructors
            // call this as their last step.
            m_strPhPath = ReportUtility.GetReportExportDirectory();
        }
        /// <summary>
        /// insert one report subscription
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public override bool InsertSubscription(ReportProfile report)
        {
            //insert software information table
            CALLEDORBifHelper.UpdateBIFInfo("Report50", "Custom", m_Conn.ConnectionString, null, report.IssuerGUID);

            // update WIV specific report
            if (report.TargetProductScopeType == ProductScopeType.InventoryViewGrouping)
            {
                // Subscriptions scoped to an inventory view grouping get a second BIF record on
                // top of the general "Custom" one. Both records are written before the version
                // check, so they are also written when the exception below is thrown.
                CALLEDORBifHelper.UpdateBIFInfo("Report50", "CustomWivInventoryGroup", m_Conn.ConnectionString, null, report.IssuerGUID);
            }


            // Only CM50 profiles are accepted. Any other version throws, and nothing is inserted
            // into the subscription table.
            if (report.Version == TemplateVersion.CM50)
            {
                // One-time reports take the one-time path. Every other type, Schedule included,
                // falls through to the schedule insert.
                if (report.MyType == ReportType.Onetime)
                {
                    return InsertOnetimeSubscription(report);
                }
                return InsertScheduleSubscription(report);               
            }
            else
            {
                throw new ReportUtilityException("Incorrect report template version. Cannot insert subscription because of incorrect report template version");
            }
        }
        /// <summary>
        /// insert one onetime report subscription into DB
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private bool InsertOnetimeSubscription(ReportProfile report)
        {
            // Each insert creates a new ID and overwrites any ID already on the profile, which is
            // why a copied profile becomes a separate row. An uppercase GUID string has 36
            // characters (32 hex digits plus 4 hyphens), which matches the Char(36) @subid
            // parameter.
            report.ID = Guid.NewGuid().ToString().ToUpper();
            StringBuilder strCmd = new StringBuilder();
            bool rtn = false;
            //count the report date rage
            CountDateRange(report);
            // A one-time report is stamped as due now, so the scheduler can pick it up at once.
            report.NextSubmitTime = DateTime.Now;
            // The exec passes its arguments by position, so the order of names in this text must
            // match the procedure's signature. The Parameters collection only binds values to
            // these names.
            strCmd.Append(" exec sp_RPT_InsertSubscription @subid, @name, @desc, @version, @create, @submit, @entity, @ProductScopeType, @format, @orientation,");
            strCmd.Append(" @freq, @freqX, @freqopt, @useclanderday, @isatt, @recipients, @issuer, @params " );
            strCmd.Append(", @subject, @body");
            m_Scmd.CommandText = strCmd.ToString();
            
            // The shared command still holds the parameters from the previous call. Without Clear,
            // the Add calls below would put a second "@subid" and the other names into the
            // collection.
            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = report.ID;
            m_Scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = report.Name;
            m_Scmd.Parameters.Add("@desc", SqlDbType.NVarChar, 256).Value = report.Description;
            m_Scmd.Parameters.Add("@version", SqlDbType.Int).Value = (int)report.Version;
            m_Scmd.Parameters.Add("@create", SqlDbType.DateTime).Value = DateTime.Now;
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }
            m_Scmd.Parameters.Add("@submit", SqlDbType.DateTime).Value = report.NextSubmitTime;
            // Target is stored as ASCII bytes in an Image column. Characters outside ASCII are
            // encoded as '?', and a null Target makes GetBytes throw before the connection is
            // opened.
            m_Scmd.Parameters.Add("@entity", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.Target);
            m_Scmd.Parameters.Add("@ProductScopeType", SqlDbType.Int).Value = (int)report.TargetProductScopeType;
            m_Scmd.Parameters.Add("@format", SqlDbType.Int).Value = report.Format;
            m_Scmd.Parameters.Add("@orientation", SqlDbType.Int).Value = report.Orientation;
            m_Scmd.Parameters.Add("@freq", SqlDbType.Int).Value = report.Frequency;
            m_Scmd.Parameters.Add("@freqX", SqlDbType.Int).Value = report.FrequencyEveryX;
            m_Scmd.Parameters.Add("@freqopt", SqlDbType.Int).Value = report.FrequencyOption;
            // The calendar-day flag is always sent as 0 on the one-time path, and IsUseCalendarDay
            // is not read here.
            m_Scmd.Parameters.Add("@useclanderday", SqlDbType.Int).Value = 0;

            // The attachment flag is sent as SmallInt 1 or 0. ReadReportProfile turns column 12
            // back into EnableAttachment by testing for 1.
            if (report.EnableAttachment)
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 1; 
            }
            else
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 0; ;
            }
            // The mail list is flattened by GetMailList and stored as ASCII bytes.
            // ReadReportProfile decodes column 13 and passes the result to SetMaillist.
            m_Scmd.Parameters.Add("@recipients", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.GetMailList());
            m_Scmd.Parameters.Add("@issuer", SqlDbType.NVarChar, 256).Value = report.Issuer ;
            m_Scmd.Parameters.Add("@params", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.ExtensibleParameter);
            m_Scmd.Parameters.Add("@subject", SqlDbType.NVarChar, 256).Value = report.MailSubject;
            m_Scmd.Parameters.Add("@body", SqlDbType.NVarChar, 2048).Value = report.MailBody;

            try
            {   
                // The subscription row, the entity list, the template map and the instance are
                // written in that order, and only the first of these uses this connection. Each
                // wrapper is built from m_ConnStr.
                m_Conn.Open();
                m_Scmd.ExecuteNonQuery();

                //Adhoc table in cm2.0
                InsertEntityInfoToAdhocQuery(report.ID, report.Target);//report entity
                
                //Insert the template map
                TemplateWrapper templateWrapper = new TemplateWrapper(this.m_ConnStr);

                //Need Mapping more than 1 pair
                rtn = templateWrapper.UpdateTemplateMap(report.ID, report.Templates);

                // The instance takes an empty first argument together with the profile's From and
                // To, which CountDateRange handled before the command was built.
                ReportInstance instance = new ReportInstance(string.Empty,
                                                             report.ID, //subscriptionid
                                                             report.Name, //subscription name
                                                             report.Issuer, //issuer
                                                             report.Format,
                                                             report.Orientation,
                                                             report.EnableAttachment,
                                                             report.From,
                                                             report.To);

                InstanceWrapper instanceWrapper = new InstanceWrapper(this.m_ConnStr);
                // This result replaces the template-map result, so the method's return value
                // follows the instance insert.
                rtn = instanceWrapper.InsertInstance(instance, ReportType.Onetime);

            }
            catch (Exception ex)
            {
                // Any failure in the four steps, database or otherwise, is wrapped in this single
                // message, with the cause kept as the inner exception.
                throw new Exception("Cannot insert cm5.0 onetime report subscription", ex);
            }
            finally
            {
                // Runs on success and on failure, so the shared connection is closed before the
                // next call opens it again.
                m_Conn.Close();
            }
            if (rtn)
            {
                // The schedule is reloaded only after a successful insert, for the version of the
                // report that was inserted.
                ReloadSchedule(report.Version);
                return true;
            }

            return false;

        }
        /// <summary>
        /// insert one report subscription into DB
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private bool InsertScheduleSubscription(ReportProfile report)
        {
            // As on the one-time path, a new 36-character uppercase GUID replaces any existing ID.
            report.ID = Guid.NewGuid().ToString().ToUpper();
            StringBuilder strCmd = new StringBuilder();
            int result = 0;
            bool rtn = true;
            //count the report date rage
            CountDateRange(report);
            //build the insert command
            strCmd.Append(" exec sp_RPT_InsertSubscription @subid, @name, @desc, @version, @create, @submit, @entity, @ProductScopeType, @format, @orientation,");
            // Same procedure and argument order as the one-time insert. The calendar-day argument
            // here comes from IsUseCalendarDay instead of a fixed 0.
            strCmd.Append(" @freq, @freqX, @freqopt, @iscalday, @isatt, @recipients, @issuer, @params  " );
            strCmd.Append(", @subject, @body");

            m_Scmd.CommandText = strCmd.ToString();
            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = report.ID;
            m_Scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = report.Name;
            m_Scmd.Parameters.Add("@desc", SqlDbType.NVarChar, 256).Value = report.Description;
            m_Scmd.Parameters.Add("@version", SqlDbType.Int).Value = (int)report.Version;
            m_Scmd.Parameters.Add("@create", SqlDbType.DateTime).Value = DateTime.Now;
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }
            m_Scmd.Parameters.Add("@submit", SqlDbType.DateTime).Value = report.NextSubmitTime;
            m_Scmd.Parameters.Add("@entity", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.Target);
            m_Scmd.Parameters.Add("@ProductScopeType", SqlDbType.Int).Value = (int)report.TargetProductScopeType;
            m_Scmd.Parameters.Add("@format", SqlDbType.Int).Value = report.Format;
            m_Scmd.Parameters.Add("@orientation", SqlDbType.Int).Value = report.Orientation;
            m_Scmd.Parameters.Add("@freq", SqlDbType.Int).Value = report.Frequency;
            m_Scmd.Parameters.Add("@freqX", SqlDbType.Int).Value = report.FrequencyEveryX;
            m_Scmd.Parameters.Add("@freqopt", SqlDbType.Int).Value = report.FrequencyOption;
            if (report.IsUseCalendarDay)
            {
                m_Scmd.Parameters.Add("@iscalday", SqlDbType.SmallInt).Value = 1;
            }
            else
            {
                m_Scmd.Parameters.Add("@iscalday", SqlDbType.SmallInt).Value = 0;
            }
            if (report.EnableAttachment)
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 1;
            }
            else
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 0;
            }
            m_Scmd.Parameters.Add("@recipients", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.GetMailList());
            m_Scmd.Parameters.Add("@issuer", SqlDbType.NVarChar, 256).Value = report.Issuer;
            m_Scmd.Parameters.Add("@params", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.ExtensibleParameter);
            m_Scmd.Parameters.Add("@subject", SqlDbType.NVarChar, 256).Value = report.MailSubject;
            m_Scmd.Parameters.Add("@body", SqlDbType.NVarChar, 2048).Value = report.MailBody;

            try
            {
                m_Conn.Open();
                // Keeps the row count that ExecuteNonQuery reports for the exec. The check at the
                // end of the method depends on it.
                result = m_Scmd.ExecuteNonQuery();

                //Adhoc table in cm2.0
                InsertEntityInfoToAdhocQuery(report.ID, report.Target);//report entity
                
                //Insert the template map
                TemplateWrapper templateWrapper = new TemplateWrapper(this.m_ConnStr);

                //Need Mapping more than 1 pair
                rtn =templateWrapper.UpdateTemplateMap(report.ID, report.Templates);

            }
            catch (Exception ex)
            {
                throw new Exception("Cannot insert cm5.0 schedule report subscription", ex);
            }
            finally
            {
                m_Conn.Close();
            }

           // Both conditions must hold. For example, if the template map returns true but the
           // procedure reports 0 or -1 rows, the method returns false and the schedule is not
           // reloaded.
           if (rtn && result > 0)
            {
                ReloadSchedule(report.Version);
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// copy schedule report subscription
        /// </summary>
        /// <param name="reportID"></param>
        /// <param name="version"></param>
        /// <param name="newIssuer"></param>
        /// <returns></returns>
        public override  bool CopyScheduleSubscription(string reportID, TemplateVersion version,
            string newIssuer, string newIssuerGUID,   out string name)
        {
            // The out name stays empty unless a source subscription is found.
            name = string.Empty;
            // Only schedule rows (frequency not zero) are searched, so passing the ID of a
            // one-time subscription gives back a profile that was never filled.
            ReportProfile report = GetReportSubscription(reportID, version, ReportType.Schedule);
            // An empty Name is taken to mean that no row was read.
            if (report.Name == string.Empty)
            {
                return false;
            }
            else
            {
                // The copy gets a name from GetNewSubscriptionName, and the caller receives that
                // name through the out parameter.
                report.Name = GetNewSubscriptionName(report.Name, version);
                name = report.Name;
                report.Issuer = newIssuer;
                report.IssuerGUID = newIssuerGUID;
                // InsertSubscription gives the copy a new ID and writes the BIF records under the
                // new issuer GUID, so the source row is left unchanged.
                bool rtn = this.InsertSubscription(report);
                return rtn;

            }
        }

        public override bool UpdateSubscription(ReportProfile report)
        {
            // Only CM50 schedule subscriptions reach the database. Any other combination returns
            // false without running a command.
            if (report.Version == TemplateVersion.CM50  && report.MyType == ReportType.Schedule)
            {
                //Only Schedule type Subscription can be edit
                return this.UpdateScheduleCustomProfile(report, report.Issuer);
            }
            return false;
        }

        private bool UpdateScheduleCustomProfile(ReportProfile report, string issuer)
        {
            StringBuilder strCmd = new StringBuilder();
            int iRet = 0;
            bool rtn = true;
            //count the report date rage
            CountDateRange(report);
            //build the update command
            strCmd.Append(" exec sp_RPT_UpdateSubscription   @subid, @name, @desc, @submit, @entity, @ProductScopeType, @format, @orientation, ");
            // The update procedure takes @param before @issuer, an order that differs from the
            // insert procedure, and its text must keep matching that signature.
            strCmd.Append(" @freq, @freqX, @freqopt, @iscalday, @isatt,  @recipients,  @param, @issuer" );
            strCmd.Append(", @subject, @body" );
            m_Scmd.CommandText = strCmd.ToString();
            m_Scmd.Parameters.Clear();
            // The existing ID is sent unchanged so the procedure updates that row. No new GUID is
            // created when updating.
            m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = report.ID;
            m_Scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = report.Name;            
            m_Scmd.Parameters.Add("@desc", SqlDbType.NVarChar, 256).Value = report.Description;
            m_Scmd.Parameters.Add("@version", SqlDbType.Int).Value = (int)report.Version;
  
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }
            m_Scmd.Parameters.Add("@submit", SqlDbType.DateTime).Value = report.NextSubmitTime;
            m_Scmd.Parameters.Add("@entity", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.Target);
            m_Scmd.Parameters.Add("@ProductScopeType",SqlDbType.Int).Value = (int)report.TargetProductScopeType;
            m_Scmd.Parameters.Add("@format", SqlDbType.Int).Value = report.Format;
            m_Scmd.Parameters.Add("@orientation", SqlDbType.Int).Value = report.Orientation;
            m_Scmd.Parameters.Add("@freq", SqlDbType.Int).Value = report.Frequency;
            m_Scmd.Parameters.Add("@freqX", SqlDbType.Int).Value = report.FrequencyEveryX;
            m_Scmd.Parameters.Add("@freqopt", SqlDbType.Int).Value = report.FrequencyOption;
            if (report.IsUseCalendarDay)
            {
                m_Scmd.Parameters.Add("@iscalday", SqlDbType.SmallInt).Value = 1;
            }
            else
            {
                m_Scmd.Parameters.Add("@iscalday", SqlDbType.SmallInt).Value = 0;
            }
            if (report.EnableAttachment)
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 1;
            }
            else
            {
                m_Scmd.Parameters.Add("@isatt", SqlDbType.SmallInt).Value = 0;
            }
            m_Scmd.Parameters.Add("@recipients", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.GetMailList());
            m_Scmd.Parameters.Add("@param", SqlDbType.Image).Value = Encoding.ASCII.GetBytes(report.ExtensibleParameter);
            m_Scmd.Parameters.Add("@issuer", SqlDbType.NVarChar, 256).Value = report.Issuer;
            m_Scmd.Parameters.Add("@subject", SqlDbType.NVarChar, 256).Value = report.MailSubject;
            m_Scmd.Parameters.Add("@body", SqlDbType.NVarChar, 2048).Value = report.MailBody;

            try
            {
                m_Conn.Open();
                // Holds the affected-row count reported by the update procedure. It is checked
                // together with the template-map result at the end.
                iRet = m_Scmd.ExecuteNonQuery();

                //Adhoc table in cm2.0
                UpdateEntityInfoToAdhocQuery(report.ID, report.Target);//report entity
                
                //Insert the template map
                TemplateWrapper templateWrapper = new TemplateWrapper(this.m_ConnStr);

                //Need Mapping more than 1 pair
                rtn = templateWrapper.UpdateTemplateMap(report.ID, report.Templates);

            }
            catch (SqlException ex)
            {
                // Only SqlException is wrapped here. Other exceptions pass through unchanged, and
                // the finally block still closes the connection.
                throw new Exception("Cannot update CM5.0 schedule subscription",ex);
            }
            finally
            {
                m_Conn.Close();
            }
            // As with the schedule insert, the reload happens only when the template map succeeded
            // and the procedure reported at least one row.
            if (rtn && iRet > 0)
            {
                ReloadSchedule(report.Version);
                return true;
            }
            return false;
        }

        /// <summary>
        /// get the ip information from xml format param
        /// </summary>
        /// <param name="param"></param>
        /// <param name="report"></param>
        private void GetIPInfo(string param, ref ReportProfile report)
        {
            // With XmlResolver set to null, LoadXml does not fetch external resources. An empty
            // string returns before parsing and leaves the profile untouched.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver =null;
            if (param == string.Empty)
            {
                return;
            }
            doc.LoadXml(param);
            System.Xml.XmlNode node = doc.SelectSingleNode("/Parameters/IPRange");
            // Reads the type attribute and the first two children of IPRange. For example,
            // <Parameters><IPRange type="1"><IP1>a</IP1><IP2>b</IP2></IPRange></Parameters> gives
            // IPType 1, IPField1 "a" and IPField2 "b". A non-numeric type makes Int32.Parse throw.
            report.IPType = Int32.Parse(node.Attributes["type"].Value);
            System.Xml.XmlNodeList nodeFields = node.ChildNodes;
            report.IPField1 = nodeFields[0].InnerXml;
            report.IPField2 = nodeFields[1].InnerXml;
        }
        /// <summary>
        /// build the params doc
        /// </summary>
        /// <param name="type"></param>
        /// <param name="ipFrom"></param>
        /// <param name="ipEnd"></param>
        /// <returns></returns>
        private string GetParamDoc(int type, string ipFrom, string ipEnd)
        {
            // Builds the XML by string concatenation. For example, type 2 with "x" and "y" gives
            // <Params><IPRange type="2" ><IP1>x</IP1><IP2>y</IP2></IPRange></Params>.
            return "<Params><IPRange type=\"" + type.ToString() + "\" ><IP1>" + ipFrom + "</IP1><IP2>" + ipEnd + "</IP2></IPRange></Params>";
        }

        /// <summary>
        /// get report subscription by id
        /// for edit
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override ReportProfile GetReportSubscription(string id, TemplateVersion version, ReportType type)
        {
            // Only MyType is set before the query, so when no row matches, the profile is returned
            // with its default values.
            ReportProfile report = new ReportProfile();
            report.MyType = type;
            StringBuilder strCmd = new StringBuilder();
            // A frequency of 0 marks a one-time subscription and any other value marks a schedule,
            // so the same ID never matches both queries.
            if (type == ReportType.Onetime)
            {
                strCmd.Append(" Select * from tb_ReportSubscriptionTask ");
                strCmd.Append(" where RPT_SubscriptionID=@id AND ");
                strCmd.Append(" RPT_Frequency = 0 ");
            }
            else
            {
                strCmd.Append(" Select * from tb_ReportSubscriptionTask ");
                strCmd.Append(" where RPT_SubscriptionID=@id AND ");
                strCmd.Append(" RPT_Frequency  <> 0 ");
            }
            try
            {
                m_Conn.Open();
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add("@id", SqlDbType.Char, 36).Value = id;
                m_Scmd.CommandText = strCmd.ToString();
                SqlDataReader reader = m_Scmd.ExecuteReader();

                // Only the first matching row is mapped. When Read returns false, the profile is
                // left unfilled.
                if (reader.Read() && reader.HasRows)
                {
                    TemplateWrapper templateWrapper = new TemplateWrapper(m_ConnStr);

                    // ReadReportProfile closes the reader. This has to happen before SetDataRange
                    // runs a second reader on the same open connection.
                    this.ReadReportProfile(report, reader);
                    // The entity list from the ad hoc query table replaces the Target that
                    // ReadReportProfile decoded from column 6.
                    report.Target = GetEntityInfoFromAdhocQuery(report.ID);

                    //Get template by subscription ID
                    report.Templates = templateWrapper.GetCustomTemplateBySubscription(id);


                    //fill data range
                    if (report.MyType == ReportType.Onetime)
                    {
                        // Runs while the connection opened above is still open. SetDataRange
                        // neither opens nor closes it.
                        SetDataRange(report, id);
                    }
                   
                }                
            }
            catch (SqlException ex)
            {
                // Database errors and all other errors are wrapped under two different messages,
                // and the original is kept as the inner exception.
                throw new Exception("Cannot query report profile from DB.", ex);
            }
            catch (System.Exception ex)
            {
                throw new Exception("Error occurs when query report profile", ex);
            }
            finally
            {
                // The connection is closed only if it is open, which also covers the case where
                // Open itself threw.
                if (m_Conn.State == ConnectionState.Open) 
                {
                    m_Conn.Close();
                }
            }
            return report;
        }
        /// <summary>
        /// read profile from reader
        /// </summary>
        /// <param name="report"></param>
        /// <param name="reader"></param>
        private void ReadReportProfile(ReportProfile report, SqlDataReader reader)
        {
            try
            {
                if (reader.HasRows)
                {
                    // Columns are read by position from Select *, so the indices 0 to 25 depend on
                    // the column order of tb_ReportSubscriptionTask, with name at 1, version at 2,
                    // description at 20 and scope type at 25.
                    report.ID = reader.GetString(0);
                    report.Name = reader.GetString(1).Trim();
                    // DBNull.ToString() returns an empty string, so this test skips both NULL and
                    // empty values, and the property keeps whatever value it had before.
                    if (reader[20].ToString() != "")
                    {
                        report.Description = reader.GetString(20).Trim();
                    }
                    // The integer in column 2 is cast to TemplateVersion without a range check.
                    report.Version = (TemplateVersion)reader.GetInt32(2);
                    if (reader[3].ToString() != "")
                    {
                        report.CreatedTime = reader.GetDateTime(3);
                    }
                    if (reader[4].ToString() != "")
                    {
                        report.LastSubmittedTime = reader.GetDateTime(4);
                    }
                    if (reader[5].ToString() != "")
                    {
                        report.NextSubmitTime = reader.GetDateTime(5);
                    }
                    if (reader[6].ToString() != "")
                    {
                        Byte[] buffer = reader.GetSqlBytes(6).Buffer;
                        report.Target = Encoding.ASCII.GetString(buffer); 
                    }
                    // Column 25 is checked with IsDBNull and read as Int16 before being converted
                    // to ProductScopeType.
                    if (!reader.IsDBNull(25))
                    {
                        report.TargetProductScopeType = (ProductScopeType)(Enum.ToObject(typeof(ProductScopeType), reader.GetInt16(25)));
                    }

                    // Columns 7, 24 and 8 to 10 are read without null checks. A NULL in any of
                    // them throws, and the exception is wrapped at the end of this method.
                    report.Format = reader.GetInt32(7);                 
                    report.Orientation = reader.GetInt32(24);
                    
                    report.Frequency = reader.GetInt32(8);
                    report.FrequencyEveryX = reader.GetInt32(9);
                    report.FrequencyOption = reader.GetInt32(10);
                    // Only the value 1 means true. Any other Int16 in column 11, and likewise in
                    // column 12 below, gives false.
                    if (reader.GetInt16(11) == 1)
                    {
                        report.IsUseCalendarDay = true;
                    }
                    else
                    {
                        report.IsUseCalendarDay = false;
                    }

                    if (reader.GetInt16(12) == 1)
                    {
                        report.EnableAttachment = true;                        
                    }
                    else
                    {
                        report.EnableAttachment = false;
                    }

                    if (reader[13].ToString() != "")
                    {
                        string emails;
                        Byte[] buffer = reader.GetSqlBytes(13).Buffer;
                        emails = Encoding.ASCII.GetString(buffer);
                        // The decoded address string is passed by reference to SetMaillist, which
                        // builds the profile's mail list from it.
                        report.SetMaillist(ref emails);
                    }
                    report.Issuer = reader.GetString(14);
                    
                    // Column 15 is read the other way round: 0 marks the subscription as stopped,
                    // and any other value as running.
                    if (reader.GetInt16(15) == 0)
                    {
                        report.IsStop = true;
                    }
                    else
                    {
                        report.IsStop = false;
                    }
                    if (reader[22].ToString() != "")
                    {
                        report.MailSubject = reader.GetString(22).Trim();
                    }
                    if (reader[23].ToString() != "")
                    {
                        report.MailBody = reader.GetString(23).Trim();
                    }
                    if (reader[16].ToString() != "")
                    {
                        Byte[] buffer = reader.GetSqlBytes(16).Buffer;                        
                        report.ExtensibleParameter = Encoding.ASCII.GetString(buffer);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new Exception("Cannot read report profile", ex);
            }
            finally
            {
                // The reader is closed even after an exception, so the caller's connection is free
                // for its next command.
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        
        //Save the entity selection
        private void InsertEntityInfoToAdhocQuery(string subscriptionid, string nodelist)
        {
           // Stores the selected entity list in the ad hoc query table, keyed by subscription ID.
           SelectedTreeNodeTable.Insert(nodelist, subscriptionid, m_ConnStr);
        }
        //update the entity selection
        private void UpdateEntityInfoToAdhocQuery(string subscriptionid, string nodelist)
        {
           // Replaces the stored entity list for an existing subscription ID instead of adding a
           // new entry.
           SelectedTreeNodeTable.UpdateByRefKey(nodelist, subscriptionid, m_ConnStr);
        }

        //Get the entity selection
        private string GetEntityInfoFromAdhocQuery(string subscriptionid)
        {
            // Returns the stored entity list for the ID. GetReportSubscription uses it as the
            // profile's Target.
            return SelectedTreeNodeTable.GetSelectedTreeNodeListByReferenceKey(subscriptionid, m_ConnStr);
        }

      /// <summary>
      /// Get the date range from the database
      /// </summary>
      /// <param name="report"></param>
      /// <param name="subid"></param>
        private void SetDataRange(ReportProfile report, string subid)
        {
            try
            {
                // Reuses the shared command on the connection that GetReportSubscription already
                // opened, and replaces its text and parameters.
                m_Scmd.CommandText = "Select RPT_DateFrom, RPT_DateTo from tb_ReportInstance Where RPT_SubscriptionID= @subid";
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = subid;
                SqlDataReader reader = m_Scmd.ExecuteReader();
                // Every instance row is read in turn, so the last row's dates win. For example,
                // with two instance rows, From and To end up holding the second row's values.
                while (reader.HasRows && reader.Read())
                {
                    report.From = reader.GetDateTime(0);
                    report.To = reader.GetDateTime(1);
                }
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is wrapped. Any open reader is not closed on this path.
                throw new Exception("Get date range fail!!", ex);
            }
        }

        public override bool SwitchStatus(ReportProfile report, ProfileStatus status)
        {
            // Only enabling is checked. Any other status goes straight to the base implementation.
            if (status == ProfileStatus.Enable)
            {
                ReportProfile newReport = GetReportSubscription(report.ID, report.Version, ReportType.Schedule);
                // A negative CompareTo means the stored next submit time is already in the past,
                // for example a schedule that was paused and whose next run fell due while it was
                // stopped. That profile is then passed to ResetNextGenerationTime.
                if (newReport.NextSubmitTime.CompareTo(DateTime.Now) < 0)
                {
                    ResetNextGenerationTime(newReport);
                }
            }

            // The base call receives the caller's profile, not the re-read newReport.
            return base.SwitchStatus(report, status);
        }
}
}

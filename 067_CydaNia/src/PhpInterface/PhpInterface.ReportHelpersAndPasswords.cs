/*
 * Password management and report helpers: builds report parameter XML, queries the server's REST
 * endpoints for report data and failed-login or lockout summaries, turns the results into JSON
 * text by string concatenation, and changes or removes user passwords. Every server call forms a
 * Uri from the shared _serverAddress, sends it through velnenorClient, and passes the response to
 * checkTokenFromResponce before its result is examined. The row-based summary methods return their
 * results in an ArrayList with fixed positions rather than a typed object. The password methods
 * report per-user outcomes by writing the shared userResult field as well as through their return
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;

using CydaNia;
using System.Xml;

using Microsoft.Win32;
using System.Security.Cryptography;
using System.Net.Security;
using CydaNia.VELNENORServer;
using CydaNia.VELNENORServer.Types;

namespace PhpInterface
{
    /*!
    * \class PhpInterface
    *
    * \brief PhpInterface
    */
    public partial class PhpInterface
    {
        /// <summary>
        /// Returns the fixed set of message IDs that the failed-login summary queries filter on, as
        /// a new array on every call, so a caller can change the array without affecting later
        /// calls. The list holds 36 IDs, added in blocks that share a leading prefix.
        /// </summary>
        private string[] getFailedLoginMessageID()
        {
            string[]  messageIdArray = null;          

            // A List is used so that IDs can be added one at a time; ToArray below copies them out
            // in the order they were added.
            List<string> msgIdList = new List<string>();
            msgIdList.Add("100013");
            msgIdList.Add("100016");
            msgIdList.Add("100021");
            msgIdList.Add("100022");
            msgIdList.Add("100023");
            msgIdList.Add("100024");

            msgIdList.Add("700018");
            msgIdList.Add("700019");
            msgIdList.Add("700020");
            msgIdList.Add("700021");

            msgIdList.Add("900150");
            msgIdList.Add("900151");
            msgIdList.Add("900152");
            msgIdList.Add("900153");
            msgIdList.Add("900154");
            msgIdList.Add("900155");
            msgIdList.Add("900156");
            msgIdList.Add("900157");
            msgIdList.Add("900161");

            msgIdList.Add("900200");
            msgIdList.Add("900201");
            msgIdList.Add("900202");
            msgIdList.Add("900203");
            msgIdList.Add("900204");
            msgIdList.Add("900205");
            msgIdList.Add("900206");
            msgIdList.Add("900207");

            msgIdList.Add("900250");
            msgIdList.Add("900251");
            msgIdList.Add("900252");
            msgIdList.Add("900253");
            msgIdList.Add("900254");
            msgIdList.Add("900255");
            msgIdList.Add("900256");
            msgIdList.Add("900257");

            msgIdList.Add("900300");

            messageIdArray = msgIdList.ToArray();

            return messageIdArray;
        }

        /// <summary>
        /// Builds the XML parameter document for a report, chosen by tag; only tags 101, 112 and
        /// 116 are handled, and any other tag returns an empty string.
        /// </summary>
        private string getReportParamterXMLString(int tag, string submitReportParam)
        {
            string reportParameterXml = string.Empty;

            // The run time is taken in UTC and formatted without a zone, and the templates below
            // append a literal Z to it, so the value reads as UTC.
            DateTime utcTime = DateTime.UtcNow;
            string sUtcTime = utcTime.ToString("yyyy-MM-dd HH:mm:ss");
                        
            // The Parameters/Parameter/Name/Value layout written here is the layout that
            // GetConsecFailThreshold reads back.
            switch (tag)
            {
                case 101:
                    {
                        // Tag 101 is the only template with a second placeholder;
                        // submitReportParam is placed unchanged inside the @ConsecFailThreshold
                        // Value element. @EnterpriseIndex is always written as 0.
                        reportParameterXml = string.Format(
                        "<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
                        "<Parameters>" +                        
                        "<Parameter>" +
                        "<Name>@LastRunDateTime</Name>" +
                        "<Description>Last Run Date</Description>" +
                        "<Type>DateTime</Type>" +
                        "<Value>{0}Z</Value>" +
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "<Parameter>" +
                        "<Name>@EnterpriseIndex</Name>" +
                        "<Description>Enterprise Index</Description>" +
                        "<Type>Integer</Type>" +
                        "<Value>0</Value>" +
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "<Parameter>" +
                        "<Name>@ConsecFailThreshold</Name>" +
                        "<Description>Consec Fail Threshold</Description>" +
                        "<Type>Integer</Type>" +
                        "<Value>{1}</Value>" +
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "</Parameters>", sUtcTime,submitReportParam);
                    }
                    break;
                case 112:
                    {
                        //Failed Logins Summary
                        reportParameterXml = string.Format(
                        "<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
                        "<Parameters>" +
                        "<Parameter>" +
                        "<Name>@LastRunDateTime</Name>" +
                        "<Description>Last Run Date</Description>" +
                        "<Type>DateTime</Type>" +
                        "<Value>{0}Z</Value>" +
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "</Parameters>", sUtcTime);
                    }
                    break;
                // Holds the same two parameters as the start of tag 101's template, but with
                // @EnterpriseIndex first and without the threshold.
                case 116:
                    {
                        //Secure Device Lockouts
                        reportParameterXml = string.Format(
                        "<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
                        "<Parameters>" +
                        "<Parameter>" +
                        "<Name>@EnterpriseIndex</Name>" +
                        "<Description>Enterprise Index</Description>" +
                        "<Type>Integer</Type>" +
                        "<Value>0</Value>" +
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "<Parameter>" +
                        "<Name>@LastRunDateTime</Name>"+ 
                        "<Description>Last Run Date</Description>"+ 
                        "<Type>DateTime</Type>"+ 
                        "<Value>{0}Z</Value>"+ 
                        "<Range />" +
                        "<IsArray>False</IsArray>" +
                        "</Parameter>" +
                        "</Parameters>", sUtcTime);
                    }
                    break;
            }

            // Empty for an unhandled tag, since no case sets the value.
            return reportParameterXml;
        }

        private string GetConsecFailThreshold(string xmlString)
        {
            string consecFailThreshold = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws on text that is not well-formed XML, so the input must be a complete
            // document.
            xmlDoc.LoadXml(xmlString);

            // Only Parameter elements directly under a root Parameters element are matched;
            // parameters nested any other way are ignored.
            XmlNodeList itemNodeList = xmlDoc.SelectNodes("/Parameters/Parameter");
            if (itemNodeList != null)
            {
                foreach (XmlNode item in itemNodeList)
                {
                    // Each matched Parameter must have a Name child; the Value child is read only
                    // for the matching parameter, and the loop stops at the first match, so a
                    // duplicate name later in the document is never read.
                    string pName = item["Name"].InnerText;
                    if (pName.Equals("@ConsecFailThreshold"))
                    {
                        consecFailThreshold = item["Value"].InnerText;
                        break;
                    }
                }
            }

            return consecFailThreshold;
        }

        /// <summary>
        /// Turns a failed-login report table into a JSON response with one data entry per row and a
        /// generated_time taken from the report's execution time. The table must have
        /// ExecutionDateTime, DeviceName, FailureCount and LastFailDate columns.
        /// </summary>
        private string GetFailedLoginReportDetailView(System.Data.DataTable talbe)
        {
            // The JSON is built by hand: the opening text is closed at the end with "]," and the
            // generated_time member. With an empty table the result is
            // {"response_code":"0000","response_info":{"data":[],"generated_time":""}}.
            string appendString = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";

            string strReportOpenedTime = string.Empty;
            if (talbe.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in talbe.Rows)
                {
                    // generated_time comes from the first row whose ExecutionDateTime is not
                    // empty; once set, later rows never change it.
                    if (strReportOpenedTime.Equals(string.Empty))
                    {
                        if (!string.IsNullOrEmpty(row["ExecutionDateTime"].ToString()))
                        {
                            // The parse, format with Z, and parse again step marks the stored time
                            // as UTC, and DateTime.Parse then turns the Z-suffixed text into the
                            // machine's local time. For example, 10:00:00 becomes 10:00:00Z, which
                            // a UTC+2 machine reads back as 12:00:00, and that value is written
                            // without a zone.
                            DateTime dTime = DateTime.Parse(row["ExecutionDateTime"].ToString());
                            string _strReportOpenedTime = dTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                            DateTime strReportTime = DateTime.Parse(_strReportOpenedTime);
                            strReportOpenedTime = strReportTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                        //"DeviceName", "FailureCount", "LastFailDate"
                    String deviceName = row["DeviceName"].ToString();
                    // Only double quotes are escaped in the device name, by prefixing each with a
                    // backslash.
                    if (!deviceName.Equals(string.Empty))
                    {
                        deviceName = deviceName.Replace("\"", "\\\"");
                    }
                    // FailureCount is written into the JSON unquoted, so the column value is
                    // emitted as a bare number.
                    String failureCount = row["FailureCount"].ToString();

                    string lastFailDate = string.Empty;
                    // LastFailDate goes through the same UTC-to-local conversion as
                    // ExecutionDateTime; a null or empty value gives an empty event_time.
                    if (!string.IsNullOrEmpty(row["LastFailDate"].ToString()))
                    {
                        DateTime loginTime = DateTime.Parse(row["LastFailDate"].ToString());
                        string _lastFailDate = loginTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                        DateTime _loginTime = DateTime.Parse(_lastFailDate);
                        lastFailDate = _loginTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    // Each entry ends with a comma, including the last; the Substring below
                    // removes that final comma once all rows are written.
                    appendString += "{\"event_time\":\"" + lastFailDate +
                        "\",\"device_name\":\"" + deviceName +
                        "\"," +
                        "\"attempts\":" + failureCount +
                        "},";                     
                }

                // Reached only when at least one row was written, so there is always a trailing
                // comma to remove here.
                appendString = appendString.Substring(0, appendString.Length - 1);
            }

            appendString += "]," +
                "\"generated_time\":\"" + strReportOpenedTime + "\"}}";

            return appendString;
        }

        /// <summary>
        /// Turns a log-integrity report table into the same response layout as the failed-login
        /// view, but each data entry holds only an event time and an audit message ID. The table
        /// must have ExecutionDateTime, enum.AuditMessage and EventDateTime columns.
        /// </summary>
        private string GetLogIntegrityReportDetailView(System.Data.DataTable talbe)
        {
            string appendString = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";

            string strReportOpenedTime = string.Empty;
            if (talbe.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in talbe.Rows)
                {

                    // generated_time is taken from the first row with a non-empty
                    // ExecutionDateTime, using the same UTC-to-local conversion as the
                    // failed-login view.
                    if (strReportOpenedTime.Equals(string.Empty))
                    {
                        if (!string.IsNullOrEmpty(row["ExecutionDateTime"].ToString()))
                        {
                            DateTime dTime = DateTime.Parse(row["ExecutionDateTime"].ToString());
                            string _strReportOpenedTime = dTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                            DateTime strReportTime = DateTime.Parse(_strReportOpenedTime);
                            strReportOpenedTime = strReportTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    // The column name contains a dot and is looked up as written; the value is
                    // placed in the JSON without escaping.
                    String enum_AuditMessage = row["enum.AuditMessage"].ToString();

                    string eventDateTime = string.Empty;
                    if (!string.IsNullOrEmpty(row["EventDateTime"].ToString()))
                    {
                        DateTime loginTime = DateTime.Parse(row["EventDateTime"].ToString());
                        string _eventDateTime = loginTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                        DateTime _loginTime = DateTime.Parse(_eventDateTime);
                        eventDateTime = _loginTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    // The trailing comma after the last entry is removed by the Substring that
                    // follows the loop.
                    appendString += "{\"event_time\":\"" + eventDateTime +
                        "\",\"message_id\":\"" + enum_AuditMessage + "\"},";
                }

                appendString = appendString.Substring(0, appendString.Length - 1);
            }

            appendString += "]," +
                "\"generated_time\":\"" + strReportOpenedTime + "\"}}";

            return appendString;
        }

        /// <summary>
        /// Produces exactly the same JSON layout, from the same columns, as
        /// GetLogIntegrityReportDetailView; only the report whose table is passed in differs.
        /// </summary>
        private string GetPolicyTamperingReportDetailView(System.Data.DataTable talbe)
        {
            string appendString = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";

            string strReportOpenedTime = string.Empty;
            if (talbe.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in talbe.Rows)
                {

                    if (strReportOpenedTime.Equals(string.Empty))
                    {
                        if (!string.IsNullOrEmpty(row["ExecutionDateTime"].ToString()))
                        {
                            DateTime dTime = DateTime.Parse(row["ExecutionDateTime"].ToString());
                            string _strReportOpenedTime = dTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                            DateTime strReportTime = DateTime.Parse(_strReportOpenedTime);
                            strReportOpenedTime = strReportTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    // The audit message value becomes message_id, and EventDateTime below becomes
                    // event_time, after the UTC-to-local conversion.
                    String enum_AuditMessage = row["enum.AuditMessage"].ToString();

                    string eventDateTime = string.Empty;
                    if (!string.IsNullOrEmpty(row["EventDateTime"].ToString()))
                    {
                        DateTime loginTime = DateTime.Parse(row["EventDateTime"].ToString());
                        string _eventDateTime = loginTime.ToString("yyyy-MM-dd HH:mm:ssZ");
                        DateTime _loginTime = DateTime.Parse(_eventDateTime);
                        eventDateTime = _loginTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    appendString += "{\"event_time\":\"" + eventDateTime +
                        "\",\"message_id\":\"" + enum_AuditMessage + "\"},";
                }

                appendString = appendString.Substring(0, appendString.Length - 1);
            }

            appendString += "]," +
                "\"generated_time\":\"" + strReportOpenedTime + "\"}}";

            return appendString;
        }

        /// <summary>
        /// Concatenates two byte arrays into a new array whose length is the sum of both; for
        /// example, 3 bytes followed by 2 bytes gives 5 bytes, with the second array starting at
        /// index 3. Both arguments must be non-null.
        /// </summary>
        private static Byte[] Combine(Byte[] first, Byte[] second)
        {
            Byte[] ret = new Byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Fetches one block of a submitted report's data through a GET request to the report's
        /// data endpoint, and returns null when the request fails or the reply does not convert.
        /// </summary>
        private Byte[] GetReportDetailViewByBlock(int submittedReportIndex, int offset, int blockSize)
        {
            Byte[] getByteArray = null;

            // offset and blockSize are passed straight through as query parameters; paging through
            // a report means raising offset between calls.
            string subUrl = string.Format(@"/VELNENORService/report/{0}/data?offset={1}&size={2}", submittedReportIndex, offset, blockSize);
            Uri getUrl = new Uri(_serverAddress, subUrl);

            ServerResponce serverResponce = velnenorClient.RequestUri(getUrl);
            // The token check runs on every reply, including a null one, before the result code is
            // checked.
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {
                VelnenorReportData reportData = VELNENORClient.ConvertFromJson<VelnenorReportData>(serverResponce.Value);
                if (reportData != null)
                {
                    getByteArray = reportData.Data;
                }
            }

            // The Data array from the deserialized reply is returned as the property holds it;
            // null also means the request failed.
            return getByteArray;    
        }

        /// <summary>
        /// Requests one page of per-device failed-login summaries for a time range and message ID
        /// set, and returns an ArrayList holding, in order, the has-next flag (bool), the JSON
        /// entries fragment (string), the total event count (int) and the total row count (int).
        /// The totals stay 0 when the request fails.
        /// </summary>
        private ArrayList GetFailedDeviceLoginsByRows(
           string[] messageIDList, string startTime, string endTime, int startIndex, int rows)
        {
            // Callers read the result by position, so the order of the four Add calls at the end
            // must not change.
            ArrayList getArrayList = new ArrayList();
            string appendString = string.Empty;
            bool hasNext = false;
            
            int eventCountTotallyNum = 0;
            int rowCountTotallyNum = 0;

            String subUrl = string.Format(@"/VELNENORService/logs?action=getdevicesfailedloginsummary");
            Uri getUri = new Uri(_serverAddress, subUrl);

            FailedLoginSummaryQuery failedLoginQuery = new FailedLoginSummaryQuery()
            {
                StartTimeStamp = startTime,
                EndTimeStamp = endTime,
                MessageIDs = messageIDList,
                StartRecord = startIndex,
                MaxRecord = rows
            };

            // The query, including the message ID array and the paging values, is serialized to
            // JSON and sent as the POST body.
            string sendData = VELNENORClient.ConvertToJson(failedLoginQuery);

            ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {
                DeviceFailedLoginInfo deviceFailedLoginInfo = VELNENORClient.ConvertFromJson<DeviceFailedLoginInfo>(serverResponce.Value);
                List<DeviceFailedLogin> deviceFailedLoginList = deviceFailedLoginInfo.DeviceFailedLoginList;
                eventCountTotallyNum = deviceFailedLoginInfo.TotalEventCount;
                rowCountTotallyNum = deviceFailedLoginInfo.TotalRowCount;

                //send signal to check whether has next page
                int num = deviceFailedLoginList.Count;
                // A reply holding exactly one more entry than requested marks that another page
                // exists; for example, with rows = 10, a reply of 11 entries sets hasNext, while a
                // reply of 10 does not.
                if (num == (rows + 1))
                {
                    hasNext = true;
                }
               

                // The reply's list must not be null; its Count is read above without a check.
                if(num > 0)
                {
                    int count = 0;
                    foreach (var deviceFailedLogin in deviceFailedLoginList)
                    {
                        string deviceName = string.Empty;
                        if (deviceFailedLogin.DeviceName != null)
                        {
                            // A null device name becomes an empty string; otherwise only double
                            // quotes are escaped, whereas the group name below goes through
                            // EscapeJsonString.
                            deviceName = deviceFailedLogin.DeviceName.Replace("\"", "\\\"");
                        }


                        // The numeric application index is cast to AgentType, and its enum name is
                        // written; an index with no named member is written as its number.
                        AgentType aType = (AgentType)deviceFailedLogin.ApplicationIndex;
                        string appTypeStr = aType.ToString();

                        // The fragment has no surrounding brackets, and every entry ends with a
                        // comma, including the last one, so the caller must wrap it and remove
                        // that comma.
                        appendString += "{\"device_name\":\"" + deviceName +
                            "\",\"policy\":\"" + EscapeJsonString(deviceFailedLogin.GroupName) + 
                            "\"," +
                            "\"device_id\":\"" + deviceFailedLogin.DeviceID +
                            "\",\"application\":\"" + appTypeStr +
                            "\",\"events\":" + deviceFailedLogin.EventCount +
                            "},";

                        count++;
                        // Stops after rows entries, so the extra entry that signals a next page is
                        // never written; with rows = 0 the check never matches and every entry is
                        // written.
                        if (count == rows)
                        {
                            break;
                        }
                    }
                   
                }
            }
            // The four values are stored as boxed objects and must be cast back to bool, string,
            // int and int.
            getArrayList.Add(hasNext);
            getArrayList.Add(appendString);
            getArrayList.Add(eventCountTotallyNum);
            getArrayList.Add(rowCountTotallyNum);

            return getArrayList;
        }

        /// <summary>
        /// Same paging and result layout as GetFailedDeviceLoginsByRows, but for users: it posts to
        /// the user summary endpoint, and its entries hold user_name, display_name and events.
        /// </summary>
        private ArrayList GetFailedUserLoginsByRows(string[] messageIDList, string startTime, string endTime, int startIndex, int rows)
        {
            ArrayList getArrayList = new ArrayList();
            string appendString = string.Empty;
            bool hasNext = false;

            int eventCountTotallyNum = 0;
            int rowCountTotallyNum = 0;

            String subUrl = string.Format(@"/VELNENORService/logs?action=getusersfailedloginsummary");
            Uri getUri = new Uri(_serverAddress, subUrl);

            FailedLoginSummaryQuery failedLoginQuery = new FailedLoginSummaryQuery()
            {
                StartTimeStamp = startTime,
                EndTimeStamp = endTime,
                MessageIDs = messageIDList,
                StartRecord = startIndex,
                MaxRecord = rows
            };

            string sendData = VELNENORClient.ConvertToJson(failedLoginQuery);

            ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {
                UserFailedLoginInfo userFailedLoginInfo = VELNENORClient.ConvertFromJson<UserFailedLoginInfo>(serverResponce.Value);
                List<UserFailedLogin> userFailedLoginList = userFailedLoginInfo.UserFailedLoginList;
                eventCountTotallyNum = userFailedLoginInfo.TotalEventCount;
                rowCountTotallyNum = userFailedLoginInfo.TotalRowCount;

                //send signal to check whether has next page
                int num = userFailedLoginList.Count;
                // As in the device version, exactly rows + 1 entries in the reply means another
                // page exists.
                if (num == (rows + 1))
                {
                    hasNext = true;
                }

                if(num > 0)
                {
                    int count = 0;
                    foreach (var userFailedLogin in userFailedLoginList)
                    {
                        // User ID and display name go through EscapeJsonString, and the event
                        // count is written as a bare number; each entry ends with a comma.
                        appendString += "{\"user_name\":\"" + EscapeJsonString(userFailedLogin.UserID) + "\"," +
                            "\"display_name\":\"" + EscapeJsonString(userFailedLogin.DisplayName) + "\"," +
                            "\"events\":" + userFailedLogin.EventCount +
                            "},";

                        count++;
                        if (count == rows)
                        {
                            break;
                        }
                    }
                    
                }
              
            }
            // Result positions are: 0 = has next page, 1 = JSON fragment, 2 = total events, 3 =
            // total rows.
            getArrayList.Add(hasNext);
            getArrayList.Add(appendString);
            getArrayList.Add(eventCountTotallyNum);
            getArrayList.Add(rowCountTotallyNum);

            return getArrayList;
        }
        /// <summary>
        /// Requests one page of device lockout audit entries for the given message IDs, and returns
        /// an ArrayList of three values: the has-next flag, the JSON fragment, and the total count
        /// from the reply. Unlike the failed-login methods, it takes no time range and returns no
        /// event total.
        /// </summary>
        private ArrayList GetLockoutDeviceByRows(string[] messageIDList, int startIndex, int rows)
        {
            ArrayList getArrayList = new ArrayList();
            string appendString = string.Empty;
            bool hasNext = false;

            int rowCountTotallyNum = 0;
            string subUrl = string.Format(@"/VELNENORService/logs?action=getdeviceslockoutsummary");
            Uri getUri = new Uri(_serverAddress, subUrl);

            // The query always asks for devices whose status is Disabled; only the message IDs and
            // the paging values come from the caller.
            DeviceStatusLogsQuery deviceStatusLogsQuery = new DeviceStatusLogsQuery()
            {
                DeviceStatus = (int)DeviceStatus.Disabled,
                MessageIDs = messageIDList,
                StartRecord = startIndex,
                MaxRecord = rows
            };

            string sendData = VELNENORClient.ConvertToJson(deviceStatusLogsQuery);

            ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {
                DevicesLockoutInfo devicesLockoutInfo = VELNENORClient.ConvertFromJson<DevicesLockoutInfo>(serverResponce.Value);
                List<SimpleAuditLog> simpleAuditLogList = devicesLockoutInfo.SimpleAuditLogList;
                // As in the other paging methods, a reply with rows + 1 entries sets hasNext, and
                // at most rows entries are written.
                int num = simpleAuditLogList.Count;
                rowCountTotallyNum = devicesLockoutInfo.TotalCount;
                //send signal to check whether has next page
                if (num == (rows + 1))
                {
                    hasNext = true;
                }
               

                if (num > 0)
                {
                    int count = 0;
                    foreach (var simpleAuditLog in simpleAuditLogList)
                    {
                        string deviceName = string.Empty;
                        if (simpleAuditLog.DeviceName != null)
                        {
                            deviceName = simpleAuditLog.DeviceName.Replace("\"", "\\\"");
                        }

                        // ApplicationIndex is nullable here; when it has no value, the application
                        // field is an empty string rather than an enum name.
                        string appTypeStr = string.Empty;
                        if (simpleAuditLog.ApplicationIndex.HasValue)
                        {
                            AgentType aType = (AgentType)simpleAuditLog.ApplicationIndex.Value;
                            appTypeStr = aType.ToString();
                        }
                        
                        string eventDateTime = string.Empty;
                        // The event time is parsed and reformatted without the UTC round trip used
                        // for the DataTable views, so any zone conversion depends only on what the
                        // text itself carries.
                        if (!string.IsNullOrEmpty(simpleAuditLog.EventDateTime))
                        {
                            DateTime getDateTime = DateTime.Parse(simpleAuditLog.EventDateTime);
                            eventDateTime = getDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }


                        appendString += "{\"event_date_time\":\"" + eventDateTime +
                            "\",\"policy\":\"" + EscapeJsonString(simpleAuditLog.GroupName) +
                            "\"," +
                            "\"device_name\":\"" + deviceName +
                            "\",\"device_id\":\"" + simpleAuditLog.DeviceID +
                            "\",\"ip_address\":\"" + simpleAuditLog.ConnectionAddress + "\"," +
                            "\"application\":\"" + appTypeStr + "\"," +
                            "\"user_name\":\"" + EscapeJsonString(simpleAuditLog.UserID) + "\"," +
                            "\"display_name\":\"" + EscapeJsonString(simpleAuditLog.UserDisplayName) + "\"," +
                            "\"message_id\":\"" + simpleAuditLog.MessageID +
                            "\"},";
                       
                        count++;
                        if (count == rows)
                        {
                            break;
                        }
                    }
                    
                }
            }

            // Only three values are added, so position 2 holds the total count here, not an event
            // count.
            getArrayList.Add(hasNext);
            getArrayList.Add(appendString);
            getArrayList.Add(rowCountTotallyNum);

            return getArrayList;
        }

        /// <summary>
        /// Asks the server for only the number of reports with the given tag, and returns 0 when
        /// the request fails.
        /// </summary>
        private int GetReportCount(string reportTag)
        {
            int resultsCount = 0;
            // type=1 and category=2 are fixed in the query, and the tag is inserted as given into
            // the query string.
            string subUrl = string.Format(@"/VELNENORService/report?type=1&countonly=true&tag={0}&category=2", reportTag);
            Uri getReportRequestUri = new Uri(_serverAddress, subUrl);
            
            ServerResponce serverResponce = velnenorClient.RequestUri(getReportRequestUri);
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {                
                // The reply value must be plain integer text; int.Parse throws on anything else.
                resultsCount = int.Parse(serverResponce.Value);               
            }

            return resultsCount;
        }

        /// <summary>
        /// Lists the reports of type 0 and returns the ReportIndex of the first one whose ReportTag
        /// equals the given tag, or 0 when none matches or the request fails.
        /// </summary>
        private int GetReportIndexByTag(int reportTag)
        {
            int selectedReportIndex = 0;

            string subUrl = string.Format(@"/VELNENORService/report?type=0");
            Uri getReportRequestUri = new Uri(_serverAddress, subUrl);

            ServerResponce serverResponce = velnenorClient.RequestUri(getReportRequestUri);
            checkTokenFromResponce(serverResponce);
            if (serverResponce != null && serverResponce.Result == RetCode.OK)
            {
                // The reply must deserialize to a non-null list, because it is enumerated without
                // a check.
                List<VelnenorReport> velnenorReports = VELNENORClient.ConvertFromJson<List<VelnenorReport>>(serverResponce.Value);

                foreach (VelnenorReport report in velnenorReports)
                {
                    if (reportTag == report.ReportTag)
                    {
                        selectedReportIndex = report.ReportIndex;
                        break;
                    }
                }
            }
            return selectedReportIndex;
        }
       
        /// <summary>
        /// Returns a new one-element array holding the device lockout message ID, for use as the
        /// message ID filter of GetLockoutDeviceByRows.
        /// </summary>
        private string[] getDeviceLockoutMessageID()
        {
            string[] messageIDArray = null;
           
            //200408 Device lockout
            List<string> msgIdList = new List<string>();
            msgIdList.Add("200408");

            messageIDArray = msgIdList.ToArray();

            return messageIDArray;
        }

        /// <summary>
        /// Sends one remove-password request per user, one request at a time, and returns true only
        /// if every reply succeeds with the value "true". An empty userList sends nothing and
        /// returns true.
        /// </summary>
        private bool RemoveUserPassword(int groupIndex, int iPasswordType, string newPassword, bool mustLogOn,
            string[] userList, string[] enterpriseIndexList)
        {
            string subUrl = string.Empty;
            // The password is encoded as UTF-16 little-endian bytes (Encoding.Unicode), and the
            // same array is shared by every user in the loop.
            Byte[] bPassword = Encoding.Unicode.GetBytes(newPassword);
            // A groupIndex of -1 selects the endpoint with no group; any other value is placed in
            // the group path.
            if (groupIndex == -1)
            {
                subUrl = string.Format(@"/VELNENORService/user?action=removepassword");
            }
            else
            {
                subUrl = string.Format(@"/VELNENORService/group/{0}/user?action=removepassword", groupIndex);
            }

            Uri getUri = new Uri(_serverAddress, subUrl);

            bool sucsessful = true;
            string domainName = string.Empty;
            string userID = string.Empty;
            // enterpriseIndexList is read at the same index as userList, so it must be at least as
            // long, and each entry must parse as an int.
            for (int i = 0; i < userList.Length; i++)
            {
                // The full name from userList is split into a user ID and a domain name, while
                // DistinguishedName below keeps the unsplit value.
                SplitUserIdDomain(userList[i], out userID, out domainName);

                User user = new User()
                {
                    UserID = userID,
                    GroupIndex = groupIndex,
                    PasswordType = iPasswordType,
                    EnterpriseIndex = int.Parse(enterpriseIndexList[i]),
               
                    ResetPassword = bPassword,
                    DistinguishedName = userList[i],
                    MustChangePassword = mustLogOn,
                    DomainName = domainName
                };

                string sendData = VELNENORClient.ConvertToJson(user);
                ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
                checkTokenFromResponce(serverResponce);
                // The loop stops at the first failure, so users earlier in the list have already
                // been processed on the server while later ones are never sent.
                if (serverResponce == null)
                {
                    sucsessful = false;
                    break;
                }
                else if (serverResponce.Result != RetCode.OK)
                {
                    sucsessful = false;
                    break;
                }
                else if (serverResponce.Value != "true")
                {
                    sucsessful = false;
                    break;
                }
            }
            // No detail about which user failed is returned; the caller sees only false.
            return sucsessful;
       
        }

        /// <summary>
        /// Sends a change-password request for all users in one POST and checks each per-user
        /// reply. It returns true when every user succeeds; otherwise it writes an error summary
        /// into userResult and returns false.
        /// </summary>
        private bool ChangeUserPassword(int groupIndex, int iPasswordType, string newPassword, bool mustLogOn,
            string[] userList, string[] enterpriseIndexList)
        {
            string subUrl = string.Empty;
            Byte[] bPassword = Encoding.Unicode.GetBytes(newPassword);
            if (groupIndex == -1)
            {     
                subUrl = string.Format(@"/VELNENORService/user?action=changepassword");
            }
            else
            {
                subUrl = string.Format(@"/VELNENORService/group/{0}/user?action=changepassword", groupIndex);
            }
           
            Uri getUri = new Uri(_serverAddress, subUrl);

            // Unlike RemoveUserPassword, the users are collected into one list and serialized as a
            // single JSON array, so the server answers for all of them at once.
            List<User> users = new List<User>();
            string domainName = string.Empty;
            string userID = string.Empty;
            for(int i = 0; i < userList.Length; i++)
            {
                SplitUserIdDomain(userList[i], out userID, out domainName);
                User user = new User()
                {
                    UserID = userID,
                    GroupIndex = groupIndex,
                    PasswordType = iPasswordType,
                    EnterpriseIndex = int.Parse(enterpriseIndexList[i]),
              
                    ResetPassword = bPassword,
                    DistinguishedName = userList[i],
                    MustChangePassword = mustLogOn,
                    DomainName=domainName
                };
                users.Add(user);
            }
           
            // One request covers all users, so a null or failed reply returns false without
            // writing userResult.
            string sendData = VELNENORClient.ConvertToJson(users);
            ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
            checkTokenFromResponce(serverResponce);
            if (serverResponce == null)
            {
                return false;
            }
            else if (serverResponce.Result != RetCode.OK)
            {
                return false;
            }

            // The reply value is expected to be a JSON list of per-user results; an empty list
            // leads to false below, again without writing userResult.
            List<ChangePasscodeResponce> responces = VELNENORClient.ConvertFromJson<List<ChangePasscodeResponce>>(serverResponce.Value);
            if (responces.Count > 0)
            {
                string errorDatas = string.Empty;
                bool result = true;
                foreach (var responce in responces)
                {
                    // A user counts as failed if either the success flag is false or the response
                    // code is non-zero.
                    if (!responce.Sucessful || responce.ResponseCode != 0)
                    {
                        string[] substitution_Values = responce.ResponseCodeSubstitutionValues;
                        string errorValues = string.Empty;
                        // The substitution values are quoted and joined with commas; for example,
                        // ["a", "b"] becomes "a","b" inside the brackets, with the trailing comma
                        // removed.
                        if (substitution_Values != null && substitution_Values.Length > 0)
                        {
                            foreach (string substitution_Value in substitution_Values)
                            {
                                errorValues = errorValues + "\"" + substitution_Value + "\"" + ",";
                            }
                            errorValues = errorValues.Substring(0, errorValues.Length - 1);
                        }

                        // Each failed user adds an object with user_id, a numeric response_code
                        // and the substitution list, followed by a comma that is removed after the
                        // loop.
                        errorDatas = errorDatas + "{\"user_id\":\"" + responce.Username + 
                            "\",\"response_code\":" + responce.ResponseCode + ",\"substitution_values\":["+ 
                            errorValues + "]}" + ",";
                        result = false;
                    }                    
                }

                // On full success true is returned, and userResult is left as it was.
                if (result)
                {
                    return true;
                }
                else
                {
                    errorDatas = errorDatas.Substring(0, errorDatas.Length - 1);
                    // The error summary takes the form {"ok":"0","error_data":[...]}, listing only
                    // the failed users.
                    userResult = "{\"ok\":\"0\",\"error_data\":[" + errorDatas + "]}";
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Changes passwords for several users in one request, taking the password type, new
        /// password and must-change flag for each user from the arrays at the same index as
        /// userList. It returns false only when the request itself fails; per-user outcomes are
        /// reported through userResult.
        /// </summary>
        public Boolean BatchChangeUserPassword(int groupIndex, int[] iPasswordType, string[] newPassword, bool[] mustLogOn,
            string[] userList)
        {
            string subUrl = string.Empty;
           
            if (groupIndex == -1)
            {
                subUrl = string.Format(@"/VELNENORService/user?action=changepassword");
            }
            else
            {
                subUrl = string.Format(@"/VELNENORService/group/{0}/user?action=changepassword", groupIndex);
            }

            Uri getUri = new Uri(_serverAddress, subUrl);

            List<User> users = new List<User>();
            string domainName = string.Empty;
            string userID = string.Empty;
            // iPasswordType, newPassword and mustLogOn must each be at least as long as userList.
            for (int i = 0; i < userList.Length; i++)
            {
                SplitUserIdDomain(userList[i], out userID, out domainName);
                // Each user gets their own UTF-16 encoded password bytes, unlike
                // ChangeUserPassword, which shares a single array.
                Byte[] bPassword = Encoding.Unicode.GetBytes(newPassword[i]); 
                // EnterpriseIndex is always 1 here, rather than being taken from the caller.
                User user = new User()
                {
                    UserID = userID,
                     GroupIndex = groupIndex,
                     PasswordType =  iPasswordType[i],
                     EnterpriseIndex = 1,
                     
                    ResetPassword = bPassword,
                     DistinguishedName = userList[i],
                     MustChangePassword = mustLogOn[i],
                      DomainName = domainName
                };
                users.Add(user);
            }

            string sendData = VELNENORClient.ConvertToJson(users);
            ServerResponce serverResponce = velnenorClient.PostUri(getUri, sendData);
            checkTokenFromResponce(serverResponce);
            if (serverResponce == null)
            {
                return false;
            }
            else if (serverResponce.Result != RetCode.OK)
            {
                return false;
            }

            // userResult is first set to the whole serialized reply, and this value remains only
            // if the per-user list below is empty.
            userResult = VELNENORClient.ConvertToJson(serverResponce);
            List<ChangePasscodeResponce> responces = VELNENORClient.ConvertFromJson<List<ChangePasscodeResponce>>(serverResponce.Value);
            // A non-empty list replaces userResult with {"ok":"1"} when all users succeed, or with
            // the ok 0 error summary built the same way as in ChangeUserPassword.
            if (responces.Count > 0)
            {
                string errorDatas = string.Empty;
                bool result = true;
                foreach (var responce in responces)
                {
                    if (!responce.Sucessful || responce.ResponseCode != 0)
                    {
                        string[] substitution_Values = responce.ResponseCodeSubstitutionValues;
                        string errorValues = string.Empty;
                        if (substitution_Values != null && substitution_Values.Length > 0)
                        {
                            foreach (string substitution_Value in substitution_Values)
                            {
                                errorValues = errorValues + "\"" + substitution_Value + "\"" + ",";
                            }
                            errorValues = errorValues.Substring(0, errorValues.Length - 1);
                        }

                        errorDatas = errorDatas + "{\"user_id\":\"" + responce.Username +
                            "\",\"response_code\":" + responce.ResponseCode + ",\"substitution_values\":[" +
                            errorValues + "]}" + ",";
                        result = false;
                    }
                }

                if (result)
                {
                    userResult = "{\"ok\":\"1\"}";
                }
                else
                {
                    errorDatas = errorDatas.Substring(0, errorDatas.Length - 1);
                    userResult = "{\"ok\":\"0\",\"error_data\":[" + errorDatas + "]}";
                }
            }
            // Reached whenever the server replied OK, so true here does not mean that every user's
            // password was changed; callers must check userResult for that.
            return true;
        }
    }
}

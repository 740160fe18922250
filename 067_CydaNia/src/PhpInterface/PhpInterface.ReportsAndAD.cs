/*
 * Serves report, audit-log and directory (Active Directory) requests by calling a remote service
 * through velnenorClient and building JSON reply text by hand from what comes back. Each public
 * method returns a success flag and leaves its JSON reply in the shared userResult field, so a
 * caller must read that field after the call and before the next call overwrites it. Each request
 * URI is _serverAddress plus a relative path, bodies are serialized with
 * VELNENORClient.ConvertToJson, and checkTokenFromResponce is called on each reply before it is
 * inspected. Report content comes back as a binary-serialized DataSet fetched in fixed-size blocks
 * and read through DataSetBinder, which limits the types that can be bound. Most failures become a
 * reply with a numeric response_code or an ok flag of 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CydaNia;
using CydaNia.VELNENORServer;
using CydaNia.VELNENORServer.Types;

namespace PhpInterface
{
    public partial class PhpInterface
    {
        #region public function

        /// <summary>
        /// Builds a paged failed-login report. The header echoes the caller's enterprise, time
        /// range and refresh time, the rows come from GetFailedUserLoginsByRows, and the reply ends
        /// with total and records counts. Returns false only when that call or the casts on its
        /// result throw.
        /// </summary>
        public bool GetFailedUserLogins(string enterprise, string startTime, string endTime, string cmLocalStartDate, string cmLocalEndDate,
            string cmLastRefreshTime, int startIndex, int rows)
        {
            bool getResult = true;
            string[] messageIDList = getFailedLoginMessageID();
            int totalCount = 0;
            int nullCount = 0;
            Boolean bContent = false;
            // The header stops at the open data array so the row fragment can be appended straight
            // after it; the array is closed at the end of the method.
            string UserResultStr = "{\"response_code\":\"0000\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," + "\"enterprise\":\""+enterprise + "\",\"start_time\":\"" + startTime + "\",\"end_time\":\"" + endTime + "\"," +
                "\"cm_start_date\":\"" + cmLocalStartDate + "\",\"cm_end_date\":\"" + cmLocalEndDate + "\"," +
                "\"data\":[";

            try
            {
                // The result list is read by position: index 0 is the next-page flag, 1 the JSON
                // row fragment, 2 the total count and 3 the count emitted as records. Any other
                // layout makes a cast throw, which lands in the catch below.
                ArrayList arraylist = GetFailedUserLoginsByRows(messageIDList, startTime, endTime, startIndex, rows);
                bool hasNextPage = (bool)arraylist[0];
                string userLoginStr = (string)arraylist[1];
                UserResultStr += userLoginStr;
                totalCount += (int)arraylist[2];
                nullCount += (int)arraylist[3];

                // bContent records whether any rows were appended, so that the trailing separator
                // is trimmed only in that case.
                if (!userLoginStr.Equals(string.Empty))
                {
                    bContent = true;
                }
            }
            catch (Exception e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to GetFailedUserLogins with exception: {0}", e));
                getResult = false;
                bContent = false;
                totalCount = 0;
                // The reply is rebuilt from scratch with code 2011, so any fragment appended
                // before the exception is dropped and data ends up empty with a total of 0.
                UserResultStr = "{\"response_code\":\"2011\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," + "\"enterprise\":\"" + enterprise + "\",\"start_time\":\"" + startTime + "\",\"end_time\":\"" + endTime + "\"," +
                "\"cm_start_date\":\"" + cmLocalStartDate + "\",\"cm_end_date\":\"" + cmLocalEndDate + "\"," +
                "\"data\":[";
            }

            if (bContent)
            {
                // Drops the last character, which is the separator after the final row:
                // "[{..},{..}," becomes "[{..},{..}" before "]" is added. On an empty fragment
                // this would cut the '[' instead, which is why it runs only when there is content.
                UserResultStr = UserResultStr.Substring(0, UserResultStr.Length - 1);
            }

            // Closes the data array and adds the counts as bare JSON numbers. For a total of 12
            // and records of 3, the tail is ],"total":12,"records":3}.
            UserResultStr += "],\"total\":" + totalCount + ",\"records\":" + nullCount + "}";
            // userResult is the output field that every public method here writes; the returned
            // bool only signals success.
            userResult = UserResultStr;
            return getResult;
        }

        /// <summary>
        /// Same shape as GetFailedUserLogins, but for device lockouts. Rows come from
        /// GetLockoutDeviceByRows, the header carries only refresh time and enterprise, and the
        /// tail has only total. Failure yields code 2010 with an empty data array.
        /// </summary>
        public bool GetLockoutDevice(string enterprise, string cmLastRefreshTime, int startIndex, int rows)
        {
            bool getResult = true;
            string[] messageIDList = getDeviceLockoutMessageID();

            int totalCount = 0;
            Boolean bContent = false;
            string UserResultStr = "{\"response_code\":\"0000\",\"last_refresh_time\":\""+cmLastRefreshTime+"\","+
                "\"enterprise\":\"" + enterprise + "\"," +
                "\"data\":[";

            try
            {
                // Index 0 is the next-page flag, 1 the row fragment ending in a separator, and 2
                // the total count; only 1 and 2 reach the reply.
                ArrayList arraylist = GetLockoutDeviceByRows(messageIDList, startIndex, rows);
                bool hasNextPage = (bool)arraylist[0];
                string deviceLockoutStr = (string)arraylist[1];
                UserResultStr += deviceLockoutStr;
                totalCount += (int)arraylist[2];

                if (!deviceLockoutStr.Equals(string.Empty))
                {
                    bContent = true;
                }
            }
            catch (Exception e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to GetLockoutDevice with exception: {0}", e));
                getResult = false;
                bContent = false;
                totalCount = 0;
                // Replaces any partly built reply so that a failure never leaks half-appended
                // rows.
                UserResultStr = "{\"response_code\":\"2010\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," +
                "\"enterprise\":\"" + enterprise + "\"," +
                "\"data\":[";
            }
            // Removes the separator after the last row; this is skipped when nothing was appended,
            // so the opening bracket stays.
            if (bContent)
            {
                UserResultStr = UserResultStr.Substring(0, UserResultStr.Length - 1);
            }

            UserResultStr += "],\"total\":" + totalCount +  "}";
            userResult = UserResultStr;
            return getResult;
        }

        /// <summary>
        /// Returns one page of device lockouts inside response_info, with a next_page flag instead
        /// of a total. Unlike GetLockoutDevice, it echoes no enterprise or refresh time, and on
        /// failure the whole reply becomes code 2004 with a null response_info.
        /// </summary>
        public bool GetLockoutDeviceDetail(int startIndex, int rows)
        {
            bool getResult = true;
            string[] messageIDList = getDeviceLockoutMessageID();
            bool hasNextPage = true;
            string responce = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";
            try
            {
                ArrayList arraylist = GetLockoutDeviceByRows(messageIDList, startIndex, rows);
                hasNextPage = (bool)arraylist[0];
                string deviceLockoutStr = (string)arraylist[1];
                responce += deviceLockoutStr;
                // Trims the trailing separator of the last row only when rows exist, keeping "["
                // intact for an empty page.
                if (!deviceLockoutStr.Equals(string.Empty))
                {
                    responce = responce.Substring(0, responce.Length - 1);
                }
                // bool.ToString gives "True" or "False"; lower-casing it yields the JSON literals
                // true or false.
                responce += "],\"next_page\":" + hasNextPage.ToString().ToLower() + "}}";
            }
            catch (Exception e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to GetLockoutDeviceDetail with exception: {0}", e));
                getResult = false;
                responce = "{\"response_code\":\"2004\",\"response_info\":null}";
            }

            userResult = responce;
            return getResult;
        }

        /// <summary>
        /// Fetches one page of failed-login audit records for either a device or a user by posting
        /// a FailedLoginLogQuery. A queryType of "getFailedDeviceLoginsDetail" treats queryName as
        /// a device ID; any other value treats it as a user name. A null response gives code 2003
        /// and a non-OK result gives 2004, both with a false return.
        /// </summary>
        public bool GetEventDetail(string startTime, string endTime, string queryType, bool isTotal, string queryName, int startIndex, int rows)
        {
            string userResultStr = string.Empty;
            bool getResult = true;
            string deviceID = string.Empty;
            string userName = string.Empty;
            Boolean isDevice = false;
            if (queryType.Equals("getFailedDeviceLoginsDetail"))
            {
                deviceID = queryName;
                isDevice = true;
            }
            else
            {
                userName = queryName;
            }

            string apiUri = string.Format("/VELNENORService/logs?action=getfailedloginlogs");
            Uri uri = new Uri(_serverAddress, apiUri);
            string[] messageIDList = getFailedLoginMessageID();

            // Only one of DeviceID and UserID is filled, and IsDevice tells the server which one
            // applies; IsTotal is passed through as given.
            FailedLoginLogQuery slQuery = new FailedLoginLogQuery();
            slQuery.StartTimeStamp = startTime;
            slQuery.EndTimeStamp = endTime;
            slQuery.MessageIDs = messageIDList;
            slQuery.StartRecord = startIndex;
            slQuery.MaxRecord = rows;
            slQuery.DeviceID = deviceID;
            slQuery.UserID = userName;
            slQuery.IsDevice = isDevice;
            slQuery.IsTotal = isTotal;
            
            string requestBody = VELNENORClient.ConvertToJson(slQuery);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            
            if (response != null)
            {
                if (response.Result == ServerResult.OK)
                {
                    bool hasNextPage = false;
                    List<SimpleAuditLog> slList = VELNENORClient.ConvertFromJson<List<SimpleAuditLog>>(response.Value);
                    int recordCount = slList.Count;
                    // Exactly rows+1 records is taken to mean another page exists. For example,
                    // rows of 20 with 21 records gives next_page true, while 20 or fewer gives
                    // false.
                    if (recordCount == (rows + 1))
                    {
                        hasNextPage = true;
                    }
                    userResultStr = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";
                    if (recordCount > 0)
                    {
                        int count = 0;
                        foreach (SimpleAuditLog sl in slList)
                        {
                            string device_name = string.Empty;
                            // Device names get their double quotes backslash-escaped here, and
                            // group, user and display names go through EscapeJsonString; the other
                            // fields are inserted as they are.
                            if (sl.DeviceName != null)
                            {
                                device_name = sl.DeviceName.Replace("\"", "\\\"");
                            }

                            string app = string.Empty;
                            // The index is cast to AgentType and its enum name is emitted; a
                            // number with no matching member prints as digits, because
                            // Enum.ToString falls back to the numeric value.
                            if (sl.ApplicationIndex.HasValue)
                            {
                                AgentType agentType = (AgentType)sl.ApplicationIndex.Value;
                                app = agentType.ToString();
                            }

                            string eventTime = string.Empty;
                            // The stamp is reparsed and rewritten as yyyy-MM-dd HH:mm:ss.
                            // DateTime.Parse throws on text it can't read, and nothing in this
                            // method catches it, so the exception reaches the caller.
                            if (!string.IsNullOrEmpty(sl.EventDateTime))
                            {
                                DateTime dtTemp = DateTime.Parse(sl.EventDateTime);
                                eventTime = dtTemp.ToString("yyyy-MM-dd HH:mm:ss");
                            }

                            userResultStr += "{\"event_date_time\":\"" + eventTime + "\",\"policy\":\"" + EscapeJsonString(sl.GroupName) + "\"," +
                                "\"device_name\":\"" + device_name + "\",\"device_id\":\"" + sl.DeviceID + "\",\"ip_address\":\"" + sl.ConnectionAddress + "\"," +
                                "\"application\":\"" + app + "\",\"user_name\":\"" + EscapeJsonString(sl.UserID) + "\"," +
                                "\"display_name\":\"" + EscapeJsonString(sl.UserDisplayName) + "\",\"message_id\":\"" + sl.MessageID + "\"},";
                            count++;
                            // Stops after rows items so that the look-ahead record which set
                            // hasNextPage is not written; with 21 records and rows of 20, only the
                            // first 20 appear.
                            if (count == rows)
                            {
                                break;
                            }
                        }
                        // Removes the comma after the last row object; this is reached only when
                        // at least one row was written.
                        userResultStr = userResultStr.Substring(0, userResultStr.Length - 1);
                    }
                    userResultStr += "],\"next_page\":" + hasNextPage.ToString().ToLower() + "}}";
                }
                else
                {
                    userResultStr = "{\"response_code\":\"2004\",\"response_info\":null}";
                    getResult = false;
                }
            }
            else
            {
                userResultStr = "{\"response_code\":\"2003\",\"response_info\":null}";
                getResult = false;
            }
            
            userResult = userResultStr;
            return getResult;
        }

        /// <summary>
        /// Builds the report summary with one entry per report kind: tag 101 is listed as
        /// failed_login, 112 as log_integrity and 116 as policy_tampering, each with its count from
        /// GetReportCount. If any of the three counts throws, the whole reply becomes code 2009
        /// with data null, so partial counts are never returned.
        /// </summary>
        public bool GetReport(string enterprise, string cmLastRefreshTime)
        {
            bool getResult = true;
            string tag_1 = "101";
            string tag_2 = "112";
            string tag_3 = "116";
            string userResultStr = string.Empty;
            try
            {
                int TotalCount1 = GetReportCount(tag_1);
                int TotalCount2 = GetReportCount(tag_2);
                int TotalCount3 = GetReportCount(tag_3);
                userResultStr = "{\"response_code\":\"0000\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," +
                    "\"enterprise\":\"" + enterprise + "\"," +
                    "\"data\":[";
                // The entries and all closing brackets are written in one literal, so this reply
                // has no trailing separator to trim; the counts go in as bare numbers.
                userResultStr += "{\"name\":\"failed_login\",\"tag\":\"" + tag_1 + "\",\"count\":" + TotalCount1 + "}," +
                    "{\"name\":\"log_integrity\",\"tag\":\"" + tag_2 + "\",\"count\":" + TotalCount2 + "}," +
                    "{\"name\":\"policy_tampering\",\"tag\":\"" + tag_3 + "\",\"count\":" + TotalCount3 + "}]}";
            }
            catch (Exception e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to GetReport with exception: {0}", e));
                getResult = false;
                userResultStr = "{\"response_code\":\"2009\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," + "\"enterprise\":\"" + enterprise + "\",\"data\":null}";
            }
            userResult = userResultStr;
            return getResult;
        }

        /// <summary>
        /// Lists the submitted runs of one report kind, paged by startIndex and rows in the query
        /// string. Each run yields its generated time plus submitted_report_index, file_length and
        /// status as bare numbers. A missing token gives code 2002, a null response 2003 and a
        /// non-OK result 2004.
        /// </summary>
        public bool GetReportDetail(int tag, int startIndex, int rows)
        {
            bool getResult = true;
            string responceStr = string.Empty;
            string apiUri = string.Format("/VELNENORService/report?type=1&tag={0}&category=2&startrecord={1}&maxrecord={2}", tag, startIndex, rows);
            Uri uri = new Uri(_serverAddress, apiUri);

            // Only this method checks _token itself; without a token it answers at once and sends
            // no request.
            if (string.IsNullOrEmpty(_token))
            {
                responceStr = "{\"response_code\":\"2002\",\"response_info\":null}";
                getResult = false;
            }
            else
            {
                // This is the only request in this code sent with RequestUri, carrying no body;
                // the paging values travel in the URI.
                ServerResponce response = velnenorClient.RequestUri(uri);
                checkTokenFromResponce(response);
                if (response != null)
                {
                    if (response.Result == ServerResult.OK)
                    {
                        List<VelnenorSubmittedReport> velnenorSubmittedReportList = VELNENORClient.ConvertFromJson<List<VelnenorSubmittedReport>>(response.Value);
                        responceStr = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";
                        if (velnenorSubmittedReportList.Count > 0)
                        {
                            string generatedTime = string.Empty;
                            string consecfailthreshold = string.Empty;
                            foreach (VelnenorSubmittedReport submittedReport in velnenorSubmittedReportList)
                            {
                                // Both values are reset for each run so that one run's value can't
                                // carry over to the next when a timestamp is missing or the tag is
                                // not 101.
                                consecfailthreshold = string.Empty;
                                generatedTime = string.Empty;
                                if (!string.IsNullOrEmpty(submittedReport.FinishedTimestamp))
                                {
                                    DateTime dtTemp = DateTime.Parse(submittedReport.FinishedTimestamp);
                                    generatedTime = dtTemp.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                // Only failed-login reports (tag 101) carry a consecutive-failure
                                // threshold, read from the run's ReportParameters; other tags emit
                                // an empty string.
                                if (tag == 101)
                                {
                                    consecfailthreshold = GetConsecFailThreshold(submittedReport.ReportParameters);
                                }
                                responceStr += "{\"generated_time\":\"" + generatedTime + "\"," +
                                    "\"submitted_report_index\":" + submittedReport.SubmittedReportIndex + ",";
                                responceStr += "\"file_length\":" + submittedReport.FileLength + "," +
                                    "\"status\":" + submittedReport.Status + "," +
                                    "\"consecutive_unsuccessful_logons\":\"" + consecfailthreshold + "\"},";
                            }
                            // Drops the comma after the last run's object; this runs only when the
                            // list had entries.
                            responceStr = responceStr.Substring(0, responceStr.Length - 1);
                        }
                        // Closes the data array, response_info and the outer object; this reply
                        // has no paging flag.
                        responceStr += "]}}";
                    }
                    else
                    {
                        responceStr = "{\"response_code\":\"2004\",\"response_info\":null}";
                        getResult = false;
                    }
                }
                else
                {
                    responceStr = "{\"response_code\":\"2003\",\"response_info\":null}";
                    getResult = false;
                }
            }

            userResult = responceStr;
            return getResult;
        }

        /// <summary>
        /// Downloads one submitted report's content in blocks, joins them, deserializes the bytes
        /// as a DataSet and renders its first table with the builder chosen by tag. fileLength only
        /// decides when to stop asking for blocks; the bytes received are not checked against it.
        /// Code 2006 means no bytes were gathered, 2007 a null DataSet or first table, and 2008 a
        /// tag other than 101, 112 or 116.
        /// </summary>
        public bool GetReportDetailView(int tag, int submittedReportIndex, int fileLength)
        {
            bool getResult = true;
            Boolean hasNext = true;
            // Each request asks for 65536 bytes starting at startIndex.
            int blockLen = 64*1024;
            int startIndex = 0;
            byte[] TotalBlock = null;
            string responceStr = string.Empty;
            // hasNext starts true, so at least one block is requested even when fileLength is 0.
            // With a fileLength of 150000, requests start at 0, 65536 and 131072; after the third,
            // startIndex is 196608, which is at least 150000, so the loop ends after three calls.
            while (hasNext)
            {
                try
                {
                    byte[] blockBytes = GetReportDetailViewByBlock(submittedReportIndex, startIndex, blockLen);
                    if (TotalBlock == null)
                    {
                        TotalBlock = blockBytes;
                    }
                    else
                    {
                        // Later blocks are handed with the bytes so far to Combine, and its result
                        // replaces them, keeping request order.
                        TotalBlock = Combine(TotalBlock, blockBytes);
                    }
                    startIndex += blockLen;
                    if (startIndex >= fileLength)
                    {
                        hasNext = false;
                    }
                }
                catch (Exception e)
                {
                    MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[BelroVel] Failed to GetReportDetailView with exception: {0}", e));
                    getResult = false;
                    responceStr = "{\"response_code\":\"2005\",\"response_info\":null}";
                    // A failed block ends the loop; any bytes gathered before it still go on to
                    // deserialization below, whose outcome replaces this reply.
                    break;
                }
            }
            if (TotalBlock != null)
            {
                // The binder makes Deserialize throw SerializationException for any type outside
                // its list. That call is outside the try above, so such an exception, like one
                // from a malformed stream, goes to the caller.
                IFormatter formatter = new BinaryFormatter { Binder = new DataSetBinder() };
                // The stream is read-only over the joined bytes.
                MemoryStream stream = new MemoryStream(TotalBlock, false);
                DataSet ds = (DataSet)formatter.Deserialize(stream);
                if (ds != null && ds.Tables[0] != null)
                {
                    // tag picks the builder for the first table, and that builder's return value
                    // becomes the whole reply unchanged.
                    switch (tag)
                    {
                        case 101:
                            responceStr = GetFailedLoginReportDetailView(ds.Tables[0]);
                            break;
                        case 112:
                            responceStr = GetLogIntegrityReportDetailView(ds.Tables[0]);
                            break;
                        case 116:
                            responceStr = GetPolicyTamperingReportDetailView(ds.Tables[0]);
                            break;
                        default:
                            getResult = false;
                            responceStr = "{\"response_code\":\"2008\",\"response_info\":null}";
                            break;
                    }
                }
                else
                {
                    getResult = false;
                    responceStr = "{\"response_code\":\"2007\",\"response_info\":null}";
                }
            }
            else
            {
                getResult = false;
                responceStr = "{\"response_code\":\"2006\",\"response_info\":null}";
            }
            userResult = responceStr;
            return getResult;
        }

        /// <summary>
        /// Queues a new run of the report kind given by tag. The tag is mapped to a report index by
        /// GetReportIndexByTag, and the caller's parameter string is passed through
        /// getReportParamterXMLString. The reply is {"ok":"1"} or {"ok":"0"} and mirrors the
        /// returned bool.
        /// </summary>
        public bool SubmitReport(int tag, string submitReportParam)
        {
            bool submitReportResult = false;
            string responceStr = string.Empty;

            string apiUri = string.Format("/VELNENORService/report?action=addsubmit");
            Uri uri = new Uri(_serverAddress, apiUri);
            int reportIndex = GetReportIndexByTag(tag);
            SubmitReportRequest srr = new SubmitReportRequest();
            srr.ReportIndex = reportIndex;
            srr.TargetEnterprise = 1;
            srr.ScheduledIndex = -1;
            srr.ReportParameters = getReportParamterXMLString(tag, submitReportParam);
            
            string requestBody = VELNENORClient.ConvertToJson(srr);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            
            if (response != null && response.Result == ServerResult.OK)
            {
                // bool.Parse accepts True or False in any letter case and throws FormatException
                // on anything else, which this method does not catch.
                submitReportResult = bool.Parse(response.Value);
            }

            if (submitReportResult)
            {
                responceStr = "{\"ok\":\"1\"}";
            }
            else
            {
                responceStr = "{\"ok\":\"0\"}";
            }

            userResult = responceStr;
            return submitReportResult;
        }

        /// <summary>
        /// Deletes submitted report runs given as a comma-separated list of indexes, posting each
        /// index in turn as the raw request body. A null or empty argument sends nothing and yields
        /// false with an empty reply.
        /// </summary>
        public bool DeleteReport(string submittedReportIndex)
        {
            bool deleteResult = false;
            string responceStr = string.Empty;

            if (!string.IsNullOrEmpty(submittedReportIndex))
            {
                // Pieces are sent exactly as split, so spaces around commas stay in each body.
                string[] indexList = submittedReportIndex.Split(',');
                if (indexList.Length > 0)
                {
                    Uri uri = new Uri(_serverAddress, "/VELNENORService/report?action=delsubmit");
                    foreach (string index in indexList)
                    {
                        ServerResponce response = velnenorClient.PostUri(uri, index);
                        checkTokenFromResponce(response);
                        if (response != null)
                        {
                            if (response.Result == ServerResult.OK)
                            {
                                deleteResult = bool.Parse(response.Value);
                                // A false reply stops at once with code 3001, and later indexes
                                // are not sent; nothing here reverts deletions already made.
                                if (!deleteResult)
                                {
                                    responceStr = "{\"response_code\":\"3001\",\"response_info\":null}";
                                    break;
                                }
                            }
                            else
                            {
                                // A non-OK or missing reply sets an error code, but the loop goes
                                // on, so deleteResult ends up reflecting the last index processed.
                                // For example, with "4,5", where 4 gets no response and 5
                                // succeeds, the reply is code 0000.
                                responceStr = "{\"response_code\":\"2004\",\"response_info\":null}";
                                deleteResult = false;
                            }
                        }
                        else
                        {
                            responceStr = "{\"response_code\":\"2003\",\"response_info\":null}";
                            deleteResult = false;
                        }
                    }
                }
            }

            // Success replaces any error code set earlier in the loop.
            if (deleteResult)
            {
                responceStr = "{\"response_code\":\"0000\",\"response_info\":{\"ok\":\"1\"}}";
            }

            userResult = responceStr;
            return deleteResult;
        }

        /// <summary>
        /// Asks the service to test a connection to the given directory server with the supplied
        /// credentials. Any OK result counts as success; the response value is not read, and the
        /// reply is only the ok flag.
        /// </summary>
        public bool ADConnectTest(string adHost, int adPort, string adUser, string adPassword)
        {
            string responceStr = string.Empty;
            bool requestResult = true;

            string apiUri = string.Format("/VELNENORService/tmcm/general/adoperation?action=connectiontest");
            Uri uri = new Uri(_serverAddress, apiUri);

            ADServerInfo adServerInfo = new ADServerInfo();
            adServerInfo.HostName = adHost;
            adServerInfo.PortNumber = adPort;
            adServerInfo.UserName = adUser;
            adServerInfo.Password = adPassword;

            string requestBody = VELNENORClient.ConvertToJson(adServerInfo);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            if (response != null)
            {
                if (response.Result == ServerResult.OK)
                {
                    responceStr = "{\"ok\":\"1\"}";
                }
                else
                {
                    responceStr = "{\"ok\":\"0\"}";
                    requestResult = false;
                }
            }
            else
            {
                responceStr = "{\"ok\":\"0\"}";
                requestResult = false;
            }

            userResult = responceStr;
            return requestResult;
        }

        /// <summary>
        /// Fetches the directory group tree as a flat, ordered node list and rewrites it as nested
        /// JSON in which each node holds its children in a CHILD array. Nesting is derived from the
        /// level GetTreeNodeLevel returns for each NodeIndex, compared with the previous node's
        /// level. A failed or missing response, or an empty list, yields {"data":[]}; only the
        /// failures return false.
        /// </summary>
        public bool GetADGroupTree(string adHost, int adPort, string adUser, string adPassword)
        {
            string responceStr = "{\"data\":[";
            bool requestResult = true;

            string apiUri = string.Format("/VELNENORService/tmcm/general/adoperation?action=getgrouptree");
            Uri uri = new Uri(_serverAddress, apiUri);

            ADServerInfo adServerInfo = new ADServerInfo();
            adServerInfo.HostName = adHost;
            adServerInfo.PortNumber = adPort;
            adServerInfo.UserName = adUser;
            adServerInfo.Password = adPassword;

            string requestBody = VELNENORClient.ConvertToJson(adServerInfo);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            if (response != null)
            {
                if (response.Result == ServerResult.OK)
                {
                    List<ADTreeNode> adTreeNodeList = VELNENORClient.ConvertFromJson<List<ADTreeNode>>(response.Value);
                    if (adTreeNodeList.Count > 0)
                    {
                        // level is the previous node's depth and starts at 0, so a first node at
                        // level 1 opens without a leading comma. childrencount counts the nodes
                        // opened by going deeper that the level-drop branch has not yet closed.
                        int level = 0;
                        int childrencount = 0;
                        int recordCount = 0;
                        foreach (ADTreeNode node in adTreeNodeList)
                        {
                            string nodeIndex = node.NodeIndex;
                            string guidString = string.Empty;
                            int currentLevel = GetTreeNodeLevel(nodeIndex);
                            int levelDiff = currentLevel - level;
                            // Level-1 nodes share one fixed GUID string; deeper nodes get the
                            // running node number zero-padded to 12 digits in the last group. For
                            // example, the sixth node (recordCount 5) ends in -000000000005.
                            if (currentLevel == 1)
                            {
                                guidString = "00000000-0000-0000-0000-000000000000";
                            }
                            else
                            {
                                guidString = "00000000-0000-0000-0000-" + string.Format("{0:D12}", recordCount);
                            }
                            // Going deeper opens the node inside the previous node's CHILD array.
                            // Only the sign of the difference is used, so exactly one node is
                            // opened whatever its size.
                            if (levelDiff > 0)
                            {
                                responceStr += "{\"NAME\":\"" + node.DisplayName + "\",\"GUID\":\"" + guidString + "\",\"node_id\":\"" + node.NodeID + "\"," +
                                    "\"drill_down\":\"" + node.DrillDown.ToString().ToLower() + "\",\"type\":\"" + node.Type + "\"," +
                                    "\"CHILD\":[";
                                childrencount++;
                            }
                            else if (levelDiff == 0)
                            {
                                // A sibling first closes the previous node's CHILD array and
                                // object, then opens the new node after a comma.
                                responceStr += "]},{\"NAME\":\"" + node.DisplayName + "\",\"GUID\":\"" + guidString + "\",\"node_id\":\"" + node.NodeID + "\"," +
                                    "\"drill_down\":\"" + node.DrillDown.ToString().ToLower() + "\",\"type\":\"" + node.Type + "\"," +
                                    "\"CHILD\":[";
                            }
                            else if (levelDiff < 0)
                            {
                                // Climbing up closes the previous node, then one more node per
                                // level climbed. For levels 1,2,2,1 (A,B,C,D): A and B open, C
                                // closes B and opens, and D writes ]} for C and ]} for A before
                                // opening; the final loop then closes D.
                                responceStr += "]}";
                                for (int i = levelDiff; i < 0; i++)
                                {
                                    responceStr += "]}";
                                    childrencount--;
                                }
                                responceStr += ",{\"NAME\":\"" + node.DisplayName + "\",\"GUID\":\"" + guidString + "\",\"node_id\":\"" + node.NodeID + "\"," +
                                    "\"drill_down\":\"" + node.DrillDown.ToString().ToLower() + "\",\"type\":\"" + node.Type + "\"," +
                                    "\"CHILD\":[";
                            }
                            level = currentLevel;
                            recordCount++;
                        }
                        // Closes the nodes still counted as open after the last node has been
                        // written.
                        for (int i = 0; i < childrencount; i++)
                        {
                            responceStr += "]}";
                        }
                    }
                }
                else
                {
                    requestResult = false;
                }
            }
            else
            {
                requestResult = false;
            }

            // Closes the data array and the outer object; on failure this yields {"data":[]}.
            responceStr += "]}";

            userResult = responceStr;
            return requestResult;
        }

        /// <summary>
        /// Returns one page of the users in a directory group, turning the caller's zero-based
        /// offset into the service's page number. The reply holds the service's total user count
        /// and the page's users. When PageUsers is null, the reply stays an empty string even
        /// though the method returns true.
        /// </summary>
        public bool GetADGroupUsers(string adHost, int adPort, string adUser, string adPassword, string nodeID, string nodeType, int startIndex, int rows)
        {
            string responceStr = string.Empty;
            bool requestResult = true;

            // Integer division maps an offset to its page: startIndex 40 with rows 20 gives page
            // 3, and 45 also gives page 3. A rows value of 0 throws DivideByZeroException.
            int pageIndex = startIndex / rows + 1;

            // The node ID goes into the URL path as the Base64 of its UTF-8 bytes.
            string originNodeID = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(nodeID));

            string apiUri = string.Format("/VELNENORService/tmcm/general/adgroup/{0}/users?type={1}&page={2}&pagesize={3}&refresh=false", originNodeID, nodeType, pageIndex, rows);
            Uri uri = new Uri(_serverAddress, apiUri);

            ADServerInfo adServerInfo = new ADServerInfo();
            adServerInfo.HostName = adHost;
            adServerInfo.PortNumber = adPort;
            adServerInfo.UserName = adUser;
            adServerInfo.Password = adPassword;

            string requestBody = VELNENORClient.ConvertToJson(adServerInfo);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            if (response != null)
            {
                if (response.Result == ServerResult.OK)
                {
                    ADGroupUsers userList = VELNENORClient.ConvertFromJson<ADGroupUsers>(response.Value);
                    if (userList.PageUsers != null)
                    {
                        responceStr = "{\"total\":" + userList.TotalUserCount + ",\"data\":[";

                        if (userList.PageUsers.Count > 0)
                        {
                            foreach (ADUser user in userList.PageUsers)
                            {
                                // user_id is built by JoinUserIdDomain from the user ID and
                                // domain; names, email and employee ID are inserted as they are.
                                responceStr += "{\"user_id\":\"" + JoinUserIdDomain(user.UserID, user.DomainName, true) + "\",\"first_name\":\"" + user.FirstName + "\"," +
                                    "\"last_name\":\"" + user.LastName + "\",\"email\":\"" + user.EMail + "\"," +
                                    "\"employee_id\":\"" + user.EmployeeID + "\"},";
                            }
                            // Drops the comma after the last user; this runs only for a non-empty
                            // page.
                            responceStr = responceStr.Substring(0, responceStr.Length - 1);
                        }
                        responceStr += "]}";
                    }
                }
                else
                {
                    requestResult = false;
                }
            }
            else
            {
                requestResult = false;
            }

            userResult = responceStr;
            return requestResult;
        }

        /// <summary>
        /// Imports directory users into the enterprise from parallel arrays, where position i of
        /// each array describes the same user. The service answers with the users that failed: an
        /// empty list gives ok 1, otherwise the reply is ok 0 with each failed user_id and
        /// error_code.
        /// </summary>
        public bool ImportADUsersToEnterprise(string adHost, int adPort, string adUser, string adPassword, string[] userList,
            string[] firstNameList, string[] lastNameList, string[] emailList, string[] employeeIDList)
        {
            string responceStr = string.Empty;
            bool requestResult = true;
            int userCount = userList.Length;

            List<ADUser> userArray = new List<ADUser>();

            // All five arrays must be non-empty and of equal length; otherwise no user is added,
            // yet the request below is still sent with an empty Users list. A null userList throws
            // at its Length, and the other arrays are touched only when userList is non-empty.
            if (userCount > 0 && userCount == firstNameList.Length && userCount == lastNameList.Length 
                && userCount == emailList.Length && userCount == employeeIDList.Length)
            {
                for (int i = 0; i < userCount; i++)
                {
                    string domainName = string.Empty;
                    string user_ID = string.Empty;
                    // Each userList entry holds user ID and domain together; SplitUserIdDomain
                    // separates them into the two ADUser fields.
                    SplitUserIdDomain(userList[i], out user_ID, out domainName);
                    ADUser user = new ADUser();
                    user.UserID = user_ID;
                    user.FirstName = firstNameList[i];
                    user.LastName = lastNameList[i];
                    user.EMail = emailList[i];
                    user.EmployeeID = employeeIDList[i];
                    user.DomainName = domainName;
                    userArray.Add(user);
                }
            }


            ADServerInfo adServerInfo = new ADServerInfo();
            adServerInfo.HostName = adHost;
            adServerInfo.PortNumber = adPort;
            adServerInfo.UserName = adUser;
            adServerInfo.Password = adPassword;

            ImportADUser importUsers = new ImportADUser();
            importUsers.ServerInfo = adServerInfo;
            importUsers.Users = userArray;

            string apiUri = string.Format("/VELNENORService/tmcm/general/adduser?importusers=1");
            Uri uri = new Uri(_serverAddress, apiUri);

            string requestBody = VELNENORClient.ConvertToJson(importUsers);
            ServerResponce response = velnenorClient.PostUri(uri, requestBody);
            checkTokenFromResponce(response);
            if (response != null)
            {
                if (response.Result == ServerResult.OK)
                {
                    List<FailedImportADUser> importResult = VELNENORClient.ConvertFromJson<List<FailedImportADUser>>(response.Value);
                    if (importResult.Count > 0)
                    {
                        responceStr = "{\"ok\":\"0\",\"data\":[";
                        foreach (FailedImportADUser ffUser in importResult)
                        {
                            // Only the user ID is escaped; the error code is written as the
                            // service returned it.
                            responceStr += "{\"user_id\":\"" + EscapeJsonString(ffUser.UserID) + "\",\"error_code\":\"" + ffUser.ErrorCode + "\"},";
                        }
                        responceStr = responceStr.Substring(0, responceStr.Length - 1);
                        responceStr += "]}";
                    }
                    else
                    {
                        // An empty failure list means every submitted user was accepted.
                        responceStr = "{\"ok\":\"1\",\"data\":[]}";
                    }
                }
                else
                {
                    responceStr = "{\"ok\":\"0\",\"data\":[]}";
                    requestResult = false;
                }
            }
            else
            {
                responceStr = "{\"ok\":\"0\",\"data\":[]}";
                requestResult = false;
            }
            userResult = responceStr;
            return requestResult;
        }
        #endregion

        /// <summary>
        /// Binds only the types a serialized DataSet is written with, so report bytes holding any
        /// other type are refused before it is made.
        /// </summary>
        private sealed class DataSetBinder : SerializationBinder
        {
            /// <summary>
            /// The DataSet type and the types its binary form carries; a type name outside this
            /// list is refused.
            /// </summary>
            private static readonly Type[] s_types = { typeof(DataSet), typeof(SerializationFormat), typeof(SchemaSerializationMode),
                typeof(PropertyCollection), typeof(Version), typeof(ArrayList), typeof(BitArray), typeof(Hashtable) };

            /// <summary>
            /// Matches on the full type name alone and returns the local Type; assemblyName is
            /// ignored, so any assembly name paired with a listed full name binds to that local
            /// type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in s_types)
                {
                    if (type.FullName == typeName)
                    {
                        return type;
                    }
                }
                throw new SerializationException("The report data holds a type a DataSet is not written with: " + typeName);
            }
        }
    }
}

/*
 * Calls a remote service over HTTP through velnenorClient, with URIs built on _serverAddress, and
 * turns each typed reply into a hand-built JSON string that it stores in userResult. Every public
 * method returns a bool success flag and overwrites userResult on every path, so a caller reads
 * userResult after the call. The KPI methods first check _token and send no request without one.
 * They then send a GET or POST and pass the reply to checkTokenFromResponce. Finally they branch
 * on no reply (2003), a non-success result (2004) or success (0000, or 3002/3003 for schedule
 * states). JsonString escapes free-text values before they are spliced into the output.
 */
using System.Collections.Generic;
using System;
using CydaNia.VELNENORServer;
using CydaNia.VELNENORServer.Types;
using PhpInterface;

using System.Security.Cryptography;
using System.Management;
using System.Web;

namespace PhpInterface
{
    public partial class PhpInterface
    {
        /// <summary>
        /// Posts the AD server connection details and the group to import. The reply lists the
        /// users that failed to import. Unlike the KPI methods, this one checks no token and
        /// reports through "ok"/"data" keys rather than response_code. When the server succeeds but
        /// some users failed, ok is "0" and each failure is listed, yet the method still returns
        /// true. For example, two failures give {"ok":"0","data":[{...},{...}]}.
        /// </summary>
        public bool ImportADUserToEnterpriseByGroup(string adHost, int adPort, string adUser, string adPassword, string nodeID, string nodeType)
        {
            string json = string.Empty;
            bool isOk = true;

            ADServerInfo adInfo = new ADServerInfo()
            {
                HostName = adHost,
                PortNumber = adPort,
                UserName = adUser,
                Password = adPassword
            };

            // nodeType goes through int.Parse, so a non-numeric or empty value throws
            // FormatException before any request is sent.
            ImportADGroupUser importUserInfo = new ImportADGroupUser()
            {
                ServerInfo = adInfo,
                GroupDN = nodeID,
                GroupType = int.Parse(nodeType)
            };

            // The format string has no placeholders, so string.Format just returns the literal
            // path and query.
            string paramString = string.Format("/VELNENORService/calledor/general/adduser?importgroupusers");
            // Because the relative path starts with "/", the Uri constructor replaces any path in
            // _serverAddress and keeps only its scheme, host and port.
            Uri reqUrl = new Uri(_serverAddress, paramString);

            string jsonData = VELNENORClient.ConvertToJson(importUserInfo);
            ServerResponce sr = velnenorClient.PostUri(reqUrl, jsonData);
            // The token check runs before the null test, so checkTokenFromResponce is also handed
            // a null reply.
            checkTokenFromResponce(sr);

            if (sr != null)
            {
                if (sr.Result == Result.Success)
                {
                    List<FailedImportADUser> failedADUsers = VELNENORClient.ConvertFromJson<List<FailedImportADUser>>(sr.Value);
                    if (failedADUsers.Count > 0)
                    {
                        json = "{\"ok\":\"0\",\"data\":[";

                        foreach (FailedImportADUser user in failedADUsers)
                        {
                            // Every entry ends in a comma. The comma after the last entry is
                            // removed once the loop finishes.
                            json += "{\"user_id\":\"" + JsonString(user.UserID) + "\",\"error_code\":\"" + JsonString(user.ErrorCode) + "\"},";
                        }

                        // Drops the final comma and closes the array and the object. The loop ran
                        // at least once here because Count was positive, so the removed character
                        // is always that comma.
                        json = json.Substring(0, json.Length - 1) + "]}";
                    }
                    else
                        json = "{\"ok\":\"1\",\"data\":[]}";
                }
                else
                {
                    // A non-success result and a missing reply below produce the same JSON, so
                    // only the return value and userResult's "ok" tell the caller about failure.
                    json = "{\"ok\":\"0\",\"data\":[]}";
                    isOk = false;
                }
            }
            else
            {
                json = "{\"ok\":\"0\",\"data\":[]}";
                isOk = false;
            }

            this.userResult = json;

            return isOk;
        }

        /// <summary>
        /// Counts dot-separated segments of a tree index. For example, "1.3.2" gives 3, "5" gives
        /// 1, and null or "" gives 0. Split keeps empty segments, so "1..2" gives 3 and "1." gives
        /// 2.
        /// </summary>
        private int GetTreeNodeLevel(string nodeIndex)
        {
            int level = 0;

            if (!string.IsNullOrEmpty(nodeIndex))
            {
                // Split would also return one element for a string without a dot, so both branches
                // agree on single-segment input.
                if (nodeIndex.IndexOf('.') > -1)
                {
                    string[] levels = nodeIndex.Split(new char[] {'.'});
                    level = levels.Length;
                }
                else
                {
                    level = 1;
                }
            }

            return level;
        }

        /// <summary>
        /// Convert.ToString turns a null object into an empty string. JavaScriptStringEncode
        /// escapes quotes, backslashes and control characters without adding surrounding quotes, so
        /// callers write the \" delimiters themselves.
        /// </summary>
        private static string JsonString(object value)
        {
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Fetches all KPIs and keeps only those whose Active flag is set. It emits
        /// {"response_code":"0000","response_info":{"data":[{"index":..,"tag":..},...]}}, with the
        /// filtering done here rather than by the server.
        /// </summary>
        public bool GetActiveKPITags()
        {
            bool isOk = true;
            string json = string.Empty;

            string paramString = string.Format("/VELNENORService/calledor/general/kpi?action=getallactivekpi");
            Uri reqUrl = new Uri(_serverAddress, paramString);

            // Without a token, no request is made and the result is code 2002 with null
            // response_info.
            if (string.IsNullOrEmpty(_token))
            {
                json = "{\"response_code\":\"2002\",\"response_info\":null}";
                isOk = false;
            }
            else
            {
                ServerResponce sr = velnenorClient.RequestUri(reqUrl);
                checkTokenFromResponce(sr);

                if (sr != null)
                {
                    if (sr.Result == Result.Success)
                    {
                        List<KeyPerformanceIndicator> objs = VELNENORClient.ConvertFromJson<List<KeyPerformanceIndicator>>(sr.Value);

                        json = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";

                        if (objs.Count > 0)
                        {
                            foreach (KeyPerformanceIndicator item in objs)
                            {
                                if (item.Active)
                                {
                                    // KPIIndex and KPITag are written without quotes and without
                                    // JsonString, so their text appears in the output exactly as
                                    // their ToString yields it.
                                    json += "{\"index\":"
                                         + item.KPIIndex
                                         + ",\"tag\":"
                                         + item.KPITag
                                         + "},";
                                }
                            }

                            // The EndsWith test is needed because the Active filter can drop every
                            // item. For example, three inactive KPIs leave json ending in "[".
                            // Cutting a character there would break the array, so it is only done
                            // when a trailing comma exists.
                            if (json.EndsWith(","))
                                json = json.Substring(0, json.Length - 1);
                        }

                        // Closes the data array, response_info and the outer object. This runs
                        // whether or not any item was written.
                        json += "]}}";
                    }
                    else
                    {
                        json = "{\"response_code\":\"2004\",\"response_info\":null}";
                        isOk = false;
                    }
                }
                else
                {
                    json = "{\"response_code\":\"2003\",\"response_info\":null}";
                    isOk = false;
                }
            }

            this.userResult = json;

            return isOk;
        }

        /// <summary>
        /// Builds the KPI result table for a widget. The schedule state picks one of three shapes.
        /// ScheduleNotSet gives code 3002 with empty dates and no rows. ScheduleRunning gives code
        /// 3003 with empty dates, and rows are listed without measure or change. Any other state
        /// gives code 0000 with formatted dates and full rows. All three count as success and
        /// return true.
        /// </summary>
        public bool GetKPIResult(int widgetID)
        {
            bool isOk = true;
            string json = string.Empty;

            string paramString = string.Format("/VELNENORService/calledor/general/kpi?action=getallkpiresult&widgetid={0}", widgetID);
            Uri reqUrl = new Uri(_serverAddress, paramString);

            if (string.IsNullOrEmpty(_token))
            {
                json = "{\"response_code\":\"2002\",\"response_info\":null}";
                isOk = false;
            }
            else
            {
                ServerResponce sr = velnenorClient.RequestUri(reqUrl);
                checkTokenFromResponce(sr);

                if (sr != null)
                {
                    if (sr.Result == Result.Success)
                    {
                        KPIResultForCALLEDOR obj = VELNENORClient.ConvertFromJson<KPIResultForCALLEDOR>(sr.Value);
                        TMCMKPIErrorCode scheduleKPIResult = obj.ScheduleKPIErrorCode;

                        // This JSON is already complete, so the row loop and the closing brackets,
                        // which sit in the else branch, are skipped.
                        if (scheduleKPIResult == TMCMKPIErrorCode.ScheduleNotSet)
                        {
                            json = "{\"response_code\":\"3002\",\"response_info\":{\"enterprise\":\""
                                 + JsonString(obj.EnterpriseName)
                                 + "\",\"generated\":\"\",\"compare_date\":\"\",\"data\":[]}}";
                        }
                        else
                        {
                            // The header for code 3003 leaves the data array open so the shared
                            // row loop below can fill it.
                            if (scheduleKPIResult == TMCMKPIErrorCode.ScheduleRunning)
                            {
                                json = "{\"response_code\":\"3003\",\"response_info\":{\"enterprise\":\""
                                     + JsonString(obj.EnterpriseName)
                                     + "\",\"generated\":\"\",\"compare_date\":\"\",\"data\":[";
                            }
                            else
                            {
                                // An empty string stays empty. Other values are parsed with
                                // Convert.ToDateTime under the current culture and rewritten as
                                // "yyyy-MM-dd HH:mm:ss". A null value is not equal to
                                // string.Empty, and Convert.ToDateTime turns it into
                                // DateTime.MinValue, giving "0001-01-01 00:00:00".
                                string dtGenerated = obj.GeneratedDateTime == string.Empty ? ""
                                                   : Convert.ToDateTime(obj.GeneratedDateTime).ToString("yyyy-MM-dd HH:mm:ss");

                                string dtCompared = obj.CompareDateTime == string.Empty ? ""
                                                   : Convert.ToDateTime(obj.CompareDateTime).ToString("yyyy-MM-dd HH:mm:ss");

                                json = "{\"response_code\":\"0000\",\"response_info\":{\"enterprise\":\""
                                     + JsonString(obj.EnterpriseName)
                                     + "\",\"generated\":\""
                                     + dtGenerated
                                     + "\",\"compare_date\":\""
                                     + dtCompared
                                     + "\",\"data\":[";
                            }

                            // A null or empty list leaves the data array empty, and the row-comma
                            // trim below is skipped with it.
                            if (obj.KPIResultList != null && obj.KPIResultList.Count > 0)
                            {
                                foreach (KPIResult item in obj.KPIResultList)
                                {
                                    // These defaults hold for any row whose figures are not
                                    // computed. Such a row shows measure "" and change "--".
                                    int changediff = 0;
                                    double changepercent = 0;
                                    string change = "--";
                                    string strMeasure = string.Empty;
                                    // Status 3 alone sets result_error to true. It also excludes
                                    // the row from measure and change, as does status 0.
                                    string strResulterr = item.Status == 3 ? "true" : "false";

                                    // Measure and change are filled only when the schedule is not
                                    // running and the row status is neither 3 nor 0.
                                    if (scheduleKPIResult != TMCMKPIErrorCode.ScheduleRunning &&
                                        item.Status != 3 &&
                                        item.Status != 0)
                                    {
                                        strMeasure = item.Measure.HasValue ? item.Measure.ToString() : string.Empty;

                                        // Without a LastMeasure the measure is still shown, but
                                        // change stays "--".
                                        if (item.LastMeasure.HasValue)
                                        {
                                            // A missing current Measure counts as 0 in the
                                            // difference, although strMeasure above stays empty
                                            // for it.
                                            int nowmeasure = item.Measure.HasValue ? item.Measure.Value : 0;
                                            int lastmeasure = item.LastMeasure.Value;
                                            //changediff
                                            changediff = nowmeasure - lastmeasure;

                                            // Only positive differences get an explicit "+".
                                            // Negative numbers already carry their minus sign, and
                                            // zero gets no sign.
                                            string diffSymbol = changediff > 0 ? "+" : "";

                                            // The percentage is shown only when both measures are
                                            // non-zero. This keeps lastmeasure out of the divisor
                                            // when it is zero, and it also drops the percentage
                                            // when the current measure is zero.
                                            if (nowmeasure != 0 && lastmeasure != 0)
                                            {
                                                // Rounds the ratio to four decimals, and the 0.00%
                                                // format multiplies by 100. For example, now 12 and
                                                // last 8 give diff 4 and ratio 0.5, shown as "+4
                                                // (+50.00%)". Now 5 and last 8 give -3 and -0.375,
                                                // shown as "-3 (-37.50%)".
                                                changepercent = Math.Round((double)(changediff) / (double)(lastmeasure), 4);
                                                change = string.Format("{0}{1} ({2}{3:0.00%})", diffSymbol, changediff, diffSymbol, changepercent);
                                            }
                                            else
                                            {
                                                // With one side zero, only the signed difference is
                                                // shown. For example, now 0 and last 7 give "-7",
                                                // and now 3 and last 0 give "+3".
                                                change = string.Format("{0}{1}", diffSymbol, changediff);
                                            }
                                        }
                                    }

                                    // SubmittedKPIIndex is written as an unquoted number, and
                                    // ShowSignal as lowercase true or false. Measure and change
                                    // skip JsonString because they are built only from numbers,
                                    // signs and fixed text. The params array stays open for the
                                    // parameter object that follows.
                                    json += "{\"submitted_kpi_index\":"
                                         + item.SubmittedKPIIndex
                                         + ",\"tag\":\""
                                         + JsonString(item.KPITag)
                                         + "\",\"show_signal\":"
                                         + item.ShowSignal.ToString().ToLower()
                                         + ",\"warning_threshold\":\""
                                         + JsonString(item.WarningThreshold)
                                         + "\",\"critial_threshold\":\""
                                         + JsonString(item.CritialThreshold)
                                         + "\",\"measure\":\""
                                         + strMeasure
                                         + "\",\"change\":\""
                                         + change
                                         + "\",\"result_error\":"
                                         + strResulterr
                                         + ",\"params\":[";

                                    // Splits the comma-separated parameters into one object with
                                    // keys numbered from 1. For example, "a,b" gives
                                    // [{"param1":"a","param2":"b"}], while an empty string leaves
                                    // params as [].
                                    if (item.KPIParameters != string.Empty)
                                    {
                                        string[] arrParams = item.KPIParameters.Split(new char[] { ',' });
                                        int pcount = 1;
                                        json += "{";
                                        foreach (string param in arrParams)
                                        {
                                            json += "\"param" + pcount + "\":\"" + JsonString(param) + "\",";
                                            pcount++;
                                        }
                                        // Split always returns at least one element, so the loop
                                        // wrote at least one pair and this always removes that
                                        // pair's trailing comma.
                                        json = json.Substring(0, json.Length - 1);
                                        json += "}";
                                    }

                                    // Closes params and the row, and adds a comma that the trim
                                    // after the loop removes from the last row.
                                    json += "]},";
                                }

                                // Runs only when at least one row was written, so the removed
                                // character is always the last row's comma.
                                json = json.Substring(0, json.Length - 1);
                            }

                            // Closes the data array, response_info and the outer object for both
                            // the 3003 and the 0000 shapes.
                            json += "]}}";
                        }
                    }
                    else
                    {
                        json = "{\"response_code\":\"2004\",\"response_info\":null}";
                        isOk = false;
                    }
                }
                else
                {
                    json = "{\"response_code\":\"2003\",\"response_info\":null}";
                    isOk = false;
                }
            }

            this.userResult = json;

            return isOk;
        }

        /// <summary>
        /// Fetches one page of detail rows for a submitted KPI. The tag picks both the reply type
        /// to deserialize and the columns to emit, and each of the cases 101 to 107 writes its own
        /// field set. Paging turns a zero-based start and a row count into a one-based inclusive
        /// range.
        /// </summary>
        public bool GetKPIResultDetail(int submittedKPIIndex, int tag, int startIndex, int rows)
        {
            bool isOk = true;
            string json = string.Empty;

            // The tag travels in the query string and again inside the posted body.
            string paramString = string.Format("/VELNENORService/calledor/general/kpi?action=getdetail&tag={0}", tag);
            Uri reqUrl = new Uri(_serverAddress, paramString);

            if (string.IsNullOrEmpty(_token))
            {
                json = "{\"response_code\":\"2002\",\"response_info\":null}";
                isOk = false;
            }
            else
            {
                // For example, startIndex 0 and rows 20 request records 1 to 20, and startIndex 20
                // and rows 20 request 21 to 40.
                var qKPIDetail = new QueryKPIDetail()
                {
                    SubmittedKPIIndex = submittedKPIIndex,
                    KPITag = tag,
                    StartRecord = startIndex + 1,
                    EndRecord = startIndex + rows
                };

                string JsonData = VELNENORClient.ConvertToJson(qKPIDetail);
                ServerResponce sr = velnenorClient.PostUri(reqUrl, JsonData);
                checkTokenFromResponce(sr);

                if (sr != null)
                {
                    if (sr.Result == Result.Success)
                    {
                        json = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";

                        // A tag outside 101 to 107 matches no case. The result is then code 0000
                        // with an empty data array, and the method returns true.
                        switch (tag)
                        {
                            case 101:
                                List<KPIDetailDeviceNotSyncWithPS> item101 = VELNENORClient.ConvertFromJson<List<KPIDetailDeviceNotSyncWithPS>>(sr.Value);
                                if (item101 != null && item101.Count > 0)
                                {
                                    foreach (KPIDetailDeviceNotSyncWithPS data in item101)
                                    {
                                        // ApplicationIndex is cast to AgentType and named with
                                        // ToString. A value with no enum member prints as its
                                        // number. The name is written without JsonString.
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();
                                        // This follows the same date rule as the result table:
                                        // empty stays empty, and anything else is reformatted as
                                        // "yyyy-MM-dd HH:mm:ss".
                                        string dateSyn = data.StrLastSyncTime == string.Empty ? "" : Convert.ToDateTime(data.StrLastSyncTime).ToString("yyyy-MM-dd HH:mm:ss");

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"policy\":\""
                                             + JsonString(data.GroupName)
                                             + "\",\"last_sync\":\""
                                             + dateSyn
                                             + "\"},";
                                    }

                                    // Removes the comma after the last row. It runs only when the
                                    // list had rows, and the same step ends every case below.
                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 102:
                                // These rows share the device columns of case 101 but report
                                // EncryptionStatus instead of a sync time.
                                List<KPIDetailFDENotEncrypted> item102 = VELNENORClient.ConvertFromJson<List<KPIDetailFDENotEncrypted>>(sr.Value);
                                if (item102 != null && item102.Count > 0)
                                {
                                    foreach (KPIDetailFDENotEncrypted data in item102)
                                    {
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"policy\":\""
                                             + JsonString(data.GroupName)
                                             + "\",\"status\":\""
                                             + JsonString(data.EncryptionStatus)
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 103:
                                // These device rows also carry the last failed attempt: its time,
                                // the user, the user type, and the authentication type cast to
                                // UserAuthenticationType.
                                List<KPIDetailDeviceConsecutiveUnsuccessfulLogon> item103 = VELNENORClient.ConvertFromJson<List<KPIDetailDeviceConsecutiveUnsuccessfulLogon>>(sr.Value);
                                if (item103 != null && item103.Count > 0)
                                {
                                    foreach (KPIDetailDeviceConsecutiveUnsuccessfulLogon data in item103)
                                    {
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();
                                        string timestamp = data.StrLastAttemptTimestamp == string.Empty ? "" : Convert.ToDateTime(data.StrLastAttemptTimestamp).ToString("yyyy-MM-dd HH:mm:ss");
                                        string userType = data.UserType.ToString();
                                        UserAuthenticationType authType = (UserAuthenticationType)data.AuthType;
                                        string Authentication = authType.ToString();

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"policy\":\""
                                             + JsonString(data.GroupName)
                                             + "\",\"last_attempt_timestamp\":\""
                                             + timestamp
                                             + "\",\"last_attempt_user\":\""
                                             + JsonString(data.UserID)
                                             + "\",\"user_type\":\""
                                             + userType
                                             + "\",\"authentication\":\""
                                             + Authentication
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 104:
                                // These rows are keyed by user. Unlike the device cases, they have
                                // no IP address, application or policy column.
                                List<KPIDetailUserConsecutiveUnsuccessfulLogon> item104 = VELNENORClient.ConvertFromJson<List<KPIDetailUserConsecutiveUnsuccessfulLogon>>(sr.Value);
                                if (item104 != null && item104.Count > 0)
                                {
                                    foreach (KPIDetailUserConsecutiveUnsuccessfulLogon data in item104)
                                    {
                                        string timestamp = data.StrLastAttemptTimestamp == string.Empty ? "" : Convert.ToDateTime(data.StrLastAttemptTimestamp).ToString("yyyy-MM-dd HH:mm:ss");
                                        string userType = data.UserType.ToString();
                                        UserAuthenticationType authType = (UserAuthenticationType)data.AuthType;
                                        string Authentication = authType.ToString();

                                        json += "{\"user_name\":\""
                                             + JsonString(data.UserID)
                                             + "\",\"user_type\":\""
                                             + userType
                                             + "\",\"authentication\":\""
                                             + Authentication
                                             + "\",\"last_attempt_timestamp\":\""
                                             + timestamp
                                             + "\",\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 105:
                                // Each row carries two dates, when the policy was deployed and
                                // when the device last synced, and both are reformatted the same
                                // way.
                                List<KPIDetailDeviceWithOutdatedPolicy> item105 = VELNENORClient.ConvertFromJson<List<KPIDetailDeviceWithOutdatedPolicy>>(sr.Value);
                                if (item105 != null && item105.Count > 0)
                                {
                                    foreach (KPIDetailDeviceWithOutdatedPolicy data in item105)
                                    {
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();
                                        string dataPolDepOn = data.StrPolicyDeployedOn == string.Empty ? "" : Convert.ToDateTime(data.StrPolicyDeployedOn).ToString("yyyy-MM-dd HH:mm:ss");
                                        string dateSyn = data.StrLastSyncTime == string.Empty ? "" : Convert.ToDateTime(data.StrLastSyncTime).ToString("yyyy-MM-dd HH:mm:ss");

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"policy\":\""
                                             + JsonString(data.GroupName)
                                             + "\",\"policy_depoloyed_on\":\""
                                             + dataPolDepOn
                                             + "\",\"last_sync\":\""
                                             + dateSyn
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 106:
                                // The lockout time comes from StrEventDateTime and is paired with
                                // the event's MessageID.
                                List<KPIDetailLockedDevices> item106 = VELNENORClient.ConvertFromJson<List<KPIDetailLockedDevices>>(sr.Value);
                                if (item106 != null && item106.Count > 0)
                                {
                                    foreach (KPIDetailLockedDevices data in item106)
                                    {
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();
                                        string dateSyn = data.StrEventDateTime == string.Empty ? "" : Convert.ToDateTime(data.StrEventDateTime).ToString("yyyy-MM-dd HH:mm:ss");

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"policy\":\""
                                             + JsonString(data.GroupName)
                                             + "\",\"lockout_time\":\""
                                             + dateSyn
                                             + "\",\"message_id\":\""
                                             + JsonString(data.MessageID)
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                            case 107:
                                // These rows have no policy column, since GroupName is not written
                                // here.
                                List<KPIDetailDevicesWithoutAnyPolicies> item107 = VELNENORClient.ConvertFromJson<List<KPIDetailDevicesWithoutAnyPolicies>>(sr.Value);
                                if (item107 != null && item107.Count > 0)
                                {
                                    foreach (KPIDetailDevicesWithoutAnyPolicies data in item107)
                                    {
                                        AgentType app = (AgentType)data.ApplicationIndex;
                                        string application = app.ToString();
                                        string dateSyn = data.StrLastSyncTime == string.Empty ? "" : Convert.ToDateTime(data.StrLastSyncTime).ToString("yyyy-MM-dd HH:mm:ss");

                                        json += "{\"device_name\":\""
                                             + JsonString(data.DeviceName)
                                             + "\",\"device_id\":\""
                                             + JsonString(data.DeviceID)
                                             + "\",\"ip_address\":\""
                                             + JsonString(data.IPAddress)
                                             + "\",\"application\":\""
                                             + application
                                             + "\",\"last_sync\":\""
                                             + dateSyn
                                             + "\"},";
                                    }

                                    json = json.Substring(0, json.Length - 1);
                                }
                                break;
                        }

                        // The closing brackets are added after the switch in every case, including
                        // an unmatched tag.
                        json += "]}}";
                    }
                    else
                    {
                        json = "{\"response_code\":\"2004\",\"response_info\":null}";
                        isOk = false;
                    }
                }
                else
                {
                    json = "{\"response_code\":\"2003\",\"response_info\":null}";
                    isOk = false;
                }
            }

            this.userResult = json;

            return isOk;
        }

        /// <summary>
        /// Reads the KPI schedule for a widget and reports only the first entry returned. Every
        /// value is written as a quoted string even though the fields are numeric. An empty list
        /// gives code 3002 with null response_info, yet the method still returns true.
        /// </summary>
        public bool GetKPIScheduleInfo(int widgetID)
        {
            bool isOk = true;
            string json = string.Empty;

            string paramString = string.Format("/VELNENORService/calledor/general/kpi/schedule?action=query&widgetid={0}", widgetID);
            Uri reqUrl = new Uri(_serverAddress, paramString);

            if (string.IsNullOrEmpty(_token))
            {
                json = "{\"response_code\":\"2002\",\"response_info\":null}";
                isOk = false;
            }
            else
            {
                // The body is just the JSON form of an empty string, so the widget id reaches the
                // server only through the query string.
                string JsonData = VELNENORClient.ConvertToJson(string.Empty);
                ServerResponce sr = velnenorClient.PostUri(reqUrl, JsonData);
                checkTokenFromResponce(sr);

                if (sr != null)
                {
                    if (sr.Result == Result.Success)
                    {
                        List<KPISchedule> objs = VELNENORClient.ConvertFromJson<List<KPISchedule>>(sr.Value);

                        if (objs.Count > 0)
                        {
                            // Any further schedules in the list are ignored.
                            KPISchedule item = objs[0];

                            json = "{\"response_code\":\"0000\",\"response_info\":{\"schedule_index\":\""
                                 + item.ScheduledIndex
                                 + "\",\"interval_type\":\""
                                 + item.IntervalType
                                 + "\",\"day_of_week\":\""
                                 + item.DayOfWeek
                                 + "\",\"day_of_month\":\""
                                 + item.DayOfMonth
                                 + "\", \"hour\":\""
                                 + item.Hour
                                 + "\",\"minute\":\""
                                 + item.Minute
                                 + "\"}}";
                        }
                        else
                        {
                            json = "{\"response_code\":\"3002\",\"response_info\":null}";
                        }
                    }
                    else
                    {
                        json = "{\"response_code\":\"2004\",\"response_info\":null}";
                        isOk = false;
                    }
                }
                else
                {
                    json = "{\"response_code\":\"2003\",\"response_info\":null}";
                    isOk = false;
                }
            }

            this.userResult = json;

            return isOk;
        }

        /// <summary>
        /// Sends a full schedule for the widget with EnterpriseIndex fixed at 1. The server's reply
        /// value is read as a boolean and reported as status "ok" or "err". Either status comes
        /// with code 0000 and a true return, so only the status field shows a rejected update.
        /// </summary>
        public bool SetKPIScheduleInfo(int scheduleIndex, int widgetID, int intervalType, int dayOfWeek, int dayOfMonth, int hour, int minute)
        {
            bool isOk = true;
            string json = string.Empty;

            string paramString = string.Format("/VELNENORService/calledor/general/kpi/schedule?action=update&widgetid={0}", widgetID);
            Uri reqUrl = new Uri(_serverAddress, paramString);

            if (string.IsNullOrEmpty(_token))
            {
                json = "{\"response_code\":\"2002\",\"response_info\":null}";
                isOk = false;
            }
            else
            {
                var kpiSchedule = new KPISchedule() { 
                    ScheduledIndex = scheduleIndex, 
                    EnterpriseIndex = 1,
                    WidgetId = widgetID,
                    IntervalType = intervalType,
                    DayOfWeek = dayOfWeek,
                    DayOfMonth = dayOfMonth,
                    Hour = hour,
                    Minute = minute
                };

                string JsonData = VELNENORClient.ConvertToJson(kpiSchedule);
                ServerResponce sr = velnenorClient.PostUri(reqUrl, JsonData);
                checkTokenFromResponce(sr);

                if (sr != null)
                {
                    if (sr.Result == Result.Success)
                    {
                        // bool.Parse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace. Any other reply text throws FormatException.
                        string status = bool.Parse(sr.Value) ? "ok" : "err";
                        json = "{\"response_code\":\"0000\",\"response_info\":{\"status\":\"" + status + "\"}}";
                    }
                    else
                    {
                        json = "{\"response_code\":\"2004\",\"response_info\":null}";
                        isOk = false;
                    }
                }
                else
                {
                    json = "{\"response_code\":\"2003\",\"response_info\":null}";
                    isOk = false;
                }
            }

            this.userResult = json;

            return isOk;
        }
    }
}

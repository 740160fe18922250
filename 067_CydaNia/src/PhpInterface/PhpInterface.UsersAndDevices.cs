/*
 * Forwards console actions to the VELNENOR service over HTTP and hands each outcome back as a JSON
 * text in userResult. The actions cover KPI indicators, the policy (group) list, users, devices
 * and passwords. Most methods follow the same path: resolve a path against _serverAddress, check
 * _token where the method does so, and serialize the request with VELNENORClient.ConvertToJson.
 * They then send it through velnenorClient.PostUri or RequestUri and pass the reply to
 * checkTokenFromResponce before reading it. The bool return value and the userResult text are set
 * together, so callers read userResult right after each call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using CydaNia.VELNENORServer;
using CydaNia.Web;
using CydaNia.VELNENORServer.Types;
using UserType = CydaNia.Web.UserType; // both namespaces have a UserType: this file means the console's
using Group = CydaNia.VELNENORServer.Types.Group;
using CydaNia;

namespace PhpInterface
{
    //
    // <summary>
    //        PhpInterface
    // </summary>

    public partial class PhpInterface
    {
        /// <summary>
        /// Creates a submitted KPI for a widget. A true return means the service accepted the
        /// request, even when its boolean answer was false; that answer only shows as status "err"
        /// inside the JSON.
        /// </summary>
        public bool AddKPIIndicator(int widgetID, int kpiTag, string kpiParamters, bool isSingnal, int warn, int critical)
        {
            // Stays true unless one of the failure branches below clears it; the server's own true
            // or false answer does not change it.
            bool ok = true;
            string response = string.Empty;
            // The action is selected by the query string; the update and delete methods below post
            // to the same path with action=update and action=delete.
            Uri responceUri = new Uri(_serverAddress, "/VELNENORService/calledor/general/kpi/submitted?action=create");
            // An empty token skips the request entirely and yields response_code 2002. The 2003
            // code marks a null reply and 2004 a reply whose Result is not OperationSuccessed.
            if (string.IsNullOrEmpty(_token))
            {
                response = "{\"response_code\":\"2002\",\"response_info\":null}";
                ok = false;
            }
            else
            {
                // EnterpriseIndex is fixed at 1 for every KPI request in this file.
                // SubmittedKPIIndex is not set on create, while the update and delete methods
                // below do set it.
                SubmittedKeyPerformanceIndicator criteria = new SubmittedKeyPerformanceIndicator
                {
                    EnterpriseIndex = 1,
                    WidgetId = widgetID,
                    KPITag = kpiTag,
                    KPIParameters = kpiParamters,
                    ShowSignal = isSingnal,
                    WarningThreshold = warn,
                    CritialThreshold = critical,
                };
                string data = VELNENORClient.ConvertToJson(criteria);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                // Checks for a token problem before the null test because checkTokenFromResponce
                // ignores a null reply itself. An invalid or expired token therefore raises its
                // flag even though this call then falls into the 2004 branch.
                checkTokenFromResponce(responceInfo);
                if (responceInfo != null)
                {
                    if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
                    {
                        // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding
                        // whitespace allowed), so any other Value throws here instead of producing
                        // an error code.
                        string status = bool.Parse(responceInfo.Value) ? "ok" : "err";
                        // For example, a Value of "false" gives
                        // {"response_code":"0000","response_info":{"status":"err"}} while the
                        // method still returns true.
                        response = "{\"response_code\":\"0000\",\"response_info\":{\"status\":\"" + status + "\"}}";
                    }
                    else
                    {
                        response = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ok = false;

                    }
                }
                else
                {
                    response = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ok = false;
                }

            }

            // Every branch ends here, so userResult always holds one of the four JSON shapes built
            // above.
            userResult = response;
            return ok;
        }

        /// <summary>
        /// Same flow and response codes as AddKPIIndicator. This request also identifies the
        /// existing entry by SubmittedKPIIndex and passes isCriteriaChange through to the service.
        /// </summary>
        public bool UpdateKPIIndicator(int widgetID, int kpiTag, int submittedKPIIndex, string kpiParamters, bool isSingnal, int warn, int critical, bool isCriteriaChange)
        {
            bool ok = true;
            string response = string.Empty;
            Uri responceUri = new Uri(_serverAddress, "/VELNENORService/calledor/general/kpi/submitted?action=update");
            if (string.IsNullOrEmpty(_token))
            {
                response = "{\"response_code\":\"2002\",\"response_info\":null}";
                ok = false;
            }
            else
            {
                SubmittedKeyPerformanceIndicator criteria = new SubmittedKeyPerformanceIndicator
                {
                    EnterpriseIndex = 1,
                    WidgetId = widgetID,
                    KPITag = kpiTag,
                    SubmittedKPIIndex = submittedKPIIndex,
                    KPIParameters = kpiParamters,
                    ShowSignal = isSingnal,
                    WarningThreshold = warn,
                    CritialThreshold = critical,
                    IsCriteriaChange = isCriteriaChange,
                };

                string data = VELNENORClient.ConvertToJson(criteria);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo != null)
                {
                    if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
                    {
                        string status = bool.Parse(responceInfo.Value) ? "ok" : "err";
                        response = "{\"response_code\":\"0000\",\"response_info\":{\"status\":\"" + status + "\"}}";
                    }
                    else
                    {
                        response = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ok = false;

                    }
                }
                else
                {
                    response = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ok = false;
                }

            }

            userResult = response;
            return ok;
        }


        /// <summary>
        /// Same flow and response codes as AddKPIIndicator. Only the widget, tag and submitted
        /// index are sent to identify the entry.
        /// </summary>
        public bool DeleteKPIIndicator(int widgetID, int kpiTag, int submittedKPIIndex)
        {
            bool ok = true;
            string response = string.Empty;
            Uri responceUri = new Uri(_serverAddress, "/VELNENORService/calledor/general/kpi/submitted?action=delete");
            if (string.IsNullOrEmpty(_token))
            {
                response = "{\"response_code\":\"2002\",\"response_info\":null}";
                ok = false;
            }
            else
            {
                SubmittedKeyPerformanceIndicator criteria = new SubmittedKeyPerformanceIndicator
                {
                    EnterpriseIndex = 1,
                    WidgetId = widgetID,
                    KPITag = kpiTag,
                    SubmittedKPIIndex = submittedKPIIndex
                };

                string data = VELNENORClient.ConvertToJson(criteria);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo != null)
                {
                    if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
                    {
                        string status = bool.Parse(responceInfo.Value) ? "ok" : "err";
                        response = "{\"response_code\":\"0000\",\"response_info\":{\"status\":\"" + status + "\"}}";
                    }
                    else
                    {
                        response = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ok = false;

                    }
                }
                else
                {
                    response = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ok = false;
                }

            }

            userResult = response;
            return ok;
        }


        /// <summary>
        /// Clears KPI data for one widget. The widget is identified in the query string instead of
        /// in the body, and the response handling matches the other KPI methods.
        /// </summary>
        public bool RemoveKPIInfo(int widgetID)
        {
            bool ok = true;
            string response = string.Empty;
            // For example, widgetID 7 gives
            // /VELNENORService/calledor/general/kpi?action=clean&widgetid=7.
            string subUrl = string.Format("/VELNENORService/calledor/general/kpi?action=clean&widgetid={0}", (widgetID));
            Uri responceUri = new Uri(_serverAddress, subUrl);
            if (string.IsNullOrEmpty(_token))
            {
                response = "{\"response_code\":\"2002\",\"response_info\":null}";
                ok = false;
            }
            else
            {
                // The body is only the JSON serialization of an empty string, because the widget
                // is already named in the URL.
                string data = VELNENORClient.ConvertToJson(string.Empty);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo != null)
                {
                    if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
                    {
                        string status = bool.Parse(responceInfo.Value) ? "ok" : "err";
                        response = "{\"response_code\":\"0000\",\"response_info\":{\"status\":\"" + status + "\"}}";
                    }
                    else
                    {
                        response = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ok = false;

                    }
                }
                else
                {
                    response = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ok = false;
                }

            }

            userResult = response;
            return ok;
        }

        /// <summary>
        /// Builds the policy list as a JSON array, with a fixed Enterprise entry first and then one
        /// entry per group returned by GET /VELNENORService/group.
        /// </summary>
        public bool GetPolicyList()
        {
            Uri responceUri = new Uri(_serverAddress, "/VELNENORService/group");
            if (string.IsNullOrEmpty(_token))
            {
                // This failure text is plain text, not JSON like the other results, and the
                // reply-error path below uses the plain word "error".
                userResult = "token is empty ";
                return false;
            }

            ServerResponce responceInfo = velnenorClient.RequestUri(responceUri);
            checkTokenFromResponce(responceInfo);
            if (responceInfo != null && responceInfo.Result == ServerResponceResult.OperationSuccessed)
            {
                List<Group> aGroup = VELNENORClient.ConvertFromJson<List<Group>>(responceInfo.Value);
                // -1 stands for the enterprise level here, the same value ModifyUser and
                // AddNewUser treat as "not in a group".
                int enterIndex = -1;
                bool enableDomain = GetEnableDomainInfo(enterIndex);
                // The domain flag is written as a quoted lower-case string ("true" or "false"),
                // not a JSON boolean. InvariantCulture keeps the lower-casing independent of the
                // machine's locale.
                string policyList = "[{\"value\":"+enterIndex+",\"text\":\"Enterprise\",\"domain\":\"" + enableDomain.ToString().ToLower(CultureInfo.InvariantCulture) + "\"},";
                if (aGroup.Count > 0)
                {
                    foreach (Group currentGroup in aGroup)
                    {
                        // GetEnableDomainInfo is called once per group, so the list costs one
                        // extra lookup for each group plus one for the enterprise entry.
                        enableDomain = GetEnableDomainInfo(currentGroup.GroupIndex);
                        // Group names pass through EscapeJsonString so quotes or backslashes in a
                        // name cannot break the hand-built JSON.
                        policyList += "{\"value\":" + currentGroup.GroupIndex + ",\"text\":\"" + EscapeJsonString(currentGroup.GroupName) + "\",\"domain\":\"" + enableDomain.ToString().ToLower(CultureInfo.InvariantCulture) + "\"},";
                    }
                }
                // Strips the trailing comma left by the last entry. The Enterprise entry is always
                // present, so there is always a comma to remove, even with no groups. For example,
                // one group 3 named Sales gives
                // [{"value":-1,"text":"Enterprise","domain":"..."},{"value":3,"text":"Sales","domain":"..."}].
                policyList = policyList.Substring(0, policyList.Length - 1);
                policyList += "]";
                userResult = policyList;
                return true;
            }
            userResult = "error";
            return false;
        }

        /// <summary>
        /// Updates one existing user and reports {"ok":"1"} on success. On failure it reports
        /// {"ok":"0"}, extended with the service's per-user response code when one is returned.
        /// </summary>
        public bool ModifyUser(int groupIndex, string userName, string firstName, string lastName, string employeeId, string email, bool freeze, string userType, bool oneGroup ,string authMeth, bool mustLogOn, string newPassword,int userIndex,int enterpriseIndex)
        {

            string responceString = string.Empty;
            User currentUser = null;

            // Enum.Parse throws ArgumentException when userType or authMeth does not name a member
            // of UserType or PasswordType. Either may be a member name or its numeric text.
            UserType user_type = (UserType)Enum.Parse(typeof(UserType), userType);
            PasswordType pwType = (PasswordType)Enum.Parse(typeof(PasswordType), authMeth);

            // The password is sent as UTF-16 little-endian bytes. An empty or null newPassword
            // leaves ResetPassword null.
            byte[] pwValue = null;
            if (!string.IsNullOrEmpty(newPassword))
            {
                pwValue = System.Text.Encoding.Unicode.GetBytes(newPassword);
            }

            // With groupIndex -1 the user is updated at enterprise level. The parsed type goes
            // into UserType and GROUPUSERTYPE is set to DomainType.NoDomain.
            if (groupIndex == -1)
            {
                responceString = string.Format("/VELNENORService/user?action=update");
                currentUser = new User()
                {
                    UserID = userName,
                    FirstName = firstName,
                    LastName = lastName,
                    EmployeeID = employeeId,
                    EmailAddress = email,
                    Freeze = freeze,
                    UserType = (int)user_type,
                    CanOnlyBeInOneGroup = oneGroup,
                    PasswordType = (int)pwType,
                    MustChangePassword = mustLogOn,
                    UserIndex = userIndex,
                    GroupIndex = groupIndex,
                    GROUPUSERTYPE = (int)DomainType.NoDomain,
                    EnterpriseIndex = enterpriseIndex,
                    ResetPassword = pwValue
                };

            }
            else
            {
                // Inside a group the roles swap: UserType is sent as 0 and the parsed type is
                // carried in GROUPUSERTYPE instead.
                responceString = string.Format("/VELNENORService/group/{0}/user?action=update", groupIndex);
                currentUser = new User()
                {
                    UserID = userName,
                    FirstName = firstName,
                    LastName = lastName,
                    EmployeeID = employeeId,
                    EmailAddress = email,
                    Freeze = freeze,
                    UserType = 0,
                    CanOnlyBeInOneGroup = oneGroup,
                    PasswordType = (int)pwType,
                    MustChangePassword = mustLogOn,
                    UserIndex = userIndex,
                    GroupIndex = groupIndex,
                    GROUPUSERTYPE = (int)user_type,
                    EnterpriseIndex = enterpriseIndex,
                    ResetPassword = pwValue
                };

            }

            Uri responceUri = new Uri(_serverAddress, responceString);
            List<User> aUserList = new List<User>();
            // The service takes a list even for one user, and its reply is a matching list of
            // UserShort results.
            aUserList.Add(currentUser);

            string ret = string.Empty;

            string data = VELNENORClient.ConvertToJson(aUserList);
            ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
            checkTokenFromResponce(responceInfo);
            // A null reply and a non-success Result both give the same bare {"ok":"0"}, without a
            // response code.
            if (responceInfo == null)
            {
                ret = "{\"ok\":\"0\"}";
                userResult = ret;
                return false;
            }
            if (responceInfo.Result != ServerResponceResult.OperationSuccessed)
            {
                ret = "{\"ok\":\"0\"}";
                userResult = ret;
                return false;
            }
            // Only the first result is inspected, which matches the single user sent. An empty
            // list falls through to the bare {"ok":"0"}.
            List<UserShort> addResult = VELNENORClient.ConvertFromJson<List<UserShort>>(responceInfo.Value);
            if (addResult.Count > 0)
            {
                if (addResult[0].ResponseCode == (int)ServerResponceResult.OperationSuccessed)
                {
                    ret = "{\"ok\":\"1\"}";
                    userResult = ret;
                    return true;
                }
                else
                {
                    // Substitution values are returned as a JSON array of escaped strings.
                    // Dropping the final comma turns, for example, values bob and Sales into
                    // "bob","Sales", while a null or empty array gives [].
                    string[] subVals = addResult[0].ResponseCodeSubstitutionValues;
                    string subString = string.Empty;
                    if (subVals != null && subVals.Length > 0)
                    {
                        foreach (string s in subVals)
                        {
                            subString += "\"" + EscapeJsonString(s) + "\",";
                        }
                        subString = subString.Substring(0, subString.Length - 1);
                    }
                    // Here response_code is an unquoted number, unlike the quoted codes built by
                    // the KPI methods.
                    ret = "{\"ok\":\"0\",\"response_code\":" + addResult[0].ResponseCode + ",\"substitution_values\":[" + subString + "]}";
                    userResult = ret;
                    return false;
                }

            }
            else
            {
                ret = "{\"ok\":\"0\"}";
                userResult = ret;
                return false;
            }
            
        }

        /// <summary>
        /// Creates a single user at enterprise level. Any groupIndex other than -1 sends no request
        /// and returns {"ok":"0"}.
        /// </summary>
        public bool AddNewUser(int groupIndex, string userName, string firstName, string lastName, string employeeId, string email,
             bool freeze, string userType, bool oneGroup, string authMeth, bool mustLogOn, string newPassword, int enterpriseIndex)
        {
            string responceString = string.Empty;
            string responceString2 = string.Empty;
            // All request work is inside this branch. Every other groupIndex, and an empty result
            // list from the service, ends at the shared failure below.
            if (groupIndex == -1)
            {
                responceString = string.Format("/VELNENORService/user?action=create");
                Uri responceUri = new Uri(_serverAddress, responceString);

                UserType user_type = (UserType)Enum.Parse(typeof(UserType), userType);
                PasswordType pwType = (PasswordType)Enum.Parse(typeof(PasswordType), authMeth);

                byte[] pwValue = null;
                // A password is sent only for Administrator and GroupAdministrator users; for
                // every other type ResetPassword stays null whatever newPassword holds.
                if (user_type == UserType.Administrator || user_type == UserType.GroupAdministrator)
                {
                    if (!string.IsNullOrEmpty(newPassword))
                    {
                        pwValue = System.Text.Encoding.Unicode.GetBytes(newPassword);
                    }
                }

                User currentUser = new User()
                {
                    UserID = userName,
                    FirstName = firstName,
                    LastName = lastName,
                    EmployeeID = employeeId,
                    EmailAddress = email,
                    Freeze = freeze,
                    UserType = (int)user_type,
                    CanOnlyBeInOneGroup = oneGroup,
                    PasswordType = (int)pwType,
                    EnterpriseIndex = enterpriseIndex,
                    MustChangePassword = mustLogOn,
                    GroupIndex = groupIndex,
                    UserIndex = 0,
                    ResetPassword = pwValue
                };

                List<User> aUserList = new List<User>();
                aUserList.Add(currentUser);

                string ret = string.Empty;

                string data = VELNENORClient.ConvertToJson(aUserList);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo == null)
                {
                    responceString2 = "{\"ok\":\"0\"}";
                    userResult = responceString2;
                    return false;
                }
                if (responceInfo.Result != ServerResponceResult.OperationSuccessed)
                {                 
                    responceString2 = "{\"ok\":\"0\"}";
                    userResult = responceString2;
                    return false;
                }
                List<UserShort> addResult = VELNENORClient.ConvertFromJson<List<UserShort>>(responceInfo.Value);
                if (addResult.Count > 0)
                {
                    // Success and failure reporting mirror ModifyUser: the first UserShort decides
                    // the outcome, and its substitution values are listed on failure.
                    if (addResult[0].ResponseCode == (int)ServerResponceResult.OperationSuccessed)
                    {
                        responceString2 = "{\"ok\":\"1\"}";
                        userResult = responceString2;
                        return true;
                    }
                    else
                    {
                        string[] subVals = addResult[0].ResponseCodeSubstitutionValues;
                        string subString = string.Empty;
                        if (subVals != null && subVals.Length > 0)
                        {
                            foreach (string s in subVals)
                            {
                                subString += "\"" + EscapeJsonString(s) + "\",";
                            }
                            subString = subString.Substring(0, subString.Length - 1);
                        }
                        ret = "{\"ok\":\"0\",\"response_code\":" + addResult[0].ResponseCode + ",\"substitution_values\":[" + subString + "]}";
                        userResult = ret;
                        return false;
                    }
                   
                }

                
            }
            // Reached when groupIndex is not -1 or when the service returned an empty result list.
            responceString2 = "{\"ok\":\"0\"}";
            userResult = responceString2;
            return false;
        }

        /// <summary>
        /// Creates many users in one request with action=create&amp;importadusers=true. The reply
        /// lists the user IDs that failed together with their codes.
        /// </summary>
        public bool AddMultiNewUsers(string[] userName, string[] firstName, string[] lastName, string[] employeeId, string[] email,
             bool[] freeze, string[] userType, bool[] oneGroup, string[] authMeth, bool[] mustLogOn, string[] newPassword)
        {
            // groupIndex is a local set to -1, so the branch below is always taken.
            int groupIndex = -1;
            string responceString = string.Empty;
            string responceString2 = string.Empty;
            List<User> aUserList = new List<User>();
            if (groupIndex == -1)
            {
                responceString = string.Format("/VELNENORService/user?action=create&importadusers=true");
                Uri responceUri = new Uri(_serverAddress, responceString);

                // Every array is indexed in step with userName, so each must be at least as long
                // as userName or an IndexOutOfRangeException is thrown.
                for (int i=0; i<userName.Length; i++)
                {
                    UserType user_type = (UserType)Enum.Parse(typeof(UserType), userType[i]);
                    PasswordType pwType = (PasswordType)Enum.Parse(typeof(PasswordType), authMeth[i]);
                    byte[] pwValue = null;
                    // Unlike AddNewUser, no empty check is made. An administrator entry with a
                    // null password makes Encoding.GetBytes throw ArgumentNullException.
                    if (user_type == UserType.Administrator || user_type == UserType.GroupAdministrator)
                    {
                        pwValue = System.Text.Encoding.Unicode.GetBytes(newPassword[i]);                        
                    }
                    User currentUser = new User()
                    {
                        UserID = userName[i],
                        FirstName = firstName[i],
                        LastName = lastName[i],
                        EmployeeID = employeeId[i],
                        EmailAddress = email[i],
                        Freeze = freeze[i],
                        UserType = (int)user_type,
                        CanOnlyBeInOneGroup = oneGroup[i],
                        PasswordType = (int)pwType,
                        EnterpriseIndex = 1,
                        MustChangePassword = mustLogOn[i],
                        UserIndex = 0,
                        ResetPassword = pwValue
                    };

                    aUserList.Add(currentUser);
                }                

                string ret = string.Empty;

                string data = VELNENORClient.ConvertToJson(aUserList);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo == null)
                {
                    // Transport failures use the same data shape as per-user failures, with the
                    // literal user_id "ServerResponce" and a fixed error code: 59 for a null reply
                    // and 65 for a non-success Result.
                    responceString2 = "{\"ok\":\"0\",\"data\":[{\"user_id\":\"ServerResponce\",\"error_code\":\"59\"}]}";
                    userResult = responceString2;
                    return false;
                }

                if (responceInfo.Result != ServerResponceResult.OperationSuccessed)
                {
                    responceString2 = "{\"ok\":\"0\",\"data\":[{\"user_id\":\"ServerResponce\",\"error_code\":\"65\"}]}";
                    userResult = responceString2;
                    return false;
                }
                List<UserShort> addResult = VELNENORClient.ConvertFromJson<List<UserShort>>(responceInfo.Value);
                if (addResult.Count > 0)
                {
                    // The prefix is chosen after the loop. It stays "ok":"1" only when no entry
                    // failed, in which case ret is empty and the result is {"ok":"1","data":[]}.
                    responceString2 = "{\"ok\":\"1\",\"data\":[";
                    bool anyFailed = false;
                    foreach (UserShort user in addResult)
                    {
                        if (user.ResponseCode != (int) ServerResponceResult.OperationSuccessed)
                        {
                            // Only failed users are listed. Their error_code is written as a
                            // quoted string, unlike the numeric response_code used by ModifyUser
                            // and DeleteUser.
                            ret += "{\"user_id\":\"" + EscapeJsonString(user.UserID) + "\",\"error_code\":\"" + user.ResponseCode + "\"},";
                            anyFailed = true;
                        }
                    }
                    if(anyFailed)
                    {
                        // Drops the trailing comma of the last failed entry. For example, bob
                        // failing with 12 gives
                        // {"ok":"0","data":[{"user_id":"bob","error_code":"12"}]}.
                        ret = ret.Substring(0, ret.Length - 1);
                        responceString2 = "{\"ok\":\"0\",\"data\":[";
                    }
                    ret = ret + "]}";
                    userResult = responceString2 + ret;
                    return !anyFailed;
                }
                // An empty result list from the service counts as success.
                ret = "{\"ok\":\"1\",\"data\":[]}";
                userResult = ret;
                return true;

                
            }
            responceString2 = "{\"ok\":\"0\",\"data\":[{\"user_id\":\"ServerResponce\",\"error_code\":\"68\"}]}";
            userResult = responceString2;
            return false;
        }

        //group_index_list
        //allow_install_list
        public bool ChangeUserGroup(string groupIndex, string userIndex, string memberIndex, string groupIndexList,string allowInstallList)
        {
            string responceString2 = string.Empty;
            // groupIndexList and allowInstallList are parallel comma-separated lists and must have
            // the same number of items, or nothing is changed and {"ok":"0"} is returned.
            if (!string.IsNullOrEmpty(groupIndexList) && !string.IsNullOrEmpty(allowInstallList))
            {
                string[] groupIndexs = groupIndexList.Split(',');
                string[] allowLists = allowInstallList.Split(',');

                if (groupIndexs.Length == allowLists.Length)
                {
                    bool isFinish = false;
                    for (int i = 0; i < groupIndexs.Length; i++)
                    {
                        bool canInstall = false;
                        // Only the exact, case-sensitive text "yes" grants install rights; any
                        // other item, including "Yes", passes false.
                        if (allowLists[i].Equals("yes"))
                        {
                            canInstall = true;
                        }

                        // Groups are processed in list order and the loop stops at the first
                        // failure. Calls that already succeeded are not undone here. For example,
                        // "3,5" with "yes,no" calls AllowToInstall for group 3 with true and then
                        // group 5 with false.
                        isFinish = AllowToInstall(groupIndexs[i], userIndex, canInstall);
                        if (!isFinish)
                        {
                            break;
                        }
                    }

                    // The && short-circuits, so MoveToTop runs only when every AllowToInstall call
                    // succeeded. Success requires both steps.
                    if (isFinish && MoveToTop(memberIndex))
                    {
                        responceString2 = "{\"ok\":\"1\"}";
                        userResult = responceString2;
                        return true;
                    }
                }
            }

            responceString2 = "{\"ok\":\"0\"}";
            userResult = responceString2;
            return false;
        }

        /// <summary>
        /// Fetches one page of a policy's users or devices. The total count is fetched first and
        /// passed into the matching Info call, which receives the same paging and filter arguments.
        /// </summary>
        public bool GetPolicyByIndex(int groupIndex, string attr, int startIndex, int rows, string filterText, string filterOpts, string cmLastRefreshTime)
        {
            bool ok = true;
            int deviceCount;
            int userCount;
            string errorCode = "0000";

            if (string.IsNullOrEmpty(_token))
            {
                errorCode = "2002";
                ok = false;
            }
            else
            {
                // Any attr other than "users" or "devices" matches no case. In that case ok stays
                // true, the method returns true, and userResult is left as it was.
                switch (attr)
                {
                    case "users":
                        userCount = GetGroupUserCount(groupIndex, startIndex, rows, filterText, filterOpts);
                        ok = GetGroupUserInfo(groupIndex, attr, startIndex, rows, filterText, filterOpts, userCount,cmLastRefreshTime);
                        break;
                    case "devices":
                        deviceCount = GetGroupDeviceCount(groupIndex, startIndex, rows, filterText, filterOpts);
                        ok = GetGroupDeviceInfo(groupIndex, attr, startIndex, rows, filterText, filterOpts, deviceCount, cmLastRefreshTime);
                        break;
                }

                // 2013 marks a failed user or device lookup, as opposed to 2002 for a missing
                // token.
                if (!ok) errorCode = "2013";
            }

            if (!ok)
            {
                // This method writes userResult only on failure. The reply echoes the policy index
                // and the caller's last refresh time, with null data and zero rows.
                string responce = "{\"response_code\":\"" + errorCode + "\",\"last_refresh_time\":\"" + EscapeJsonString(cmLastRefreshTime) + "\",\"policy_index\":" + groupIndex + ",\"data\":null,\"rowRecords\":0}";
                userResult = responce;
            }

            return ok;

        }

        /// <summary>
        /// Asks the service for a self-help reset response for a device and challenge. The reply is
        /// a bracketed list of character codes, which is rebuilt into the response text.
        /// </summary>
        public bool GetSoftTokenResponse(string deviceID,string challenge)
        {
            Uri responceUri = new Uri(_serverAddress, string.Format("/VELNENORService/device/{0}?action=getselfhelpresetresponse&challenge={1}", deviceID, challenge));
            if (string.IsNullOrEmpty(_token))
            {
                userResult = ("token is empty ");
                return false;
            }

            string response = string.Empty;
            ServerResponce responceInfo = velnenorClient.RequestUri(responceUri);
            checkTokenFromResponce(responceInfo);
            if (responceInfo != null && responceInfo.Result == ServerResponceResult.OperationSuccessed)
            {
                string return_string = string.Empty;

                // The brackets are removed and the rest is split on commas, so "[65,66]" yields
                // "65" and "66". Splitting never returns an empty array, so the first branch is
                // the one taken.
                string rRes = responceInfo.Value.Replace("[", "").Replace("]", "");
                string[] responseStrings = rRes.Split(',');
                if (responseStrings.Length > 0)
                {
                    foreach (string theString in responseStrings)
                    {
                        // Each number becomes one UTF-16 character, so "[65,66]" gives "AB". An
                        // empty list "[]" leaves one empty item, and int.Parse then throws
                        // FormatException.
                        return_string += Convert.ToChar(int.Parse(theString));
                    }

                    response = "{\"ok\":\"1\",\"response\":\"" + EscapeJsonString(return_string) + "\"}";
                    userResult = response;
                    return true;
                }
                else
                {
                    response = "{\"ok\":\"0\",\"response\":\"" + EscapeJsonString(return_string) + "\"}";
                    userResult = response;
                    return false;
                }

            }
            else
            {
                response = "{\"ok\":\"0\"}";
                userResult = response;
                return false;
            }
        }

        /// <summary>
        /// Fetches a device's recovery key. The reply uses the response_code scheme of the KPI
        /// methods, with has_key telling whether a key was actually returned.
        /// </summary>
        public bool GetRecoverykey(string deviceID)
        {
            bool ok = true;
            string response = string.Empty;
            Uri responceUri = new Uri(_serverAddress, string.Format("/VELNENORService/device/{0}?action=getrecoverykey", deviceID));
            if (string.IsNullOrEmpty(_token))
            {
                response = "{\"response_code\":\"2002\",\"response_info\":null}";
                ok = false;
            }
            else
            {
                ServerResponce responceInfo = velnenorClient.RequestUri(responceUri);
                checkTokenFromResponce(responceInfo);
                if (responceInfo != null)
                {
                    if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
                    {
                        bool hasrecoverykey = true;
                        string recoveryValue = responceInfo.Value;
                        // The comparison includes the surrounding quote characters because Value
                        // is the raw JSON text of a string. Only this exact message counts as "no
                        // key"; any other text is reported as a key.
                        if (recoveryValue.Equals("\"No Recovery Key available. The device is not encrypted.\""))
                        {
                            hasrecoverykey = false;
                        }

                        // Value is inserted unchanged as the JSON "value", which relies on it
                        // already being valid JSON (a quoted string), as the comparison above
                        // expects.
                        response = "{\"response_code\":\"0000\",\"response_info\":[{\"has_key\":" + hasrecoverykey.ToString().ToLower(CultureInfo.InvariantCulture) + ",\"value\":" + recoveryValue + "}]}";
                    }
                    else
                    {
                        response = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ok = false;
                    }

                }
                else
                {
                    response = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ok = false;
                }

            }
            userResult = response;
            return ok;
        }

        /// <summary>
        /// Sends a lock, reset or kill action for one device in a group. Only the reply's Result
        /// decides success; its Value is not read.
        /// </summary>
        public bool SetDeviceStatus(int groupIndex, string deviceIndex, string status)
        {
            Uri responceUri = new Uri(_serverAddress, string.Format("/VELNENORService/device/{0}/status?action=updatestatus&groupindex={1}", deviceIndex, groupIndex));
            // assign value
            int action_type = 0;
            // Any status other than the three listed sends action 0, which does not come from
            // DeviceStatus here.
            switch (status)
            {
                case "lock":
                    action_type = (int)DeviceStatus.Lock;
                    break;
                case "reset":
                    action_type = (int)DeviceStatus.Reset;
                    break;
                case "kill":
                    action_type = (int)DeviceStatus.Kill;
                    break;
            }

            // The body is just the serialized integer action code.
            string data = VELNENORClient.ConvertToJson(action_type);
            string ret = string.Empty;
            ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);

            checkTokenFromResponce(responceInfo);
            if (responceInfo == null)
            {
                ret = "{\"ok\":\"0\"}";
                userResult = ret;
                return false;
            }
            if (responceInfo.Result == ServerResponceResult.OperationSuccessed)
            {
                ret = "{\"ok\":\"1\"}";
                userResult = ret;
                return true;

            }
            ret = "{\"ok\":\"0\"}";
            userResult = ret;
            return false;
        }

        /// <summary>
        /// Deletes several users in one request. userIDList and userIndexList are parallel arrays
        /// and must be equal in length and non-empty, or {"ok":"0"} is returned without a request.
        /// </summary>
        public bool DeleteUser(string[] userIDList, string[] userIndexList)
        {
            string responceString = string.Empty;
            string responceString2 = string.Empty;
            if (userIDList.Length == userIndexList.Length && userIDList.Length > 0)
            {
                responceString = string.Format("/VELNENORService/user?action=delete");
                Uri responceUri = new Uri(_serverAddress, responceString);
                 
                 List<User> aUserList = new List<User>();
                for (int i=0; i< userIDList.Length; i++)
                {
                    User currentUser = new User()
                    {
                        UserID = userIDList[i],
                        UserIndex = int.Parse(userIndexList[i])
                    };
                    aUserList.Add(currentUser);
                }

                string data = VELNENORClient.ConvertToJson(aUserList);
                ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);
                checkTokenFromResponce(responceInfo);
                if (responceInfo == null)
                {
                    responceString2 = "{\"ok\":\"0\"}";
                    userResult = responceString2;
                    return false;
                }
                if (responceInfo.Result != ServerResponceResult.OperationSuccessed)
                {
                    responceString2 = "{\"ok\":\"0\"}";
                    userResult = responceString2;
                    return false;
                }
                // An empty result list leaves the if below and ends at the final {"ok":"0"}, so an
                // empty reply is treated as failure here, unlike AddMultiNewUsers.
                List<UserShort> deleteResult = VELNENORClient.ConvertFromJson<List<UserShort>>(responceInfo.Value);
                if (deleteResult.Count > 0)
                {
                    string responceString3 = string.Empty;
                    bool isStatus = true;
                    foreach (UserShort user in deleteResult)
                    {
                        if (user.ResponseCode != (int)ServerResponceResult.OperationSuccessed)
                        {
                            string[] subVals = user.ResponseCodeSubstitutionValues;
                            string subString = string.Empty;
                            if (subVals != null && subVals.Length > 0)
                            {
                                foreach (string s in subVals)
                                {
                                    subString += "\"" + EscapeJsonString(s) + "\",";
                                }
                                subString = subString.Substring(0, subString.Length - 1);                                
                            }
                            // Each failed user becomes an entry with its ID, numeric response code
                            // and substitution values. Users that were deleted successfully are
                            // not listed.
                            responceString3 += "{\"user_id\":\"" + EscapeJsonString(user.UserID) + "\",\"response_code\":" + user.ResponseCode + ",\"substitution_values\":[" + subString + "]},";
                            isStatus = false;
                        }
                    }
                    if (isStatus)
                    {
                        responceString2 = "{\"ok\":\"1\"}";
                        userResult = responceString2;
                        return true;
                    }
                    else
                    {
                        // Removes the trailing comma. For example, one failure gives
                        // {"ok":"0","error_data":[{"user_id":"bob","response_code":12,"substitution_values":[]}]}.
                        responceString3 = responceString3.Substring(0, responceString3.Length - 1);
                        responceString2 = "{\"ok\":\"0\",\"error_data\":[" + responceString3 + "]}";
                        userResult = responceString2;
                        return false;
                    }
                }
            }
            else
            {
                responceString2 = "{\"ok\":\"0\"}";
                userResult = responceString2;
                return false;
            }
            responceString2 = "{\"ok\":\"0\"}";
            userResult = responceString2;
            return false;
        }

        /// <summary>
        /// Deletes one device, sending its ID both in the path and as the JSON body.
        /// </summary>
        public bool DeleteDevice(string deviceID)
        {
            Uri responceUri = new Uri(_serverAddress, string.Format("/VELNENORService/device/{0}?action=delete", deviceID));
            string data = VELNENORClient.ConvertToJson(deviceID);
            string ret = string.Empty;
            ServerResponce responceInfo = velnenorClient.PostUri(responceUri, data);

            checkTokenFromResponce(responceInfo);
            if (responceInfo != null)
            {
                // Success needs both an OperationSuccessed result and a Value of exactly "true".
                // Any other Value, including "True", falls to the failure below.
                if (responceInfo.Result == ServerResponceResult.OperationSuccessed && responceInfo.Value.Equals("true"))
                {
                    ret = "{\"ok\":\"1\"}";
                    userResult = ret;
                    return true;
                }
            }
            else
            {
                ret = "{\"ok\":\"0\"}";
                userResult = ret;
                return false;
            }
            
            ret = "{\"ok\":\"0\"}";
            userResult = ret;
            return false;
        }

        /// <summary>
        /// Sets or removes the password of several users. userList and enterpriseIndexList are
        /// parallel arrays of equal, non-zero length.
        /// </summary>
        public bool ChangePassword(int groupIndex, string authMeth, string newPassword, bool mustLogOn, string[] userList, string[] enterpriseIndexList)
        {
            string responceString = string.Empty;
            string responceString2 = string.Empty;
            if (userList.Length == enterpriseIndexList.Length && userList.Length > 0)
            {
                // userResult is cleared before either helper runs, so the emptiness check at the
                // end can tell whether something was written to it during the call.
                userResult = string.Empty;
                // Enum.Parse throws ArgumentException for an authMeth that is not a PasswordType
                // name or number.
                int pwType = (int)Enum.Parse(typeof(PasswordType), authMeth);
                bool isStatus = false;
                // PasswordType.NoPassword selects removal; every other type goes through
                // ChangeUserPassword with the same arguments.
                if (pwType == (int)PasswordType.NoPassword)//remove
                {
                    isStatus = RemoveUserPassword(groupIndex,pwType,newPassword,mustLogOn,userList,enterpriseIndexList);
                }
                else
                {
                    isStatus = ChangeUserPassword(groupIndex, pwType, newPassword, mustLogOn, userList, enterpriseIndexList);
                }
                if (isStatus)
                {
                    responceString2 = "{\"ok\":\"1\"}";
                    userResult = responceString2;
                    return true;
                }
            }
            // The generic failure is written only when userResult is still empty, so any text
            // stored in it during the helper call is kept.
            if (userResult.Equals(string.Empty))
            {
                responceString2 = "{\"ok\":\"0\"}";
                userResult = responceString2;
            }
            return false;
        }

        /// <summary>
        /// Records token trouble reported by the service so it can be read after the call. It only
        /// ever sets the two flags to true; nothing in these methods clears them, and a null reply
        /// is ignored.
        /// </summary>
        private void checkTokenFromResponce(ServerResponce responce)
        {
            if (responce != null)
            {
                if (responce.Result == ServerResponceResult.InvalidToken)
                {
                    isTokenInvalid = true;
                }
                else if (responce.Result == ServerResponceResult.ExpiredToken)
                {
                    isTokenExpired = true;
                }
            }
        }

        /// <summary>
        /// Escapes text for use inside a hand-built JSON string literal; the surrounding quotes are
        /// added by the callers. A null value becomes an empty string.
        /// </summary>
        private static string EscapeJsonString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\'' || c == '\u2028' || c == '\u2029')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        ////count除以着total，取四位小数，乘以着100，最后加百分号
        private string GetRateString(int count, int total)
        {
            string ret = string.Empty;
            
            // Rounding uses decimal banker's rounding (MidpointRounding.ToEven). A total of 0
            // throws DivideByZeroException. For example, 1 of 3 gives 0.3333, then 33.3300, then
            // 33.33, shown as "33.33%".
            ret = Math.Round(Math.Round((decimal)count / (decimal)total, 4) * 100, 2).ToString() + "%";
            
            if (ret.IndexOf(".") > -1)
            {
                // Trailing zeros kept by the decimal's scale are stripped. For example, 1 of 2
                // gives "50.0%", which becomes "50%", and 1 of 4 gives "25.00%", which becomes
                // "25%".
                ret = ret.Replace(".0%", "%").Replace(".00%", "%");
            }
            
                
            if (ret.IndexOf(".") > -1)
            {
                // Drops one remaining trailing zero. For example, 1 of 8 gives "12.50%", which
                // becomes "12.5%".
                ret = ret.Replace("0%", "%");
            }

            return ret;
        }

    }

}

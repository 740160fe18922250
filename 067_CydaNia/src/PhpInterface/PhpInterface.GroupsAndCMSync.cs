/*
 * Sends requests to a policy server for a PHP front end and hands results back as JSON text. Each
 * method builds a path under /VELNENORService, resolves it against _serverAddress, and calls
 * velnenorClient: RequestUri for reads, or PostUri with a JSON body for changes. Every response
 * goes to checkTokenFromResponce before it is inspected. The bool return reports whether the
 * server gave RESULT_SUCCEEDED, and the shared userResult field carries the payload, either the
 * serialized server response or an object built by string concatenation. The user and device count
 * methods return a total that the matching info methods take as a parameter and echo as
 * rowRecords, so callers run the count first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using CydaNia.VELNENORServer;
using CydaNia.VELNENORServer.Types;

namespace PhpInterface
{
    public partial class PhpInterface
    {
        /// <summary>
        /// Sends one User per userList entry, all carrying the same password bytes, to the group's
        /// validatepasswordonly action. It returns false only when the call itself fails. Per-user
        /// failures still return true and are reported through userResult. Example: one response
        /// for "bob" with ResponseCode 5 and substitutions ["8"] gives
        /// {"ok":"0","error_data":[{"user_id":"bob","response_code":5,"substitution_values":["8"]}]}.
        /// </summary>
        public bool ValidateUserPassword(int groupIndex, int iPasswordType, string newPassword, bool mustLogOn, string[] userList)
        {
            string operation = string.Empty;
            // UTF8Encoding.Unicode resolves to the static Encoding.Unicode property, so these are
            // UTF-16 little-endian bytes, e.g. "ab" becomes the four bytes 61 00 62 00.
            byte[] bPassword = System.Text.UTF8Encoding.Unicode.GetBytes(newPassword);
            operation = string.Format("/VELNENORService/group/{0}/user?action=validatepasswordonly", groupIndex);
            Uri validatePasswordUri = new Uri(this._serverAddress, operation);
            List<User> userValidatePasswordList = new List<User>();
            string strDomain = string.Empty;
            string strUserName = string.Empty;

            for (int i = 0; i < userList.Length; ++i)
            {
                // The full entry is still sent as DistinguishedName; only UserID and DomainName
                // come from the split.
                SplitUserIdDomain(userList[i], out strUserName, out strDomain);

                // Every User in the list references the same bPassword array, and all share
                // mustLogOn and iPasswordType.
                User user = new User { UserID = strUserName, GroupIndex = groupIndex, 
                    PasswordType = iPasswordType, EnterpriseIndex = 1, ResetPassword = bPassword, 
                    DistinguishedName = userList[i], MustChangePassword = mustLogOn, 
                    DomainName = strDomain };

                userValidatePasswordList.Add(user);
            }

            string postContent = VELNENORClient.ConvertToJson(userValidatePasswordList);
            ServerResponce sr = this.velnenorClient.PostUri(validatePasswordUri, postContent);
            checkTokenFromResponce(sr);

            // On either failure userResult keeps whatever an earlier call left there.
            if (sr == null) return false;
            if (sr.Result != ResultCode.RESULT_SUCCEEDED) return false;

            // Return the query user list
            userResult = VELNENORClient.ConvertToJson(sr);

            // If the server returns an empty list, userResult keeps the serialized full response
            // set above; otherwise it is replaced by the ok/error summary below.
            List<ChangePasscodeResponce> passRespList = VELNENORClient.ConvertFromJson<List<ChangePasscodeResponce>>(sr.Value);

            if (passRespList.Count > 0)
            {
                string strErrData = string.Empty;
                bool bAllSuccess = true;

                foreach (ChangePasscodeResponce passResp in passRespList)
                {
                    // An entry counts as failed when either the success flag is false or the code
                    // is nonzero, so a successful flag with a nonzero code is still reported.
                    if (passResp.Sucessful == false || passResp.ResponseCode != 0)
                    {
                        string[] strSubs = passResp.ResponseCodeSubstitutionValues;
                        string strArray = string.Empty;
                        if (strSubs != null && strSubs.Length > 0)
                        {
                            // Quotes each value and follows it with a comma; for {"8","3"} this
                            // builds "8","3", and the next line cuts the final comma. The block
                            // runs only when there is at least one value, so there is always a
                            // comma to remove.
                            foreach (string strValue in strSubs) strArray += "\"" + strValue + "\",";
                            strArray = strArray.Substring(0, strArray.Length - 1);
                        }

                        strErrData += "{\"user_id\":\"" + passResp.Username + 
                            "\",\"response_code\":" + passResp.ResponseCode + 
                            ",\"substitution_values\":[" + strArray + "]},";
                        bAllSuccess = false;
                    }
                }

                if (bAllSuccess)
                {
                    userResult = "{\"ok\":\"1\"}";
                }
                else
                {
                    // bAllSuccess is false only after at least one entry was appended, so
                    // strErrData is non-empty and ends with a comma here.
                    strErrData = strErrData.Substring(0, strErrData.Length - 1);
                    userResult = "{\"ok\":\"0\",\"error_data\":[" + strErrData + "]}";
                }
            }

            return true;
        }


        /// <summary>
        /// Asks the server to move a group member to the top, with an empty POST body. The two
        /// string literals join into the single segment "usersgroups". Returns true only when the
        /// response Value is exactly the text "true"; ordinal comparison means "True" yields false.
        /// </summary>
        private bool MoveToTop(string memberIndex)
        {
            Uri gUri = new Uri(this._serverAddress, 
                string.Format("/VELNENORService/users" + "groups?action=movegrouptotop&memberindex={0}",
                Uri.EscapeDataString(memberIndex)));

            ServerResponce gResponce = this.velnenorClient.PostUri(gUri, string.Empty);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            if (gResponce.Value.Equals("true"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Posts a one-element AllowInstallRequest list to the group's allowinstall action and
        /// returns the Sucessful flag of the first response entry. An empty response list yields
        /// false. int.Parse runs before any request, so non-numeric index text throws
        /// FormatException without contacting the server.
        /// </summary>
        private bool AllowToInstall(string groupIndex, string userIndex, bool allowInstall)
        {
            Uri gUri = new Uri(this._serverAddress, string.Format("/VELNENORService/group/{0}/user?action=allowinstall",
                groupIndex));

            AllowInstallRequest install_request = new AllowInstallRequest { 
                UserIndex = int.Parse(userIndex), 
                GroupIndex = int.Parse(groupIndex), 
                AllowInstall = allowInstall 
            };
            List<AllowInstallRequest> gList = new List<AllowInstallRequest>(); gList.Add(install_request);

            string postContent = VELNENORClient.ConvertToJson(gList);
            ServerResponce gResponce = this.velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            List<AllowInstallResponce> installResponceList = VELNENORClient.ConvertFromJson<List<AllowInstallResponce>>(gResponce.Value);

            if (installResponceList.Count > 0)
            {
                if (installResponceList[0].Sucessful)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns how many devices match, using countonly=true. When filterOpts is null or empty,
        /// no request is sent and 0 is returned. groupIndex -1 queries all devices instead of one
        /// group. filterOpts is sent as the agenttype value. A failed call also yields 0; a
        /// non-numeric Value makes int.Parse throw.
        /// </summary>
        private int GetGroupDeviceCount(int groupIndex, int startIndex, int rows, 
            string filterText, string filterOpts)
        {
            int iUserCount = 0;
            string operation = string.Empty;

            if (!string.IsNullOrEmpty(filterOpts))
            {
                if (groupIndex == -1)
                    operation = string.Format("/VELNENORService/device?startrecord={0}&maxrecord={1}&isdeleted=False&agenttype={2}&countonly=true",
                        startIndex, rows, Uri.EscapeDataString(filterOpts));
                else
                    operation = string.Format("/VELNENORService/group/{0}/device?startrecord={1}&maxrecord={2}&isdeleted=False&agenttype={3}&countonly=true",
                        groupIndex, startIndex, rows, Uri.EscapeDataString(filterOpts));

                // The name filter takes the form "<operator number>:<escaped text>", so "lab pc"
                // is sent as lab%20pc after the colon.
                if (!string.IsNullOrEmpty(filterText))
                    operation += string.Format("&devicename={0}:{1}", 
                        (int)SearchUserOperator.CONTAIN, Uri.EscapeDataString(filterText));

                Uri groupUri = new Uri(this._serverAddress, operation);

                ServerResponce sr = this.velnenorClient.RequestUri(groupUri);
                checkTokenFromResponce(sr);

                if (sr != null && sr.Result == ResultCode.RESULT_SUCCEEDED)
                    iUserCount = int.Parse(sr.Value);
            }

            return iUserCount;
        }

        /// <summary>
        /// Builds a paged device list JSON into userResult, with one extra attributes request per
        /// device on the page. Returns true with the full object on success. Returns false with an
        /// empty data array and rowRecords 0 when filterOpts is empty, and returns false with
        /// userResult unchanged when the list request fails.
        /// </summary>
        private bool GetGroupDeviceInfo(int groupIndex, string attr, int startIndex, int rows,
            string filterText, string filterOpts, int groupDeviceCount, string cmLastRefreshTime)
        {
            string operation = string.Empty;
            // Opens the object and its data array. Each branch that assigns userResult closes
            // both, so the text is only complete at those points.
            string deviceDetails = "{\"response_code\":\"0000\",\"last_refresh_time\":\"" + cmLastRefreshTime +
                "\",\"policy_index\":" + groupIndex + ",\"data\":[";

            if (!string.IsNullOrEmpty(filterOpts))
            {
                if (groupIndex == -1)
                    operation = string.Format("/VELNENORService/device?startrecord={0}&maxrecord={1}&isdeleted=False&agenttype={2}",
                        startIndex, rows, Uri.EscapeDataString(filterOpts));
                else
                    operation = string.Format("/VELNENORService/group/{0}/device?startrecord={1}&maxrecord={2}&isdeleted=False&agenttype={3}",
                        groupIndex, startIndex, rows, Uri.EscapeDataString(filterOpts));

                if (!string.IsNullOrEmpty(filterText))
                    operation += string.Format("&devicename={0}:{1}",
                        (int)SearchUserOperator.CONTAIN, Uri.EscapeDataString(filterText));

                Uri groupUri = new Uri(this._serverAddress, operation);
                ServerResponce sr = this.velnenorClient.RequestUri(groupUri);
                checkTokenFromResponce(sr);

                if (sr != null && sr.Result == ResultCode.RESULT_SUCCEEDED)
                {
                    List<Device> deviceList = VELNENORClient.ConvertFromJson<List<Device>>(sr.Value);

                    if (deviceList.Count > 0)
                    {
                        bool channged = false;
                        string strAppName, strDeviceName;
                        foreach (Device device in deviceList)
                        {
                            strAppName = string.Empty; strDeviceName = string.Empty;
                            if (device.Application != null) {
                                // Casting to the enum and calling ToString gives the member name,
                                // or the plain number when the value matches no member.
                                AgentType appType = (AgentType)device.Application;
                                strAppName = appType.ToString();
                            }
                            if (device.DeviceName != null)
                                strDeviceName = device.DeviceName.Replace("\"", "\\\"");

                            DeviceStatus deviceStatus = (DeviceStatus)device.DeviceStatus;
                            string deviceStatusStr = deviceStatus.ToString();
                            EncryptionStatus eStatus = (EncryptionStatus)device.EncryptionStatus;
                            string eStatusStr = eStatus.ToString();

                            deviceDetails += "{\"device_name\":\"" + strDeviceName + "\",\"device_index\":\"" + device.DeviceIndex +
                                "\",\"device_id\":\"" + device.DeviceID + "\",\"agent\":\"" + strAppName + "\",";
                            deviceDetails += "\"encrypted\":\"" + eStatusStr + "\",\"status\":\"" + deviceStatusStr +
                                "\",\"logon_user\":\"" + EscapeSpecialHtmlCharacter(device.LastLogonUser) + "\",";
                            deviceDetails += "\"attributes\":[";

                            // Attributes are looked up by DeviceID, with the same groupIndex,
                            // which is -1 for the all-devices listing.
                            string deviceApi = string.Format("/VELNENORService/device/{0}?action=getattributes&groupindex={1}", device.DeviceID, groupIndex);
                            Uri attrUri = new Uri(this._serverAddress, deviceApi);

                            ServerResponce srAttr = this.velnenorClient.RequestUri(attrUri);
                            checkTokenFromResponce(srAttr);

                            if (srAttr != null && srAttr.Result == ResultCode.RESULT_SUCCEEDED)
                            {
                                List<CydaNia.VELNENORServer.Types.Attribute> attrList = VELNENORClient.ConvertFromJson<List<CydaNia.VELNENORServer.Types.Attribute>>(srAttr.Value);
                                if (attrList.Count > 0)
                                {
                                    foreach (CydaNia.VELNENORServer.Types.Attribute attribute in attrList)
                                    {
                                        if (attribute.AttributeValue != null)
                                        {
                                            // Backslashes are doubled before quotes are escaped.
                                            // In the reverse order, a"b would first become a\"b
                                            // and then a\\"b, where the quote would end the JSON
                                            // string early.
                                            if (attribute.AttributeValue.IndexOf('\\') >= 0)
                                                attribute.AttributeValue = attribute.AttributeValue.Replace("\\", "\\\\");
                                            if (attribute.AttributeValue.IndexOf('"') >= 0)
                                                attribute.AttributeValue = attribute.AttributeValue.Replace("\"", "\\\"");
                                        }

                                        deviceDetails += "{\"key\":\"" + attribute.AttributeName + "\",\"value\":\"" + attribute.AttributeValue + "\"},";
                                    }

                                    // Only a non-empty attribute list leaves a trailing comma. A
                                    // failed or empty attribute lookup leaves "attributes":[ as
                                    // is, and it is closed two lines below.
                                    deviceDetails = deviceDetails.Substring(0, deviceDetails.Length - 1);
                                }
                            }

                            deviceDetails += "]},";
                            channged = true;
                        }

                        // Inside the Count > 0 block the loop always runs at least once, so each
                        // device appended "]}," and the final comma is cut here.
                        if (channged)
                            deviceDetails = deviceDetails.Substring(0, deviceDetails.Length - 1);
                    }

                    // rowRecords is the caller's total from the count query, not the number of
                    // devices on this page, which lets a pager show the full count.
                    deviceDetails += "],\"rowRecords\":" + groupDeviceCount + "}";
                    userResult = deviceDetails;
                    return true;
                }
            }
            else
            {
                // Return the query group device attributes
                deviceDetails += "],\"rowRecords\":0}";
                userResult = deviceDetails;
                return false;
            }

            // Reached only when the list request failed; userResult is left as it was.
            return false;
        }

        /// <summary>
        /// Counts users with countusers=true. Unlike the device count, the request is always sent,
        /// and filters are added only when both filterOpts and filterText are non-empty. filterOpts
        /// is a comma list; for "userName,lastName" and "smi" the query gains
        /// &amp;userid=N:smi&amp;lastname=N:smi&amp;logic=or, so a user matches on either field.
        /// Unknown option names add nothing.
        /// </summary>
        private int GetGroupUserCount(int groupIndex, int startIndex, int rows,
            string filterText, string filterOpts)
        {
            int iUserCount = 0;
            string operation = string.Empty;

            if (groupIndex == -1)
                operation = string.Format("/VELNENORService/user?startrecord={0}&maxrecord={1}&isdeleted=False&countusers=true",
                    startIndex, rows);
            else
                operation = string.Format("/VELNENORService/group/{0}/user?startrecord={1}&maxrecord={2}&isdeleted=False&countusers=true",
                    groupIndex, startIndex, rows);

            if (!string.IsNullOrEmpty(filterOpts) && !string.IsNullOrEmpty(filterText))
            {
                // Escaped once here, so every appended field parameter carries the same encoded
                // text.
                filterText = Uri.EscapeDataString(filterText);
                string[] optsArr = filterOpts.Split(',');

                if (optsArr.Length > 0)
                {
                    foreach (string opt in optsArr)
                    {
                        switch (opt)
                        {
                            case "userName":
                                operation += string.Format("&userid={0}:{1}",
                                    (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            case "firstName":
                                operation += string.Format("&firstname={0}:{1}",
                                    (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            case "lastName":
                                operation += string.Format("&lastname={0}:{1}",
                                (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            default:
                                break;
                        }
                    }

                    operation += "&logic=or";
                }
            }

            Uri groupUri = new Uri(this._serverAddress, operation);

            ServerResponce sr = this.velnenorClient.RequestUri(groupUri);
            checkTokenFromResponce(sr);

            if (sr != null && sr.Result == ResultCode.RESULT_SUCCEEDED)
                iUserCount = int.Parse(sr.Value);

            return iUserCount;
        }

        /// <summary>
        /// Runs the same user query as GetGroupUserCount without countusers. It then makes one
        /// groups request per returned user and serializes the results with fastJSON into
        /// userResult, ending with rowRecords from the caller and a literal "domain":true. Returns
        /// false, leaving userResult unchanged, when the user query fails.
        /// </summary>
        private bool GetGroupUserInfo(int groupIndex, string attr, int startIndex, int rows,
            string filterText, string filterOpts, int groupUserCount, string cmLastRefreshTime)
        {
            string operation = string.Empty;

            if (groupIndex == -1)
                operation = string.Format("/VELNENORService/user?startrecord={0}&maxrecord={1}&isdeleted=False",
                    startIndex, rows);
            else
                operation = string.Format("/VELNENORService/group/{0}/user?startrecord={1}&maxrecord={2}&isdeleted=False",
                    groupIndex, startIndex, rows);

            if (!string.IsNullOrEmpty(filterOpts) && !string.IsNullOrEmpty(filterText))
            {
                filterText = Uri.EscapeDataString(filterText);
                string[] optsArr = filterOpts.Split(',');

                if (optsArr.Length > 0)
                {
                    foreach (string opt in optsArr)
                    {
                        switch (opt)
                        {
                            case "userName":
                                operation += string.Format("&userid={0}:{1}",
                                    (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            case "firstName":
                                operation += string.Format("&firstname={0}:{1}",
                                    (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            case "lastName":
                                operation += string.Format("&lastname={0}:{1}",
                                (int)SearchUserOperator.CONTAIN, filterText);
                                break;

                            default:
                                break;
                        }
                    }

                    operation += "&logic=or";
                }
            }

            Uri groupUri = new Uri(this._serverAddress, operation);

            ServerResponce userResponce = this.velnenorClient.RequestUri(groupUri);
            checkTokenFromResponce(userResponce);

            if (userResponce != null && userResponce.Result == ResultCode.RESULT_SUCCEEDED)
            {
                List<User> users = VELNENORClient.ConvertFromJson<List<User>>(userResponce.Value);

                string userInfos = "{\"response_code\":\"0000\",\"last_refresh_time\":\"" + cmLastRefreshTime +
                    "\",\"policy_index\":" + groupIndex + ",\"data\":";

                if (users.Count > 0)
                {
                    UserInfo[] userInfoList = new UserInfo[users.Count];

                    int i = 0;

                    foreach (User user in users)
                    {
                        // For the all-users listing (groupIndex -1), the enterprise-wide type and
                        // install flag are used; otherwise the group-specific fields are used.
                        UserType u_type = (UserType)(groupIndex == -1 ? user.UserType : user.GROUPUSERTYPE);
                        string userType = u_type.ToString();
                        bool allow_install = (groupIndex == -1 ? user.AllowInstallToEnterprise : user.AllowInstall);
                        string strAllowInstall = allow_install ? "yes" : "no";

                        userInfoList[i] = new UserInfo(user);

                        userInfoList[i].user_type = userType;
                        userInfoList[i].allow_install = strAllowInstall;

                        // Get Group Info
                        string user_name = JoinUserIdDomain(user.UserID, user.DomainName, false);
                        // The joined name becomes a path segment below, so it goes through
                        // EscapeSpecialUriCharacter first.
                        user_name = EscapeSpecialUriCharacter(user_name);

                        Uri groupUri2 = new Uri(this._serverAddress,
                            string.Format("/VELNENORService/group/{0}/user/{1}/groups",
                            groupIndex, user_name));

                        ServerResponce sr = this.velnenorClient.RequestUri(groupUri2);
                        checkTokenFromResponce(sr);

                        // Cleared before the lookup so a failed request leaves no stale value from
                        // the UserInfo constructor.
                        userInfoList[i].groups = null;
                        if (sr != null && sr.Result == ResultCode.RESULT_SUCCEEDED)
                        {
                            // Return the query user list
                            List<UserGroup> groups = VELNENORClient.ConvertFromJson<List<UserGroup>>(sr.Value);

                            if (groups.Count > 0)
                            {
                                userInfoList[i].groups = new GroupInfo[groups.Count];

                                // Priorities follow the server's order starting at 1, so three
                                // groups get priorities 1, 2 and 3.
                                int iPriority = 1;
                                int arrayIndex = 0;
                                foreach (UserGroup group in groups)
                                {
                                    userInfoList[i].groups[arrayIndex] = new GroupInfo(group);
                                    userInfoList[i].groups[arrayIndex].priority = iPriority;

                                    ++iPriority;
                                    ++arrayIndex;
                                }
                            }
                        }

                        // A failed or empty lookup becomes an empty array, so the JSON shows
                        // "groups":[] rather than null.
                        if (userInfoList[i].groups == null)
                            userInfoList[i].groups = new GroupInfo[] { };
                        ++i;
                    }

                    userInfos += fastJSON.JSON.Instance.ToJSON(userInfoList);
                }
                else
                    userInfos += "[]";

                // Appended after the data value to finish the object.
                userInfos += ",\"rowRecords\":" + groupUserCount + ",\"domain\":" + "true}";

                // Return the user list in JSON format
                userResult = userInfos;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the group's admin policy values for application index 11. Returns true when the
        /// policy with index 11201 has a value that bool.Parse reads as true. A failed request or a
        /// missing policy gives false.
        /// </summary>
        private bool GetEnableDomainInfo(int groupIndex)
        {
            bool b_enable_domain = false;
            string operation = string.Empty;

            operation = string.Format("/VELNENORService/group/{0}/policy" + "?action=getadminpolicyvalues&applicationindex={1}",
                    groupIndex, 11);

            Uri getPolicyUri = new Uri(this._serverAddress, operation);

            CydaNia.VELNENORServer.Types.ServerResponce sr = velnenorClient.RequestUri(getPolicyUri);
            checkTokenFromResponce(sr);

            if (sr != null && sr.Result == ResultCode.RESULT_SUCCEEDED) 
            {
                List<CydaNia.VELNENORServer.Types.Policy> policyList = VELNENORClient.ConvertFromJson<List<CydaNia.VELNENORServer.Types.Policy>>(sr.Value);

                if (policyList.Count > 0)
                {
                    int ad_check_index = 11201;

                    foreach (CydaNia.VELNENORServer.Types.Policy policy in policyList)
                    {
                        // Short-circuit evaluation means bool.Parse runs only on the matching
                        // policy, so other policies' values need not be boolean text. For the
                        // match, "True" or " true " parse, but any non-boolean text throws
                        // FormatException.
                        if (policy.PolicyIndex == ad_check_index && bool.Parse(policy.PolicyValue))
                        {
                            b_enable_domain = true;
                            break;
                        }
                    }
                }
            }

            return b_enable_domain;
        }
        /// <summary>
        /// Posts a one-element Group list to the parent's create action. The same text supplies
        /// both name and description, cut to 256 and 100 characters. A 150-character name is kept
        /// whole, while its description is the first 100 characters. A null groupName throws on
        /// .Length. On success userResult holds the serialized response.
        /// </summary>
        public bool CreateGroup(int parentGroupIndex, string groupName)
        {
            string strGrpName = string.Empty;
            string strGrpDesc = string.Empty;

            Uri gUri = new Uri(this._serverAddress, string.Format("/VELNENORService/group/{0}?action=create",
                    parentGroupIndex));

            // Limit Group Name and Description length        
            if (groupName.Length > 256)
                strGrpName = groupName.Substring(0, 256);
            else
                strGrpName = groupName;
            if (groupName.Length > 100)
                strGrpDesc = groupName.Substring(0, 100);
            else
                strGrpDesc = groupName;

            Group group = new Group()
            {
                GroupName = strGrpName,
                Description = strGrpDesc,
                ParentGroupID = parentGroupIndex,
                IsUnicodeSupported = true
            };

            List<Group> requestList = new List<Group>(); requestList.Add(group);
            string postContent = VELNENORClient.ConvertToJson(requestList);
            ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            // Return the query group list
            userResult = VELNENORClient.ConvertToJson(gResponce);

            return true;
        }

        /// <summary>
        /// Same truncation and response handling as CreateGroup, but it targets the group's own
        /// update action. It sends GroupIndex with the fixed ParentGroupID -1 and DEPTH 2.
        /// </summary>
        public bool UpdateGroup(int groupIndex, string groupName)
        {
            string strGrpName = string.Empty;
            string strGrpDesc = string.Empty;

            Uri gUri = new Uri(this._serverAddress, string.Format("/VELNENORService/group/{0}?action=update",
                    groupIndex));

            // Limit Group Name and Description length        
            if (groupName.Length > 256)
                strGrpName = groupName.Substring(0, 256);
            else
                strGrpName = groupName;
            if (groupName.Length > 100)
                strGrpDesc = groupName.Substring(0, 100);
            else
                strGrpDesc = groupName;

            Group group = new Group()
            {
                GroupName = strGrpName,
                Description = strGrpDesc,
                GroupIndex = groupIndex,
                ParentGroupID = -1,
                IsUnicodeSupported = true,
                DEPTH = 2
            };

            List<Group> requestList = new List<Group>(); requestList.Add(group);
            string postContent = VELNENORClient.ConvertToJson(requestList);
            ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            // Return the query group list
            userResult = VELNENORClient.ConvertToJson(gResponce);

            return true;
        }

        /// <summary>
        /// The request is addressed to the parent, and the body is a one-element JSON array holding
        /// the child index to delete.
        /// </summary>
        public bool DeleteGroupFromPolicyServer(int parentIndex, int groupIndex)
        {
            Uri gUri = new Uri(this._serverAddress, string.Format("/VELNENORService/group/{0}?action=delete", parentIndex));

            List<int> intList = new List<int>(); intList.Add(groupIndex);

            string postContent = VELNENORClient.ConvertToJson(intList);
            ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            // Return the query group list
            userResult = VELNENORClient.ConvertToJson(gResponce);

            return true;
        }

        /// <summary>
        /// The id is escaped into the path and the POST body is empty. On success userResult holds
        /// the serialized response.
        /// </summary>
        public bool RegisterCM(string cmID)
        {
            Uri gUri = new Uri(this._serverAddress, string.Format("/VELNENORService/CALLEDOR/{0}?action=register", Uri.EscapeDataString(cmID)));

            string postContent = "";
            ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce == null) return false;
            if (gResponce.Result != ResultCode.RESULT_SUCCEEDED) return false;

            //return CM ID
            userResult = VELNENORClient.ConvertToJson(gResponce);

            return true;
        }


        /// <summary>
        /// Action "deploy" or "remove" picks the template; groupIndex fills its second slot. Only
        /// the endpoint list is sent, with the policy and timestamp lists null. The response Value
        /// is read as a device list and turned into {"ok":"1","data":[...]} with id and name per
        /// device. An empty list gives ok "0" but still returns true, and a failed call gives ok
        /// "0" and false.
        /// </summary>
        public bool updatePolicyDevices(string action, string cmID, int policyGroupIndex, string[] endpointIDList)
        {
            string VELNENOR_operation = string.Empty;

            switch (action)
            {
                case "deploy":
                    VELNENOR_operation = "/VELNENORService/CALLEDOR/{0}?action=deploypolicydevices&policygroupindex={1}";
                    break;
                case "remove":
                    VELNENOR_operation = "/VELNENORService/CALLEDOR/{0}?action=removepolicydevices&policygroupindex={1}";
                    break;
                default: break;
            }

            Uri gUri = new Uri(this._serverAddress,
                string.Format(VELNENOR_operation, Uri.EscapeDataString(cmID), policyGroupIndex));

            EndpointApplyPolicyInfo endpointApplyPolicyInfo = new EndpointApplyPolicyInfo{ endpointIDList = endpointIDList, policyIDList = null, timestampList = null};

            string postContent = VELNENORClient.ConvertToJson(endpointApplyPolicyInfo);

            CydaNia.VELNENORServer.Types.ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce != null && gResponce.Result == ResultCode.RESULT_SUCCEEDED)
            {
                // Return the query device list
                userResult = VELNENORClient.ConvertToJson(gResponce.Value);

                List<Device> deviceList = VELNENORClient.ConvertFromJson<List<Device>>(gResponce.Value);

                if (deviceList.Count > 0)
                {
                    string dataString = "{\"ok\":\"1\",\"data\":[";
                    foreach (Device device in deviceList)
                    {
                        dataString = dataString + "{\"device_id\":\"" + device.DeviceID + "\",\"device_name\":\""
                             + device.DeviceName + "\"},";
                    }
                    // The loop ran at least once here, so the last device's trailing comma is
                    // removed before the array is closed.
                    dataString = dataString.Substring(0, dataString.Length - 1);
                    dataString = dataString + "]}";
                    userResult = dataString;
                }
                else
                {
                    userResult = "{\"ok\":\"0\",\"data\":[]}";
                }
                
                return true;
            }
            else
            {
                userResult = "{\"ok\":\"0\",\"data\":[]}";
                return false;
            }
        }

        /// <summary>
        /// Posts endpoint, policy and timestamp lists to the syncstatuslogs action for the record
        /// range start..end. With no _token it returns false with a message, before any request. On
        /// success the response is copied into a ServerResponceWithServerGuid that also carries the
        /// caller's serverGuid, and that wrapper becomes userResult. Any failure sets userResult to
        /// "error".
        /// </summary>
        public bool SyncStatusLogs(string cmID, int startRecord, int endRecord, string serverGuid, string[] endpointIDList, string[] policyIDList, string[] timestampList)
        {
            string VELNENOR_operation = "/VELNENORService/CALLEDOR/{0}?action=syncstatuslogs&start={1}&end={2}";

            Uri gUri = new Uri(this._serverAddress,
                string.Format(VELNENOR_operation, Uri.EscapeDataString(cmID), startRecord, endRecord));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }
            
            EndpointApplyPolicyInfo endpointApplyPolicyInfo = new EndpointApplyPolicyInfo { endpointIDList = endpointIDList, policyIDList = policyIDList, timestampList = timestampList };

            string postContent = VELNENORClient.ConvertToJson(endpointApplyPolicyInfo);

            CydaNia.VELNENORServer.Types.ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce != null && gResponce.Result == ResultCode.RESULT_SUCCEEDED)
            {
                // Copies each response field into the wrapper by hand, so a field added to
                // ServerResponce will not appear here unless it is added to this initializer too.
                ServerResponceWithServerGuid responceWithServerGuid = new ServerResponceWithServerGuid { Encrypted = gResponce.Encrypted, Result = gResponce.Result, Token = gResponce.Token, Value = gResponce.Value, serverGuid = serverGuid, Tag = gResponce.Tag, TokenTag = gResponce.TokenTag };

                userResult = VELNENORClient.ConvertToJson(responceWithServerGuid);
                
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Same token check, wrapping and error handling as SyncStatusLogs, for the getrecordbypost
        /// action. The body holds one policy id with endpoint and timestamp arrays. string.Format
        /// writes withoutPolicy as "True" or "False" in the query.
        /// </summary>
        public bool GetBlob_deviceListByCountWithServerGuidPost(string cmID, int startRecord, int endRecord, string serverGuid, string wcuPolicyID, string[] wcuEndpoint, string[] wcuTimestamp, bool withoutPolicy)
        {
            Uri gUri = new Uri(this._serverAddress,
                string.Format("/VELNENORService/CALLEDOR/{0}?action=getrecordbypost&start={1}&end={2}&withoutpolicy={3}",
                Uri.EscapeDataString(cmID), startRecord, endRecord, withoutPolicy));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            policyIDEndpointTimeStamp policyIdEndpointTimestamp = new policyIDEndpointTimeStamp { policyID = wcuPolicyID, endpoint = wcuEndpoint, timestamp = wcuTimestamp };

            string postContent = VELNENORClient.ConvertToJson(policyIdEndpointTimestamp);

            CydaNia.VELNENORServer.Types.ServerResponce gResponce = velnenorClient.PostUri(gUri, postContent);
            checkTokenFromResponce(gResponce);

            if (gResponce != null && gResponce.Result == ResultCode.RESULT_SUCCEEDED)
            {
                ServerResponceWithServerGuid responceWithServerGuid = new ServerResponceWithServerGuid { Encrypted = gResponce.Encrypted, Result = gResponce.Result, Token = gResponce.Token, Value = gResponce.Value, serverGuid = serverGuid, Tag = gResponce.Tag, TokenTag = gResponce.TokenTag };

                userResult = VELNENORClient.ConvertToJson(responceWithServerGuid);

                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }
    }
}

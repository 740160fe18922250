/*
 * Wraps requests to a remote server for device record blobs, user and device membership in groups,
 * group policies and policy file uploads. Each method builds a Uri against _serverAddress and
 * sends either a GET through velnenorClient.RequestUri or a POST through PostUri, with a body from
 * VELNENORClient.ConvertToJson. Every response goes to checkTokenFromResponce before its Result is
 * tested. On success the method puts the serialized response, or for some methods a raw value,
 * into the shared userResult field and returns true. Methods that test _token first set userResult
 * to "error" on failure, while most of the others return false and leave userResult as it was.
 */
using CydaNia.VELNENORServer;
using CydaNia.VELNENORServer.Types;
using System;
using System.Collections.Generic;

namespace PhpInterface
{
    public partial class PhpInterface
    {
        /// <summary>
        /// Posts an exclusion list of endpoints and returns a record range wrapped with the
        /// caller's serverGuid. Requires a non-empty _token. On failure it returns false and sets
        /// userResult to "error".
        /// </summary>
        public bool GetBlob_deviceListByCountWithServerGuidPostExcept(string cmID,
            int startRecord,
            int endRecord,
            string serverGuid, string[] wcuEndpoint)
        {
            // A path that starts with "/" replaces any path already in _serverAddress and keeps
            // only its scheme, host and port. For example, cmID "abc" with start 0 and end 99
            // gives "/VELNENORService/TMCM/abc?action=getrecordexcept&start=0&end=99".
            Uri url = new Uri(_serverAddress, string.Format("/VELNENORService/TMCM/{0}?action=getrecordexcept&start={1}&end={2}",
                cmID, startRecord, endRecord));

            // The token is tested before anything is sent, so an empty or null token never reaches
            // the server. The message ends with a space, and callers that compare it must match
            // that text exactly.
            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            // Only endpoint carries caller data. policyID is sent as an empty string and timestamp
            // as null.
            policyIDEndpointTimeStamp policyIDEndpointTimeStamp = new policyIDEndpointTimeStamp
            {
                policyID = "",
                endpoint = wcuEndpoint,
                timestamp = null
            };
            string jsonContent = VELNENORClient.ConvertToJson(policyIDEndpointTimeStamp);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            // Runs on every response before its Result is tested, even when the response is null.
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                // Copies each field of the server response and adds the caller-supplied
                // serverGuid, so the JSON in userResult holds both.
                ServerResponceWithServerGuid tmp = new ServerResponceWithServerGuid
                {
                    Encrypted = response.Encrypted,
                    Result = response.Result,
                    Token = response.Token,
                    Value = response.Value,
                    serverGuid = serverGuid,
                    Tag = response.Tag,
                    TokenTag = response.TokenTag
                };
                userResult = VELNENORClient.ConvertToJson(tmp);
                return true;

            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Fetches records start through end for cmID with a plain GET and stores the whole
        /// serialized response in userResult.
        /// </summary>
        public bool GetBlob_deviceListByCount(string cmID, int startRecord, int endRecord)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/TMCM/{0}?action=getrecord&start={1}&end={2}",
                cmID, startRecord, endRecord));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Sends the same GET as GetBlob_deviceListByCount, but wraps a successful response with
        /// the caller's serverGuid before serializing it.
        /// </summary>
        public bool GetBlob_deviceListByCountWithServerGuid(string cmID,
            int startRecord,
            int endRecord,
            string serverGuid)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/TMCM/{0}?action=getrecord&start={1}&end={2}",
                cmID, startRecord, endRecord));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {

                // Builds the same wrapper as in the POST variant above, so both methods produce
                // userResult in the same shape.
                ServerResponceWithServerGuid tmp = new ServerResponceWithServerGuid
                {
                    Encrypted = response.Encrypted,
                    Result = response.Result,
                    Token = response.Token,
                    Value = response.Value,
                    serverGuid = serverGuid,
                    Tag = response.Tag,
                    TokenTag = response.TokenTag
                };
                userResult = VELNENORClient.ConvertToJson(tmp);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Sends the refresh action for cmID with no body and stores the serialized response on
        /// success.
        /// </summary>
        public bool RefreshBlob_forSnapShot(string cmID)
        {
            Uri url = new Uri(_serverAddress,
                    string.Format("/VELNENORService/TMCM/{0}?action=refresh",
                    cmID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Adds users to a group from three parallel arrays. userType and passwdType need at least
        /// as many entries as userIndex, or indexing throws IndexOutOfRangeException. An empty
        /// userIndex still posts an empty list. There is no token check, and on failure userResult
        /// keeps its earlier value.
        /// </summary>
        public bool AddExistingUserToGroup(int parentGroupIndex, int[] userIndex, int[] userType, int[] passwdType)
        {
            List<User> lstUser = new List<User>();
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/user?action=addtogroup",
                parentGroupIndex));
            // Entry i of each array describes the same user. ResetPassword is set to null on
            // purpose, and MustChangePassword is not set here.
            for (int i = 0; i < userIndex.Length; i++)
            {
                User adduser = new User
                {
                    UserIndex = userIndex[i],
                    UserType = userType[i],
                    PasswordType = passwdType[i],
                    ResetPassword = null
                };

                lstUser.Add(adduser);
            }

            string jsonContent = VELNENORClient.ConvertToJson(lstUser);
            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            // Both failure paths return false without writing userResult, so callers must read the
            // return value and not userResult.
            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Does the same job as AddExistingUserToGroup, but takes the three lists as delimited
        /// strings and sets MustChangePassword to false for each user.
        /// </summary>
        public bool AddExistingUserToGroup2(int parentGroupIndex, string userIndex, string userType, string passwdType)
        {
            List<User> lstUser = new List<User>();
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/user?action=addtogroup",
                parentGroupIndex));
            // Split treats every single space or comma as a separator. "3, 7" therefore splits
            // into "3", "", "7", and int.Parse throws FormatException on the empty entry, so
            // values must be separated by exactly one space or one comma.
            char[] tmpChar = new char[] { ' ', ',' };
            string[] tmpUserIndex = userIndex.Split(tmpChar);
            string[] tmpUserTypes = userType.Split(tmpChar);
            string[] tmpPasswordType = passwdType.Split(tmpChar);

            // The loop length comes from the user index list. A shorter type or password list
            // throws IndexOutOfRangeException, and a longer one has its extra entries ignored.
            for (int i = 0; i < tmpUserIndex.Length; i++)
            {
                User adduser = new User
                {
                    UserIndex = int.Parse(tmpUserIndex[i]),
                    UserType = int.Parse(tmpUserTypes[i]),
                    PasswordType = int.Parse(tmpPasswordType[i]),
                    MustChangePassword = false,
                    ResetPassword = null
                };

                lstUser.Add(adduser);
            }

            string jsonContent = VELNENORClient.ConvertToJson(lstUser);
            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Sends full records for several users at once, from nine delimited strings that are split
        /// in parallel. Entry i of each string belongs to user i. mustChangePassword applies to
        /// every user, and GroupIndex is always parentGroupIndex.
        /// </summary>
        public bool UpdateGroupUser(int parentGroupIndex,
            string userID, string firstName, string lastName,
            string userIndex, string userType, string passwdType,
            string email, string employID, bool mustChangePassword, string oneGroup)
        {
            List<User> lstUser = new List<User>();
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/user?action=update",
                parentGroupIndex));
            bool tmpOneGroup = false;

            // Names, emails and employee IDs are split on spaces and commas too. A value that
            // contains either character breaks into several entries and moves every later field
            // out of line with its user.
            char[] tmpChar = new char[] { ' ', ',' };
            string[] tmpUserID = userID.Split(tmpChar);
            string[] tmpUserIndex = userIndex.Split(tmpChar);
            string[] tmpFirstName = firstName.Split(tmpChar);
            string[] tmplastName = lastName.Split(tmpChar);
            string[] tmpUserTypes = userType.Split(tmpChar);
            string[] tmpPasswordType = passwdType.Split(tmpChar);
            string[] tmpEmail = email.Split(tmpChar);
            string[] tmpEmployID = employID.Split(tmpChar);
            string[] tmpOneGroups = oneGroup.Split(tmpChar);

            // Each of the other eight lists needs at least as many entries as the user index list,
            // or indexing throws.
            for (int i = 0; i < tmpUserIndex.Length; i++)
            {
                // tmpOneGroup is reset to false for each user, so every user gets the value of its
                // own entry. Only the exact lowercase text "true" sets it.
                tmpOneGroup = false;
                if (tmpOneGroups[i].Equals("true"))
                {
                    tmpOneGroup = true;
                }

                User User = new User
                {
                    UserID = tmpUserID[i],
                    FirstName = tmpFirstName[i],
                    LastName = tmplastName[i],
                    EmployeeID = tmpEmployID[i],
                    EmailAddress = tmpEmail[i],
                    UserIndex = int.Parse(tmpUserIndex[i]),
                    UserType = int.Parse(tmpUserTypes[i]),
                    PasswordType = int.Parse(tmpPasswordType[i]),
                    GroupIndex = parentGroupIndex,
                    MustChangePassword = mustChangePassword,
                    CanOnlyBeInOneGroup = tmpOneGroup,
                    ResetPassword = null
                };

                lstUser.Add(User);
            }

            string jsonContent = VELNENORClient.ConvertToJson(lstUser);
            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Removes users from a group. userID holds IDs separated by spaces or commas, and each one
        /// is passed to SplitUserIdDomain. Each posted User holds only UserID and DomainName.
        /// </summary>
        public bool DeleteExistingUserFromGroup(int parentGroupIndex, string userID)
        {
            // The empty initial values are only placeholders for the out arguments, which
            // SplitUserIdDomain overwrites on each pass.
            string _userID = string.Empty;
            string _userDomain = string.Empty;
            List<User> lstUser = new List<User>();
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/user?action=deletefromgroup",
                parentGroupIndex));
            char[] tmpChar = new char[] { ' ', ',' };
            string[] tmpUserID = userID.Split(tmpChar);
            for (int i = 0; i < tmpUserID.Length; i++)
            {
                SplitUserIdDomain(tmpUserID[i], out _userID, out _userDomain);
                User deleteuser = new User { UserID = _userID, DomainName = _userDomain };

                lstUser.Add(deleteuser);
            }

            string jsonContent = VELNENORClient.ConvertToJson(lstUser);
            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Looks up a user's groups under the /tmeeservice prefix. userID goes through
        /// EscapeSpecialUriCharacter before it is placed in the path segment.
        /// </summary>
        public bool GetOnetUserGroupIndex(string userID)
        {
            userID = EscapeSpecialUriCharacter(userID);

            Uri url = new Uri(_serverAddress,
                    string.Format("/tmeeservice/user/{0}/groups?action=getusergroups",
                    userID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Posts the caller's policyJson unchanged as the body. The URL carries groupIndex,
        /// policyIndex and logBool, while propagatetochildgroups and enterprisecontrolled are
        /// always false.
        /// </summary>
        public bool UpdateGroupPolicy(string groupIndex, string policyIndex, string policyJson, bool logBool)
        {
            Uri url = _serverAddress;
            string pathAndQueryString = "/tmeeservice/group/{0}/policy/{1}?action=update&propagatetochildgroups={2}&enterprisecontrolled={3}&logBool={4}";
            // A bool formats as "True" or "False". For example, group "5", policy "1003" and
            // logBool true give
            // "...policy/1003?action=update&propagatetochildgroups=False&enterprisecontrolled=False&logBool=True".
            Uri update_policy = new Uri(url, string.Format(pathAndQueryString, groupIndex, policyIndex, false, false, logBool));

            Policy policy = new Policy
            {
                Application = 0,
                ArrayIndex = 1,
                ComplexParentValueIndex = 121,
                Enforcer = 2,
                EnterpriseControlled = false,
                GroupIndex = 1,
                IsDefaultValue = false,
                ModTimeStamp = DateTime.UtcNow.ToString(),
                MultipleValue = false,
                PolicyIndex = 1003,
                PolicyValue = "False",
                ValueIndex = 158,
                PolicyDefaultValue = "True"
            };
            List<Policy> lstPolicy = new List<Policy>();
            lstPolicy.Add(policy);

            // No token check comes before this request. The result is judged only by whether the
            // response is null and by its Result.
            ServerResponce response = velnenorClient.PostUri(update_policy, policyJson);    
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Adds a policy to a group. The body is a single PolicyShort, not a list, with ArrayIndex
        /// 1 and ValueIndex -1, and parentIndex becomes ComplexParentIndex.
        /// </summary>
        public bool AddGroupPolicy(int groupIndex, int policyIndex, int parentIndex)
        {
            Uri url = new Uri(_serverAddress,
                   string.Format("/tmeeservice/group/{0}/policy/{1}?action=add",
                   groupIndex, policyIndex));

            PolicyShort policyUpdate = new PolicyShort
            {
                GroupIndex = groupIndex,
                ComplexParentIndex = parentIndex,
                ArrayIndex = 1, 
                ValueIndex = -1
            };
            string jsonContent = VELNENORClient.ConvertToJson(policyUpdate);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Deletes one policy value. Only policyIndex goes in the URL, while groupIndex,
        /// parentIndex and valueIndex travel in the body. Unlike AddGroupPolicy, the body is a
        /// one-element list.
        /// </summary>
        public bool DeleteGroupPolicy(int groupIndex, int policyIndex, int parentIndex, int valueIndex)
        {
            Uri url = new Uri(_serverAddress,
                   string.Format("/tmeeservice/policy/{0}?action=deletepolicyvalue",
                   policyIndex));

            PolicyShort policyUpdate = new PolicyShort
            {
                GroupIndex = groupIndex,
                ComplexParentIndex = parentIndex,
                ArrayIndex = 1,
                ValueIndex = valueIndex
            };
            
            List<PolicyShort> lstUpdate = new List<PolicyShort>();
            lstUpdate.Add(policyUpdate);
            string jsonContent = VELNENORClient.ConvertToJson(lstUpdate);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Starts a policy file upload. policyIndex, valueIndex, fileName and fileSize all travel
        /// in the query string. The body always holds group 1, parent 1, array 1 and value -1,
        /// whatever the arguments are.
        /// </summary>
        public bool PolicyFileUpload(int policyIndex, int valueIndex, string fileName, int fileSize)
        {
            Uri url = _serverAddress;
            string pathAndQueryString = "/tmeeservice/policy/{0}?action=startpolicyfileupload&valueindex={1}&filename={2}&filesize={3}";
            Uri file_upload = new Uri(url, string.Format(pathAndQueryString, policyIndex, valueIndex, fileName, fileSize));

            PolicyShort fileUpload = new PolicyShort
            {
                GroupIndex = 1,
                ComplexParentIndex = 1,
                ArrayIndex = 1,
                ValueIndex = -1
            };
            string jsonContent = VELNENORClient.ConvertToJson(fileUpload);

            ServerResponce response = velnenorClient.PostUri(file_upload, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Sends one file block to the uploadpolicyfileblock action for groupIndex and fileIndex,
        /// under policy -1 in the path. The body is a JSON number array made from the characters of
        /// jsonContent, not jsonContent itself.
        /// </summary>
        public bool UploadPolicyFileBlock(int policyIndex, int groupIndex, int fileIndex, string jsonContent)
        {
            string val = "";
            char[] charArr = jsonContent.ToCharArray();
            Uri url = new Uri(_serverAddress,
                string.Format("/tmeeservice/policy/-1?action=uploadpolicyfileblock&groupindex={0}&fileindex={1}",
                groupIndex, fileIndex));

            // Each character becomes its UTF-16 code followed by 0. For characters below 256, each
            // pair equals that character's two little-endian UTF-16 bytes. A character at or above
            // 256 gives one number larger than a byte.
            for (int i = 0; i < charArr.Length; i++)
            {
                char c = charArr[i];
                val = val + Convert.ToInt32(c) + ",0,";
            }
            // Drops the trailing comma. "AB" builds "65,0,66,0," and becomes "[65,0,66,0]". An
            // empty jsonContent leaves val empty, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            string content = "[" + val.Substring(0, val.Length - 1) + "]";

            PolicyShort fileUpload = new PolicyShort
            {
                GroupIndex = 1,
                ComplexParentIndex = 1,
                ArrayIndex = 1,
                ValueIndex = -1
            };

            // The hand-built array text is posted as the body, and the PolicyShort built above is
            // not serialized.
            ServerResponce response = velnenorClient.PostUri(url, content);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Posts to the same block endpoint as UploadPolicyFileBlock, but takes the block as Base64
        /// text, so any byte values can be sent without the per-character encoding.
        /// </summary>
        public bool UploadPolicyFileBlockBase64(int policyIndex, int groupIndex, int fileIndex, string jsonContent)
        {

            // FromBase64String throws FormatException when the input is not valid Base64. The
            // decoded bytes are then serialized by VELNENORClient, so the block arrives as the
            // serializer's form of a byte array.
            byte[] newAry = Convert.FromBase64String(jsonContent);
            string content = VELNENORClient.ConvertToJson(newAry);
            Uri url = new Uri(_serverAddress,
                string.Format("/tmeeservice/policy/-1?action=uploadpolicyfileblock&groupindex={0}&fileindex={1}",
                groupIndex, fileIndex));

            PolicyShort fileUpload = new PolicyShort
            {
                GroupIndex = 1,
                ComplexParentIndex = 1,
                ArrayIndex = 1,
                ValueIndex = -1
            };
            
            ServerResponce response = velnenorClient.PostUri(url, content);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Posts the completepolicyfileupload action for the groupIndex and fileIndex used in the
        /// block requests. The body holds the same fixed PolicyShort values as PolicyFileUpload.
        /// </summary>
        public bool CompletePolicyFileUpload(int groupIndex, int fileIndex)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/tmeeservice/policy/-1?action=completepolicyfileupload&groupindex={0}&fileindex={1}",
                groupIndex, fileIndex));

            PolicyShort fileUpload = new PolicyShort
            {
                GroupIndex = 1,
                ComplexParentIndex = 1,
                ArrayIndex = 1,
                ValueIndex = -1
            };
            string jsonContent = VELNENORClient.ConvertToJson(fileUpload);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// Requests the server GUID and stores the whole serialized response in userResult,
        /// including Result, Token and Value.
        /// </summary>
        public bool GetPolicyServerGuid()
        {
            Uri url = new Uri(_serverAddress, "/VELNENORService/TMCM/general?action=getserverguid");

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Sends the same request as GetPolicyServerGuid, but stores only response.Value, with no
        /// JSON wrapper.
        /// </summary>
        public bool GetPolicyServerGuidOnly()
        {
            Uri url = new Uri(_serverAddress, "/VELNENORService/TMCM/general?action=getserverguid");

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = response.Value;
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Fetches admin policy values for a group. groupIndex is a string and goes into the path
        /// exactly as given.
        /// </summary>
        public bool GetGroupPolicy(string groupIndex)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/tmeeservice/group/{0}/policy?action=getadminpolicyvalues",
                    groupIndex));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Sends the same request as GetGroupPolicy with an applicationindex filter added to the
        /// query string.
        /// </summary>
        public bool GetGroupPolicyByAppIndex(int groupIndex, int appIndex)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/tmeeservice/group/{0}/policy?action=getadminpolicyvalues&applicationindex={1}",
                    groupIndex, appIndex));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Asks for the number of records under cmID and stores the serialized response in
        /// userResult, not a bare number.
        /// </summary>
        public bool GetDeviceCountFromBlob(string cmID)
        {
            Uri url = new Uri(_serverAddress,
                    string.Format("/VELNENORService/TMCM/{0}?action=countrecord",
                    cmID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }


        /// <summary>
        /// Makes two GET requests. The first gets the group's user count, and the second fetches up
        /// to that many users. There is no token check. A failure in either request sets userResult
        /// to "error".
        /// </summary>
        public bool GetAllUserFromGroup(int groupIndex)
        {
            Uri url = new Uri(_serverAddress,
               string.Format("/VELNENORService/group/{0}/user?countusers=true",
                    groupIndex));

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                // Value must be decimal integer text. A null Value throws ArgumentNullException,
                // and non-numeric text throws FormatException, before the second request is sent.
                int count = int.Parse(response.Value);
                // Passing the count as maxrecord asks for all of the group's users in one
                // response. A count of 0 is still sent as maxrecord=0.
                Uri url2 = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/user?getusergroup=true&maxrecord={1}",
                     groupIndex, count));

                ServerResponce response2 = velnenorClient.RequestUri(url2);
                checkTokenFromResponce(response2);
                if (response2 != null && response2.Result == eResult.Ok)
                {
                    userResult = VELNENORClient.ConvertToJson(response2);
                    return true;
                }            
            }
            
            userResult = "error";
            return false;
        }

        /// <summary>
        /// Looks up the value index of a policy in a group. Besides the serialized response, it
        /// stores the raw Value in the shared returnValue field, which is left unchanged on
        /// failure.
        /// </summary>
        public bool GetValueIndexByPolicy(int groupIndex, int policyIndex)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/policy?action=getpolicyvalueindex&policyindex={1}",
                    groupIndex, policyIndex));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                returnValue = response.Value;
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }


        /// <summary>
        /// Looks up the file index for valueIndex in a group. The returned file index is what the
        /// block and complete upload methods take as fileIndex.
        /// </summary>
        public bool GetFileIndexByValueIndex(int groupIndex, int valueIndex)
        {
            Uri url = new Uri(_serverAddress,
                string.Format("/VELNENORService/group/{0}/policy?action=getfileindex&valueindex={1}",
                    groupIndex, valueIndex));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Adds one device to a group. It posts a one-element list holding both DeviceIndex and
        /// DeviceID, and the URL carries only groupIndex.
        /// </summary>
        public bool AddDeviceToGroup(int groupIndex, int deviceIndex, string deviceID)
        {
            Uri url = new Uri(_serverAddress,
                   string.Format("/VELNENORService/group/{0}/device?action=adddevice",
                   groupIndex));

            Device device = new Device
                { DeviceIndex = deviceIndex, DeviceID = deviceID };

            List<Device> devices = new List<Device>();
            devices.Add(device);
            string jsonContent = VELNENORClient.ConvertToJson(devices);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }


        /// <summary>
        /// Removes one device from a group. The posted Device holds only DeviceIndex, so DeviceID
        /// is left at its default.
        /// </summary>
        public bool DeleteDeviceFroomGroup(int groupIndex, int deviceIndex)
        {
            Uri url = new Uri(_serverAddress,
                   string.Format("/VELNENORService/group/{0}/device?action=removedevice",
                   groupIndex));

            Device device = new Device
            { DeviceIndex = deviceIndex };

            List<Device> deviceLists = new List<Device>();
            deviceLists.Add(device);
            string jsonContent = VELNENORClient.ConvertToJson(deviceLists);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }


        /// <summary>
        /// Sends the removealldevice action for groupIndex. The body always holds one Device with
        /// index 0 and ID "allDevices", and no caller value appears in it.
        /// </summary>
        public bool DeleteAllDeviceFromGroup(int groupIndex)
        {
            Uri url = new Uri(_serverAddress,
                   string.Format("/VELNENORService/group/{0}/device?action=removealldevice",
                   groupIndex));

            Device device = new Device
            { DeviceIndex = 0, DeviceID = "allDevices" };

            List<Device> deviceLists = new List<Device>();
            deviceLists.Add(device);
            string jsonContent = VELNENORClient.ConvertToJson(deviceLists);

            ServerResponce response = velnenorClient.PostUri(url, jsonContent);
            checkTokenFromResponce(response);

            if (response == null)
            {
                return false;
            }

            if (response.Result != eResult.Ok)
            {
                return false;
            }

            userResult = VELNENORClient.ConvertToJson(response);
            return true;
        }

        /// <summary>
        /// endpointID goes into the query string exactly as given and is not passed through
        /// EscapeSpecialUriCharacter.
        /// </summary>
        public bool GetDeviceFromEnterpriseByEndpointID(string endpointID)
        {
            Uri url = new Uri(_serverAddress,
                     string.Format("/VELNENORService/device?endpointid={0}",
                     endpointID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Builds the same lookup as GetOnetUserGroupIndex, with the user ID escaped into the path,
        /// but under the /VELNENORService prefix.
        /// </summary>
        public bool GetGroupByUserID(string userID)
        {
            userID = EscapeSpecialUriCharacter(userID);

            Uri url = new Uri(_serverAddress,
                     string.Format("/VELNENORService/user/{0}/groups?action=getusergroups",
                     userID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        /// <summary>
        /// Fetches the group of a device. deviceIndex is a path segment, and the URL has no action
        /// parameter.
        /// </summary>
        public bool GetGroupByDeviceIndex(int deviceIndex)
        {
            Uri url = new Uri(_serverAddress,
                             string.Format("/VELNENORService/device/{0}/group",
                             deviceIndex));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
                return true;
            }
            else
            {
                userResult = "error";
                return false;
            }
        }

        public bool GetAllUserGroups()
        {
            // The fixed path segment "all" takes the place of a user ID, and the getallusergroups
            // action asks for the groups of every user.
            string userID = "all";

            Uri url = new Uri(_serverAddress,
                     string.Format("/VELNENORService/user/{0}/groups?action=getallusergroups",
                     userID));

            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }

            ServerResponce response = velnenorClient.RequestUri(url);
            checkTokenFromResponce(response);
            if (response != null && response.Result == eResult.Ok)
            {
                userResult = VELNENORClient.ConvertToJson(response);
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

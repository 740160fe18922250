/*
 * Wraps one IacErrorCode and optional JSON error contents into a result object that callers test
 * with IsSuccess and serialize as errorCode, errorDescription and errorContents. Descriptions come
 * from a fixed switch over the code, so the text sent out depends only on the enum value, never on
 * per-instance data. Static helpers turn a raw integer or numeric string back into the enum
 * without range checks, so values matching no member reach the switch's default branch.
 */
using Newtonsoft.Json.Linq;
using System;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Error
{
    public class IacErrorModel
    {
        #region private variable
        /// <summary>
        /// Both constructors overwrite this initializer, so every instance carries the code it was
        /// built with and keeps it for its lifetime.
        /// </summary>
        private readonly IacErrorCode m_ErrorCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
        /// <summary>
        /// The single-argument constructor leaves this null; ToErrorJObject then writes an empty
        /// array, so the serialized shape is the same either way.
        /// </summary>
        private readonly JArray m_ErrorContentsArray;
        #endregion

        /// <summary>
        /// Used when detail items should travel with the code; errorContents may be null and is
        /// then treated as in the other constructor.
        /// </summary>
        public IacErrorModel(IacErrorCode errorCode, JArray errorContents)
        {
            this.m_ErrorCode = errorCode;
            this.m_ErrorContentsArray = errorContents;
        }

        public IacErrorModel(IacErrorCode errorCode)
        {
            this.m_ErrorCode = errorCode;
        }

        /// <summary>
        /// Only the SUCCESS member counts as success; warning codes such as
        /// WARNING_DELETE_DEFAULT_RULE return false like any error.
        /// </summary>
        public bool IsSuccess()
        {
            return this.m_ErrorCode == IacErrorCode.SUCCESS;
        }

        public IacErrorCode GetIACErrorCode()
        {
            return this.m_ErrorCode;
        }

        public string GetIACErrorDescription()
        {
            return this.GetErrorDescription();
        }

        public string ToErrorString()
        {
            return this.ToErrorJObject().ToString();
        }

        /// <summary>
        /// Builds the client-facing error object, writing the enum as its integer value rather than
        /// its name, with the description from GetErrorDescription.
        /// </summary>
        public JObject ToErrorJObject()
        {
            JObject resultJObj = new JObject();
            resultJObj.Add("errorCode", (int)this.m_ErrorCode);
            resultJObj.Add("errorDescription", GetErrorDescription());
            resultJObj.Add("errorContents", this.m_ErrorContentsArray == null ? new JArray() : this.m_ErrorContentsArray);
            return resultJObj;
        }

        #region Private Method
        /// <summary>
        /// Maps each known code to fixed English text; any value without a case, including integers
        /// cast in by GetIacErrorCode that match no member, falls to the default "Unknown Error",
        /// whose text differs from the GENERAL_UNKNOWN_ERROR text only by the missing period.
        /// </summary>
        private string GetErrorDescription()
        {
            switch (this.m_ErrorCode)
            {
                case IacErrorCode.GENERAL_INCORRECT_PARAMETER:
                    {
                        return "Input format incorrect";
                    }
                case IacErrorCode.GENERAL_UNSUPPORT_ACTION:
                    {
                        return "Unsupported Action.";
                    }
                case IacErrorCode.GENERAL_UNKNOWN_ERROR:
                    {
                        return "Unknown Error.";
                    }
                case IacErrorCode.GENERAL_INTERNAL_SYSTEM_ERROR:
                    {
                        return "Internal System Error.";
                    }
                case IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE:
                    {
                        return "File not existed or file type invalid.";
                    }
                case IacErrorCode.GENERAL_FILE_OVER_SIZE:
                    {
                        return "File over the max size.";
                    }
                case IacErrorCode.CONTENT_INVALID_REGEX_VALIDATION_FAIL:
                    {
                        return "Regex/wildcard format incorrect.";
                    }
                case IacErrorCode.CONTENT_INVALID_CERTIFICATE_CONTENT:
                    {
                        return "Certificate content format incorrect.";
                    }
                case IacErrorCode.CONTENT_INVALID_HASH_CSV_INVALID:
                    {
                        return "Uploaded Hash CSV file invalid.";
                    }
                case IacErrorCode.CONTENT_INVALID_AGENT_FORMAT_CONVERT_FAIL:
                    {
                        return "Agent format generation failed.";
                    }
                case IacErrorCode.CONTENT_INVALID_HASH_CSV_NOT_FOUND_IN_ZIP:
                    {
                        return "CSV file not found or more than one in the zip file";
                    }
                case IacErrorCode.CONTENT_INVALID_HASH_MANUAL_INPUT_INVALID:
                    {
                        return "Manual input hash content invalid.";
                    }
                case IacErrorCode.CONTENT_INVALID_RULE_IMPORT_FILE_DECRYPY_FAIL:
                    {
                        return "Rule import file decrypt failed.";
                    }
                case IacErrorCode.CONTENT_INVALID_RULE_IMPORT_HASH_FILE_NOT_FOUND:
                    {
                        // The fileNotFoundList named in this text is not a key this class writes;
                        // ToErrorJObject emits only errorCode, errorDescription and errorContents.
                        return "Rule imported but some rule importing failed due to hash file not found, please check fileNotFoundList for detailed.";
                    }
                case IacErrorCode.CONTENT_INVALID_RULE_IMPORT_OPERATION_FAILED:
                    {
                        return "Rule imported but some rule importing failed due to operation failed.";
                    }
                case IacErrorCode.CONTENT_INVALID_TMCSS_NOT_EXISTED:
                    {
                        return "TMCSS Pattern is not setup properly, please update soon.";
                    }
                case IacErrorCode.CONTENT_INVALID_RULE_IMPORT_OVER_MAX_SIZE:
                    {
                        // The limit of 128 appears only in this text; nothing in this class checks
                        // it.
                        return "Rule imported over the max size of limit 128";
                    }
                case IacErrorCode.SQL_EXCEPTION:
                    {
                        return "DB Exception.";
                    }
                case IacErrorCode.SQL_ITEM_NOT_FOUND:
                    {
                        return "Data not found.";
                    }
                case IacErrorCode.SQL_DUPLICATE_DATA:
                    {
                        return "Item already existed in DB.";
                    }
                case IacErrorCode.SQL_SETTING_TABLE_NOT_READY:
                    {
                        return "Setting table not ready.";
                    }
                case IacErrorCode.SQL_ACTION_NOT_SUPPORT:
                    {
                        return "SQL Action not support.";
                    }
                case IacErrorCode.SQL_DATA_CORRUPTION:
                    {
                        return "SQL Data is corruption";
                    }
                case IacErrorCode.WARNING_DELETE_DEFAULT_RULE:
                    {
                        return "Default rule cannot be deleted";
                    }
                case IacErrorCode.WARNING_UPDATE_DEFAULT_RULE:
                    {
                        return "Default rule cannot be modified";
                    }
                    case IacErrorCode.WARNING_EXPORT_DEFAULT_RULE:
                    {
                        return "Default rule cannot be exported";
                    }
                case IacErrorCode.SUCCESS:
                    {
                        return "Success";
                    }
                default:
                    {
                        return "Unknown Error";
                    }
            }
        }
        #endregion

        /// <summary>
        /// A plain cast with no range check: any int becomes an IacErrorCode value, and one
        /// matching no member is still accepted and later described as "Unknown Error".
        /// </summary>
        public static IacErrorCode GetIacErrorCode(int errorCode)
        {
            return (IacErrorCode)errorCode;
        }

        /// <summary>
        /// Uses int.Parse, so a null string throws ArgumentNullException and non-numeric or
        /// out-of-range text throws FormatException or OverflowException instead of yielding a
        /// code; "42" becomes the code whose numeric value is 42.
        /// </summary>
        public static IacErrorCode GetIacErrorCode(string errorCode)
        {
            return GetIacErrorCode(int.Parse(errorCode));
        }
    }
}

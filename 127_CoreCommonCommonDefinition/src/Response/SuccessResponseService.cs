/*
 * Turns a parsed JSON object into a success BaseResponse and wraps it for return. The constructor
 * fills each field from the matching key or from a default, then logs the result. Build pairs that
 * same response object with a SUCCESS inner exception record, and every call wraps the same
 * instance.
 */
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Common.CommonDefinition.Response
{
    public class SuccessResponseService
    {
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private BaseResponse m_resp = new BaseResponse();
        /// <summary>
        /// ResponseCode is always 200, whatever resp holds. Every other field takes resp's value
        /// when the key exists and otherwise a default, such as "OK", Code 0 or CodeType 1.
        /// </summary>
        public SuccessResponseService(JObject resp)
        {
            m_resp.ResponseCode = 200;
            m_resp.Message      = resp["Message"]                != null ? ((String)    resp["Message"]                    ) : "OK";
            m_resp.Code         = resp["Code"]                   != null ? ((Int32)     resp["Code"]                       ) : 0;
            m_resp.CodeType     = resp["CodeType"]               != null ? ((Int32)     resp["CodeType"]                   ) : 1;
            m_resp.Data         = resp["Data"]                   != null ? (             resp["Data"]                      ) : null;
            m_resp.ErrorServerName     = resp["ErrorServerName"]         != null ? ((String)    resp["ErrorServerName"]                ) : null;
            m_resp.Meta         = resp["Meta"]                   != null ? (             resp["Meta"]                      ) : null;
            m_resp.MoreInfo     = resp["MoreInfo"]               != null ? ((String)    resp["MoreInfo"]                   ) : null;
            m_resp.DevMessage   = resp["DevMessage"]             != null ? ((String)    resp["DevMessage"]                 ) : null;
            // A missing TimeZone falls back to the local UTC offset in whole hours. For UTC+05:30,
            // Hours yields 5, so the minutes are dropped.
            m_resp.TimeZone     = resp["TimeZone"]               != null ? ((Int32)     resp["TimeZone"]                   ) : System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
            // UndefinedProperties must be a JSON array so its items can become a list of strings.
            m_resp.UndefinedProperties = resp["UndefinedProperties"] != null ? new List<String>(resp["UndefinedProperties"].ToObject<String[]>())  : null;
            m_resp.ErrorServers = resp["ErrorServers"] != null ? new List<Object>(resp["ErrorServers"]) : null;
            // The whole response is serialized before Debug is called, so that cost applies at
            // every log level.
            m_log.Debug($"<< return resp={JObject.FromObject(m_resp).ToString(Formatting.None)}");
        }
        /// <summary>
        /// Each call returns a new wrapper around the same m_resp, marked SUCCESS with the message
        /// "Success".
        /// </summary>
        public TMCMRestfulResponseHelperService Build()
        {
            return new TMCMRestfulResponseHelperService(m_resp,
                                                        new TMCMRestfulInnerExceptionService(TMCMGenericError.SUCCESS, "Success"));
        }
    }
}

/*
 * Builds the cached page-notification response. Each ParmDictionary becomes a NotificationInfo
 * with four fields copied by typed getters. Its content string is parsed into a JObject, so it is
 * written as nested JSON rather than an escaped string. Content that fails to parse is logged and
 * replaced by an empty object, so one bad content string does not stop the remaining entries.
 */
using Core.Common.CommonDefinition.Paramter;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowCachedPageNotificationResultDataResponseJson : ResponseJson
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public List<NotificationInfo> notification { get; set; } = new List<NotificationInfo>();

        public V1TaskShowCachedPageNotificationResultDataResponseJson(List<ParmDictionary> notificationList)
        {
            foreach (var notificationElement in notificationList)
            {
                NotificationInfo notificationInfo = new NotificationInfo();
                notificationInfo.category = notificationElement.GetString("category");
                notificationInfo.pageId = notificationElement.GetInt("pageId");
                notificationInfo.serverGuid = notificationElement.GetString("serverGuid");
                notificationInfo.serverName = notificationElement.GetString("serverName");

                try
                {
                    // JObject.Parse throws for text that is not a JSON object, such as an array or
                    // plain text.
                    notificationInfo.content = JObject.Parse(notificationElement.GetString("content"));
                }
                catch
                {
                    // The bare catch turns any parse failure into {} and logs at Info level
                    // without the exception details.
                    m_log.Info("Cannot parse JSON object from notification. The content will be replaced with empty object.");
                    notificationInfo.content = new JObject();
                }

                notification.Add(notificationInfo);
            }
        }
    }

    /// <summary>
    /// The object is to filter out columns that don't want additional info.
    /// </summary>
    public class NotificationInfo
    {
        public string category { get; set; }
        public int pageId { get; set; }
        public string serverGuid { get; set; }
        public string serverName { get; set; }
        /// <summary>
        /// A JObject rather than a string, so the serializer embeds the content as a nested object.
        /// </summary>
        public JObject content { get; set; }
    }
}

/*
 * Defines the shared state and contract for connectors that send one request to a managed server
 * and report the outcome. Derived classes implement building, sending, offline reporting and
 * disposal. They record the outcome in the protected status and response fields. IsServerAlive
 * offers a plain TCP reachability check that does not depend on that state.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Net.Sockets;

using log4net;
using Newtonsoft.Json.Linq;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Utility.BaseUtil;

using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.BaseUtil.WebConnector
{
    public abstract class AWebConnector : IWebConnector
    {
        #region const variable
        private static readonly ILog m_log          = LogFactory.CreateLogger("OSCE_iES");
        #endregion

        #region Protected Field

        /// <summary>
        /// Status and response are protected fields rather than auto-properties, so a derived class
        /// can pass them by ref to a callback, which may then change them.
        /// </summary>
        protected ConnectorStatus   m_status;
        protected JObject           m_jResp         = new JObject();
        #endregion

        #region Public Property
        public bool                 IsInit          { get; protected set; }
        public string               Url             { get; protected set; } = "";
        public string               IpAddress       { get; protected set; } = "";

        /// <summary>
        /// Null until a derived class sets it. ServerId and ServerDisplayName guard against that by
        /// returning an empty string.
        /// </summary>
        public TMCMServerEntity     ServerEntity    { get; protected set; }

        public JObject              Response
        {
            get { return m_jResp;  }
            set { m_jResp = value; }
        }

        public ConnectorStatus      Status
        {
            get { return m_status; }
            set { m_status = value;}
        }

        public string               ServerId
        {
            get
            {
                if (null == ServerEntity)
                {
                    return "";
                }
                else
                {
                    return ServerEntity.ServerID;
                }
            }
        }

        public string               ServerDisplayName
        {
            get
            {
                if (null == ServerEntity)
                {
                    return "";
                }
                else
                {
                    return ServerEntity.DisplayName;
                }
            }
        }

        #endregion

        #region Virtual Function

        public abstract bool        BuildRequest(ParmDictionary             parms, 
                                                 WebCallback                callback    = null, 
                                                 BuildErrorJsonResponseFunc func        = null, 
                                                 BuildOfflineJsonResponseFunc           offlineFunc   = null,
                                                 CookieContainer            cookieContainer   = null);

        public abstract Task<bool>  SendRequestAsync();

        public abstract void        Dispose(bool isTimeOut);
        #endregion
        /// <summary>
        ///     When the managed server is offline,
        ///     send the error message to callback function
        /// </summary>
        public abstract void        SendRequestToOfflineServer(JObject errorResponse, 
                                                               string content, 
                                                               HttpStatusCode status, 
                                                               string msg = "");
        /// <summary>
        ///     Check is the managed server alive or not
        /// </summary>
        public bool IsServerAlive(string hostName, int port)
        {
            m_log.Debug(string.Format(">> [hostName]={0}; [port]={1}", hostName, port));
            try
            {
                // Returns true as soon as a blocking TCP connect succeeds. The client is disposed
                // right after, so no connection stays open.
                using (var tcpClient = new TcpClient())
                {
                    tcpClient.Connect(hostName, port);
                    return true;
                }
            }
            catch (SocketException se)
            {
                // A SocketException, such as a refused or unreachable port, is logged only at
                // debug level. Any other exception, for example a port number out of range, is
                // logged as an error. Both cases return false.
                m_log.Debug(string.Format("<< SocketException={0}", se));
                return false;
            }
            catch (Exception e)
            {
                m_log.Error(string.Format("<< Exception={0}", e));
                return false;
            }
        }
    }
}

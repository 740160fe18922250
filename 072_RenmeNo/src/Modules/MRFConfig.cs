using RenmeNo.Enums;

namespace RenmeNo.Modules
{
    /// <summary>
    /// MRF 設定
    /// </summary>
    public class MRFConfig
    {
        /// <summary>
        /// 內層 Port
        /// </summary>
        public int InnerPort { get; set; }

        /// <summary>
        /// 外層 Port
        /// </summary>
        public int OuterPort { get; set; }

        /// <summary>
        /// 中控端 IP or Domain
        /// </summary>
        public string ServerAddr { get; set; }

        /// <summary>
        /// 中控端連線格式（IP or Domain）
        /// </summary>
        public MRFServerAddrType ServerAddrType { get; set; }

        /// <summary>
        /// 安全等級
        /// </summary>
        public MRFSecurityLevel SecurityLevel { get; set; }

        /// <summary>
        /// 連入 收集器 支援設定
        /// </summary>
        public InboundRoutingConfig InboundRouteConfig { get; set; }

        /// <summary>
        /// 連出 中控伺服器 支援設定
        /// </summary>
        public OutboundRoutingConfig OutboundRouteConfig { get; set; }

        /// <summary>
        /// MRF 設定
        /// </summary>
        public MRFConfig()
        {
            // Defaults: inner port 10198, outer port 10319, server at the loopback address given
            // as an IP, medium security level.
            InnerPort = 10198;
            OuterPort = 10319;
            ServerAddr = "127.0.0.1";
            ServerAddrType = MRFServerAddrType.IP;
            SecurityLevel = MRFSecurityLevel.Medium;
            // Both routing sections start as Direct with no Proxy set, so Proxy (and Firewall for
            // inbound) stays null until another route type is chosen.
            InboundRouteConfig = new InboundRoutingConfig
            {
                Type = MRFRouteType.Direct
            };
            OutboundRouteConfig = new OutboundRoutingConfig
            {
                Type = MRFRouteType.Direct
            };
        }

        /// <summary>
        /// MRF 連入 收集器 支援設定
        /// </summary>
        public class InboundRoutingConfig
        {
            /// <summary>
            /// Inbound routing toward collectors; Proxy and Firewall are only filled when Type
            /// calls for them.
            /// </summary>
            public MRFRouteType Type { get; set; }

            public RouteProxy Proxy { get; set; }

            public PortForwardConfig Firewall { get; set; }
        }

        /// <summary>
        /// MRF 連出 中控伺服器 支援設定
        /// </summary>
        public class OutboundRoutingConfig
        {
            /// <summary>
            /// Outbound routing toward the central server; it has a proxy option but no
            /// port-forward setting.
            /// </summary>
            public MRFRouteType Type { get; set; }

            public RouteProxy Proxy { get; set; }
        }

        /// <summary>
        /// MRF 路由代理
        /// </summary>
        public class RouteProxy
        {
            /// <summary>
            /// Proxy endpoint, its type and optional credentials; the password is held here as
            /// plain text.
            /// </summary>
            public string Host { get; set; }

            public MRFRouteProxyType Type { get; set; }

            public int Port { get; set; }

            public string User { get; set; }

            public string Password { get; set; }
        }

        /// <summary>
        /// Host and port used for a port-forwarding firewall on the inbound route.
        /// </summary>
        public class PortForwardConfig
        {
            public string Host { get; set; }

            public int Port { get; set; }
        }
    }
}

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Contains the information obtained from the TMCM Server.
    /// </summary>
    public class TMCMInfo
    {
        /// <summary>
        /// The path where TMCM is installed.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// TMCM Server running mode.
        /// </summary>
        public TMCM_SERVER_RUNNING_MODE RunningMode { get; set; }

        /// <summary>
        /// Web console information.
        /// </summary>
        public WebConsole Web { get; set; }

        /// <summary>
        /// Web console information.
        /// </summary>
        public class WebConsole
        {
            /// <summary>
            /// The protocol that web console is using.
            /// </summary>
            public string Protocol { get; set; }

            /// <summary>
            /// The host name that web console is using for http/https binding.
            /// </summary>
            public string HostName { get; set; }

            /// <summary>
            /// The port that web console is using for http/https binding.
            /// </summary>
            public int Port { get; set; }

            /// <summary>
            /// The base url of website.
            /// </summary>
            public string BaseUrl
            {
                get
                {
                    return $@"{Protocol}://{HostName}:{Port}/WebApp";
                }
            }

            public string SignOutUrl
            {
                get
                {
                    return $@"{BaseUrl}/SignOut.aspx";
                }
            }

            public string LoginUrl
            {
                get
                {
                    return $@"{BaseUrl}/Login.html";
                }
            }
        }
    }
}

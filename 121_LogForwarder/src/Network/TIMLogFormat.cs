/*
 * Builds one text log line as a header followed by space-separated key=value extensions.
 * TIMLogPrefixs holds ten header fields in a list indexed by property. It renders either a CEF
 * header or a shorter timestamp-and-event-ID header, depending on
 * LogForwarderDaemon.IsCEFFormatSupportted. Both escaper classes use the same table scheme: a
 * regex alternation finds special characters, and each match is mapped to its escaped form by its
 * index in tokens, which must stay aligned with escapes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

// +++ Mentalis.org Proxy Socket Library +++
//
using Org.Mentalis.Network.ProxySocket;

namespace LogForwarder.Network
{
    public class TIMLogFormat : ILogFormat
    {
        private TIMLogPrefixs _prefixs = new TIMLogPrefixs();
        private NameValueCollection _extensions = new NameValueCollection();

        public TIMLogPrefixs Prefixs
        {
            get { return _prefixs; }
            set { _prefixs = value; }
        }

        public NameValueCollection Extensions
        {
            get { return _extensions; }
            set { _extensions = value; }
        }

        /// <summary>
        /// Appends every extension to the header in collection order, each pair followed by one
        /// space, so a non-empty body ends with a trailing space; key "act" with value "x=y" adds
        /// "act=x\=y ". For a repeated key, NameValueCollection.Get returns the values joined by
        /// commas. A null key or value makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public string GetFormatted()
        {
            string header = Prefixs.GetFormatted();
            string body = "";

            for (int i = 0; i < _extensions.Count; i++) {

                body += String.Format("{0}={1} ", ExtnsionEscaper.Escape(_extensions.GetKey(i)), ExtnsionEscaper.Escape(_extensions.Get(i)));
            }

             return header + body;
        }

        /// <summary>
        /// Escapes extension keys and values, turning "=" into "\=" and "\" into "\\". reg_tokens
        /// holds the regex patterns and tokens the literal text each pattern matches; "a=b\c"
        /// becomes "a\=b\\c". Replacement is a single pass, so backslashes it inserts are not
        /// escaped again.
        /// </summary>
        public static class ExtnsionEscaper
        {
            private static List<string> tokens = new List<string>(new[] {
            "=",
            @"\"}
            );

            private static List<string> reg_tokens = new List<string>(new[] {
            "=",
            @"\\"}
            );
            private static List<string> escapes = new List<string>(new[] {
            @"\=",
            @"\\"}
            );

            private static Regex escapeRegex = new Regex(String.Join("|", reg_tokens.ToArray()));

            public static string Escape(string s)
            {
                return escapeRegex.Replace(s, EscapeMatchEval);
            }

            /// <summary>
            /// Returns the match unchanged if it is not in tokens; with the current tables every
            /// match is found.
            /// </summary>
            private static string EscapeMatchEval(Match m)
            {        
                int i = tokens.FindIndex(delegate (string item) {return item == m.Value; });
                if (i != -1)
                    return escapes[i];

                return m.Value;
            }
        }

        /// <summary>
        /// _values starts as a copy of _fields, so a property never set renders as its field name;
        /// an unset Event_ID prints "Event ID" in the header.
        /// </summary>
        public class TIMLogPrefixs
        {
            private List<string> _values = null;
            /// <summary>
            /// The index order here defines the property mapping, TimeStamp at 0 through Facility
            /// at 9; reordering it shifts every property.
            /// </summary>
            private string[] _fields = {"Pfx_TimeStamp",    "Host",             "Version",           "Device Vendor",     "Device Product",   "Device Version", "Event ID",  "Name",    "Severity",   "Facility"};
            private string _CEFformat = "{0} {1} CEF:{2}|{3}|{4}|{5}|{6}|{7}|{8}|";
            private string _CMformat = "{0} Apex Central:{1} ";

            /// <summary>
            /// Sets Version to "0" and fixed vendor and product names, and reads Device_Version
            /// from CommonRegistry.GetCalledorVersion once per instance.
            /// </summary>
            public TIMLogPrefixs()
            {
                _values = new List<String>(_fields);
                Version = "0";
                Device_Vendor = "AlmeZo";
                Device_Product = "Apex Central";
                Device_Version = CommonRegistry.GetCalledorVersion();
                Logger.Instance.DebugFormat("Device_Version:{0}", Device_Version);
            }

            public string TimeStamp
            {
                get { return _values[0]; }
                // Parses the text with the current culture and stores it as "MMM dd yyyy HH:mm:ss"
                // with invariant month names. Text that does not parse, including null, is
                // replaced by the current local time.
                set
                {
                    DateTime time;
                    if (DateTime.TryParse(value,out time))
                    {
                        _values[0] = time.ToString("MMM dd yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    else {
                        _values[0] = DateTime.Now.ToString("MMM dd yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                }
            }

            public string Host
            {
                get { return _values[1]; }
                set { _values[1] = value; }
            }

            public string Version
            {
                get { return _values[2]; }
                set { _values[2] = value; }
            }

            public string Device_Vendor
            {
                get { return _values[3]; }
                set { _values[3] = value; }
            }
           
            public string Device_Product
            {
                get { return _values[4]; }
                set { _values[4] = value; }
            }
           
            public string Device_Version
            {
                get { return _values[5]; }
                set { _values[5] = value; }
            }
            public string Event_ID
            {
                get { return _values[6]; }
                set { _values[6] = value; }
            }

            public string Name
            {
                get { return _values[7]; }
                set { _values[7] = value; }
            }

            public string Severity
            {
                get { return _values[8]; }
                set { _values[8] = value; }
            }

            public string Facility
            {
                get { return _values[9]; }
                set { _values[9] = value; }
            }

            /// <summary>
            /// CEF mode renders "&lt;time&gt; &lt;host&gt;
            /// CEF:&lt;version&gt;|&lt;vendor&gt;|&lt;product&gt;|&lt;device version&gt;|&lt;event
            /// id&gt;|&lt;name&gt;|&lt;severity&gt;|", and the extensions follow the last bar. The
            /// other mode renders only the timestamp, a fixed label and the event ID, followed by a
            /// space. Facility appears in neither header.
            /// </summary>
            public string GetFormatted()
            {
                string headerFormat = string.Empty;

                if (LogForwarderDaemon.IsCEFFormatSupportted)
                {
                    headerFormat = String.Format(_CEFformat,
                             PrefixEscaper.Escape(TimeStamp),
                             PrefixEscaper.Escape(Host),
                             PrefixEscaper.Escape(Version),
                             PrefixEscaper.Escape(Device_Vendor),
                             PrefixEscaper.Escape(Device_Product),
                             PrefixEscaper.Escape(Device_Version),
                             PrefixEscaper.Escape(Event_ID),
                             PrefixEscaper.Escape(Name),
                             PrefixEscaper.Escape(Severity));
                }
                else
                {
                    headerFormat = String.Format(_CMformat, PrefixEscaper.Escape(TimeStamp), PrefixEscaper.Escape(Event_ID));
                }

                return headerFormat;
            }

            /// <summary>
            /// Same table scheme as ExtnsionEscaper, for header fields: "|" becomes "\|" and "\"
            /// becomes "\\", so "a|b" becomes "a\|b". Here reg_tokens differs from tokens because a
            /// bare bar in the regex would mean alternation.
            /// </summary>
            public static class PrefixEscaper
            {
                private static List<string> tokens = new List<string>(new[] {
            "|",
            @"\"}
            );

                private static List<string> reg_tokens = new List<string>(new[] {
            @"\|",
            @"\\"}
            );
                private static List<string> escapes = new List<string>(new[] {
            @"\|",
            @"\\"}
            );

                private static Regex escapeRegex = new Regex(String.Join("|", reg_tokens.ToArray()));

                public static string Escape(string s)
                {
                    return escapeRegex.Replace(s, EscapeMatchEval);
                }

                private static string EscapeMatchEval(Match m)
                {
                    int i = tokens.FindIndex(delegate (string item) { return item == m.Value; });
                    if (i != -1)
                        return escapes[i];

                    return m.Value;
                }
            }
        }
    }
}

/*
 * Queries each configured server over HTTP for its component XML and feeds every non-empty reply
 * into one CompInfoProcessor. The database is written once, after all servers have been tried.
 * Servers must be set before Sync.
 */
using System;
using System.IO;
using System.Net;

namespace AlmeZo.CALLEDOR.SPSTool
{
    internal class SPSConnector 
    {
        private string[] servers_;
        public SPSConnector()
        {
        }

        public string[] Servers
        {
            set
            {
                servers_ = value;
            }
        }

        public void Sync()
        {
            CompInfoProcessor processor = new CompInfoProcessor();

            foreach (var s in servers_)
            {
                string xml = TalkToSPS(s);
                // TalkToSPS returns an empty string on any exception or a non-OK status, so such
                // servers are skipped.
                if (xml != string.Empty)
                {
                    processor.Append(s, xml);
                }
            }

            processor.UpdateToDatabase();

        }

        private static string TalkToSPS(string serverHost)
        {
            string responseStream = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(@"{0}/tmcss/?CompInfo=0", serverHost));

                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    responseStream = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(string.Format("Failed to talk to ({0}).", serverHost), e);
            }

            return responseStream;
        }
    }
}

/*
 * Entry point that reads a semicolon-separated server list from the app settings and runs one
 * sync. The static constructor runs before Main: it installs the certificate callback and makes
 * sure the table and procedure exist. A database failure there ends the program before any server
 * is contacted.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Configuration;

namespace AlmeZo.CALLEDOR.SPSTool
{
    internal class SPSTool
    {
        static SPSTool()
        {
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(TrustAllCertificatesCallback);

            DBWrapper.CreateTable();
        }

        public static bool TrustAllCertificatesCallback(
            object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a server certificate only when there are no SSL policy errors at all.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        static void Main(string[] args)
        {
            String strServerList = ConfigurationManager.AppSettings["ServerList"];
            Logger.Instance.InfoFormat("ServerList:({0})", strServerList);
            // A missing ServerList setting leaves strServerList null and Split throws. A trailing
            // ';' yields an empty entry, and the request for it fails and is logged.
            string[] arrServerList = strServerList.Split(';');
            
            SPSConnector connector = new SPSConnector();
            connector.Servers = arrServerList;
            connector.Sync();
        }
    }
}

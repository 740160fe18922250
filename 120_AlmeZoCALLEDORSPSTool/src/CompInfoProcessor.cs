/*
 * Turns the component-information XML returned by each server into Name, Version and
 * LastUpdateTime records, groups them by host in memory, and later writes every stored record to
 * the database. Append is called once per host response, and UpdateToDatabase then sends the whole
 * dictionary without clearing it.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.SPSTool
{
    internal struct CompInfo 
    {
        public string Name;
        public string Version;
        public string LastUpdateTime;

        public void DumpInfo()
        {
            Logger.Instance.InfoFormat(
                "Name({0}), Version({1}), LUT({2})", 
                Name, Version, LastUpdateTime);
        }
    }
 	
    internal class CompInfoProcessor 
    {
        /// <summary>
        /// Keyed by host. Appending the same host twice adds both sets of records, and each one is
        /// written.
        /// </summary>
        private Dictionary<string, List<CompInfo>> comps_ = new Dictionary<string,List<CompInfo>>();
        public CompInfoProcessor()
        {
        }

        public void Append(string host, string xmlStream)
        {
            try
            {
                XPathDocument doc = new XPathDocument(new MemoryStream(Encoding.UTF8.GetBytes(xmlStream)));
                // Matches only Comp elements directly under a root CompInfo element, so a stream
                // with a different root yields no records.
                XPathNodeIterator comp = doc.CreateNavigator().Select("CompInfo/Comp");
                while (comp.MoveNext())
                {
                    CompInfo ci;

                    // If a Comp lacks any of the three children, SelectSingleNode gives null and
                    // .Value throws. Parsing then stops at the catch, but records added for
                    // earlier Comp elements stay.
                    ci.Name = comp.Current.SelectSingleNode("Name/text()").Value;
                    ci.Version = comp.Current.SelectSingleNode("Version/text()").Value;
                    ci.LastUpdateTime = comp.Current.SelectSingleNode("LastUpdateTime/text()").Value;

                    ci.DumpInfo();

                    // The host key is created on the first record only, so a stream with no Comp
                    // elements adds no entry.
                    if (false == comps_.ContainsKey(host))
                    {
                        comps_.Add(host, new List<CompInfo>());
                    }

                    comps_[host].Add(ci);
                }
            }
            catch (Exception e)
            {
                // Malformed XML is logged and swallowed, so Sync carries on with the next server.
                Logger.Instance.Error("Failed to parse server stream.", e);
            }
        }

        public void UpdateToDatabase()
        {
            foreach (var value in comps_)
            {
                foreach (var compInfo in value.Value)
                {
                    DBWrapper.UpdateToDatabase(value.Key, compInfo);
                }
            }
        }
    }
}

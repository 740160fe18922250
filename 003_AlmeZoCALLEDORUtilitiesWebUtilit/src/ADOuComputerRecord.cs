/*
 * Describes a directory entry by GUID, parent GUID, name, type, domain and last logon time, and
 * derives more from its distinguished name. Assigning dn stores the string and splits it into
 * components. The components are stored in reverse, so the root-most part comes first, and dnList
 * exposes them. Dc then reads the leading DC= components of that reversed list back into one
 * comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADOuComputerRecord
    {
        public string guid { get; set; }
        public string parentGuid { get; set; }
        public string name { get; set; }
        public string type { get; set; }

        public string _dn;
        public string dn
        {
            get
            {
                return this._dn;
            }

            set
            {
                this._dn = value;
                List<string> list = new List<string>();
                string dn = value;
                string splitter = "";
                List<string> _tags = new List<string>() { "CN=", "OU=", "DC=", "O=", "STREET=", "L=", "ST=", "C=", "UID=" };
                int lastJPos = -1, lowJpos = -1;
                // The value must not be null, because IndexOf is called on it. A comma splits only
                // when one of the _tags prefixes follows it; other commas stay inside a component.
                // For "CN=PC1,OU=Computers,DC=corp,DC=local", the first pass only records the tag
                // at 0. Each later pass cuts "CN=PC1", "OU=Computers" and then "DC=corp" at the
                // next ",TAG" and drops that comma. The last pass finds no tag and keeps
                // "DC=local". An empty value yields an empty array.
                do
                {

                    foreach (var tag in _tags)
                    {
                        var jpos = dn.IndexOf(splitter + tag);
                        if (jpos > -1)
                        {
                            if (jpos < lowJpos || lowJpos == -1)
                                lowJpos = jpos;
                        }
                    }

                    if (lastJPos > -1 && lowJpos > -1 && lowJpos > lastJPos)
                    {
                        list.Add(dn.Substring(lastJPos, lowJpos - lastJPos));
                        dn = dn.Substring(lowJpos + 1);
                        // The remaining text now starts right after the cut, so the next boundary
                        // is measured from position 0.
                        lowJpos = 0;
                    }
                    else if (lowJpos == -1 && dn.Length > 0)
                    {
                        list.Add(dn);
                        dn = string.Empty;
                    }




                    if (lowJpos > -1)
                    {
                        lastJPos = lowJpos;
                        lowJpos = -1;
                    }

                    // After the first pass, only a tag preceded by a comma counts as a boundary.
                    splitter = ",";
                } while (dn.Length > 0);
                this._dnlist = list.ToArray();
                // The example becomes DC=local, DC=corp, OU=Computers, CN=PC1.
                Array.Reverse(this._dnlist);


            }
        }
        public DateTime? LastLogonTime { get; set; }
        public string domainName { get; set; }
        public string fullDomain { get; set; }
        string[] _dnlist;
        public string[] dnList{get {return this._dnlist;}}

        /// <summary>
        /// Takes components from the front of the reversed list until one does not start with
        /// "DC=". The example gives "DC=local,DC=corp", so the parts stay in reversed order.
        /// Returns null if dn was never set or produced no components.
        /// </summary>
        public string Dc {
            get {
                if (this._dnlist != null && this._dnlist.Length > 0)
                {
                    List<string> list = new List<string>();
                    for (int i = 0; i < this._dnlist.Count(); i++)
                    {
                        if (!this._dnlist[i].StartsWith("DC=")) break;
                        list.Add(this._dnlist[i]);
                    }
                    return string.Join(",", list);
                }
                return null;
            }
        }
    }
}

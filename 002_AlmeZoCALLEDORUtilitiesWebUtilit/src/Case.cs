/*
 * Case pairs a matched value with a destination view id, extra criteria text and a list of
 * AssociatedKey entries. DictionaryCase pairs a URL with a name-to-value parameter dictionary.
 * Both only store what callers set.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class Case
    {
        private String value;
        private String destViewId;
        private String additionalCriteria;

        /// <summary>
        /// Public field, not a property; nothing here creates the list, so it is null until a
        /// caller assigns one.
        /// </summary>
        public List<AssociatedKey> assKeyList;

        public String AdditionalCriteria
        {
            get
            {
                return additionalCriteria;
            }
            set
            {
                additionalCriteria = value;
            }
        }


        public String Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public String DestViewId
        {
            get
            {
                return destViewId;
            }
            set
            {
                destViewId = value;
            }
        }
        
    }

    public class DictionaryCase
    {
        private string url;

        public string Url 
        { 
            get { return url; } 
            set { url = value; } 
        }
        
        private Dictionary<string, string> param_list;

        public Dictionary<string, string> Param_list 
        { 
            get { return param_list; } 
            set { param_list = value; } 
        }

        /// <summary>
        /// Creating the dictionary here lets callers add parameters at once; the setter can still
        /// replace it.
        /// </summary>
        public DictionaryCase()
        {
            param_list = new Dictionary<string, string>();
        }
    }
}

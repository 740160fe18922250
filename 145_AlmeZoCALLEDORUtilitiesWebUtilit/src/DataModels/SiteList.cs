using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    /// <summary>
    /// This class is created to set site list information.
    /// Once there is special information for UI which not in server side object, a conversion need to be down here.
    /// </summary>
    public class SiteList
    {
        public List<Site> Sites { get; set; }
        
    }

    /// <summary>
    /// This class is created to set site list.
    /// </summary>
    public class Site
    {
        public string SiteID { get; set; }
        public string SiteName { get; set; }
        public string SiteDefaultName { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Populate makes a Color missing from the JSON come back as an empty string rather than
        /// null.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string Color { get; set; }
        /// <summary>
        /// Never written to or read from JSON; it only exists on the client side.
        /// </summary>
        [JsonIgnore]
        public string MergedSiteID { get; set; }
        public string Location { get; set; }
        public List<string> Subnets { get; set; }
        /// <summary>
        /// Sites nest through ChildSites, so walking the list must recurse; null or empty means a
        /// leaf.
        /// </summary>
        public List<Site> ChildSites { get; set; }

    }
}

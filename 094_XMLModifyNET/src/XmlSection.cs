using System.Linq;
using System.Xml;

namespace XMLModify.NET
{
    /// <summary>
    /// abstract class of XmlSection
    /// </summary>
    public abstract class XmlSection
    {
        /// <summary>
        /// Get value of specified attribute
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public abstract string GetAttribute(ref XmlNode xmlNode, string strKey);
        /// <summary>
        /// Set attribute for specified XmlSection get from XPath
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValue"></param>
        public abstract void SetAttribute(string strKey, string strValue);

        /// <summary>
        /// Get value inside tag XML
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public abstract string GetValue(ref XmlNode xmlNode);
        /// <summary>
        /// Set value to tag
        /// </summary>
        /// <param name="strValue"></param>
        public abstract void SetValue(string strValue);
    }
}

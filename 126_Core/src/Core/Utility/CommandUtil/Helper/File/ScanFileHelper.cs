/*
 * Locates the IoC filter stylesheets and the Yara and IoC tool folders under the install directory
 * that the server service reports at construction, and converts IoC log XML to compact JSON.
 * ConvertIoC2JsonByFileType passes only the three known log types on to ConvertIoC2Json. That
 * method re-serializes the XML and applies the stylesheet chosen for the type, then
 * AddCheckedSupportedData parses the stylesheet output as JSON and adds a top-level
 * HasSupportedData flag. All paths derive from _INSTALL_PATH, so they stay fixed for the
 * instance's lifetime.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.CommandSetting;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.CmService;

namespace Core.Utility.CommandUtil.Helper.File
{
    public class ScanFileHelper : AScanFileHelper
    {
        #region Field    
        /// <summary>
        /// Top-level key that AddCheckedSupportedData adds to every converted result.
        /// </summary>
        private const string FILTERED_CONTENT_KEY_HAS_SUPPORTED_DATA = "HasSupportedData";
        private const string FILTERED_CONTENT_KEY_SUPPORTED_DATA = "supported";

        private readonly string CEF_RESOURCE_SUB_PATH = @"WebUI\WebApp\App_Data\ProductData\OSCE_iES\";
        private readonly string YARA_TOOL_SUB_PATH = @"CmdTool\Yara\";
        private readonly string IOC_TOOL_SUB_PATH = @"CmdTool\IOCTool\";

        private readonly string _XSLT_PATH = null;
        private readonly string _INSTALL_PATH = null;

        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Field initializers run before the constructor body, so GetTMCMInfo below can use this
        /// service.
        /// </summary>
        protected readonly ITMCMServerService m_tmcmServerService = CmServiceFactory.CreateTMCMServerService();
        #endregion
        #region Constructor

        public ScanFileHelper()
        {
            TMCMInfo tmcmInfo = this.m_tmcmServerService.GetTMCMInfo();
            _INSTALL_PATH = tmcmInfo.InstallPath;
            // Example: InstallPath D:\Srv gives D:\Srv\ + CEF_RESOURCE_SUB_PATH + XSLT\. The
            // trailing backslash lets the filter path methods append bare file names.
            _XSLT_PATH = _INSTALL_PATH + "\\" + CEF_RESOURCE_SUB_PATH + @"XSLT\";
        }

        #endregion
        public override string GetPathXsltLocation()
        {
            return _XSLT_PATH;
        }
        public override string GetPathXsltIocFilter()
        {
            return GetPathXsltLocation() + "ioc-filter.xslt";
        }
        public override string GetPathXsltDiskIocFilter()
        {
            return GetPathXsltLocation() + "diskioc-filter.xslt";
        }
        public override string GetPathXsltQuickInvIocFilter()
        {
            return GetPathXsltLocation() + "quickinvioc-filter.xslt";
        }

        private string GetYaraPath()
        {
            // Built on each call from the install path, the shared resource sub path and the tool
            // sub path, ending in a backslash.
            return _INSTALL_PATH + "\\" + CEF_RESOURCE_SUB_PATH + YARA_TOOL_SUB_PATH;
        }
        public override string GetYaraToolFolderPath()
        {
            return GetYaraPath();
        }

        private string GetIOCPath()
        {
            return _INSTALL_PATH + "\\" + CEF_RESOURCE_SUB_PATH + IOC_TOOL_SUB_PATH;
        }
        public override string GetIoCToolFolderPath()
        {
            return GetIOCPath();
        }


        public override string ConvertIoC2JsonByFileType(int fileType, string strContent)
        {
            m_log.Debug(string.Format(">> [fileType]={0}", fileType));
            // Null or empty content is returned unchanged, so null in gives null out.
            if (string.IsNullOrEmpty(strContent))
            {
                return strContent;
            }
            switch (fileType)
            {
                // Each known type forwards its own value, and any other type returns the content
                // unconverted.
                case (int)IoCLogType.GENERAL_LOG:
                    return ConvertIoC2Json(strContent, (int)IoCLogType.GENERAL_LOG);
                case (int)IoCLogType.INSTANT_DEBUG_LOG:
                    return ConvertIoC2Json(strContent, (int)IoCLogType.INSTANT_DEBUG_LOG);
                case (int)IoCLogType.DISK_ACCESS_LOG:
                    return ConvertIoC2Json(strContent, (int)IoCLogType.DISK_ACCESS_LOG);
                default:
                    return strContent;
            }
        }

        private string ConvertIoC2Json(string fileContent, int fileType)
        {
            m_log.Debug(string.Format(">> [fileType]={0}", fileType));
            string resultXML = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws XmlException on malformed content. Nothing here catches it, so the
            // caller receives it.
            xmlDoc.LoadXml(fileContent);
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlDoc.WriteTo(xw);
                    xw.Flush();//一定要呼叫Flush()方法 
                    // The re-serialized text replaces fileContent and is what the XmlReader below
                    // reads.
                    fileContent = sw.GetStringBuilder().ToString();//返回XML字串 
                }
            }

            using (MemoryStream memStream = new MemoryStream())
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(fileContent)))
                {
                    XslCompiledTransform xslt = new XslCompiledTransform();
                    // All three stylesheet files are opened on every call whatever the type, so a
                    // missing one throws FileNotFoundException even when another stylesheet is
                    // chosen.
                    using (FileStream iocFilterFs = new FileStream(this.GetPathXsltIocFilter(), FileMode.Open, FileAccess.Read))
                    {
                        using (FileStream quickinvIocFilterFs = new FileStream(this.GetPathXsltQuickInvIocFilter(), FileMode.Open, FileAccess.Read))
                        {
                            using (FileStream diskIocFilterFs = new FileStream(this.GetPathXsltDiskIocFilter(), FileMode.Open, FileAccess.Read))
                            {

                                // Only the stylesheet matching fileType is loaded; callers pass
                                // only the three handled types.
                                switch (fileType)
                                {
                                    case (int)IoCLogType.GENERAL_LOG:
                                        xslt.Load(XmlReader.Create(iocFilterFs));
                                        break;
                                    case (int)IoCLogType.INSTANT_DEBUG_LOG:
                                        xslt.Load(XmlReader.Create(quickinvIocFilterFs));
                                        break;
                                    case (int)IoCLogType.DISK_ACCESS_LOG:
                                        xslt.Load(XmlReader.Create(diskIocFilterFs));
                                        break;
                                    default:
                                        break;
                                }

                                using (TextWriter textWriter = new StringWriter())
                                {
                                    // The argument list is empty, so the stylesheets receive no
                                    // parameters.
                                    XsltArgumentList xsltArgs = new XsltArgumentList();
                                    xslt.Transform(xmlReader, xsltArgs, textWriter);
                                    textWriter.Flush();
                                    textWriter.ToString();

                                    memStream.Position = 0;

                                    resultXML = textWriter.ToString();
                                    textWriter.Close();

                                }
                            }
                        }
                    }
                }
            }

            // The transform output is parsed as JSON next, so each stylesheet must emit a JSON
            // object rather than XML.
            return AddCheckedSupportedData(resultXML);

        }

        // @description this is temporary solution to GUI-5391 as it is impossible to check the value of every supported node to decide "hasSupportedData" in CSS page
        private string AddCheckedSupportedData(string strFilteredContent)
        {
            // Example: output {"a":{"supported":"true"}} matches $..supported at any depth, "true"
            // upper-cased equals "TRUE", and the result gains "HasSupportedData":true. With no
            // match the result gains false.
            bool hasCheckedSupportedData = false;
            JObject jsonContent = JObject.Parse(strFilteredContent);
            foreach (JToken jsonToken in jsonContent.SelectTokens(@"$..supported"))
            {
                // A Boolean true token prints as "True" and a string token as "true", so
                // upper-casing makes both match. The first match ends the scan.
                if (jsonToken.ToString().ToUpper() == "TRUE")
                {
                    jsonContent[FILTERED_CONTENT_KEY_HAS_SUPPORTED_DATA] = true;
                    hasCheckedSupportedData = true;
                    break;
                }
            }

            if (!hasCheckedSupportedData)
            {
                jsonContent[FILTERED_CONTENT_KEY_HAS_SUPPORTED_DATA] = false;
            }

            // Formatting.None returns the JSON on one line without indentation.
            return jsonContent.ToString(Newtonsoft.Json.Formatting.None);
        }

    }
}

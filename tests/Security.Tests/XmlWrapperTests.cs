using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using AlmeZo.TMCM.Utilities;
using ALMEZO.PR.SERVER;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using Xunit;

namespace Security.Tests
{
    public class XmlWrapperTests
    {
        static string WriteFile(string name, string xml)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xmlw-" + Path.GetRandomFileName())).FullName;
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void IDMappingLooksUpIdsAndNamesAlsoInHex()
        {
            var file = WriteFile("IDMapping.xml", "<IDMapping><Category Type='SLF_PRODUCT_TVCS'><IDMappingTable Name='ProductType'>" +
                "<MapItem Name='Server' ID='20' AliasName='srv'/><MapItem Name='Agent' ID='0x1F' AliasName='ag'/></IDMappingTable></Category></IDMapping>");
            var map = XmlResourceManager.GetIDMappingResource(file);
            Assert.Same(map, XmlResourceManager.GetIDMappingResource(file));
            Assert.Null(XmlResourceManager.GetIDMappingResource(file + ".missing"));
            Assert.Equal(20, map.GetIDbyNameFromIDMappingTable("Server", "SLF_PRODUCT_TVCS", "ProductType"));
            Assert.Equal(-1, map.GetIDbyNameFromIDMappingTable("None", "SLF_PRODUCT_TVCS", "ProductType"));
            Assert.Equal("Agent", map.GetNamebyIDFromIDMappingTable(31, "SLF_PRODUCT_TVCS", "ProductType"));
            Assert.Equal("srv", map.GetAliasNamebyIDFromIDMappingTable(20, "SLF_PRODUCT_TVCS", "ProductType"));
            Assert.Equal("Server", map.GetIdNameByTableName("ProductType")["20"]);
        }

        [Fact]
        public void PermissionControlGivesPageElementsAndRestfulChecks()
        {
            var file = WriteFile("PermissionControl.xml", "<calledor><UIs><pages><page ID='7'><component elementID='btnA' type='button'/><component elementID='txt'/></page></pages></UIs>" +
                "<RestfulResources><resource MenuID='7' Path='/api/x' Method='GET,POST' Action='list' PermissionCheck='True' InvokePermission='3'/></RestfulResources></calledor>");
            var pc = XmlResourceManager.GetPermissionControlResource(file);
            Assert.Equal(new[] { "btnA:button", "txt:" }, pc.GetEnabledElementsByMenuID("7").Select(e => e.elementID + ":" + e.elementType));
            Assert.True(pc.GetPermissionCheckByRestfulAPI("/api/x", "POST", "list"));
            Assert.False(pc.GetPermissionCheckByRestfulAPI("/api/x", "DELETE", "list"));
            Assert.Equal(3, pc.GetInvokePermissionByRestfulAPI("/api/x", "GET", "list"));
            Assert.Equal("7", pc.GetMenuIDByRestfulAPI("/api/x", "GET", "list"));
        }

        [Fact]
        public void PermissionControlKeepsItsDataWhileTheFileIsHalfWrittenAndReloadsOnceItIsDone()
        {
            const string xml = "<calledor><RestfulResources><resource MenuID='7' Path='/api/x' Method='GET' Action='list' PermissionCheck='True'/></RestfulResources></calledor>";
            var file = WriteFile("PermissionControl.xml", xml);
            var pc = XmlResourceManager.GetPermissionControlResource(file);
            File.WriteAllText(file, xml.Substring(0, 40)); // the writer is not done yet
            Thread.Sleep(2500);
            Assert.True(pc.GetPermissionCheckByRestfulAPI("/api/x", "GET", "list"));

            File.WriteAllText(file, xml.Replace("MenuID='7'", "MenuID='8'"));
            for (int i = 0; i < 100 && pc.GetMenuIDByRestfulAPI("/api/x", "GET", "list") != "8"; i++) Thread.Sleep(100);
            Assert.Equal("8", pc.GetMenuIDByRestfulAPI("/api/x", "GET", "list"));
        }

        [Fact]
        public void SystemConfigurationReadsAndWritesParameters()
        {
            var file = WriteFile("SystemConfiguration.xml", "<Document><MSG><P Name='m_strTMS_Language' Value='ja_JP'/><P Name='m_uiWebServer_Port' Value='8080'/></MSG></Document>");
            var cfg = new SystemConfigurationXmlWrapper();
            cfg.LoadFromFile(file);
            Assert.Equal("ja_JP", cfg.GetValueByParameterName("m_strTMS_Language"));
            Assert.Equal(8080u, cfg.GetUInt32ByParameterName("m_uiWebServer_Port"));
            Assert.Equal("", cfg.GetValueByParameterName("m_missing"));
            cfg.SetValueByName("m_uiWebServer_Port", "443");
            cfg.SetValueByName("m_2FA_iEnable", "1");
            var again = new SystemConfigurationXmlWrapper();
            again.LoadFromFile(file);
            Assert.Equal(443u, again.GetUInt32ByParameterName("m_uiWebServer_Port"));
            Assert.Equal("1", again.GetValueByParameterName("m_2FA_iEnable"));
        }

        [Fact]
        public void StringTableGivesDisplayNamesPerLanguageAndReloadsWhenTheFileChanges()
        {
            const string xml = "<StringTables><Language Type='en_US'><Category Type='SLF_PRODUCT_TVCS'><StringTable Name='UiString'><String ID='ID_A' DisplayName='Apple'/></StringTable></Category></Language>" +
                "<Language Type='ja_JP'><Category Type='SLF_PRODUCT_TVCS'><StringTable Name='UiString'><String ID='ID_A' DisplayName='Ringo'/><String ID='ID_B' DisplayName='Budou'/></StringTable></Category></Language></StringTables>";
            var file = WriteFile("StringTable.xml", xml);
            var st = XmlResourceManager.GetStringTableResource(file, "ja_JP");
            Assert.Equal("Ringo", st.GetDisplayNameByID("ID_A", "SLF_PRODUCT_TVCS", "UiString"));
            Assert.Equal("Apple", st.GetDisplayNameByID("ID_A", "SLF_PRODUCT_TVCS", "UiString", "en_US"));
            Assert.Null(st.GetDisplayNameByID("ID_B", "SLF_PRODUCT_TVCS", "UiString", "en_US"));
            Assert.Equal(new[] { "ID_A=Ringo", "ID_B=Budou" }, st.GetIdDisplayNameByTableName("UiString").Select(p => p.Key + "=" + p.Value));

            File.WriteAllText(file, xml.Replace("Ringo", "Nashi"));
            for (int i = 0; i < 100 && st.GetDisplayNameByID("ID_A", "SLF_PRODUCT_TVCS", "UiString") != "Nashi"; i++) Thread.Sleep(100);
            Assert.Equal("Nashi", st.GetDisplayNameByID("ID_A", "SLF_PRODUCT_TVCS", "UiString"));
        }

        [Fact]
        public void SmallXmlHelpersReadTheirFiles()
        {
            var audit = new AuditUserEventXmlWrapper(WriteFile("AuditUserEventLog.xml", "<TMCM><EVENT EVENT_ID='5' EVENT_NAME='Logon' Description='Log on'/><EVENT EVENT_ID='6' Description='No name'/></TMCM>"));
            Assert.Equal(5, audit.GetEventIDByName("Logon"));
            Assert.Equal(-1, audit.GetEventIDByName("Other"));
            Assert.Equal("No name", audit.GetDescriptionByEventID(6));
            Assert.Equal("", audit.GetDescriptionByEventID(7));

            var menu = new CCGIMenuXmlWrapper(WriteFile("CCGIMenu.xml", "<TMCM><MENU ASP_MENU_ID='100' CCGI_MENU_ID='2' MENU_CGI='cgi/x.cgi' NeedApInfo='1'/></TMCM>"));
            Assert.Equal("cgi/x.cgi", menu.GetURL(2));
            Assert.True(menu.IsNeedApInfo(2));
            Assert.Equal(100, menu.GetAspPageIDByCCGIPageID(2));

            XmlErrorMessageWrapper.InitErrorMessageWrapper(WriteFile("ErrorMessage.xml", "<TMCM><ERROR ERROR_CODE='-5' Description='Denied'/></TMCM>"));
            Assert.Equal("Denied", XmlErrorMessageWrapper.GetErrorMessage(-5));

            var meta = new LogMetaQuery(WriteFile("Log_Meta.xml", "<document><ExtractorTypes><Type name='d' value='3'/><Type name='t' value='7'/></ExtractorTypes><Logs>" +
                "<Log MsgID='1725'><Processing><Parsing><ExtractorsTypeList>14 3;10</ExtractorsTypeList></Parsing></Processing></Log>" +
                "<Log MsgID='1723'><Processing><Parsing><ExtractorsTypeList>3 5</ExtractorsTypeList></Parsing></Processing></Log><Log MsgID='9'/></Logs></document>"));
            var types = new System.Collections.Generic.List<int>();
            meta.GetTypeIDs(types);
            Assert.Equal(new[] { 3, 7 }, types);
            meta.Get_NRSandCAV_ExtractorsTypeList(out types);
            Assert.Equal(new[] { 3, 5, 10, 14 }, types.OrderBy(x => x));

            var au = new ActiveUpdateInfoXmlWrapper();
            au.LoadFromFile(WriteFile("ActiveUpdateInfo.xml", "<ActiveUpdateInfo><Component Type='Pattern' Value='0x00001234' StrMapId='PTN'/><Component Type='Engine' Value='5678' StrMapId='ENG'/></ActiveUpdateInfo>"));
            Assert.Equal("PTN", au.GetStrMapIdByComponentTypeValue("Pattern", 0x1234));
            Assert.Equal("ENG", au.GetStrMapIdByComponentTypeValue("Engine", 0x12345678));
            Assert.Null(au.GetStrMapIdByComponentTypeValue("Engine", 1));
            au.ClearResource();
        }

        [Fact]
        public void UrlEngineNormalizesOnlyOnceInitialized()
        {
            string normalized = "x";
            TMUFEWrapper.DoNormalize("http://a.example/p", ref normalized);
            Assert.Equal("", normalized);
            TMUFEWrapper.InitTMUFE();
            TMUFEWrapper.DoNormalize("http://a.example/p", ref normalized);
            Assert.Equal("http://a.example/p", normalized);
            TMUFEWrapper.UninitTMUFE();
        }

        [Fact]
        public void LicenceProfileIsRefused()
        {
            var pr = new TmPRWrapper();
            Assert.Equal("AC should be decomposed first.", Assert.Throws<TmPRWrapper.PRException>(() => pr.GetLicenseStatus()).Message);
            var refused = Assert.Throws<TmPRWrapper.PRException>(() => pr.DecomposeAC(new string('0', 160)));
            Assert.StartsWith("Failed to PR_getLicenseInfo", refused.Message);
            Assert.False(pr.Decomposed);
            Assert.Throws<ArgumentException>(() => TmPRWrapper.ParseHex("0g"));
        }

        [Fact]
        public void SmallObjectHeapListKeepsOrderAcrossChunks()
        {
            var list = new SmallObjectHeapList<int>(Enumerable.Range(0, 10001));
            list.Insert(4999, -1);
            list.RemoveAt(0);
            Assert.Equal(10001, list.Count);
            Assert.Equal(new[] { 1, 4998, -1, 4999, 5000 }, new[] { list[0], list[4997], list[4998], list[4999], list[5000] });
            Assert.Equal(10000, list[10000]);
            Assert.Equal(4998, list.IndexOf(-1));
            var set = new SmallObjectHeapHashSet<int> { 1, 2, 3 };
            set.IntersectWith(new[] { 2, 3, 4 });
            Assert.Equal(new[] { 2, 3 }, set.OrderBy(x => x));
        }
    }
}

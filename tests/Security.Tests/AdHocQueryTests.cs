using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.TMCM.Utilities.WebUtilities;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Security.Tests
{
    /// <summary>The ad-hoc query engine (001, 002, 043, 114) against the SQL Server stand-in, with the sample files of WebApp/App_Data.</summary>
    public class AdHocQueryTests : IDisposable
    {
        static readonly string AppData = Path.Combine(ProgramRunner.Root, "WebApp", "App_Data");
        static readonly string Meta = Path.Combine(AppData, "UIMeta.xml"), Xsd = Path.Combine(AppData, "AdHocQueryXSD.xsd");
        const string VirusRows = @"""FROM [tb_VirusLog]"": { ""results"": [ { ""columns"": [""VirusLog_VirusName nvarchar(50)"", ""VirusLog_Action int"", ""Total int""], ""rows"": [[""EICAR, test"", 1, 3], [""Nimda"", null, 1]] } ] }";

        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "adhoc-" + Path.GetRandomFileName())).FullName;
        Process server;
        string connStr;

        /// <summary>A fixed connection string (also the Report Wizard tests').</summary>
        internal class ConnStr : IConnectionString
        {
            readonly string s;
            public ConnStr(string s) { this.s = s; }
            public string ConnStrKey { get; set; }
            public string GetConnectionString() => s;
            public string GetConnectionString(string key) => s;
            public string GetConnectionString(string key, out string provider) { provider = "System.Data.SqlClient"; return s; }
            public string GetConnectionString(out string provider) { provider = "System.Data.SqlClient"; return s; }
        }

        void Start(string statements)
        {
            Data(statements);
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            connStr = $"Data Source=127.0.0.1,{server.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false";
        }

        void Data(string statements) => File.WriteAllText(Path.Combine(dir, "data.json"), "{ \"statements\": { " + statements + " } }");
        string Log => File.ReadAllText(Path.Combine(dir, "log.txt"));

        public void Dispose() { if (server != null && !server.HasExited) server.Kill(); }

        QueryJobWrapper Job(ResultSerializeType type, Action<QueryDocWrapper> build)
        {
            var job = AdHocQuery.CreateJob("job-1");
            job.SetDBProfile(connStr, "System.Data.SqlClient");
            job.ResultSerializerType = type;
            job.ResultSerializerFilePath = Path.Combine(dir, "out." + (type == ResultSerializeType.CSV ? "csv" : "xls"));
            var doc = job.AddQueryDoc("viruses");
            doc.ViewType = ViewType.BaseView;
            build(doc);
            return job;
        }

        /// <summary>Two criteria and a group-by: virus names containing EICAR with action 1, counted per name and action.</summary>
        static void VirusCount(QueryDocWrapper doc)
        {
            doc.ViewID = "VirusLog";
            doc.AddSelectField("VirusLog_VirusName");
            doc.AddSelectField("VirusLog_Action");
            doc.AddSelectField("VirusLog_LogTime", "FN_COUNT", "Total");
            var name = new Criterion { FieldId = "VirusLog_VirusName", OperatorID = "OP_STR_CONTAIN", FieldType = "Text", CriterionType = "Custom", MatchCondition = "AND" };
            name.SetValue("EICAR");
            var action = new Criterion { FieldId = "VirusLog_Action", OperatorID = "OP_EQUAL", FieldType = "List", CriterionType = "Custom", MatchCondition = "AND" };
            action.SetValue("1");
            doc.AddCriterion(name);
            doc.AddCriterion(action);
            doc.AddGroupByItem("VirusLog_VirusName");
            doc.AddGroupByItem("VirusLog_Action");
        }

        QueryResultReader Run(QueryJobWrapper job) => new JobManager(Meta, Xsd, Path.Combine(dir, "log4net.config"), 0, 0).Execute(job);

        [Fact]
        public void QueryDocumentBecomesParameterizedTsqlAndItsRowsComeBack()
        {
            Start(VirusRows);
            var reader = Run(Job(ResultSerializeType.DIRECT, VirusCount));

            Assert.True(reader.Succeed, reader.FailReason);
            DataTable table = reader.GetResultByName("viruses").GetResultTable();
            Assert.Equal("VirusLog", table.TableName);
            Assert.Equal(new object[] { "EICAR, test", 1, 3 }, table.Rows[0].ItemArray);
            Assert.Equal(2, reader.GetResultByName("viruses").ActualSize);
            Assert.Contains("sp_executesql 'SELECT [VLF_VirusName] AS [VirusLog_VirusName], [VLF_Action] AS [VirusLog_Action], COUNT([VLF_LogGenerationTime]) AS [Total] " +
                "FROM [tb_VirusLog] [VirusLog] WHERE (  [VLF_VirusName] LIKE @QueryParam0 AND [VLF_Action] = @QueryParam1) " +
                "Group By [VLF_VirusName], [VLF_Action] OPTION (RECOMPILE)', '@QueryParam0 nvarchar(7),@QueryParam1 int', @QueryParam0='%EICAR%', @QueryParam1=1", Log);
        }

        [Fact]
        public void CsvResultIsTranslatedThroughStringTableAndIdMapping()
        {
            Start(VirusRows);
            var job = Job(ResultSerializeType.CSV, VirusCount);
            job.ITranslator = new UITranslator(Meta, Path.Combine(AppData, "StringTable.xml"), Path.Combine(AppData, "IDMapping.xml"), "en_US");
            var reader = Run(job);

            Assert.True(reader.Succeed, reader.FailReason);
            string file = reader.GetResultByName("viruses").FilePath;
            Assert.Equal(Path.Combine(dir, "out_viruses.csv"), file);
            Assert.Equal(new[] { "Virus Name,Action,Total", "\"EICAR, test\",Cleaned,3", "Nimda,N\\A,1" }, File.ReadAllLines(file));
        }

        [Fact]
        public void ExcelResultHoldsHeaderAndRows()
        {
            Start(VirusRows);
            var reader = Run(Job(ResultSerializeType.EXCEL, VirusCount));

            Assert.True(reader.Succeed, reader.FailReason);
            using (var fs = File.OpenRead(reader.GetResultByName("viruses").FilePath))
            {
                var sheet = new HSSFWorkbook(fs).GetSheet("VirusLog");
                Assert.Equal("VirusLog_VirusName", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal("EICAR, test", sheet.GetRow(1).GetCell(0).StringCellValue);
                Assert.Equal("1", sheet.GetRow(1).GetCell(1).StringCellValue);
                Assert.Equal("Nimda", sheet.GetRow(2).GetCell(0).StringCellValue);
            }
        }

        [Fact]
        public void XlsTemplateGetsDlpRowsAndTopRecordsPerTemplate()
        {
            Start(@"""FROM [tb_DLPLog]"": { ""results"": [ { ""columns"": [""SummarytoExportDLP_ID nvarchar(10)"", ""SummarytoExportDLP_Account nvarchar(10)"", ""SummarytoExportDLP_Channel nvarchar(10)"", ""SummarytoExportDLP_TemplateName nvarchar(10)"", ""SummarytoExportDLP_LogGenerationTime nvarchar(30)""],
                ""rows"": [[""1"", ""ann"", ""USB"", ""PCI"", ""2024-05-01 10:00:00""], [""2"", ""bob"", ""Mail"", ""HIPAA"", ""2024-05-02 11:00:00""]] } ] }");
            var job = Job(ResultSerializeType.XLS_TEMPLATE, doc => doc.ViewID = "SummarytoExportDLP");
            job.XlsExportInfoRange = "Summary";
            job.XlsExportInfoTemplatePath = Path.Combine(AppData, "DLPLogSummaryTemplate.xls");
            var reader = Run(job);

            Assert.True(reader.Succeed, reader.FailReason);
            using (var fs = File.OpenRead(Path.Combine(dir, "out_viruses.xls")))
            {
                var book = new HSSFWorkbook(fs);
                Assert.Equal("bob", book.GetSheet("Summary").GetRow(2).GetCell(1).StringCellValue);
                var data = book.GetSheet("DataSource");
                Assert.Equal("HIPAA", data.GetRow(2).GetCell(3).StringCellValue);
                Assert.Equal("MID($E3,1,10)", data.GetRow(2).GetCell(5).CellFormula);
            }
        }

        [Fact]
        public void DocumentWithoutSelectedFieldsSelectsEveryFieldButTheForbiddenOne()
        {
            Start(VirusRows);
            var reader = Run(Job(ResultSerializeType.DIRECT, doc => doc.ViewID = "VirusLog"));

            Assert.True(reader.Succeed, reader.FailReason);
            Assert.Contains("\nSELECT [VLF_VirusName] AS [VirusLog_VirusName],[VLF_Action] AS [VirusLog_Action],[VLF_LogGenerationTime] AS [VirusLog_LogTime] FROM [tb_VirusLog] [VirusLog] OPTION (RECOMPILE)\n", Log);
        }

        [Fact]
        public void DocumentOfUndefinedViewTypeIsRefusedWithoutQuerying()
        {
            Start(VirusRows);
            var job = Job(ResultSerializeType.DIRECT, VirusCount);
            job.GetAllQueryDocWrapper()[0].ViewType = ViewType.Normalized;
            var reader = Run(job);

            Assert.False(reader.Succeed);
            Assert.Equal("viruses", reader.FailDocumentName);
            Assert.Contains("AdHocQueryException : ViewType is not defined", reader.FailReason);
            Assert.Equal(0, reader.QueryResultNumber);
            Assert.DoesNotContain("tb_VirusLog", File.Exists(Path.Combine(dir, "log.txt")) ? Log : "");
        }

        [Fact]
        public void SavedQueryIsCreatedSharedLoadedAndDeleted()
        {
            Start(@"""UPDATE tb_CustomViews SET CV_IsShared"": { ""rows_affected"": 1 }, ""DELETE FROM tb_CustomViews"": { ""rows_affected"": 1 }");
            var conn = new ConnStr(connStr);
            var doc = new QueryDocWrapper { UserGuid = "user-1", Name = "EICAR per action", ViewType = ViewType.BaseView };
            VirusCount(doc);

            string id = AdHocQuery.CreateSavedQueryDoc(doc, ResourceACLType.AdHocQueryCustomProfile, conn);
            Assert.True(AdHocQuery.ShareSavedQueryByGuid("user-1", id, ResourceACLType.AdHocQueryCustomProfile, conn));
            string log = Log;
            Assert.Contains($"@ID='{id}', @UserGuid='user-1', @ViewID='VirusLog', @Name='EICAR per action', @ViewType='BaseView', @IsSaved=1, @ACLType=2", log);
            Assert.Contains($"@Shared=1, @ID='{id}', @UserGuid='user-1', @ACLType=2", log);

            // the stand-in answers the load with the document the insert stored
            string xml = log.Substring(log.IndexOf("@QueryDoc='") + 11).Split(new[] { "'\n", "'\r" }, StringSplitOptions.None)[0].Replace("''", "'");
            Data(@"""SELECT CV_QueryDoc"": { ""results"": [ { ""columns"": [""CV_QueryDoc ntext""], ""rows"": [[" + Newtonsoft.Json.JsonConvert.ToString(xml) + "]] } ] }, " +
                 @"""DELETE FROM tb_CustomViews"": { ""rows_affected"": 1 }");
            QueryDocWrapper loaded = AdHocQuery.LoadUntranslatedSavedQueryDoc("user-2", id, conn);
            Assert.False(loaded.NewInstace);
            Assert.Equal(id, loaded.Guid);
            Assert.Equal("VirusLog_VirusName, VirusLog_Action", loaded.GroupByClause);
            Assert.Equal(new[] { "EICAR" }, loaded.WhereClause.CriterionCollection[0].GetValues());
            Assert.Equal("Total", loaded.SelectClause[2].AliasName);

            Assert.True(AdHocQuery.DeleteSavedQueryDoc("user-1", id, ResourceACLType.AdHocQueryCustomProfile, conn));
            Assert.Contains($"DELETE FROM tb_CustomViews WHERE CV_ID = @ID AND CV_UserGuid = @UserGuid AND CV_ACLType = @ACLType', '@ID nvarchar(36),@UserGuid nvarchar(6),@ACLType int', @ID='{id}', @UserGuid='user-1', @ACLType=2", Log);
        }

        [Fact]
        public void PoolHandsOutEnginesThatRunJobsAndTakesThemBack()
        {
            Start(@"""SELECT COUNT(*)"": { ""results"": [ { ""columns"": [""int""], ""rows"": [[7]] } ] }, " + VirusRows);
            var config = new AdHocQueryConfigurationWrapper();
            config.SetConfiguration("UI_Metadata_File_Path", Meta);
            config.SetConfiguration("XML_Schema_File_Path", Xsd);
            config.SetConfiguration("Log4Net_Config_File_Path", Path.Combine(dir, "log4net.config"));
            config.SetConfiguration("Connection_String_Reader", new ConnStr(connStr));
            var adhoc = new AdHocQuery(config, PoolType.AdHocQueryUI);
            var pool = QueryPool.GetUIPool(config);
            int free = pool.GetFreeCounts();

            var engine = (QueryPooledObject)pool.Draw();
            Assert.Equal(free - 1, pool.GetFreeCounts());
            pool.Return(engine);
            Assert.Equal(free, pool.GetFreeCounts());

            var reader = adhoc.ExecuteJob(Job(ResultSerializeType.DIRECT, VirusCount), PoolType.AdHocQueryUI);
            Assert.True(reader.Succeed, reader.FailReason);
            Assert.Equal(2, reader.GetResultByName("viruses").GetResultTable().Rows.Count);
            Assert.Equal(free, pool.GetFreeCounts());

            var doc = new QueryDocWrapper { ViewID = "VirusLog", ViewType = ViewType.BaseView };
            Assert.Equal(7, AdHocQuery.GetRecordCount(config, doc));
            Assert.Contains("\nSELECT COUNT(*) FROM [tb_VirusLog] [VirusLog]\n", Log);
        }
    
        [Fact]
        public void ResultGridPageShowsTranslatedCellsAndNaForMissingValues()
        {
            var table = new DataTable("VirusLog");
            table.Columns.Add("VirusLog_VirusName");
            table.Columns.Add("VirusLog_Action", typeof(int));
            table.Rows.Add("Nimda", DBNull.Value);
            table.Rows.Add("EICAR", 1);
            var translator = new UITranslator(Meta, Path.Combine(AppData, "StringTable.xml"), Path.Combine(AppData, "IDMapping.xml"), "en_US");
            var page = new QueryResultTableProvider(table, "VirusLog", Meta, Path.Combine(AppData, "StringTable.xml"), "en_US", translator).GetDocument(10, 1, "0", true, new string[0]);

            Assert.Equal("2", page.SelectSingleNode("/Page/PagingControl/TotalRecords").InnerText);
            Assert.Equal("Virus Name", page.SelectSingleNode("//ColumnHeader/Header/@Value").Value);
            var cells = page.SelectNodes("//Object/Data/@Value");
            Assert.Equal(new[] { "EICAR", "Cleaned", "Nimda", "N\\A" }, new[] { cells[0].Value, cells[1].Value, cells[2].Value, cells[3].Value });
        }

        [Fact]
        public void JobFileIsWrittenAndReadBack()
        {
            Start("");
            var job = Job(ResultSerializeType.CSV, VirusCount);
            string file = Path.Combine(dir, "job.xml");
            Assert.True(job.SerializeTo(file));

            var read = QueryJobWrapper.DeserializeFrom(file);
            Assert.Equal("job-1", read.JobID);
            Assert.Equal(ResultSerializeType.CSV, read.ResultSerializerType);
            Assert.Equal(connStr, read.DBProfile_ConnectionString);
            QueryDocWrapper doc = read.GetAllQueryDocWrapper()[0];
            Assert.Equal(ViewType.BaseView, doc.ViewType);
            Assert.Equal("FN_COUNT", doc.SelectClause[2].FunctorID);
            Assert.Equal("OP_STR_CONTAIN", doc.WhereClause.CriterionCollection[0].OperatorID);
            Assert.Null(QueryJobWrapper.DeserializeFrom(Path.Combine(dir, "missing.xml")));
        }

        [Fact]
        public void CloneGetsItsOwnOrderAndGroupByClauses()
        {
            var doc = new QueryDocWrapper();
            doc.AddGroupByItem("VirusLog_VirusName");
            doc.AddOrderByItem("VirusLog_VirusName", OrderByClauseType.ASC);
            QueryDocWrapper clone = doc.Clone();
            clone.AddGroupByItem("VirusLog_Action");
            clone.AddOrderByItem("VirusLog_Action", OrderByClauseType.DESC);

            Assert.Equal(("VirusLog_VirusName", "VirusLog_VirusName ASC"), (doc.GroupByClause, doc.OrderByClause));
            Assert.Equal(("VirusLog_VirusName, VirusLog_Action", "VirusLog_VirusName ASC, VirusLog_Action DESC"), (clone.GroupByClause, clone.OrderByClause));
        }

        [Fact]
        public void JumpFromAResultCellGivesADocumentOnTheDestinationView()
        {
            var parameters = new JumpInfoParameters();
            parameters.SetConfiguration("Source_View_Id", "VirusLog");
            parameters.SetConfiguration("Source_Field_Id", "VirusLog_VirusName");
            parameters.SetConfiguration("Destination_View_Id", "SummarytoExportDLP");
            parameters.SetConfiguration("Source_Data_Row", new System.Collections.Generic.Dictionary<string, object> { { "VirusLog_VirusName", "PCI" } });
            parameters.SetConfiguration("UI_Metadata_File", UIMetaQuery.LoadXml(Meta));
            parameters.SetConfiguration("Last_UI_Query", new QueryDocWrapper { UserGuid = "user-1" });
            QueryDocWrapper doc = new JumpQueryGenerator(parameters).GetJumpQueryDoc();

            Assert.Equal("SummarytoExportDLP", doc.ViewID);
            Assert.Equal(ViewType.BaseView, doc.ViewType);
            Criterion key = doc.WhereClause.CriterionCollection[0], extra = doc.WhereClause.CriterionCollection[1];
            Assert.Equal(new[] { "SummarytoExportDLP_TemplateName", "OP_STR_EQUAL", "PCI" }, new[] { key.FieldId, key.OperatorID, key.GetValues()[0] });
            Assert.Equal(new[] { "SummarytoExportDLP_Channel", "OP_EQUAL", "USB" }, new[] { extra.FieldId, extra.OperatorID, extra.GetValues()[0] });
        }

        [Fact]
        public void ViewTreeListsSelectableFieldsWithDisplayNames()
        {
            var translator = new UITranslator(Meta, Path.Combine(AppData, "StringTable.xml"), Path.Combine(AppData, "IDMapping.xml"), "en_US");
            var tree = new UIMetaQueryEx(UIMetaQuery.LoadXml(Meta), translator).GetTranslatedSystemViewTreeByName("AdHocQuery");

            Assert.Equal("Virus Log", tree.SelectSingleNode("//View/@DisplayName").Value);
            var fields = tree.SelectNodes("//View/Field/@DisplayName");
            Assert.Equal(new[] { "Virus Name", "Action", "VirusLog_LogTime" }, new[] { fields[0].Value, fields[1].Value, fields[2].Value });
            Assert.Equal(3, fields.Count);
        }

        [Fact]
        public void SelectedTreeNodesAreReplacedUnderTheirKeyAndListed()
        {
            Start("");
            File.WriteAllText(Path.Combine(dir, "data.json"), @"{ ""procedures"": { ""sp_getSelectTreeNodeGuidListByReferenceKey"": { ""results"": [ { ""columns"": [""Guid char(36)""], ""rows"": [[""g1""], [""g2""]] } ] } } }");
            var conn = new ConnStr(connStr);
            SelectedTreeNodeTable.UpdateByRefKey("g1, g2", "ref-1", conn);

            Assert.Equal("g1,g2", SelectedTreeNodeTable.GetSelectedTreeNodeListByReferenceKey("ref-1", conn));
            Assert.Contains("sp_DeleteSelectedTreeNodesByRefKey @ReferenceKey='ref-1'\nsp_InsertSelectedTreeNodes @Guid='g1', @ReferenceKey='ref-1'\nsp_InsertSelectedTreeNodes @Guid='g2', @ReferenceKey='ref-1'", Log.Replace("login sa database=db_ControlManager\n", ""));
        }

        /// <summary>Limit 5, preview 1: the preview asks for 2 rows; the second only shows that more exist.</summary>
        [Fact]
        public void PreviewBelowTheLimitDropsItsProbeRowAndIsPartial()
        {
            Start(VirusRows);
            var reader = new JobManager(Meta, Xsd, Path.Combine(dir, "log4net.config"), 5, 1).Execute(Job(ResultSerializeType.DIRECT, VirusCount));

            Assert.True(reader.Succeed, reader.FailReason);
            Assert.Contains("SELECT  TOP 2 ", Log);
            QueryResult result = reader.GetResultByName("viruses");
            Assert.Equal(1, result.GetResultTable().Rows.Count);
            Assert.Equal(-1, result.ExpectedSize);
            Assert.False(result.IsFullResult);
        }
}
}

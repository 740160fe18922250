/*
 * Imports a software-classification pattern into SQL Server tables. LoadPattern finds the pattern
 * zip named in the server INI, extracts it, opens the first extracted file as a tree and walks
 * categories, sub-categories, vendors, applications and versions. Each node becomes a
 * PatternTreeModel row, and selected nodes also become GraySoftwareTreeModel rows, all held in two
 * in-memory lists. Commit then bulk-loads both lists into whichever of the A/B table pair is idle
 * and swaps the roles in the settings table, so the active tables are not written during the load.
 * Failures are reported by a false return and a debug log entry.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AlmeZo.iAC.CsslTree;
using ICSharpCode.SharpZipLib.Zip;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler
{
    class PatternController
    {
        /// <summary>
        /// These prefixes are completed by the suffix read from the settings table; for example,
        /// suffix A gives OSCE_iAC.tb_TMCSSPattern_A.
        /// </summary>
        private const string TABLE_TMCSSPATTERN = "OSCE_iAC.tb_TMCSSPattern_";
        private const string TABLE_TMCSSGRAYSW = "OSCE_iAC.tb_TMCSSGRAYSW_";
        private const string TABLE_TMCSSPATTERN_Setting = "OSCE_iAC.tb_TMCSSPattern_Setting";
        private const string SQL_SP_DELETE_DEFAULT_RULE = "OSCE_iAC.sp_DeleteDefaultRule";
        private const string TMCSS_PATTERN_AUID_2_0 = "48040120";
        private const string TMCSS_PATTERN_AUID_3_0 = "48040215";
        private const string DEFAULT_RULE_COUNT = "DefaultRuleCount";
        private const int SQL_TIMEOUT = 30;
        private string serverINIPath = string.Empty;
        private string targetFolder = string.Empty;

        /// <summary>
        /// Save and SaveGraySoftware fill these rows during the walk. They live as long as the
        /// instance and are written to the database only when Commit runs.
        /// </summary>
        List<PatternTreeModel> patternTableRowList = new List<PatternTreeModel>();
        List<GraySoftwareTreeModel> graySoftwareTableRowList = new List<GraySoftwareTreeModel>();

        private readonly ILog log = LogManager.GetLogger(typeof(PatternController));

        /// <summary>
        /// serverINIPath must name the INI file itself, because the pattern zip is looked up
        /// relative to it.
        /// </summary>
        public PatternController(string serverINIPath)
        {
            this.serverINIPath = serverINIPath;
        }

        /// <summary>
        /// Returns true on success. The steps must run in this order: targetFolder is set before
        /// UnZipTMCSSPattern extracts into it, and Commit runs only after the whole tree has been
        /// collected, so no partial tree reaches the database. If extraction yields no files,
        /// nothing is read or committed and the method still returns true.
        /// </summary>
        public bool LoadPattern()
        {
            log.Debug($"Loading Module...");

            try
            {

                // BaseDirectory ends with a separator, so this yields a Pattern folder beside the
                // executable; CreateDirectory does nothing if the folder already exists.
                targetFolder = $"{AppDomain.CurrentDomain.BaseDirectory}Pattern";
                log.Debug($"targetFolder = {targetFolder}");
                Directory.CreateDirectory(targetFolder);
                

                if (UnZipTMCSSPattern())
                {
                    log.Debug($"unZip pattern zip Success.");

                    var di = new System.IO.DirectoryInfo(targetFolder);
                    // Only files[0], the first file found anywhere in the folder tree, is opened
                    // below; Program deletes this folder after each run.
                    FileInfo[] files = di.GetFiles("*.*", SearchOption.AllDirectories);
                    if (files.Length != 0)
                    {
                        using (CsslTreeContext context = CsslTreeContext.Builder.BuildContext())
                        {
                            log.Debug("Loading Pattern Source File...");
                            try
                            {
                                using (CsslTree.CsslTree tree = context.OpenTree(files[0].FullName))
                                {
                                    #region initial gray software list (taken from CS code)
                                    log.Debug($"Start Processing");

                                    GraySoftware grayTool = new GraySoftware();
                                    var getAllHighLowRiskCategoryList = grayTool.GetAllHighLowRiskCategory();
                                    var grayAirScore = new List<string>();
                                    #endregion


                                    // Each category is appended after its children: versions,
                                    // applications, vendors and sub-categories are queued first,
                                    // so the pattern list holds children before parents.
                                    foreach (var category in tree.Categories)
                                    {
                                        // The selector is the compact JSON of the node selector's
                                        // "all" member, Base64-encoded by InitialPatternTreeNode.
                                        // Top-level categories get an empty ParentSelector and
                                        // their English localized name.
                                        var categoryModel = InitialPatternTreeNode(Newtonsoft.Json.Linq.JObject.Parse(category.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                                     , category.GetLocalizedName("en")
                                                     , String.Empty
                                                     , TreeType.Category);

                                        // The gray copy of a node is built whether or not it is
                                        // kept later; it is queued only if it passes the risk-list
                                        // checks below.
                                        var grayCategoryModel = InitialGraySoftwareTreeNode(Newtonsoft.Json.Linq.JObject.Parse(category.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                                     , category.GetLocalizedName("en")
                                                     , string.Empty
                                                     , TreeType.Category);

                                        if (category.IsParentCategory())
                                        {
                                            foreach (var subCateogory in category.GetCategories())
                                            {
                                                // A sub-category points to the category's encoded
                                                // selector and uses Name rather than a localized
                                                // name, while its gray row gets no parent.
                                                var subCategoryModel = InitialPatternTreeNode(Newtonsoft.Json.Linq.JObject.Parse(subCateogory.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                                                    , subCateogory.Name
                                                                    , categoryModel.Selector
                                                                    , TreeType.SubCategory);

                                                var graySubCategoryModel = InitialGraySoftwareTreeNode(Newtonsoft.Json.Linq.JObject.Parse(subCateogory.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                                                    , subCateogory.Name
                                                                    , String.Empty
                                                                    , TreeType.SubCategory);

                                                // Vendors of a parent category are read from each
                                                // sub-category, so gray applications there are kept
                                                // only when the sub-category's selector is in the
                                                // risk list.
                                                if (!ProcessVendors(subCateogory, subCategoryModel.Selector, getAllHighLowRiskCategoryList, grayAirScore)) return false;

                                                if (!Save(subCategoryModel))
                                                {
                                                    log.Debug($"Error Saving Data --> Selector: {subCategoryModel.Selector}, Name: {subCategoryModel.Name}, Type: {subCategoryModel.NodeType}");
                                                    return false;
                                                }

                                                // A sub-category row enters the gray table only when
                                                // its own selector is one of the GraySoftware
                                                // constants.
                                                if (getAllHighLowRiskCategoryList.Contains(subCategoryModel.Selector))
                                                {
                                                    if (!SaveGraySoftware(graySubCategoryModel))
                                                    {
                                                        log.Debug($"Error Saving Data --> Selector: {graySubCategoryModel.Selector}, Name: {graySubCategoryModel.Name}, Type: {graySubCategoryModel.NodeType}");
                                                        return false;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A category without sub-categories owns its vendors
                                            // directly and is passed to them as their parent.
                                            if (!ProcessVendors(category, categoryModel.Selector, getAllHighLowRiskCategoryList, grayAirScore)) return false;
                                        }

                                        if (!Save(categoryModel))
                                        {
                                            log.Debug($"Error Saving Data --> Selector: {categoryModel.Selector}, Name: {categoryModel.Name}, Type: {categoryModel.NodeType}");
                                            return false;
                                        }

                                        // The category row is added to the gray table when its
                                        // selector is in the risk list or in grayAirScore.
                                        if (getAllHighLowRiskCategoryList.Contains(categoryModel.Selector) || grayAirScore.Contains(categoryModel.Selector))
                                        {
                                            if (!SaveGraySoftware(grayCategoryModel))
                                            {
                                                log.Debug($"Error Saving Data --> Selector: {grayCategoryModel.Selector}, Name: {grayCategoryModel.Name}, Type: {grayCategoryModel.NodeType}");
                                                return false;
                                            }
                                        }
                                    }

                                    // Commit runs once, after the full walk; any earlier false
                                    // return leaves the database unchanged.
                                    if (!Commit())
                                    {
                                        log.Debug($"Error Saving Data --> Commit error");
                                        return false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This handler catches any exception thrown while opening or
                                // walking the tree, such as a duplicate vendor name in
                                // ProcessVendors, not only a missing file.
                                log.Debug(string.Format("File not found ({0}), please use absolute path. Exception: {1})", serverINIPath, ex.Message));
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    log.Debug("Cannot read TMCSS pattern content");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // This handler catches failures outside the tree walk, such as an unreadable INI
                // in UnZipTMCSSPattern or a failed extraction.
                log.Debug(string.Format("Cannot load TMCSS tree generation module. Excption={0}", ex.Message));
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Appends rows for each vendor of the category and, under each vendor, for each
        /// application and its latest versions. An application row takes the highest usage of its
        /// versions in each region: with versions reporting global usage 5 and 12, the application
        /// row gets 12, and with no versions every region stays 0. Returns false on the first
        /// failed Save; exceptions propagate to LoadPattern.
        /// </summary>
        public bool ProcessVendors(CsslTree.ICategory category, string parentCategorySelector, List<string> highLowRiskSoftwareList, List<string> lowAirScoreList)
        {
            int ordering = 1;
            // Sorting by name with the default string comparer fixes the vendor Ordering. A
            // repeated vendor name makes Add throw, which aborts the whole load.
            var tmpVendors = new SortedDictionary<string, CsslTree.Nodes.Vendor>();
            foreach (var vendor in category.GetVendors())
            {
                tmpVendors.Add(vendor.Name, vendor);
            }
                                         
            foreach(var tmpVendor in tmpVendors)
            {
                var vendorModel = InitialPatternTreeNode(Newtonsoft.Json.Linq.JObject.Parse(tmpVendor.Value.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                        , tmpVendor.Value.Name
                                        , parentCategorySelector
                                        , TreeType.Vendor);

                // Vendor rows carry only a global usage; their AirScore and regional usage keep
                // the -1 defaults.
                vendorModel.GlobalUsage = (int)tmpVendor.Value.UsageScore("global");
                // Ordering counts 1, 2, 3 and so on in sorted-name order within this category
                // only, because the counter restarts on each call.
                vendorModel.Ordering= ordering;

                ordering++;

                foreach (var application in tmpVendor.Value.Applications)
                {
                    var applicationModel = InitialPatternTreeNode(Newtonsoft.Json.Linq.JObject.Parse(application.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                            , application.Name
                                            , vendorModel.Selector
                                            , TreeType.Application);

                    applicationModel.AirScore = application.LatestAirScore;
                    // Starting from 0, the loop below raises each region to the highest version
                    // usage, so negative version values never win.
                    applicationModel.GlobalUsage = 0;
                    applicationModel.ApacUsage = 0;
                    applicationModel.EmeaUsage = 0;
                    applicationModel.LarUsage = 0;
                    applicationModel.JpnUsage = 0;
                    applicationModel.NabuUsage = 0;

                    // The gray row points to the category passed in rather than to the vendor, and
                    // records the vendor by name instead.
                    var grayApplicationModel = InitialGraySoftwareTreeNode(Newtonsoft.Json.Linq.JObject.Parse(application.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                            , application.Name
                                            , parentCategorySelector
                                            , TreeType.Application);

                    grayApplicationModel.Vendor = tmpVendor.Value.Name;
                    grayApplicationModel.AirScore = application.LatestAirScore;
                    // Only GlobalUsage is reset to 0 here; the gray row's regional fields stay -1
                    // unless a version exceeds 0 in that region.
                    grayApplicationModel.GlobalUsage = 0;


                    foreach (var version in application.LatestVersions)
                    {
                        var versionModel = InitialPatternTreeNode(Newtonsoft.Json.Linq.JObject.Parse(version.Selector.ToJsonString(true))["all"].ToString(Newtonsoft.Json.Formatting.None)
                                            , version.Name
                                            , applicationModel.Selector
                                            , TreeType.Version);


                        // Version rows are the only ones filled with major and minor version and
                        // all six regional usage values.
                        versionModel.MajorVersion = version.MajorVersion;
                        versionModel.MinorVersion = version.MinorVersion;
                        versionModel.AirScore = version.AirScore;
                        versionModel.GlobalUsage = version.Usage["global"];
                        versionModel.ApacUsage = version.Usage["apac"];
                        versionModel.EmeaUsage = version.Usage["emea"];
                        versionModel.LarUsage = version.Usage["lar"];
                        versionModel.JpnUsage = version.Usage["jpn"];
                        versionModel.NabuUsage = version.Usage["nabu"];

                        // Only a larger version value replaces the running maximum, and the gray
                        // row copies it at the same moment.
                        if (applicationModel.GlobalUsage < versionModel.GlobalUsage)
                        {
                            applicationModel.GlobalUsage = versionModel.GlobalUsage;
                            grayApplicationModel.GlobalUsage = versionModel.GlobalUsage;
                        }

                        if (applicationModel.ApacUsage < versionModel.ApacUsage)
                        {
                            applicationModel.ApacUsage = versionModel.ApacUsage;
                            grayApplicationModel.ApacUsage = versionModel.ApacUsage;
                        }

                        if (applicationModel.EmeaUsage < versionModel.EmeaUsage)
                        {
                            applicationModel.EmeaUsage = versionModel.EmeaUsage;
                            grayApplicationModel.EmeaUsage = versionModel.EmeaUsage;
                        }

                        if (applicationModel.LarUsage < versionModel.LarUsage)
                        {
                            applicationModel.LarUsage = versionModel.LarUsage;
                            grayApplicationModel.LarUsage = versionModel.LarUsage;
                        }

                        if (applicationModel.JpnUsage < versionModel.JpnUsage)
                        {
                            applicationModel.JpnUsage = versionModel.JpnUsage;
                            grayApplicationModel.JpnUsage = versionModel.JpnUsage;
                        }

                        if (applicationModel.NabuUsage < versionModel.NabuUsage)
                        {
                            applicationModel.NabuUsage = versionModel.NabuUsage;
                            grayApplicationModel.NabuUsage = versionModel.NabuUsage;
                        }

                        // Versions are appended before their application, and applications before
                        // their vendor.
                        if (!Save(versionModel))
                        {
                            log.Debug($"Error Saving Data --> Selector: {versionModel.Selector}, Name: {versionModel.Name}, Type: {versionModel.NodeType}");
                            return false;
                        }
                    }

                    if (!Save(applicationModel))
                    {
                        log.Debug($"Error Saving Data --> Selector: {applicationModel.Selector}, Name: {applicationModel.Name}, Type: {applicationModel.NodeType}");
                        return false;
                    }

                    // Gray application rows are kept only when the parent category or sub-category
                    // is one of the risk-list selectors.
                    if (highLowRiskSoftwareList.Contains(parentCategorySelector))
                    {
                        if (!SaveGraySoftware(grayApplicationModel))
                        {
                            log.Debug($"Error Saving Data --> Selector: {grayApplicationModel.Selector}, Name: {grayApplicationModel.Name}, Type: {grayApplicationModel.NodeType}");
                            return false;
                        }
                    }
                }

                if (!Save(vendorModel))
                {
                    log.Debug($"Error Saving Data --> Selector: {vendorModel.Selector}, Name: {vendorModel.Name}, Type: {vendorModel.NodeType}");
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Base64-encodes the UTF-8 bytes of the selector JSON; for example, "{}" becomes "e30=".
        /// Parent links use the same encoding, so Selector and ParentSelector values compare as
        /// plain strings.
        /// </summary>
        private PatternTreeModel InitialPatternTreeNode(string selector, string name, string parentSelector, TreeType type)
        {
            return new PatternTreeModel
            {
                Name = name,
                Selector = Convert.ToBase64String(Encoding.UTF8.GetBytes(selector)),
                NodeType = type,
                ParentSelector = parentSelector
            };
        }

        /// <summary>
        /// Uses the same encoding as InitialPatternTreeNode, so the gray and pattern rows for one
        /// node share a Selector value.
        /// </summary>
        private GraySoftwareTreeModel InitialGraySoftwareTreeNode(string selector, string name, string parentSelector, TreeType type)
        {
            return new GraySoftwareTreeModel
            {
                Name = name,
                Selector = Convert.ToBase64String(Encoding.UTF8.GetBytes(selector)),
                NodeType = type,
                ParentSelector = parentSelector,
            };
        }

        #region Save
        /// <summary>
        /// Stamps the row with the current UTC time and queues it; nothing reaches the database
        /// until Commit.
        /// </summary>
        private bool SaveGraySoftware(GraySoftwareTreeModel model)
        {
            try
            {
                model.CreatedTime = DateTime.UtcNow;
                graySoftwareTableRowList.Add(model);
            }
            catch (Exception ex)
            {
                log.Debug("Saving data to list failed. Exception: " + ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Does the same as SaveGraySoftware for the pattern list; the try only guards the list
        /// append.
        /// </summary>
        private bool Save(PatternTreeModel model) {
            try {
                model.CreatedTime = DateTime.UtcNow;
                patternTableRowList.Add(model);

            } catch (Exception ex) {
                log.Debug("Saving data to list failed. Exception: " + ex.Message);
                return false;
            }

            return true;
        }
        #endregion

        #region Commit Pattern (to database)
        /// <summary>
        /// With an empty list it returns true and leaves the table untouched. Otherwise it
        /// truncates the table and bulk-loads one row per queued model.
        /// </summary>
        private bool CommitGrayTree(SqlUtility sqlUtility, string table) {
            log.Debug("CommitGrayTree >>>");

            bool ret = true;
            if (graySoftwareTableRowList.Count > 0) {
                string statment = string.Format("TRUNCATE TABLE {0}", table);
                // The idle table is emptied before loading. If the bulk insert then fails, that
                // table stays empty, and Commit then skips the active/idle switch.
                TruncateTable(sqlUtility, statment);

                var dataTable = new DataTable(table);
                var modType = typeof(GraySoftwareTreeModel);
                // Columns are added without a type, which DataTable defaults to string. Property
                // names become the mapping names in BulkInsert.
                foreach (var info in modType.GetProperties()) {
                    dataTable.Columns.Add(info.Name);
                }

                foreach (var mod in graySoftwareTableRowList) {
                    var row = dataTable.NewRow();
                    foreach (var info in modType.GetProperties()) {
                        var value = info.GetValue(mod);

                        // The enum is written as its integer value from TreeType.
                        if (info.PropertyType == typeof(TreeType)) {
                            value = (int)value;
                        } else if (info.PropertyType == typeof(DateTime)) {
                            // A CreatedTime still at the 1970 default is written as null; rows
                            // queued through SaveGraySoftware always carry a real time.
                            if (((DateTime)value).CompareTo(DateTime.Parse("1970-01-01 00:00:00")) == 0)
                                value = null;
                        }
                        row[info.Name] = value;

                    }

                    dataTable.Rows.Add(row);
                }

                // The returned flag, not an exception, reports bulk-copy failure, and the truncate
                // above has already run by then.
                ret = sqlUtility.BulkInsert(table, dataTable);
                if (ret) {
                    log.Debug($"{dataTable.Rows.Count} Logs are saved. SaveDetectionLog");
                } else {
                    log.Debug($"Failed saving logs, log dropped.");
                }
                log.Debug("CommitGrayTree <<<");
                return ret;
            }
            return ret;
        }


        /// <summary>
        /// Mirrors CommitGrayTree for PatternTreeModel rows: it skips an empty list, and otherwise
        /// truncates the idle table and bulk-loads it.
        /// </summary>
        private bool CommitPatternTree(SqlUtility sqlUtility, string table) {
            log.Debug("CommitPatternTree >>>");

            bool ret = true;
            if (patternTableRowList.Count > 0) {
                string statment = string.Format("TRUNCATE TABLE {0}", table);
                TruncateTable(sqlUtility, statment);

                var dataTable = new DataTable(table);
                var modType = typeof(PatternTreeModel);
                foreach (var info in modType.GetProperties()) {
                    dataTable.Columns.Add(info.Name);
                }

                foreach (var mod in patternTableRowList) {
                    var row = dataTable.NewRow();
                    foreach (var info in modType.GetProperties()) {
                        var value = info.GetValue(mod);

                        if (info.PropertyType == typeof(TreeType)) {
                            value = (int)value;
                        } else if (info.PropertyType == typeof(DateTime)) {
                            // The same 1970 default rule applies as in CommitGrayTree.
                            if (((DateTime)value).CompareTo(DateTime.Parse("1970-01-01 00:00:00")) == 0)
                                value = null;
                        }
                        row[info.Name] = value;

                    }

                    dataTable.Rows.Add(row);
                }

                ret = sqlUtility.BulkInsert(table, dataTable);
                if (ret) {
                    log.Debug($"{dataTable.Rows.Count} Logs are saved. SaveDetectionLog");
                } else {
                    log.Debug($"Failed saving logs, log dropped.");
                }
                log.Debug("CommitPatternTree <<<");
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// A timeout of 0 keeps SqlCommand's default. Exceptions are not caught here and reach
        /// Commit's handler.
        /// </summary>
        private void TruncateTable(SqlUtility sqlUtility, string statment) {                
            sqlUtility.ExecuteNonQuerySqlCommand(statment, null, 0, false);
        }
        #endregion

        #region Active/Idle Table
        /// <summary>
        /// Reads only the first settings row. If the table has none, the caller's defaults stay,
        /// which Commit sets to active B and idle A.
        /// </summary>
        private bool GetActivedTableName(SqlUtility sqlUtility, ref string activeTable, ref string idleTable) {
            log.Debug("GetActivedTableName >>>");
            bool ret = true;
            try {
                string statment = string.Format("SELECT [Activated], [Idle] FROM {0}", TABLE_TMCSSPATTERN_Setting);
                using (DataTable dataTable = sqlUtility.GetDataTable(statment, null, 0, false)) {
                    foreach (DataRow row in dataTable.Rows) {
                        activeTable = row["Activated"].ToString();
                        idleTable = row["Idle"].ToString();
                        break;
                    }
                }
            } catch (Exception ex) {
                log.Debug($"GetActivedTableName Fail {ex.ToString()}");
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Always returns true; exceptions go to Commit. With no settings row it inserts Activated
        /// A and Idle B, which matches a first load into A. Otherwise it swaps the roles: Activated
        /// A, Idle B becomes Activated B, Idle A after a load into B.
        /// </summary>
        private bool SetActiveIdleTable(SqlUtility sqlUtility, string activeTable, string idleTable) {
            bool ret = true;

            string sqlCommand = @"DECLARE @SettingCount int
			             SELECT @SettingCount = count(*) FROM OSCE_iAC.tb_TMCSSPattern_Setting
			             IF (@SettingCount = 0)
			                 BEGIN
				                 INSERT INTO OSCE_iAC.tb_TMCSSPattern_Setting (Activated, Idle, ModifiedTime) VALUES ('A', 'B', GETUTCDATE());
			                 END 
                         ELSE
                             UPDATE OSCE_iAC.tb_TMCSSPattern_Setting SET Activated=@IdleTable, Idle=@ActivatedTable, ModifiedTime = GETUTCDATE()";

            var cmdParameters = new Dictionary<string, object> {
                { "@IdleTable", idleTable },
                { "@ActivatedTable", activeTable }
            };

            sqlUtility.ExecuteNonQuerySqlCommand(sqlCommand, cmdParameters, 0, false);

            return ret;
        }
        #endregion

        #region Commit
        /// <summary>
        /// Loads both trees into the idle pair of tables, then makes that pair active. Each call
        /// opens its own SqlUtility.
        /// </summary>
        private bool Commit() {
            log.Debug("Commit >>>");
            bool ret = true;
            SqlUtility sqlUtility = null;

            try {
                sqlUtility = new SqlUtility();

                // These defaults are used when the settings table is empty, so the first load goes
                // to the A tables.
                string activeTable = "B";
                string idleTable = "A";
                ret = GetActivedTableName(sqlUtility, ref activeTable, ref idleTable);
                if (ret) {
                    // The suffix is concatenated into SQL table names, so any character other than
                    // a letter or digit stops the commit.
                    if (!idleTable.All(char.IsLetterOrDigit)) {
                        log.Debug($"Invalid idle table name: {idleTable}");
                        ret = false;
                    } else {
                        // &= does not short-circuit, so the gray tree is truncated and loaded even
                        // when the pattern load failed.
                        ret &= CommitPatternTree(sqlUtility, TABLE_TMCSSPATTERN + idleTable);
                        ret &= CommitGrayTree(sqlUtility, TABLE_TMCSSGRAYSW + idleTable);
                        // The switch happens only when both commits above succeeded, so a failed
                        // load never becomes the active table.
                        if (ret) SetActiveIdleTable(sqlUtility, activeTable, idleTable);
                    }
                }
            } catch (Exception ex) {
                log.Debug($"Commit failed with exception={ex.Message}");
                ret = false;
            }
            log.Debug("Commit <<<");
            return ret;
        }
        #endregion
        #region Pattern Handler
        /// <summary>
        /// Finds the key P.&lt;TMCSS_PATTERN_AUID_3_0&gt;= in the INI text, takes the text up to
        /// the next comma as the zip name and extracts that zip into targetFolder. With
        /// "...=pattern.zip,..." and an INI at C:\x\server.ini, the path is
        /// C:\x\server.ini\..\pattern.zip, which resolves to C:\x\pattern.zip. Returns false if the
        /// file does not exist; a missing key or comma leaves the name empty and fails the same
        /// check.
        /// </summary>
        private bool UnZipTMCSSPattern()
        {
            bool ret = false;
            string tmp = string.Empty;
            string zipfile = string.Empty;
            string strServerINI = File.ReadAllText(serverINIPath);

            string tarArea = string.Format("P.{0}=", TMCSS_PATTERN_AUID_3_0);
            int index = strServerINI.IndexOf(tarArea);

            if (index != -1)
            {
                // Keeps only the text after the key, so the comma search starts inside the key's
                // value.
                strServerINI = strServerINI.Substring((index + tarArea.Length), strServerINI.Length - (index + tarArea.Length));
                index = strServerINI.IndexOf(",");
                if (index != -1)
                    tmp = strServerINI.Substring(0, index);
            }

            zipfile = string.Format(@"{0}\..\{1}", serverINIPath, tmp);

            if (!string.IsNullOrEmpty(zipfile) && File.Exists(zipfile))
            {
                FastZip zip = new FastZip();
                // An empty file filter extracts every entry; targetFolder must already have been
                // set by LoadPattern.
                zip.ExtractZip(zipfile, targetFolder, "");
                ret = true;
            }
            else
            {
                log.Debug(string.Format("File {0} not exists.", zipfile));
            }

            return ret;
        }


        /// <summary>
        /// Deletes the extraction folder and everything in it. Program calls this after
        /// LoadPattern, which sets targetFolder.
        /// </summary>
        public void DeleteTargetFolder()
        {
            Directory.Delete(targetFolder, true);
        }
        #endregion

        #region 删除默认规则
        /// <summary>
        /// Runs the stored procedure with a 30-second timeout and reads DefaultRuleCount from its
        /// first row. Returns true only when that count is 0; a count above 0, a database error or
        /// an empty result (where Rows[0] throws) all give false.
        /// </summary>
        public bool DeleteAllDefaultRule()
        {
            bool ret = false;
            var sqlUtility = new SqlUtility();
            try
            {
                int defaultRuleCount = int.Parse(sqlUtility.GetDataTable(SQL_SP_DELETE_DEFAULT_RULE, null, SQL_TIMEOUT, true).Rows[0][DEFAULT_RULE_COUNT].ToString());
                ret = (defaultRuleCount == 0) ? true : false;
                if (defaultRuleCount != 0)
                {
                    log.Debug(string.Format("Delete All Default Rule failed and there is still {0} default rule remain", defaultRuleCount));
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                log.Debug(string.Format("Delete All Default Rule with DB EXCEPTION" + ex.ToString()));
            }
            catch (Exception ex)
            {
                log.Debug(string.Format("Delete All Default Rule fail. Exception message: " + ex.ToString()));
            }

            return ret;
        }
        #endregion
    }
}

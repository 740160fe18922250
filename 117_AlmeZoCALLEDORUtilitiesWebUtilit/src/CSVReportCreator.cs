/*
 * Builds a delimited text report for one report instance and writes it to a single file. The
 * constructor stores the instance and loads its parallel lists of template IDs and names.
 * CreateReport then calls WriteCSVHeader, which creates or truncates the file, and reopens the
 * file in append mode once per template to add that template's units. Grid-table units are copied
 * line by line from a per-unit file in the result directory, and all other unit types are rendered
 * by WriteContentToFile and WriteDyanamicTableResult. While walking the units, CreateReport fills
 * ExportDDIDetailInfo from the first unit with a given view ID, and callers read it after the
 * report is written.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
  using System;
  using System.Data;
  using System.IO;
  using System.Text;
  using log4net;
  using Microsoft.Win32;
  using System.Globalization;

  /// <summary>
  /// Works on state held in the TextReportCreator base: the instance, the connection string, the
  /// template lists, the result directory and the token and label strings. The constructor must
  /// finish before CreateReport runs, because both the header and the main loop read the template
  /// ID and name lists it fills.
  /// </summary>
  public class CSVReportCreator : TextReportCreator
  {
    /// <summary>
    /// A single static logger is shared by every CSVReportCreator, and all its messages carry the
    /// instance ID so that interleaved reports can be told apart.
    /// </summary>
    private static readonly ILog m_logger = LogManager.GetLogger(typeof(CSVReportCreator));
    /// <summary>
    /// Stays null until CreateReport meets a unit with the matching view ID, and stays null if no
    /// unit matches; the null check at assignment keeps only the first match.
    /// </summary>
    private ExportDDIDetailInfo m_exportDDIDetailInfo = null;

    public CSVReportCreator(ReportInstance instance, string issuerguid, AlmeZo.CALLEDOR.Utilities.Configuration.IConnectionString connStr)
    {
      // Logging is configured before the first log call so that the constructor's own messages go
      // to the configured appenders; a null instance throws on the ID lookup just after it.
      this.InitLog4net();
      m_logger.Info(string.Format("[InstanceID = {0}] Start CSVReportCreator constructor", instance.ID));
      m_Instance = instance;
      m_InstID = instance.ID;
      m_issuerGuid = issuerguid;

      this.GetStortedFolder();

      m_iConnStr = connStr;
      InstanceWrapper iw = new InstanceWrapper(m_iConnStr);
      // Fills m_TempIDList and m_TempNameList as parallel lists, so position N in one matches
      // position N in the other; CreateReport and WriteCSVHeader both index them with the same
      // counter.
      iw.GetTemplateInfoByInstanceID(this.m_InstID, out m_TempIDList, out m_TempNameList);

    }

    protected void InitLog4net()
    {
      // Runs on every construction, so each new creator re-reads the logger configuration file
      // returned by ReportUtility.
      log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(ReportUtility.GetLoggerLocation()));
    }
    public ExportDDIDetailInfo ExportDDIDetailInfo
    {
      get { return m_exportDDIDetailInfo; }
    }
    /// <summary>
    /// Returns false if the header file is missing after WriteCSVHeader or if any exception occurs
    /// while writing a template's units, and returns true if the output file exists at the end.
    /// Exceptions raised by WriteCSVHeader or by m_Collector.Execute are outside the try block, so
    /// they reach the caller.
    /// </summary>
    public bool CreateReport()
    {
      string outputFileName = this.GetReportName();

      m_logger.Info(string.Format("[InstanceID = {0}] Start  CreateReport() ", this.m_InstID));
      m_logger.Info(string.Format("[Output report Nme = {0}] ", outputFileName));


      // The result directory is passed to ReportContentFactory, and the grid-table files copied
      // below are read from it.
      if (!Directory.Exists(m_strResultExDir))
        Directory.CreateDirectory(m_strResultExDir);

      // Collect Report Data
      m_logger.Debug(string.Format("[InstanceID = {0}] Init ReportDataCollector ",
        this.m_InstID));
      m_Collector = new ReportDataCollector(m_iConnStr, m_Instance, this.m_issuerGuid, this.m_codePage);
      // The collector is built fresh on every call and its query engine is started before the
      // loop, because Execute is called on it once per template.
      m_Collector.IntiQueryEngine(this.m_uimeta, this.m_xsdpath, this.m_log4netconfigpath);

      StringBuilder output = new StringBuilder();

      // Writes the header with FileMode.Create, so any earlier file with this name is truncated
      // before the template sections are appended.
      WriteCSVHeader(outputFileName);

      if (!File.Exists(outputFileName))
      {
        m_logger.Debug(string.Format("[InstanceID = {0}] CSV file is not existing ", this.m_InstID));
        return false;
      }
      TemplateWrapper tw = new TemplateWrapper(m_iConnStr);
      // Position in m_TempNameList and m_TempIDList for the current TemplateID. It only advances
      // after a template finishes, and a failure returns at once, so it stays aligned with the
      // foreach.
      int cnt = 0;

      foreach (string TemplateID in m_TempIDList)
      {
        m_logger.Debug(string.Format("[InstanceID = {0}] Call ReportDataCollector.Execute() " +
          "to execute template content. TemplateID={1} ", this.m_InstID, TemplateID));

        // Runs this template's content through the collector before ReportContentFactory is built
        // for the same TemplateID.
        this.m_Collector.Execute(TemplateID);

        // Export to Text File
        using (System.IO.FileStream sOutput = new System.IO.FileStream(outputFileName, System.IO.FileMode.Append))
        {
          // Opened in append mode, so the stream starts at the end of the file and StreamWriter
          // writes no second byte-order mark; the header write started at position zero and
          // already got one, in the same UTF-16 encoding.
          System.IO.StreamWriter sWriter = new System.IO.StreamWriter(sOutput, System.Text.Encoding.Unicode);
          ReportContentFactory reportContentFactory;
          try
          {
            reportContentFactory = new ReportContentFactory(m_iConnStr, TemplateID, m_strResultExDir);
            int TotalUnits = reportContentFactory.TotalUnitCount;
            //WriteHeader
            Template template = tw.GetTemplate(TemplateID);
            output.AppendLine(this.m_TempNameList[cnt] + m_StrToken);

            // Units are looked up by 1-based priority strings, while grid files use the 0-based
            // index. For example, the third unit is fetched as "3" and its grid file is
            // TemplateID_doc_2.csv.
            for (int idx = 0; idx < template.UnitCount; idx++)
            {
              int priority = idx + 1;
              ContentUnit unit = reportContentFactory.UnitAt(priority.ToString());
              m_logger.Info("[InstanceID=" + this.m_InstID + "] Template ID=" + TemplateID
                + ",   Unit Priority =" + priority.ToString() + ", Type =" + unit.MyType);
              if (unit.MyType != ContentType.GridTable)
              {
                m_logger.Debug(string.Format("[InstanceID={0}] Call ReportContentFactory.GetContentData()",
                  this.m_InstID));
                // GridTable units skip GetContentData; only the other types need a ContentData
                // object for WriteContentToFile.
                ContentData data = reportContentFactory.GetContentData(priority.ToString());


                this.WriteContentToFile(priority, ref unit, ref data, ref sWriter);

              }
              else
              {
                m_logger.Debug(string.Format("[InstanceID={0}] GridTable, Append CSV", this.m_InstID));
                // A grid section starts with the same priority and title line that
                // WriteContentToFile writes for charts and tables, and the copied rows follow it.
                string dataline = priority + m_StrToken + unit.Title;
                sWriter.WriteLine(dataline);
                // FileMode.Open throws if the per-unit file is absent; the catch below turns that
                // into a false result for the whole report.
                using (System.IO.FileStream sResultInput = new System.IO.FileStream(m_strResultExDir +
                  m_TempIDList[cnt] + @"_doc_" + idx.ToString() + @".csv", System.IO.FileMode.Open))
                {
                  using (System.IO.StreamReader sReader = new System.IO.StreamReader(sResultInput, System.Text.Encoding.Unicode))
                  {
                    // ReadLine strips each line ending and WriteLine adds Environment.NewLine, so
                    // the copied rows take the writer's line endings whatever the source file
                    // used.
                    while (!sReader.EndOfStream)
                    {
                      sWriter.WriteLine(sReader.ReadLine());
                    }
                    sReader.Close();
                    sResultInput.Close();
                  }
                }
              }

              // The null check makes the first matching unit across all templates win; later
              // matches are ignored.
              if (unit.ViewID == "SuspiciousThreat_TOP10AffectedHost" && m_exportDDIDetailInfo == null)
              {
                m_logger.DebugFormat("ViewID={0}, Date From : {1}, Date To :{2}, TopN : {3}",
                  unit.ViewID,
                  this.m_Instance.DateFrom.ToString(),
                  this.m_Instance.DateTo.ToString(),
                  unit.GetProperties(FieldType.Data).TopN);

                // Dates are formatted with a fixed pattern and an explicit en-US culture, so the
                // stored strings do not change with the thread's culture.
                m_exportDDIDetailInfo = new ExportDDIDetailInfo(unit.ViewID,
                  this.m_InstID, this.m_Instance.ReportID, this.m_issuerGuid,
                  this.m_Instance.DateFrom.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US", true)),
                  this.m_Instance.DateTo.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US", true)),
                  unit.GetProperties(FieldType.Data).TopN);
              }
            }
          }
          catch (Exception roe)
          {
            // Any exception ends the whole report with false. Lines already appended stay in the
            // file, and the finally block still closes the streams before the return.
            m_logger.Debug("Error occurs while writing CSV file", roe);
            return false;
          }
          finally
          {
            // Closing the writer flushes its buffer into the file; without this, the last lines
            // appended for the template could be lost.
            if (sWriter != null)
              sWriter.Close();
            if (sOutput != null)
              sOutput.Close();
          }
          cnt += 1;
        }// using (System.IO.FileStream sOutput = new System.IO.FileStream(outputFileName,
      }// foreach (string TemplateID in m_TempIDList)

      m_logger.Info(string.Format("[InstanceID = {0}] FINISH CreateReport()   ",
          this.m_InstID));

      if (File.Exists(outputFileName))
        return true;
      return false;
    }

    /// <summary>
    /// Only the StaticText, chart and DynamicTable types write anything; any other type falls
    /// through the switch and adds nothing. The casts of data assume the factory returned the
    /// matching ContentData subtype, otherwise the InvalidCastException goes to CreateReport's
    /// catch.
    /// </summary>
    private void WriteContentToFile(int priority, ref ContentUnit unit, ref ContentData data, ref StreamWriter sWriter)
    {
      // Number for chart series rows that counts only rows actually written, so numbering has no
      // gaps where a series is skipped.
      int head = 1;
      switch (unit.MyType)
      {
        case ContentType.StaticText:
          sWriter.WriteLine(priority + m_StrToken +
            unit.Title + m_StrToken +
            unit.Message + m_StrToken);
          return;
        case ContentType.PieChart:
        case ContentType.BarChart:
        case ContentType.LineChart:
          ChartData chartData = (ChartData)data;
          sWriter.WriteLine(priority + m_StrToken + unit.Title);
          if (!chartData.HasData)
          {
            sWriter.WriteLine(m_StrNoData);
            return;
          }
          // The chart header row is "#", the series title, and then one column per category label.
          StringBuilder strBuilder = new StringBuilder("#" + m_StrToken + chartData.SeriesTitle + m_StrToken);

          for (int ix = 0; ix < chartData.CategoryLabel.Length; ix++)
          {
            strBuilder.Append(chartData.CategoryLabel[ix] + m_StrToken);
          }

          sWriter.WriteLine(strBuilder.ToString());
          strBuilder.Clear();


          foreach (string serieName in chartData.SeriesNames)
          {
            strBuilder.Append(head.ToString() + m_StrToken + serieName + m_StrToken);
            double[] vals = chartData.GetValue(serieName);
            double tempTotal = 0;
            for (int ix = 0; ix < vals.Length; ix++)
            {
              // Concatenating a double with a string formats it with the current culture.
              strBuilder.Append(vals[ix] + m_StrToken);
              tempTotal += vals[ix];
            }
            // write the data line only when it contains the values
            if (tempTotal > 0)
            {
              sWriter.WriteLine(strBuilder.ToString());
              head += 1;
            }
            strBuilder.Clear();
          }
          break;
        case ContentType.DynamicTable:
          sWriter.WriteLine(priority + m_StrToken + unit.Title);
          TableData tblData = (TableData)data;
          if (!tblData.HasData)
          {
            sWriter.WriteLine(m_StrNoData);
            return;
          }
          WriteDyanamicTableResult(ref tblData, ref sWriter);
          break;
      }
    }
    /// <summary>
    /// Chooses a layout from the pair of series and category field counts: (0,0), (1,0), (0,1),
    /// (1,1), (0,2) and (1,2). Any other pair writes nothing after the title line. Values are
    /// looked up by keys that join the category names and the column name with m_StrSplitLetter,
    /// and m_StrEmptyWord fills a missing dimension.
    /// </summary>
    private void WriteDyanamicTableResult(ref TableData source, ref StreamWriter sWriter)
    {
      if (source.NumOfSeriesFields == 0 && source.NumOfCategoryFields == 0)
      {
        sWriter.WriteLine("#" + m_StrToken + m_StrToken + m_StrTotal);
        // With no series or category fields there is a single value, stored under the key with
        // both parts set to m_StrEmptyWord.
        sWriter.WriteLine("0" + m_StrToken + m_StrTotal + m_StrToken + source.GetValue(m_StrEmptyWord + m_StrSplitLetter + m_StrEmptyWord));
        return;
      }
      if (source.NumOfSeriesFields == 1 && source.NumOfCategoryFields == 0)
      {
        double totalSum = 0;
        StringBuilder strBuilder = new StringBuilder("#" + m_StrToken + m_StrToken);
        for (int ix = 0; ix < source.TableColumnCount; ix++)
        {
          strBuilder.Append(source.TableColunmNames[ix] + m_StrToken);
        }
        strBuilder.Append(m_StrGrandTotal);
        sWriter.WriteLine(strBuilder.ToString());

        // With series only, there is a single data row labelled with the total label, holding one
        // value per column followed by their sum.
        strBuilder = new StringBuilder("0" + m_StrToken + m_StrTotal + m_StrToken);
        for (int jx = 0; jx < source.TableColumnCount; jx++)
        {
          string key = m_StrEmptyWord + m_StrSplitLetter + source.TableColunmNames[jx];
          double value = source.GetValue(key);
          strBuilder.Append(value + m_StrToken);
          totalSum += value;
        }
        strBuilder.Append((totalSum).ToString());
        sWriter.WriteLine(strBuilder.ToString());
        return;
      }
      if (source.NumOfSeriesFields == 0 && source.NumOfCategoryFields == 1)
      {
        double totalSum = 0;
        string[] categories = source.FirstCategoryNameList;
        StringBuilder strBuilder = new StringBuilder("#" + m_StrToken + source.CategoryTitle + m_StrToken + m_StrTotal);
        sWriter.WriteLine(strBuilder.ToString());
        // With one category level there is one numbered row per category, and the values are added
        // into totalSum for the closing grand total row.
        for (int ix = 0; ix < source.FirstCategoryCount; ix++)
        {
          strBuilder = new StringBuilder((ix + 1).ToString() + m_StrToken);
          string key = categories[ix] + m_StrSplitLetter + m_StrEmptyWord;
          double value = source.GetValue(key);
          strBuilder.Append(categories[ix] + m_StrToken);
          strBuilder.Append(value.ToString());
          sWriter.WriteLine(strBuilder.ToString());
          totalSum += value;
        }
        strBuilder = new StringBuilder((source.FirstCategoryCount).ToString() + m_StrToken +
          m_StrGrandTotal + m_StrToken + totalSum);
        sWriter.WriteLine(strBuilder.ToString());
        return;
      }
      // Cross-tab layout with a row sum at the end of each row and a column-totals row at the
      // bottom. For example, with categories X [1,2] and Y [4,5], the rows end in 3 and 9, and the
      // totals row reads 5, 7, 12.
      if (source.NumOfSeriesFields == 1 && source.NumOfCategoryFields == 1)
      {
        double totalSum = 0;
        // Per-column sums across all categories, indexed like TableColunmNames.
        double[] totalColumn = new double[source.TableColumnCount];
        string key = String.Empty;
        StringBuilder strBuilder = new StringBuilder("#" + m_StrToken + source.CategoryTitle + m_StrToken);
        for (int ix = 0; ix < source.TableColumnCount; ix++)
        {
          strBuilder.Append(source.TableColunmNames[ix] + m_StrToken);
        }
        strBuilder.Append(m_StrGrandTotal);
        sWriter.WriteLine(strBuilder.ToString());

        string[] categories = source.FirstCategoryNameList;
        for (int cx = 0; cx < source.FirstCategoryCount; cx++)
        {
          strBuilder = new StringBuilder((cx + 1).ToString() + m_StrToken +
            categories[cx] + m_StrToken);
          double preSum = 0;
          for (int jx = 0; jx < source.TableColumnCount; jx++)
          {
            key = categories[cx] + m_StrSplitLetter + source.TableColunmNames[jx];
            double value = source.GetValue(key);
            strBuilder.Append(value + m_StrToken);
            preSum += value;
            totalColumn[jx] += value;
          }
          strBuilder.Append(preSum.ToString());
          sWriter.WriteLine(strBuilder.ToString());
        }
        strBuilder = new StringBuilder((source.FirstCategoryCount).ToString() + m_StrToken +
          m_StrGrandTotal + m_StrToken);
        for (int ax = 0; ax < totalColumn.Length; ax++)
        {
          strBuilder.Append(totalColumn[ax] + m_StrToken);
          totalSum += totalColumn[ax];
        }
        strBuilder.Append(totalSum.ToString());
        sWriter.WriteLine(strBuilder.ToString());
        return;
      }
      if (source.NumOfCategoryFields == 2 && source.NumOfSeriesFields == 0)
      {
        double totalSum = 0;
        double[] categoryTotal = new double[source.FirstCategoryCount];
        string key = String.Empty;
        StringBuilder strBuilder = new StringBuilder("#" + m_StrToken +
          source.CategoryTitle + m_StrToken + source.SubCategoryTitle +
          m_StrToken + m_StrTotal);
        sWriter.WriteLine(strBuilder.ToString());

        string[] categories = source.FirstCategoryNameList;

        int line = 1;
        for (int cx = 0; cx < source.FirstCategoryCount; cx++)
        {
          // Subcategories are fetched per top-level category, so categories can have different
          // numbers of subcategory lines.
          string[] subcategories = source.GetSecondCategory(categories[cx]);
          for (int jx = 0; jx < subcategories.Length; jx++)
          {
            strBuilder = new StringBuilder(line.ToString() + m_StrToken +
              categories[cx] + m_StrToken);
            // The column part of the key is m_StrEmptyWord because this layout has no series
            // field.
            key = categories[cx] + m_StrSplitLetter + subcategories[jx]
              + m_StrSplitLetter + m_StrEmptyWord;
            double value = source.GetValue(key);
            strBuilder.Append(subcategories[jx] + m_StrToken + value);
            sWriter.WriteLine(strBuilder.ToString());
            line += 1;
            categoryTotal[cx] += value;
          }// for (int jx = 0; jx < subcategories.Length; jx++)
          strBuilder = new StringBuilder(line.ToString() + m_StrToken +
            categories[cx] + m_StrToken + m_StrTotal + m_StrToken + categoryTotal[cx]);
          sWriter.WriteLine(strBuilder.ToString());
          line += 1;
          totalSum += categoryTotal[cx];
        }

        strBuilder = new StringBuilder(line.ToString() + m_StrToken +
          m_StrGrandTotal + m_StrToken + m_StrToken + totalSum);
        sWriter.WriteLine(strBuilder.ToString());
        return;
      }
      if (source.NumOfCategoryFields == 2 && source.NumOfSeriesFields == 1)
      {
        // totalColumnValues sums each column over the whole table, while twoLevelTotal below sums
        // it within one top-level category.
        double[] totalColumnValues = new double[source.TableColumnCount];
        double totalSum = 0;
        double[] rowTotal = new double[source.FirstCategoryCount];
        string key = String.Empty;
        StringBuilder strBuilder = new StringBuilder("#" + m_StrToken +
          source.CategoryTitle + m_StrToken + source.SubCategoryTitle + m_StrToken);
        for (int ix = 0; ix < source.TableColumnCount; ix++)
        {
          strBuilder.Append(source.TableColunmNames[ix] + m_StrToken);
        }
        strBuilder.Append(m_StrGrandTotal);
        sWriter.WriteLine(strBuilder.ToString());

        string[] categories = source.FirstCategoryNameList;

        int line = 1;
        for (int bx = 0; bx < source.FirstCategoryCount; bx++)
        {
          // Recreated for each top-level category, so each subtotal line holds only that
          // category's column sums.
          double[] twoLevelTotal = new double[source.TableColumnCount];
          string[] subcategories = source.GetSecondCategory(categories[bx]);
          double colTotal = 0;
          for (int cx = 0; cx < subcategories.Length; cx++)
          {
            strBuilder = new StringBuilder(line.ToString() + m_StrToken +
              categories[bx] + m_StrToken + subcategories[cx] + m_StrToken);
            double preColTotal = 0;
            for (int jx = 0; jx < source.TableColumnCount; jx++)
            {
              key = categories[bx] + m_StrSplitLetter + subcategories[cx]
                + m_StrSplitLetter + source.TableColunmNames[jx];
              double value = source.GetValue(key);
              strBuilder.Append(value + m_StrToken);
              preColTotal += value;
              twoLevelTotal[jx] += value;
            }
            strBuilder.Append(preColTotal.ToString());
            sWriter.WriteLine(strBuilder.ToString());
            line += 1;
          } // for (int cx = 0; cx < subcategories.Length; cx++)
          strBuilder = new StringBuilder(line.ToString() + m_StrToken +
            categories[bx] + m_StrToken + m_StrTotal + m_StrToken);
          colTotal = 0;
          for (int cx = 0; cx < twoLevelTotal.Length; cx++)
          {
            strBuilder.Append(twoLevelTotal[cx] + m_StrToken);
            colTotal += twoLevelTotal[cx];
            // Each category's subtotals are added into the table-wide column totals used by the
            // grand total line.
            totalColumnValues[cx] += twoLevelTotal[cx];
          }

          strBuilder.Append(colTotal);
          sWriter.WriteLine(strBuilder.ToString());
          line += 1;
        }// for (int bx = 0; bx < source.FirstCategoryCount; bx++)

        strBuilder = new StringBuilder(line.ToString() + m_StrToken +
          m_StrGrandTotal + m_StrToken + m_StrToken);
        totalSum = 0;
        for (int cx = 0; cx < totalColumnValues.Length; cx++)
        {
          strBuilder.Append(totalColumnValues[cx] + m_StrToken);
          totalSum += totalColumnValues[cx];
        }
        strBuilder.Append(totalSum.ToString());
        sWriter.WriteLine(strBuilder.ToString());
      }
    }

    /// <summary>
    /// Write CSV header
    /// </summary>
    /// <param name="outputFileName"></param>
    private void WriteCSVHeader(string outputFileName)
    {
      m_logger.Info(string.Format("[InstanceID = {0}] START  WriteCSVHeader()   ",
        this.m_InstID));

      // The displayed end of the period is DateTo plus one second; for example, a DateTo of
      // 23:59:59 is shown as 00:00:00 of the next day.
      DateTime CMTime = m_Instance.DateTo.AddSeconds(1);
      string generatedTime = System.DateTime.Now.ToString(FactoryResource.ReportDateTimePattern);

      // Add  MCP account tree root
      AlmeZo.CALLEDOR.Utilities.WebUtilities.ACLProvider Provider = new
        AlmeZo.CALLEDOR.Utilities.WebUtilities.ACLProvider(AlmeZo.CALLEDOR.Utilities.WebUtilities.ACLProvider.ACLProviderType.DATABASE);
      // The product tree root's display name fills the last column of the header's values row and
      // the placeholder in the target note line.
      Provider.Initial(m_iConnStr.GetConnectionString());

      ACLProvider.tb_TreeNodeEntry productTreeRoot = Provider.GetProductTreeRootNode();
      string displayName = "";
      if (productTreeRoot != null) displayName = productTreeRoot.DisplayName;

      string MPserver = FactoryResource.TextReport_Target_CM_Note;
      // The resource string is used as a format string with the display name as {0}; a null
      // resource becomes an empty line.
      if (MPserver != null) MPserver = string.Format(MPserver, displayName);
      else MPserver = "";

      string generatedby = FactoryResource.TextReport_GeneratedBy;
      if (generatedby == null) generatedby = "";


      StringBuilder output = new StringBuilder();
      string datePeriod = string.Empty;
      // An instance whose DateFrom equals m_Mintime shows the all-dates label instead of a from-to
      // range.
      if (m_Instance.DateFrom == m_Mintime)
        datePeriod = FactoryResource.MailBody_PeriodAllDates;
      else
        datePeriod = string.Format("{0} - {1}", m_Instance.DateFrom.ToString(FactoryResource.ReportDateTimePattern), CMTime.ToString(FactoryResource.ReportDateTimePattern));
      // Label row, whose columns line up with the values row written next: name, issuer, period,
      // created time, then the generated-by label paired with the display name.
      output.AppendLine(string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}", FactoryResource.TextReport_CALLEDORReport, m_StrToken, FactoryResource.TextReport_Issuer, m_StrToken, FactoryResource.TextReport_DataPeriod, m_StrToken, FactoryResource.TextReport_CreatedTime, m_StrToken, generatedby));
      output.AppendLine(m_Instance.Name + m_StrToken + m_Instance.Issuer + m_StrToken + datePeriod + m_StrToken + generatedTime + m_StrToken + displayName);
      output.AppendLine(MPserver);
      output.AppendLine("#" + m_StrToken + FactoryResource.TextReport_TemplateName);
      // Template names are numbered from 1 in list order, which is the same order in which
      // CreateReport appends the template sections.
      for (int ix = 0; ix < m_TempNameList.Count; ix++)
      {
        output.AppendLine((ix + 1) + m_StrToken + m_TempNameList[ix]);
      }

      using (System.IO.FileStream sOutput = new System.IO.FileStream(outputFileName, System.IO.FileMode.Create))
      {
        System.IO.StreamWriter sWriter = new System.IO.StreamWriter(sOutput, System.Text.Encoding.Unicode);
        try
        {
          sWriter.Write(output.ToString());
        }
        catch (IOException wx)
        {
          m_logger.Debug("Error occurs while writing CSV file", wx);
          // The rethrown IOException is not caught around the WriteCSVHeader call in CreateReport,
          // so it propagates to CreateReport's caller.
          throw wx;
        }
        finally
        {
          if (sWriter != null)
            sWriter.Close();
          if (sOutput != null)
            sOutput.Close();
        }
      } // using (System.IO.FileStream sOutput = new System.IO.FileStream(outputFileName,  

      m_logger.Info(string.Format("[InstanceID = {0}] FINISH  WriteCSVHeader()   ",
        this.m_InstID));
    } //private void WriteCSVHeader()
  }
}

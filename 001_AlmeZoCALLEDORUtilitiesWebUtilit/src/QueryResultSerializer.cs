// Writes a query's rows into a file (no part holds these classes; written from JobManager, which
// asks for one by the job's serializer type, or by the class and library the job names).
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public abstract class QueryResultSerializer
    {
        protected readonly string m_filePath, m_viewId;
        protected readonly IResultTranslator m_translator;

        protected QueryResultSerializer(string filePath, string viewId, IResultTranslator translator)
        {
            m_filePath = filePath; m_viewId = viewId; m_translator = translator;
        }

        public abstract void Serialize(DbDataReader reader);

        /// <summary>A class named by the job (loaded from its library) takes the same constructor arguments.</summary>
        public static QueryResultSerializer GetSerializerByType(ResultSerializeType type, string filePath, string viewId,
            IResultTranslator translator, string className, string libPath)
        {
            if (!string.IsNullOrEmpty(className))
            {
                Type t = string.IsNullOrEmpty(libPath) ? Type.GetType(className, true) : Assembly.LoadFrom(libPath).GetType(className, true);
                return (QueryResultSerializer)Activator.CreateInstance(t, filePath, viewId, translator);
            }
            if (type == ResultSerializeType.CSV)
                return new CsvResultSerializer(filePath, viewId, translator);
            if (type == ResultSerializeType.XML)
                return new XmlResultSerializer(filePath, viewId, translator);
            return new XlsResultSerializer(filePath, viewId, translator);
        }

        protected string header(DbDataReader reader, int i)
        {
            return m_translator.GetFieldDisplayNameById(reader.GetName(i));
        }

        /// <summary>A missing value is written as the N\A cell, a time in the 24-hour format of the engine's resources.</summary>
        protected string value(DbDataReader reader, int i)
        {
            if (reader.IsDBNull(i))
                return AdHocQueryEngine.NET.Resources.ResultSerializer_NA_Cell;
            if (reader[i] is DateTime)
                return ((DateTime)reader[i]).ToString(AdHocQueryEngine.NET.Resources.ResultSerializer_DateTimeFormat_24Hour);
            string v = reader[i] is bool ? Convert.ToInt32(reader[i]).ToString() : reader[i].ToString();
            return m_translator.IsTranslatableField(reader.GetName(i)) ? m_translator.GetValueDisplayNameByValue(reader.GetName(i), v) : v;
        }
    }

    public class CsvResultSerializer : QueryResultSerializer
    {
        public CsvResultSerializer(string filePath, string viewId, IResultTranslator translator) : base(filePath, viewId, translator) { }

        public override void Serialize(DbDataReader reader)
        {
            using (StreamWriter w = new StreamWriter(m_filePath, false, new UTF8Encoding(true)))
            {
                string[] cells = new string[reader.FieldCount];
                for (int i = 0; i < cells.Length; i++) cells[i] = quote(header(reader, i));
                w.WriteLine(string.Join(",", cells));
                while (reader.Read())
                {
                    for (int i = 0; i < cells.Length; i++) cells[i] = quote(value(reader, i));
                    w.WriteLine(string.Join(",", cells));
                }
            }
        }

        private static string quote(string s)
        {
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>An .xls workbook with one sheet named after the view: a header row, then the rows.</summary>
    public class XlsResultSerializer : QueryResultSerializer
    {
        public XlsResultSerializer(string filePath, string viewId, IResultTranslator translator) : base(filePath, viewId, translator) { }

        public override void Serialize(DbDataReader reader)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(m_viewId);
            IRow row = sheet.CreateRow(0);
            for (int i = 0; i < reader.FieldCount; i++) row.CreateCell(i).SetCellValue(header(reader, i));
            for (int r = 1; reader.Read(); r++)
            {
                row = sheet.CreateRow(r);
                for (int i = 0; i < reader.FieldCount; i++) row.CreateCell(i).SetCellValue(value(reader, i));
            }
            using (FileStream fs = new FileStream(m_filePath, FileMode.Create))
                book.Write(fs);
        }
    }

    /// <summary>The report wizard's result file (117 ReportDataCollector reads it): VIEW[@DisplayName] of ITEMs of FIELDs, one ITEM a
    /// row, no header row, raw values (no translation).</summary>
    public class XmlResultSerializer : QueryResultSerializer
    {
        public XmlResultSerializer(string filePath, string viewId, IResultTranslator translator) : base(filePath, viewId, translator) { }

        public override void Serialize(DbDataReader reader)
        {
            using (System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(new FileStream(m_filePath, FileMode.Create), Encoding.UTF8))
            {
                w.WriteStartElement("RESULT");
                w.WriteStartElement("VIEW");
                w.WriteAttributeString("DisplayName", m_viewId);
                w.WriteAttributeString("IsRef", "false");
                while (reader.Read())
                {
                    w.WriteStartElement("ITEM");
                    for (int i = 0; i < reader.FieldCount; i++)
                        w.WriteElementString("FIELD", reader.IsDBNull(i) ? string.Empty : reader[i] is DateTime ? ((DateTime)reader[i]).ToString("yyyy-MM-dd HH:mm:ss") : reader[i].ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }
    }
}

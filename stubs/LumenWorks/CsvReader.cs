// Stands in for LumenWorks.Framework.IO.Csv.CsvReader (LumenWorksCsvReader, not served by NuGet):
// the IDataReader over a CSV text that ThreatIntelligenceInfo loads into a DataTable, handed on to CsvHelper's CsvDataReader.
using System.Globalization;
using System.IO;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : CsvHelper.CsvDataReader
    {
        public CsvReader(TextReader reader, bool hasHeaders)
            : base(new CsvHelper.CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = hasHeaders }))
        {
        }
    }
}

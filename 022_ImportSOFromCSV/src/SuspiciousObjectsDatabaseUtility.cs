// Written from its caller (022 Program.Main; defined in no part): imports a CSV of suspicious objects
// into the user-defined list or the exception list, one stored-procedure call a data row.
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    // InventoryDBError and InventoryGenericError are in the library (138 RestfulServiceUtility/InventoryError.cs), which 146 uses too.

    public class SuspiciousObjectsDatabaseUtility
    {
        public enum EnumSOImportType { UserDefinedSO, ExceptionSO }

        readonly string m_conn;
        public SuspiciousObjectsDatabaseUtility(string conn) { m_conn = conn; }

        public void AddUserDefinedSOFromCSV(string path, ref InventoryDBError dbError, ref InventoryGenericError genericError, ref DataTable sample, ref int count)
            => Import("sp_AddUserDefinedSO", path, ref dbError, ref genericError, ref sample, ref count);

        public void AddExceptionSOFromCSV(string path, ref InventoryDBError dbError, ref InventoryGenericError genericError, ref DataTable sample, ref int count)
            => Import("sp_AddSOException", path, ref dbError, ref genericError, ref sample, ref count);

        /// <summary>Header "Type,Object[,Note]"; count = lines read, the header included.</summary>
        void Import(string proc, string path, ref InventoryDBError dbError, ref InventoryGenericError genericError, ref DataTable sample, ref int count)
        {
            string[] lines = File.ReadAllLines(path);
            string[] header = lines.Length > 0 ? lines[0].Split(',') : new string[0];
            if (header.Length < 2 || header[0].Trim() != "Type" || header[1].Trim() != "Object") { genericError = InventoryGenericError.CSV_HEADER; return; }
            sample = new DataTable();
            foreach (string h in header) sample.Columns.Add(h.Trim());
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0) continue;
                string[] f = lines[i].Split(',');
                if (f.Length != header.Length) { genericError = InventoryGenericError.CSV_FORMAT; return; }
                sample.Rows.Add(f);
            }
            try
            {
                using (var conn = new SqlConnection(m_conn))
                {
                    conn.Open();
                    foreach (DataRow row in sample.Rows)
                    {
                        var cmd = new SqlCommand(proc, conn) { CommandType = CommandType.StoredProcedure };
                        cmd.Parameters.AddWithValue("@Type", row[0]);
                        cmd.Parameters.AddWithValue("@Object", row[1]);
                        cmd.Parameters.AddWithValue("@Note", header.Length > 2 ? row[2] : "");
                        cmd.ExecuteNonQuery();
                    }
                }
                count = sample.Rows.Count + 1;
            }
            catch (SqlException) { dbError = InventoryDBError.DB_ERROR; }
        }
    }
}

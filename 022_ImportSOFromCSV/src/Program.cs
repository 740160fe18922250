/*
 * Imports suspicious objects from a CSV file into the database through
 * SuspiciousObjectsDatabaseUtility, as a command-line tool. Main checks two arguments, a file path
 * and an import type. It fills a static connection string once, then passes the path to one of two
 * CSV import methods chosen by the type. Those methods report back through ref parameters for
 * database error, generic error and row count, and Main turns these into a console summary.
 */
using System;
using System.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;

namespace ImportSOFromCSV
{

    class Program
    {
        /// <summary>
        /// Stays empty until InitConnectionString fills it; that method checks for empty, so the
        /// lookup runs at most once per process.
        /// </summary>
        static string m_conn = string.Empty;

        private static void InitConnectionString()
        {
            if (m_conn == string.Empty)
            {
                m_conn = ((AlmeZo.CALLEDOR.Utilities.Configuration.IConnectionString)new AlmeZo.CALLEDOR.Utilities.Configuration.SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString")).GetConnectionString();
            }
        }

        /// <summary>
        /// Arguments are checked in order: count, then file existence, then type name. The first
        /// failure prints a message with a usage sample and skips the import, while the start and
        /// end banners print in every case.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine(" Start to Import ==> ");
            string strFilePath = string.Empty;
            SuspiciousObjectsDatabaseUtility.EnumSOImportType enumImportType = SuspiciousObjectsDatabaseUtility.EnumSOImportType.UserDefinedSO;
            if (args.Length < 2)
            {
                Console.WriteLine(" Import Failed. Invalid Command");
                Console.WriteLine(" Command Sample: ImportSOFromCSV.exe \"filename\" UserDefinedSO(ExceptionSO)");
            }
            else if (!System.IO.File.Exists(args[0]))
            {
                Console.WriteLine(string.Format(" Import Failed. File {0} Not Exist", args[0]));
                Console.WriteLine(" Command Sample: ImportSOFromCSV.exe \"filename\" UserDefinedSO(ExceptionSO)");
            }
            else if (!args[1].Equals("UserDefinedSO") && !args[1].Equals("ExceptionSO"))
            {
                Console.WriteLine(" Import Failed. The Second argument must be UserDefinedSO or ExceptionSO");
                Console.WriteLine(" Command Sample: ImportSOFromCSV.exe \"filename\" UserDefinedSO(ExceptionSO)");
            }
            else
            {
                strFilePath = args[0];
                // Parse only ever sees UserDefinedSO or ExceptionSO here, because the previous
                // branch rejects any other text with an exact, case-sensitive comparison.
                enumImportType = (SuspiciousObjectsDatabaseUtility.EnumSOImportType)Enum.Parse(typeof(SuspiciousObjectsDatabaseUtility.EnumSOImportType), args[1]);
                // Must run before the utility is constructed on the next lines, since its
                // constructor takes m_conn.
                InitConnectionString();
                InventoryDBError dbError = InventoryDBError.NO_ERROR;
                InventoryGenericError genericError = InventoryGenericError.NO_ERROR;
                int count = 0;
                DataTable sample = new DataTable();
                SuspiciousObjectsDatabaseUtility objSO = new SuspiciousObjectsDatabaseUtility(m_conn);
                switch (enumImportType)
                {
                    case (AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.SuspiciousObjectsDatabaseUtility.EnumSOImportType.ExceptionSO):
                        objSO.AddExceptionSOFromCSV(strFilePath, ref dbError, ref genericError, ref sample, ref count);
                        break;

                    // Any type other than ExceptionSO, which after validation means UserDefinedSO,
                    // takes the user-defined import.
                    default:
                        objSO.AddUserDefinedSOFromCSV(strFilePath, ref dbError, ref genericError, ref sample, ref count);
                        break;
                }

                if (dbError == InventoryDBError.NO_ERROR && genericError == InventoryGenericError.NO_ERROR)
                {
                    // The printed figure is one below the returned count and never negative: a
                    // returned 11 prints 10, and a returned 0 prints 0.
                    if (count >= 1)
                    {
                        count = count - 1;
                    }
                    Console.WriteLine(string.Format(" Import Complete: {0} row(s) imported", count));
                }
                else
                {
                    // Header and format errors from the CSV get their own messages; any other
                    // failure prints the database error value.
                    if (genericError == InventoryGenericError.CSV_HEADER)
                    {
                        Console.WriteLine(string.Format(" Import Failed. Missing Header or Header Invalid in CSV"));
                    }
                    else if (genericError == InventoryGenericError.CSV_FORMAT)
                    {
                        Console.WriteLine(string.Format(" Import Failed. Invalid CSV format"));
                    }
                    else
                    {
                        Console.WriteLine(string.Format(" Import Failed. Error code: {0}", dbError));
                    }
                }
            }
            Console.WriteLine(" End to Import <== ");
        }
    }
}

/*
 * Copies widget selection scopes from a source account to a target account.
 * ComposeWidgetIDWithACLScopeFromCM first reads tb_SelectedTreeNodes from SQL Server and fills
 * Program.m_dictWidgetIDWithScope with the source account's widget ids, each with an empty value.
 * GetWidgetSelectedNodes then fills in each id's scope from the SQLite backup file.
 * ComposeTbSelectedTreeNodesInput copies the finished dictionary into Program.m_dictTargetAccount,
 * and InsertTreeNodes writes one entry through a stored procedure. RollbackByBackUpFile swaps the
 * backup SQLite file back into place and calls the other rollback routines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace WidgetSettingReplicator
{
    /// <summary>
    /// Holds what gets written for one target-account/widget key: the account GUID and that
    /// widget's comma-separated scope list.
    /// </summary>
    class TargetAccount
    {
        public string m_strTargetAccountGUID;
        /// <summary>
        /// Receives the value from m_dictWidgetIDWithScope, so it is "" when no scope ids were
        /// found.
        /// </summary>
        public string m_strSelectedProductScope;

        public TargetAccount(string TargetAccountGUID, string SelectedNodesGUID)
        {
            m_strTargetAccountGUID = TargetAccountGUID;
            m_strSelectedProductScope = SelectedNodesGUID;
        }
    }
    /// <summary>
    /// Static helpers that share their state through Program's static dictionaries rather than
    /// through return values.
    /// </summary>
    class WidgetSelectedTreeNodes
    {
        /// <summary>
        /// Errors are printed and logged but not rethrown, so the caller carries on whether or not
        /// the swap worked.
        /// </summary>
        public static void RollbackByBackUpFile()
        {
            Program.logger.Debug(string.Format("WidgetSelectedTreeNodes: >>>>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name));
            try
            {
                // Swaps the live database and the backup through temp.db, in three moves that must
                // run in this order. If a later move fails, the earlier moves are undone before the
                // error is reported.
                File.Move(Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\tmwf.db", Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\temp.db");
                try
                {
                    File.Move("./WidgetAccountReplicator_Debug/tmwf-bak.db", Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\tmwf.db");
                }
                catch
                {
                    // Moving the backup in failed, so the live file is put back from temp.db
                    // before rethrowing.
                    File.Move(Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\temp.db", Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\tmwf.db");
                    throw;
                }
                try
                {
                    File.Move(Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\temp.db", "./WidgetAccountReplicator_Debug/tmwf-bak.db");
                }
                catch
                {
                    // Here tmwf.db already holds the old backup, so it goes back to the backup
                    // path first, and then temp.db becomes tmwf.db again.
                    File.Move(Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\tmwf.db", "./WidgetAccountReplicator_Debug/tmwf-bak.db");
                    File.Move(Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\temp.db", Program.m_strHomeDirectory + "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\tmwf.db");
                    throw;
                }
                // Reached only after all three moves succeed.
                AccountCreator.CreateAccountRollback();
                Program.Rollback();
            }
            catch (System.Exception ex)
            {
                string ConsoleStr = "Unable to roll back the SQLite database file. Another process has locked the database. Verify that no other processes are blocking access to the database and contact Fabrikam Support. Process aborted.";
                Console.WriteLine(ConsoleStr);
                ConsoleStr = string.Format("ERROR:When revert by sqlite back up database file. {0}", ex.Message);
                Program.logger.Debug(ConsoleStr);
            }

            Program.logger.Debug(string.Format("WidgetSelectedTreeNodes: <<<<< Leave {0}", System.Reflection.MethodBase.GetCurrentMethod().Name));

        }

        /// <summary>
        /// Digit strings are bound as INTEGER values and all other text as TEXT, so numeric ids
        /// compare as numbers in SQLite. For example "42" becomes 42L, while "abc" and "" stay
        /// strings because TryParse fails.
        /// </summary>
        private static object ToSqliteValue(string strValue)
        {
            long lValue;
            if (long.TryParse(strValue, out lValue))
            {
                return lValue;
            }
            return strValue;
        }

        public static void GetWidgetSelectedNodes(string strSourceUserSqliteID)
        {

            Program.logger.Debug(string.Format("WidgetSettingReplicator {0}: Enter >>>>>>>>>>>> ", System.Reflection.MethodBase.GetCurrentMethod().Name));
            // With no widget ids the query would end in an empty "IN()", so the whole lookup is
            // skipped.
            if (Program.m_dictWidgetIDWithScope.Count != 0)
            {
                string strCommand = "SELECT wid, data FROM userdata WHERE uid = @uid AND wid IN(";
                List<object> listWidValues = new List<object>();
                foreach (KeyValuePair<string, string> pair in Program.m_dictWidgetIDWithScope)
                {
                    // Builds one numbered placeholder per id. With two ids the text ends
                    // "IN(@wid0,@wid1,", and the next two lines remove the last comma and close
                    // the bracket.
                    strCommand = strCommand + "@wid" + listWidValues.Count + ",";
                    listWidValues.Add(ToSqliteValue(pair.Key));
                }

                strCommand = strCommand.Remove(strCommand.Length - 1);
                strCommand += ")";

                // A relative path, resolved against the process's current directory. This is the
                // same backup file that RollbackByBackUpFile moves.
                string _connectionString = @"Data Source=./WidgetAccountReplicator_Debug/tmwf-bak.db";

                try
                {

                    using (var sqlconn = new SQLiteConnection(_connectionString))
                    {
                        sqlconn.Open();
                        using (var cmd = new SQLiteCommand(strCommand, sqlconn))
                        {
                            cmd.Parameters.AddWithValue("@uid", ToSqliteValue(strSourceUserSqliteID));
                            for (int i = 0; i < listWidValues.Count; i++)
                            {
                                cmd.Parameters.AddWithValue("@wid" + i, listWidValues[i]);
                            }
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                Program.logger.DebugFormat("in: strCommand {0}", strCommand);
                                // Rows whose trimmed wid is not in the dictionary are ignored.
                                if (Program.m_dictWidgetIDWithScope.ContainsKey(reader["wid"].ToString().Trim()))
                                {
                                    // Stays "" when data is empty or holds no matching ids, so
                                    // that widget's scope is reset to empty.
                                    string wids = "";
                                    string strScopeMatch = reader["data"].ToString();
                                    if (strScopeMatch != null && !strScopeMatch.Equals(""))
                                    {
                                        // Removes two characters from each end and then the
                                        // backslash escapes, so the quoted inner JSON can be
                                        // searched as text. Data shorter than four characters
                                        // makes Remove throw, and the catch below handles it.
                                        strScopeMatch = strScopeMatch.Remove(strScopeMatch.Length - 2, 2).Remove(0, 2);
                                        strScopeMatch = strScopeMatch.Replace("\\", "");
                                        // If "scope":{ is not present, the text is emptied and
                                        // the widget gets an empty scope.
                                        int iStart = strScopeMatch.IndexOf("scope\":{");
                                        strScopeMatch = iStart < 0 ? "" : strScopeMatch.Substring(iStart);
                                        int iEnd = strScopeMatch.IndexOf("}");
                                        strScopeMatch = iEnd < 0 ? "" : strScopeMatch.Substring(0, iEnd);

                                        // Matches ids made of 12 hex digits, then a dash and 8 hex
                                        // digits, then three groups of a dash and 4 hex digits.
                                        // The search covers only the text cut out above, from
                                        // "scope":{ up to the first }.
                                        Regex rx = new Regex(@"[a-fA-F0-9]{12}(\-[a-fA-F0-9]{8})(\-[a-fA-F0-9]{4}){3}", RegexOptions.IgnoreCase);
                                        if (rx.Match(strScopeMatch).Success)
                                        {
                                            MatchCollection matches = rx.Matches(strScopeMatch);
                                            foreach (Match mt in matches)
                                            {
                                                wids = wids + mt.Value + ",";
                                            }
                                            // Drops the trailing comma, so two matches A and B
                                            // give "A,B".
                                            wids = wids.Remove(wids.Length - 1);
                                        }
                                     }

                                    // Replaces the empty placeholder that
                                    // ComposeWidgetIDWithACLScopeFromCM stored for this wid.
                                    Program.m_dictWidgetIDWithScope[reader["wid"].ToString()] = wids;
                                
                                }
                            }
                            cmd.Dispose();
                        }
                        sqlconn.Close();
                        sqlconn.Dispose();

                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("Unable to query ACL in the SQLite database. Ensure that the SQLite database file is valid and try again. Process aborted.");
                    Console.WriteLine(message);
                    message = string.Format("ERROR:When query ACL scope within SQLite Database:{0}", ex.ToString());
                    Program.logger.Debug(message);
                    // The error is not rethrown. Scopes already read stay in the dictionary, and
                    // the rest remain "".
                    AccountCreator.CreateAccountRollback();
                }

            }
            Program.logger.DebugFormat("WidgetSettingReplicator {0}: Leave <<<<<<<<<<<<<< ", System.Reflection.MethodBase.GetCurrentMethod().Name);

        }
        public static void ComposeWidgetIDWithACLScopeFromCM(string source_name)
        {
            Program.logger.DebugFormat("WidgetSettingReplicator {0}: Enter >>>>>>>>>>>> ", System.Reflection.MethodBase.GetCurrentMethod().Name);
            SqlConnectionStringBuilder sqlBuilder = null;
            // sqlBuilder starts as null and must be filled through ref by
            // Program.PrepareConnection, because its ConnectionString is read below.
            Program.PrepareConnection(ref sqlBuilder);

            // A new dictionary on each call, so ids and scopes from an earlier source account are
            // dropped.
            Program.m_dictWidgetIDWithScope = new Dictionary<string, string>();
            try
            {
                using (SqlConnection connection = new SqlConnection(sqlBuilder.ConnectionString))
                {
                    DataTable dt = new DataTable();
                    connection.Open();

                    using (SqlCommand selectCmd = new SqlCommand("SELECT STN_ReferenceKey FROM tb_SelectedTreeNodes", connection))
                    {
                        SqlDataAdapter sda1 = new SqlDataAdapter(selectCmd);
                        sda1.Fill(dt);
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        // A key such as "alice!! 17" with source_name "alice" adds "17". Because
                        // of short-circuiting, the second part is read only when the first part
                        // matches. A matching key with nothing after "!!" throws IndexOutOfRange,
                        // and the catch below handles it. Repeated wids are added only once.
                        if (dr["STN_ReferenceKey"].ToString().Split(new string[]{"!!"}, StringSplitOptions.RemoveEmptyEntries)[0].Equals(source_name) && (Program.m_dictWidgetIDWithScope.ContainsKey(dr["STN_ReferenceKey"].ToString().Split(new string[] { "!!" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim()) == false))
                        {
                            Program.m_dictWidgetIDWithScope.Add(dr["STN_ReferenceKey"].ToString().Split(new string[] { "!!" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim(), "");
                        }
                       
                    }

                }
            }
            catch (Exception ex)
            {
                var message = "ERROR:" + (string.Format("When query wid from SQL database:{0}", ex.ToString()));
                Console.WriteLine("Unable to query widget data in the SQL server database. Verify that Control Manager is connected to the SQL Server and try again. Process aborted.");
                Program.logger.Debug(message);
                AccountCreator.CreateAccountRollback();
            }
            Program.logger.DebugFormat("WidgetSettingReplicator {0}: Leave <<<<<<<<<<<<<< ", System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        public static void ComposeTbSelectedTreeNodesInput(string strTargetAccountName, string strTargetAccountGUID)
        {
            TargetAccount objTargetAccount = null;
            // Created only once and then kept, so entries from several target accounts build up in
            // the same dictionary.
            if (Program.m_dictTargetAccount == null)
            {
                Program.m_dictTargetAccount = new Dictionary<string, TargetAccount>();
            }
            foreach (KeyValuePair<string, string> pair in Program.m_dictWidgetIDWithScope)
            {
                objTargetAccount = new TargetAccount(strTargetAccountGUID, pair.Value);
                // The key is account name plus "!!" plus wid, for example "bob!!17". A later call
                // for the same pair overwrites the earlier TargetAccount.
                if (!(Program.m_dictTargetAccount.ContainsKey(strTargetAccountName + "!!" + pair.Key)))
                {
                    Program.m_dictTargetAccount.Add(strTargetAccountName + "!!" + pair.Key, objTargetAccount);
                }
                else
                {
                    Program.m_dictTargetAccount[strTargetAccountName + "!!" + pair.Key] = objTargetAccount;
                }
               

            }
            
        }

        public static void InsertTreeNodes(SqlCommand cmd, SqlConnection conn, SqlTransaction transaction, string strReferenceKey, string strTargetAccountGUID, string strSelectedNodes)
        {
            // Runs on whatever connection and transaction cmd already has. Clearing the parameters
            // lets the same command be reused for each entry.
            cmd.CommandText = "EXEC dbo.sp_InsertSelectedWidgetTreeNodes @SelectedNodes, @ReferenceKey, @TargetAccountGUID";
            cmd.Parameters.Clear();
            // A null argument is sent as an empty string instead of DBNull.
            cmd.Parameters.AddWithValue("@SelectedNodes", strSelectedNodes ?? "");
            cmd.Parameters.AddWithValue("@ReferenceKey", strReferenceKey ?? "");
            cmd.Parameters.AddWithValue("@TargetAccountGUID", strTargetAccountGUID ?? "");
            cmd.ExecuteNonQuery();
        }

    }
}

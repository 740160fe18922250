using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>The SQL Server stand-in (stubs/SqlServer) started as a process, reached through Mono's SqlClient.</summary>
    public class SqlServerStubTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sqlserver-" + Path.GetRandomFileName())).FullName;
        Process server;

        SqlConnection Start(string json)
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), json);
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            var port = server.StandardOutput.ReadLine().Split(':')[1];
            var conn = new SqlConnection($"Data Source=127.0.0.1,{port};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false");
            conn.Open();
            return conn;
        }

        public void Dispose() { if (server != null && !server.HasExited) server.Kill(); }

        [Fact]
        public void StoredProcedureGivesRowsOutputAndReturnValueAndIsLogged()
        {
            using (var conn = Start(@"{ ""procedures"": { ""usp_GetHosts"": {
                ""results"": [ { ""columns"": [""Id int"", ""Name nvarchar(50)"", ""Seen datetime""], ""rows"": [[1, ""pc1"", ""2024-01-02T03:04:05""], [2, null, null]] } ],
                ""output"": { ""@Total"": 2 }, ""return"": 5 } } }"))
            {
                var cmd = new SqlCommand("usp_GetHosts", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@Name", "pc");
                cmd.Parameters.AddWithValue("@Since", new DateTime(2024, 1, 1));
                cmd.Parameters.Add("@Total", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@Ret", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                var table = new DataTable();
                using (var reader = cmd.ExecuteReader()) table.Load(reader);

                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("pc1", table.Rows[0]["Name"]);
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), table.Rows[0]["Seen"]);
                Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
                Assert.Equal(2, cmd.Parameters["@Total"].Value);
                Assert.Equal(5, cmd.Parameters["@Ret"].Value);
            }
            Assert.Contains("usp_GetHosts @Name='pc', @Since=2024-01-01 00:00:00.000, @Total=NULL OUTPUT", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }

        [Fact]
        public void NonQueryScalarTwoResultSetsFillAndBulkCopyComplete()
        {
            using (var conn = Start(@"{ ""statements"": {
                ""delete from Logs"": { ""rows_affected"": 3 },
                ""select count(*)"": { ""results"": [ { ""columns"": [""int""], ""rows"": [[42]] } ] },
                ""from Hosts"": { ""results"": [ { ""columns"": [""Id bigint"", ""On bit""], ""rows"": [[1, true]] }, { ""columns"": [""Score float""], ""rows"": [[1.5], [2.5]] } ] } },
                ""tables"": { ""dbo.Hosts"": [""Id bigint"", ""Name nvarchar(50)""] } }"))
            {
                Assert.Equal(3, new SqlCommand("delete from Logs", conn).ExecuteNonQuery());
                Assert.Equal(42, new SqlCommand("select count(*) from Logs", conn).ExecuteScalar());
                using (var reader = new SqlCommand("select * from Hosts; select Score from Hosts", conn).ExecuteReader())
                {
                    Assert.True(reader.Read() && reader.GetBoolean(1));
                    Assert.True(reader.NextResult() && reader.Read() && reader.Read() && reader.GetDouble(0) == 2.5);
                }
                var fill = new SqlCommand("select * from Hosts where Id = @id", conn);
                fill.Parameters.AddWithValue("@id", 1);
                var set = new DataSet();
                new SqlDataAdapter(fill).Fill(set);
                Assert.Equal(2, set.Tables.Count);

                var rows = new DataTable();
                rows.Columns.Add("Id", typeof(long));
                rows.Columns.Add("Name");
                rows.Rows.Add(1L, "pc1");
                rows.Rows.Add(2L, null);
                using (var bulk = new SqlBulkCopy(conn) { DestinationTableName = "dbo.Hosts" })
                    bulk.WriteToServer(rows);
            }
            Assert.Contains("BULK dbo.Hosts: 2 rows", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }
    }
}

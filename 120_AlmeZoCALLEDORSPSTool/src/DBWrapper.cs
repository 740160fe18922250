/*
 * Creates the tb_SPSInformation table and the sp_SPSCompInfo stored procedure, then upserts one
 * row per host and component through that procedure. CreateTable must have run before
 * UpdateToDatabase, and each call opens and releases its own connection through ManualConn.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.SPSTool
{
    internal class DBWrapper
    {
        /// <summary>
        /// The table is created only if no object with that name exists. Any existing procedure is
        /// dropped here so that SP_DDL can recreate it in a second batch, since CREATE PROCEDURE
        /// has to be the first statement of its batch.
        /// </summary>
        public const string TABLE_DDL =
@"
IF NOT EXISTS (SELECT * FROM SYSOBJECTS A WHERE A.NAME = 'tb_SPSInformation') 
CREATE TABLE [dbo].[tb_SPSInformation]
(
	[ID] INT IDENTITY (1, 1) NOT NULL primary key ,  /*X*/
	[host] VARCHAR(MAX) NOT NULL  ,  /**/
	[component] VARCHAR(MAX) NOT NULL  ,  /**/
	[version] VARCHAR(MAX) NOT NULL  ,  /**/
	[lastupdatetime] DATETIME NOT NULL   /**/
)

IF object_id( 'dbo.sp_SPSCompInfo' ,
              'p' ) IS NOT NULL
DROP PROCEDURE [dbo].[sp_SPSCompInfo]
";

        private const string SP_DDL = 
@"CREATE PROCEDURE [dbo].[sp_SPSCompInfo]
 @hostName AS VARCHAR( MAX ) ,
 @Name AS VARCHAR( MAX ) ,
 @Version AS VARCHAR( MAX ) ,
 @LUT AS VARCHAR( MAX )
AS 
SET NOCOUNT ON

UPDATE [tb_SPSInformation] SET version = @Version ,
                               lastupdatetime = @LUT
WHERE host = @hostName
      AND component = @Name

IF @@ROWCOUNT = 0
INSERT INTO [tb_SPSInformation]( host ,
                                 component ,
                                 version ,
                                 lastupdatetime )
VALUES ( @hostName ,
         @Name ,
         @Version ,
         @LUT )

SET NOCOUNT OFF";

        /// <summary>
        /// Shared by both methods. The two arguments are passed as they stand to
        /// SystemConnectionStrings.
        /// </summary>
        private static IConnectionString ConnString = new SystemConnectionStrings(
            "/WebApp/Login.aspx", "db_CMConnectionString");

        public static void CreateTable()
        {
            using (ManualConn conn = new ManualConn(ConnString.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand(TABLE_DDL, conn.SqlConn);

                cmd.ExecuteNonQuery();
                
                // Reuses the same command and connection, so the procedure is created only after
                // the first batch has dropped any old one.
                cmd.CommandText = SP_DDL;
                cmd.ExecuteNonQuery();
            }
        }

        public static void UpdateToDatabase(string host, CompInfo compInfo)
        {
            using (ManualConn conn = new ManualConn(ConnString.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand("sp_SPSCompInfo", conn.SqlConn) {
                    CommandType = CommandType.StoredProcedure
                };

                // These names must match the procedure's parameters. All values go as varchar,
                // including the timestamp text.
                cmd.Parameters.Add("@hostName", SqlDbType.VarChar).Value = host;
                cmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = compInfo.Name;
                cmd.Parameters.Add("@Version", SqlDbType.VarChar).Value = compInfo.Version;
                cmd.Parameters.Add("@LUT", SqlDbType.VarChar).Value = compInfo.LastUpdateTime;

                // Exceptions are not caught here, so one failing row aborts the remaining writes
                // in CompInfoProcessor.UpdateToDatabase.
                cmd.ExecuteNonQuery();
            }
        }
    }
}

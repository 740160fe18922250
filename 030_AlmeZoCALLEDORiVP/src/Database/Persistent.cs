/*
 * Maps rows of several tables in the OSCE_iVP schema to plain objects, each of which can insert,
 * update and delete its own row. Every data method takes an open SqlConnection and a transaction
 * that the caller owns. It builds a parameterized SqlCommand, binds the object's properties as
 * parameters and executes it without committing, so the caller decides whether to commit or roll
 * back. Inserts into tables with an identity key append SELECT SCOPE_IDENTITY() and write the new
 * key back into the object, and update and delete later match on that key. OSCEServerInfo and
 * HostPayloadFilter have no such key and find their rows by natural columns. DatabaseInstance
 * keeps one process-wide connection string, set through initInstance.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using AlmeZo.CALLEDOR.iVP.Log;

namespace AlmeZo.CALLEDOR.iVP.Database
{
    /// <summary>
    /// A singleton holder for the connection string. getInstance yields nothing until initInstance
    /// has run, and the string itself sits in a static field, so it is shared rather than kept per
    /// object.
    /// </summary>
    public class DatabaseInstance
    {
        /// <summary>
        /// Static, so each constructor call replaces the value seen through every existing
        /// instance. For example, constructing with "A" and then "B" makes both objects report "B".
        /// </summary>
        private static string m_strConn = String.Empty;

        /// <summary>
        /// Public, so it can be called outside initInstance. Doing so still overwrites the shared
        /// string but leaves the singleton reference unchanged.
        /// </summary>
        public DatabaseInstance(string strConn)
        {
            m_strConn = strConn;
        }

        /// <summary>
        /// Must run before getInstance is used. Calling it again builds a new object, which
        /// replaces both the reference and the shared string.
        /// </summary>
        public static void initInstance(string strConn)
        {
            instance = new DatabaseInstance(strConn);
        }

        /// <summary>
        /// Returns null if initInstance has not been called, so dereferencing the result before
        /// setup throws NullReferenceException.
        /// </summary>
        public static DatabaseInstance getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Reads the static field, so the result is the most recent string passed to any
        /// constructor, not necessarily the one this object was built with.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_strConn;
            }
        }

        /// <summary>
        /// Static fields start as null, and this one stays null until initInstance assigns it. C#
        /// allows it to be declared after the members that use it.
        /// </summary>
        private static DatabaseInstance instance = null;
    }

    /// <summary>
    /// Base of the row classes that only supplies the schema prefix. It declares no shared
    /// insert/update/delete contract, so each subclass defines its own methods and signatures.
    /// </summary>
    public class PersistentObject
    {
        /// <summary>
        /// Schema qualifier used to build table names. The TABLE_NAME constants of OSCEServerInfo,
        /// ConnectionType, PayloadFilter2Metadata and PayloadFilter2 spell "OSCE_iVP." out
        /// literally, while their inserts use this constant. Changing only this value would
        /// therefore make their inserts and their update/delete statements name different tables.
        /// </summary>
        protected const string TABLE_PREFIX = "OSCE_iVP.";
    }

    /// <summary>
    /// Adds the TBUID column shared by the rule tables. The inserts send it as CHAR(36), a
    /// fixed-length type that SQL Server pads with spaces when the value is shorter.
    /// </summary>
    public class RuleUpdatePersistentObject : PersistentObject
    {
        public const int RECOMMENDATIONS_UNKNOWN = -1;
        public const int RECOMMENDATIONS_INHERITED = 0;
        public const int RECOMMENDATIONS_ENABLED = 1;
        public const int RECOMMENDATIONS_IGNORED = 2;

        public String TBUID { get; set; }
    }

    /// <summary>
    /// One row per server name with its version. There is no identity column, and update and delete
    /// locate the row by OSCEServer alone.
    /// </summary>
    public class OSCEServerInfo : PersistentObject
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(Log4NetProperties.Log_File_POSTFIX);

        public const string TABLE_NAME = "OSCE_iVP.osceserverinfos";

        // database column names
        public string OSCEServer { get; set; }
        public int Version { get; set; }

        public void insert(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO ";
            command.CommandText += TABLE_NAME + " ";
            command.CommandText += "(OSCEServer, Version) VALUES (@OSCEServer, @Version);";

            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OSCEServer", System.Data.SqlDbType.VarChar, 256)).Value = OSCEServer;
            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Version", System.Data.SqlDbType.Int)).Value = Version;

            // SqlCommand.Prepare throws for variable-length parameters declared without a Size,
            // which is why the VarChar parameter carries 256.
            command.Prepare();
            command.ExecuteNonQuery();

        }
        public void update(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "UPDATE ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " SET ";
            command.CommandText += "OSCEServer=@OSCEServer, ";
            command.CommandText += "Version=@Version";
            command.CommandText += " WHERE OSCEServer=@OSCEServer";

            command.Parameters.AddWithValue("@OSCEServer", OSCEServer);
            command.Parameters.AddWithValue("@Version", Version);

            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes every row with this server name. The rows-affected count is discarded.
        /// </summary>
        public void delete(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;

            command.CommandText = "DELETE FROM ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " WHERE OSCEServer=@OSCEServer";
            command.Parameters.AddWithValue("@OSCEServer", OSCEServer);

            command.ExecuteNonQuery();
        }
    };

    /// <summary>
    /// A row keyed by an identity column. ConnectionTypeID stays at its default 0 until insert
    /// assigns it, and update and delete match on it, so they need a saved or loaded ID.
    /// </summary>
    public class ConnectionType : RuleUpdatePersistentObject
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(Log4NetProperties.Log_File_POSTFIX);

        public const string TABLE_NAME = "OSCE_iVP.connectiontypes";
        public long ConnectionTypeID { get; set; }
        public String Name { get; set; }
        public String Tags { get; set; }

        /// <summary>
        /// Sends the INSERT and SELECT SCOPE_IDENTITY() as one batch. ExecuteScalar then returns
        /// the identity generated in this scope, unaffected by identities created in triggers.
        /// </summary>
        public void insert(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO ";
            command.CommandText += TABLE_PREFIX + "connectiontypes ";
            command.CommandText += "(TBUID, Name, Tags) VALUES (@TBUID, @Name, @Tags); SELECT SCOPE_IDENTITY();";

            SqlParameter targetACL = command.Parameters.Add(new SqlParameter("@TBUID", SqlDbType.Char, 36));
            // TBUID is passed as is, not mapped to DBNull, so it must be set before insert. Name
            // and Tags may be null and are then stored as SQL NULL.
            targetACL.Value = TBUID;
            SqlParameter inputACL = command.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 254));
            inputACL.Value = (Object)Name ?? DBNull.Value;
            SqlParameter setPeriod = command.Parameters.Add(new SqlParameter("@Tags", SqlDbType.VarChar, 254));
            setPeriod.Value = (Object)Tags ?? DBNull.Value;

            command.Prepare();
            // SCOPE_IDENTITY() returns a SQL numeric, which arrives as a decimal. Convert.ToInt64
            // turns, for example, 42m into 42L.
            this.ConnectionTypeID = Convert.ToInt64(command.ExecuteScalar());
        }

        /// <summary>
        /// Rewrites all three columns on the row matching ConnectionTypeID. AddWithValue infers SQL
        /// types from CLR types (string to nvarchar, long to bigint), unlike the explicit
        /// Char/VarChar parameters in insert.
        /// </summary>
        public void update(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "UPDATE ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " SET ";
            command.CommandText += "TBUID=@TBUID, ";
            command.CommandText += "Name=@Name, ";
            command.CommandText += "Tags=@Tags";
            command.CommandText += " WHERE ConnectionTypeID=@ConnectionTypeID";

            command.Parameters.AddWithValue("@TBUID", TBUID);
            command.Parameters.AddWithValue("@Name", (Object)Name ?? DBNull.Value);
            command.Parameters.AddWithValue("@Tags", (Object)Tags ?? DBNull.Value);
            command.Parameters.AddWithValue("@ConnectionTypeID", ConnectionTypeID);

            // The count is only logged. A value of 0 means no row had this ID, for example an
            // unsaved object with ID 0, and the method still returns normally.
            int iRowAffected = command.ExecuteNonQuery();
            m_log.DebugFormat("Update Connection Type ID: {0}, Return value: {1}.", ConnectionTypeID, iRowAffected);
        }

        /// <summary>
        /// Deletes by ConnectionTypeID only, so an object whose ID was never assigned matches no
        /// row, and the logged count shows 0.
        /// </summary>
        public void delete(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "DELETE FROM ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " WHERE ConnectionTypeID=@ConnectionTypeID";
            command.Parameters.AddWithValue("@ConnectionTypeID", ConnectionTypeID);

            int iRowAffected = command.ExecuteNonQuery();
            m_log.DebugFormat("Delete Connection Type ID: {0}, Return value: {1}.", ConnectionTypeID, iRowAffected);

        }
    };

    /// <summary>
    /// A name/value row that also carries a PayloadFilter2TBUID column. Its identity key
    /// PayloadFilter2MetadataID is filled in by insert and used by update and delete, as in
    /// ConnectionType.
    /// </summary>
    public class PayloadFilter2Metadata : RuleUpdatePersistentObject
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(Log4NetProperties.Log_File_POSTFIX);

        public const string TABLE_NAME = "OSCE_iVP.payloadfilter2metadatas";
        public long PayloadFilter2MetadataID { get; set; }
        public String PayloadFilter2TBUID { get; set; }
        public String Name { get; set; }
        public String Value { get; set; }

        public void insert(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO ";
            command.CommandText += TABLE_PREFIX + "payloadfilter2metadatas ";
            command.CommandText += "(TBUID, PayloadFilter2TBUID, Name, Value) VALUES (@TBUID, @PayloadFilter2TBUID, @Name, @Value);";
            // Appended with a leading space so the two statements stay separate within one batch,
            // and ExecuteScalar reads the new identity.
            command.CommandText += " SELECT SCOPE_IDENTITY();";

            SqlParameter targetTBUID = command.Parameters.Add(new SqlParameter("@TBUID", SqlDbType.Char, 36));
            targetTBUID.Value = TBUID;
            SqlParameter setPayloadFilter2TBUID = command.Parameters.Add(new SqlParameter("@PayloadFilter2TBUID", SqlDbType.VarChar, 254));
            // Like TBUID, PayloadFilter2TBUID is not mapped to DBNull, so both must be non-null.
            // Name and Value may be null.
            setPayloadFilter2TBUID.Value = PayloadFilter2TBUID;
            SqlParameter setName = command.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 254));
            setName.Value = (Object)Name ?? DBNull.Value;
            SqlParameter setValue = command.Parameters.Add(new SqlParameter("@Value", SqlDbType.VarChar, 4000));
            setValue.Value = (Object)Value ?? DBNull.Value;

            command.Prepare();
            // The decimal returned by SCOPE_IDENTITY() is converted to long and stored as this
            // object's key.
            this.PayloadFilter2MetadataID = Convert.ToInt64(command.ExecuteScalar());
        }
        /// <summary>
        /// Overwrites all four columns on the row matching PayloadFilter2MetadataID with the
        /// current property values.
        /// </summary>
        public void update(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "UPDATE ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " SET ";
            command.CommandText += "TBUID=@TBUID, ";
            command.CommandText += "PayloadFilter2TBUID=@PayloadFilter2TBUID, ";
            command.CommandText += "Name=@Name, ";
            command.CommandText += "Value=@Value";
            command.CommandText += " WHERE PayloadFilter2MetadataID=@PayloadFilter2MetadataID";

            command.Parameters.AddWithValue("@TBUID", TBUID);
            command.Parameters.AddWithValue("@PayloadFilter2TBUID", PayloadFilter2TBUID);
            command.Parameters.AddWithValue("@Name", (Object)Name ?? DBNull.Value);
            command.Parameters.AddWithValue("@Value", (Object)Value ?? DBNull.Value);
            command.Parameters.AddWithValue("@PayloadFilter2MetadataID", PayloadFilter2MetadataID);

            int iRowAffected = command.ExecuteNonQuery();

            m_log.Debug(String.Format("Update PayloadFilter2 Metadata ID: {0}, Return value: {1}.", PayloadFilter2MetadataID, iRowAffected));
        }

        /// <summary>
        /// Removes the single row matching PayloadFilter2MetadataID and logs how many rows went,
        /// which is 0 when the ID was never saved.
        /// </summary>
        public void delete(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;

            command.CommandText = "DELETE FROM ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " WHERE PayloadFilter2MetadataID=@PayloadFilter2MetadataID";
            command.Parameters.AddWithValue("@PayloadFilter2MetadataID", PayloadFilter2MetadataID);

            int iRowAffected = command.ExecuteNonQuery();
            m_log.Debug(String.Format("Delete PayloadFilter2 Metadata ID: {0}, Return value: {1}.", PayloadFilter2MetadataID, iRowAffected));
        }
    }

    /// <summary>
    /// The widest row: 24 data columns plus the identity key PayloadFilter2ID. Unlike the other
    /// classes, it maps a null TBUID to DBNull as well.
    /// </summary>
    public class PayloadFilter2 : RuleUpdatePersistentObject
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(Log4NetProperties.Log_File_POSTFIX);

        public const string TABLE_NAME = "OSCE_iVP.payloadfilter2s";
        public long PayloadFilter2ID { get; set; }
        public String Identifier { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public int Type { get; set; }
        public int Priority { get; set; }
        public long ConnectionTypeID { get; set; }
        public String GDL { get; set; }
        public int Severity { get; set; }
        /// <summary>
        /// Both nullable dates, Issued and OriginalIssue, are written as SQL NULL when they have no
        /// value.
        /// </summary>
        public DateTime? Issued { get; set; }
        public int Mode { get; set; }
        public bool AssignByDefault { get; set; }
        public bool RequiresConfiguration { get; set; }
        public String RequiresTBUIDs { get; set; }
        public int RecommendationsMode { get; set; }
        public int CvssScore { get; set; }
        public String Flags { get; set; }
        public String Tags { get; set; }
        public DateTime? OriginalIssue { get; set; }
        public String SECUNIACache { get; set; }
        public String BUGTRAQCache { get; set; }
        public String MSCache { get; set; }
        public String CVECacheClob { get; set; }
        public string Version { get; set; }

        public void insert(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "Insert into ";
            command.CommandText += TABLE_PREFIX + "payloadfilter2s (";
            command.CommandText += "TBUID, ";
            command.CommandText += "Identifier, ";
            command.CommandText += "Name, ";
            command.CommandText += "Description, ";
            command.CommandText += "Type, ";
            command.CommandText += "Priority, ";
            command.CommandText += "ConnectionTypeID, ";
            command.CommandText += "GDL, ";
            command.CommandText += "Severity, ";
            command.CommandText += "Issued, ";
            command.CommandText += "Mode, ";
            command.CommandText += "AssignByDefault, ";
            command.CommandText += "RequiresConfiguration, ";
            command.CommandText += "RequiresTBUIDs, ";
            command.CommandText += "RecommendationsMode, ";
            command.CommandText += "CvssScore, ";
            command.CommandText += "Flags, ";
            command.CommandText += "Tags, ";
            command.CommandText += "OriginalIssue, ";
            command.CommandText += "SECUNIACache, ";
            command.CommandText += "BUGTRAQCache, ";
            command.CommandText += "MSCache, ";
            command.CommandText += "CVECacheClob, ";
            command.CommandText += "Version";
            command.CommandText += ") VALUES (";
            command.CommandText += "@TBUID, ";
            command.CommandText += "@Identifier, ";
            command.CommandText += "@Name, ";
            command.CommandText += "@Description, ";
            command.CommandText += "@Type, ";
            command.CommandText += "@Priority, ";
            command.CommandText += "@ConnectionTypeID, ";
            command.CommandText += "@GDL, ";
            command.CommandText += "@Severity, ";
            command.CommandText += "@Issued, ";
            command.CommandText += "@Mode, ";
            command.CommandText += "@AssignByDefault, ";
            command.CommandText += "@RequiresConfiguration, ";
            command.CommandText += "@RequiresTBUIDs, ";
            command.CommandText += "@RecommendationsMode, ";
            command.CommandText += "@CvssScore, ";
            command.CommandText += "@Flags, ";
            command.CommandText += "@Tags, ";
            command.CommandText += "@OriginalIssue, ";
            command.CommandText += "@SECUNIACache, ";
            command.CommandText += "@BUGTRAQCache, ";
            command.CommandText += "@MSCache, ";
            command.CommandText += "@CVECacheClob, ";
            command.CommandText += "@Version";
            command.CommandText += "); SELECT SCOPE_IDENTITY();";

            SqlParameter targetTBUID = command.Parameters.Add(new SqlParameter("@TBUID", SqlDbType.Char, 36));
            targetTBUID.Value = (Object)this.TBUID ?? DBNull.Value;
            SqlParameter identifer = command.Parameters.Add(new SqlParameter("@Identifier", SqlDbType.VarChar, 15));
            identifer.Value = (Object)this.Identifier ?? DBNull.Value;
            SqlParameter name = command.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 254));
            name.Value = (Object)this.Name ?? DBNull.Value;
            SqlParameter description = command.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 2000));
            description.Value = (Object)this.Description ?? DBNull.Value;
            SqlParameter type = command.Parameters.Add(new SqlParameter("@Type", SqlDbType.Int));
            type.Value = this.Type;
            SqlParameter priority = command.Parameters.Add(new SqlParameter("@Priority", SqlDbType.Int));
            priority.Value = this.Priority;
            SqlParameter connnectionTypeID = command.Parameters.Add(new SqlParameter("@ConnectionTypeID", SqlDbType.BigInt));
            connnectionTypeID.Value = this.ConnectionTypeID;
            SqlParameter gdl = command.Parameters.Add(new SqlParameter("@GDL", SqlDbType.Text, 40000));
            gdl.Value = (Object)this.GDL ?? DBNull.Value;
            SqlParameter severity = command.Parameters.Add(new SqlParameter("@Severity", SqlDbType.Int));
            severity.Value = this.Severity;
            SqlParameter issued = command.Parameters.Add(new SqlParameter("@Issued", SqlDbType.DateTime));
            // Both branches are cast to object so the conditional compiles. A null Issued becomes
            // DBNull, and a set one is sent as its DateTime.
            issued.Value = this.Issued == null ? (Object)DBNull.Value : (Object)this.Issued;
            SqlParameter mode = command.Parameters.Add(new SqlParameter("@Mode", SqlDbType.Int));
            mode.Value = this.Mode;
            SqlParameter assignByDefault = command.Parameters.Add(new SqlParameter("@AssignByDefault", SqlDbType.Bit));
            // The bool goes to a Bit column as 1 for true and 0 for false.
            assignByDefault.Value = this.AssignByDefault;
            SqlParameter requiresConfiguration = command.Parameters.Add(new SqlParameter("@RequiresConfiguration", SqlDbType.Bit));
            requiresConfiguration.Value = this.RequiresConfiguration;
            SqlParameter requiresTBUIDs = command.Parameters.Add(new SqlParameter("@RequiresTBUIDs", SqlDbType.VarChar, 2000));
            requiresTBUIDs.Value = (Object)this.RequiresTBUIDs ?? DBNull.Value;
            SqlParameter recommendationsMode = command.Parameters.Add(new SqlParameter("@RecommendationsMode", SqlDbType.Int));
            recommendationsMode.Value = this.RecommendationsMode;
            SqlParameter cvssScore = command.Parameters.Add(new SqlParameter("@CvssScore", SqlDbType.Int));
            cvssScore.Value = this.CvssScore;
            SqlParameter flags = command.Parameters.Add(new SqlParameter("@Flags", SqlDbType.VarChar, 2000));
            flags.Value = (Object)this.Flags ?? DBNull.Value;
            SqlParameter tags = command.Parameters.Add(new SqlParameter("@Tags", SqlDbType.VarChar, 2000));
            tags.Value = (Object)this.Tags ?? DBNull.Value;
            SqlParameter originalIssue = command.Parameters.Add(new SqlParameter("@OriginalIssue", SqlDbType.DateTime));
            originalIssue.Value = this.OriginalIssue == null ? (Object)DBNull.Value : (Object)this.OriginalIssue;
            SqlParameter sECUNIACache = command.Parameters.Add(new SqlParameter("@SECUNIACache", SqlDbType.VarChar, 4000));
            sECUNIACache.Value = (Object)this.SECUNIACache ?? DBNull.Value;
            SqlParameter bUGTRAQCache = command.Parameters.Add(new SqlParameter("@BUGTRAQCache", SqlDbType.VarChar, 4000));
            bUGTRAQCache.Value = (Object)this.BUGTRAQCache ?? DBNull.Value;
            SqlParameter mSCache = command.Parameters.Add(new SqlParameter("@MSCache", SqlDbType.VarChar, 4000));
            mSCache.Value = (Object)this.MSCache ?? DBNull.Value;
            SqlParameter cVECache = command.Parameters.Add(new SqlParameter("@CVECacheClob", SqlDbType.Text, 4000));
            cVECache.Value = (Object)this.CVECacheClob ?? DBNull.Value;
            SqlParameter version = command.Parameters.Add(new SqlParameter("@Version", SqlDbType.Text, 32));
            version.Value = (Object)this.Version ?? DBNull.Value;

            command.Prepare();
            // Stores the new identity, which update and delete then use in their WHERE clause.
            this.PayloadFilter2ID = Convert.ToInt64(command.ExecuteScalar());
        }
        /// <summary>
        /// Overwrites every column with the object's current values. An object filled in only
        /// partly therefore writes its defaults (0, false or NULL) over the stored data.
        /// </summary>
        public void update(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "UPDATE ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " SET ";
            command.CommandText += "TBUID = @TBUID, ";
            command.CommandText += "Identifier = @Identifier, ";
            command.CommandText += "Name = @Name, ";
            command.CommandText += "Description = @Description, ";
            command.CommandText += "Type = @Type, ";
            command.CommandText += "Priority = @Priority, ";
            command.CommandText += "ConnectionTypeID = @ConnectionTypeID, ";
            command.CommandText += "GDL = @GDL, ";
            command.CommandText += "Severity = @Severity, ";
            command.CommandText += "Issued = @Issued, ";
            command.CommandText += "Mode = @Mode, ";
            command.CommandText += "AssignByDefault = @AssignByDefault, ";
            command.CommandText += "RequiresConfiguration = @RequiresConfiguration, ";
            command.CommandText += "RequiresTBUIDs = @RequiresTBUIDs, ";
            command.CommandText += "RecommendationsMode = @RecommendationsMode, ";
            command.CommandText += "CvssScore = @CvssScore, ";
            command.CommandText += "Flags = @Flags, ";
            command.CommandText += "Tags = @Tags, ";
            command.CommandText += "OriginalIssue = @OriginalIssue, ";
            command.CommandText += "SECUNIACache = @SECUNIACache, ";
            command.CommandText += "BUGTRAQCache = @BUGTRAQCache, ";
            command.CommandText += "MSCache = @MSCache, ";
            command.CommandText += "CVECacheClob = @CVECacheClob, ";
            command.CommandText += "Version = @Version";
            command.CommandText += " WHERE PayloadFilter2ID = @PayloadFilter2ID";

            command.Parameters.AddWithValue("@TBUID", (Object)TBUID ?? DBNull.Value);
            command.Parameters.AddWithValue("@Identifier", (Object)Identifier ?? DBNull.Value);
            command.Parameters.AddWithValue("@Name", (Object)Name ?? DBNull.Value);
            command.Parameters.AddWithValue("@Description", (Object)Description ?? DBNull.Value);
            command.Parameters.AddWithValue("@Type", Type);
            command.Parameters.AddWithValue("@Priority", Priority);
            command.Parameters.AddWithValue("@ConnectionTypeID", ConnectionTypeID);
            command.Parameters.AddWithValue("@GDL", (Object)GDL ?? DBNull.Value);
            command.Parameters.AddWithValue("@Severity", Severity);
            command.Parameters.AddWithValue("@Issued", Issued == null ? (Object)DBNull.Value : (Object)Issued);
            command.Parameters.AddWithValue("@Mode", Mode);
            command.Parameters.AddWithValue("@AssignByDefault", AssignByDefault);
            command.Parameters.AddWithValue("@RequiresConfiguration", RequiresConfiguration);
            command.Parameters.AddWithValue("@RequiresTBUIDs", (Object)RequiresTBUIDs ?? DBNull.Value);
            command.Parameters.AddWithValue("@RecommendationsMode", RecommendationsMode);
            command.Parameters.AddWithValue("@CvssScore", CvssScore);
            command.Parameters.AddWithValue("@Flags", (Object)Flags ?? DBNull.Value);
            command.Parameters.AddWithValue("@Tags", (Object)Tags ?? DBNull.Value);
            command.Parameters.AddWithValue("@OriginalIssue", OriginalIssue == null ? (Object)DBNull.Value : (Object)OriginalIssue);
            command.Parameters.AddWithValue("@SECUNIACache", (Object)SECUNIACache ?? DBNull.Value);
            command.Parameters.AddWithValue("@BUGTRAQCache", (Object)BUGTRAQCache ?? DBNull.Value);
            command.Parameters.AddWithValue("@MSCache", (Object)MSCache ?? DBNull.Value);
            command.Parameters.AddWithValue("@CVECacheClob", (Object)CVECacheClob ?? DBNull.Value);
            command.Parameters.AddWithValue("@Version", (Object)Version ?? DBNull.Value);
            command.Parameters.AddWithValue("@PayloadFilter2ID", PayloadFilter2ID);

            // Zero affected rows means no row had this PayloadFilter2ID. It is only logged, not
            // raised.
            int iRowAffected = command.ExecuteNonQuery();
            m_log.DebugFormat("Update Payload Filter ID: {0}, Return value: {1}.", PayloadFilter2ID, iRowAffected);

        }
        /// <summary>
        /// Deletes by PayloadFilter2ID alone. Rows in other tables that refer to this filter are
        /// not touched here.
        /// </summary>
        public void delete(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "DELETE FROM ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " WHERE PayloadFilter2ID = @PayloadFilter2ID";
            command.Parameters.AddWithValue("@PayloadFilter2ID", PayloadFilter2ID);

            int iRowAffected = command.ExecuteNonQuery();
            m_log.DebugFormat("Delete Payload Filter ID: {0}, Return value: {1}.", PayloadFilter2ID, iRowAffected);

        }
    };

    /// <summary>
    /// A link row pairing a host GUID with an integer identifier. Both are held as strings and
    /// parsed on each call, and with no identity column the row is located by the pair.
    /// </summary>
    public class HostPayloadFilter : PersistentObject
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(Log4NetProperties.Log_File_POSTFIX);

        /// <summary>
        /// A constant expression, so it evaluates at compile time to "OSCE_iVP.hostpayloadfilters".
        /// </summary>
        public const string TABLE_NAME = TABLE_PREFIX + "hostpayloadfilters";

        // database column names
        public string Identifier { get; set; }
        public string HostTBUID { get; set; }

        public void insert(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO ";
            command.CommandText += TABLE_PREFIX + "hostpayloadfilters ";
            command.CommandText += "(HostTBUID, Identifier) VALUES (@HostTBUID, @Identifier);";

            // Parsing happens before anything reaches the database. A non-GUID HostTBUID or a
            // non-integer Identifier (for example "12a") throws FormatException, and null throws
            // ArgumentNullException. An Identifier of "12" becomes 12.
            Guid Huid = new Guid(this.HostTBUID);
            int iIdentifier = int.Parse(this.Identifier);

            SqlParameter HostTBUIDval = command.Parameters.Add(new SqlParameter("@HostTBUID", SqlDbType.UniqueIdentifier));
            HostTBUIDval.Value = Huid;
            SqlParameter identifier = command.Parameters.Add(new SqlParameter("@Identifier", SqlDbType.Int));
            identifier.Value = iIdentifier;

            command.Prepare();
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Moves the pair (host, Identifier) to (host, targetIdentifier). For example, Identifier
        /// "7" with target "12" turns row (h, 7) into (h, 12), while HostTBUID appears in both SET
        /// and WHERE and stays unchanged. This object's Identifier still holds "7" afterwards, so a
        /// later delete on it matches the old value.
        /// </summary>
        public void update(SqlConnection connection, SqlTransaction transaction, string targetIdentifier)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "UPDATE ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " SET ";
            command.CommandText += "HostTBUID=@HostTBUID, ";
            command.CommandText += "identifier=@TargetIdentifier";
            command.CommandText += " WHERE HostTBUID=@HostTBUID and identifier=@Identifier";

            command.Parameters.AddWithValue("@HostTBUID", new Guid(this.HostTBUID));
            command.Parameters.AddWithValue("@Identifier", int.Parse(this.Identifier));
            command.Parameters.AddWithValue("@TargetIdentifier", int.Parse(targetIdentifier));

            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes rows matching both the parsed host GUID and the parsed identifier. The
        /// rows-affected count is not checked.
        /// </summary>
        public void delete(SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandText = "DELETE FROM ";
            command.CommandText += TABLE_NAME;
            command.CommandText += " WHERE HostTBUID=@HostTBUID and identifier=@Identifier";
            command.Parameters.AddWithValue("@HostTBUID", new Guid(this.HostTBUID));
            command.Parameters.AddWithValue("@Identifier", int.Parse(this.Identifier));
            command.ExecuteNonQuery();
        }
    };

    /// <summary>
    /// Carries only its table name, which evaluates to "OSCE_iVP.manualpayloadfilter2s".
    /// </summary>
    public class ManualPayloadFilter2 : PersistentObject
    {
        public const string TABLE_NAME = TABLE_PREFIX + "manualpayloadfilter2s";
    };
}

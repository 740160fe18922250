/*
 * Three updater classes each wrap one parameterized SQL batch on a connection the caller supplies.
 * An instance is reused for many rows by calling Update repeatedly and is then disposed. The
 * connection stays owned by the caller and must be open whenever Update runs. Two updaters keep
 * compliance templates and identifiers in step with incoming GUID and name pairs per language. The
 * third upserts the code for each language and severity pair, which the template updater looks up.
 * The three structs are plain value holders whose properties match the Update arguments.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Keeps compliance template rows in step with a GUID, name, severity and language, filling the
    /// severity code from the mapping table.
    /// </summary>
    internal class DlpClcUpdater : IDisposable
    {
        private readonly SqlCommand m_sqlCmd;

        public DlpClcUpdater(SqlConnection conn)
        {
            // Does nothing when an identical row exists. Otherwise a row with the same GUID and
            // language gets the new name and severity; failing that, a row with the same name and
            // language gets the new GUID and severity; failing that, a new row is inserted. The
            // code comes from the mapping for that language and severity, or 4 when no mapping
            // exists. Example: severity "High" in "en" mapped to 2 stores 2, while an unmapped
            // severity stores 4.
            m_sqlCmd = new SqlCommand {
                Connection = conn,
                CommandType = CommandType.Text,
                CommandText = "IF NOT EXISTS (SELECT * FROM tb_DataLossPreventionComplianceTemplate WITH(NOLOCK) WHERE Guid = @guid AND Name = @name AND Severity = @severity AND Language = @language) BEGIN IF EXISTS (SELECT * FROM tb_DataLossPreventionComplianceTemplate WITH(NOLOCK) WHERE Guid = @guid AND Language = @language) UPDATE tb_DataLossPreventionComplianceTemplate SET Name = @name, Severity = @severity, Code = ISNULL((SELECT Code FROM tb_DataLossPreventionSeverityLocalizationMapping WITH(NOLOCK) WHERE Language = @language AND Severity = @severity), 4) WHERE Guid = @guid ELSE IF EXISTS (SELECT * FROM tb_DataLossPreventionComplianceTemplate WITH(NOLOCK) WHERE Name = @name AND Language = @language) UPDATE tb_DataLossPreventionComplianceTemplate SET Guid = @guid, Severity = @severity, Code = ISNULL((SELECT Code FROM tb_DataLossPreventionSeverityLocalizationMapping WITH(NOLOCK) WHERE Language = @language AND Severity = @severity), 4) WHERE Name = @name ELSE IF EXISTS (SELECT Code FROM tb_DataLossPreventionSeverityLocalizationMapping WITH(NOLOCK) WHERE Language = @language AND Severity = @severity) INSERT INTO tb_DataLossPreventionComplianceTemplate SELECT @guid, @name, @severity, Code, @language FROM tb_DataLossPreventionSeverityLocalizationMapping WITH(NOLOCK) WHERE Language = @language AND Severity = @severity ELSE INSERT INTO tb_DataLossPreventionComplianceTemplate VALUES(@guid, @name, @severity, 4, @language) END"
            };
            // Parameters are declared once here, so each Update call only assigns values before
            // running the same batch.
            m_sqlCmd.Parameters.Add(new SqlParameter("@guid", SqlDbType.VarChar, 36));
            m_sqlCmd.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar, 256));
            m_sqlCmd.Parameters.Add(new SqlParameter("@severity", SqlDbType.NVarChar, 32));
            m_sqlCmd.Parameters.Add(new SqlParameter("@language", SqlDbType.VarChar, 10));
        }

        /// <summary>
        /// Assigns all four values and runs the batch. Database exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        public void Update(string strGuid, string strName, string strSeverity, string strLanguage)
        {
            m_sqlCmd.Parameters["@guid"].Value = strGuid;
            m_sqlCmd.Parameters["@name"].Value = strName;
            m_sqlCmd.Parameters["@severity"].Value = strSeverity;
            m_sqlCmd.Parameters["@language"].Value = strLanguage;
            m_sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Disposes only the command; the connection stays with the caller.
        /// </summary>
        public void Dispose() => m_sqlCmd.Dispose();
    }

    /// <summary>
    /// Keeps identifier rows in step with a GUID, name and language, following the same pattern as
    /// the template updater but without severity or code.
    /// </summary>
    internal class DlpIdentifierUpdater : IDisposable
    {
        private readonly SqlCommand m_sqlCmd;

        public DlpIdentifierUpdater(SqlConnection conn)
        {
            // No change when an identical row exists. Otherwise a matching GUID and language gets
            // the new name; failing that, a matching name and language gets the new GUID; failing
            // that, a new row is inserted.
            m_sqlCmd = new SqlCommand {
                Connection = conn,
                CommandType = CommandType.Text,
                CommandText = "IF NOT EXISTS (SELECT * FROM tb_DataLossPreventionIdentifier WITH(NOLOCK) WHERE Guid = @guid AND Name = @name AND Language = @language) BEGIN IF EXISTS (SELECT * FROM tb_DataLossPreventionIdentifier WITH(NOLOCK) WHERE Guid = @guid AND Language = @language) UPDATE tb_DataLossPreventionIdentifier SET Name = @name WHERE Guid = @guid ELSE IF EXISTS (SELECT * FROM tb_DataLossPreventionIdentifier WITH(NOLOCK) WHERE Name = @name AND Language = @language) UPDATE tb_DataLossPreventionIdentifier SET Guid = @guid WHERE Name = @name ELSE INSERT INTO tb_DataLossPreventionIdentifier VALUES(@guid, @name, @language) END"
            };
            m_sqlCmd.Parameters.Add(new SqlParameter("@guid", SqlDbType.VarChar, 36));
            m_sqlCmd.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar, 256));
            m_sqlCmd.Parameters.Add(new SqlParameter("@language", SqlDbType.VarChar, 10));
        }

        /// <summary>
        /// Assigns the three values and runs the batch; exceptions reach the caller.
        /// </summary>
        public void Update(string strGuid, string strName, string strLanguage)
        {
            m_sqlCmd.Parameters["@guid"].Value = strGuid;
            m_sqlCmd.Parameters["@name"].Value = strName;
            m_sqlCmd.Parameters["@language"].Value = strLanguage;
            m_sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Disposes only the command; the connection stays with the caller.
        /// </summary>
        public void Dispose() => m_sqlCmd.Dispose();
    }

    /// <summary>
    /// Upserts the severity code per language: it inserts when the pair is absent and overwrites
    /// the code otherwise. DlpClcUpdater reads these codes when a template is written, so a
    /// template written before its mapping keeps code 4 until it is updated again.
    /// </summary>
    internal class SeverityMappingUpdater : IDisposable
    {
        private readonly SqlCommand m_sqlCmd;

        public SeverityMappingUpdater(SqlConnection conn)
        {
            m_sqlCmd = new SqlCommand {
                Connection = conn,
                CommandType = CommandType.Text,
                CommandText = "IF NOT EXISTS (SELECT * FROM tb_DataLossPreventionSeverityLocalizationMapping WITH(NOLOCK) WHERE Language = @language AND Severity = @severity) INSERT INTO tb_DataLossPreventionSeverityLocalizationMapping(Language, Severity, Code) values(@language, @severity, @code) ELSE UPDATE tb_DataLossPreventionSeverityLocalizationMapping SET Code = @code WHERE Language = @language AND Severity = @severity"
            };
            m_sqlCmd.Parameters.Add(new SqlParameter("@language", SqlDbType.VarChar, 10));
            m_sqlCmd.Parameters.Add(new SqlParameter("@severity", SqlDbType.NVarChar, 32));
            m_sqlCmd.Parameters.Add(new SqlParameter("@code", SqlDbType.Int));
        }

        /// <summary>
        /// Assigns language, severity and code and runs the batch; exceptions reach the caller.
        /// </summary>
        public void Update(string strLanguage, string strSeverity, int iCode)
        {
            m_sqlCmd.Parameters["@language"].Value = strLanguage;
            m_sqlCmd.Parameters["@severity"].Value = strSeverity;
            m_sqlCmd.Parameters["@code"].Value = iCode;
            m_sqlCmd.ExecuteNonQuery();
        }

        public void Dispose() => m_sqlCmd.Dispose();
    }

    /// <summary>
    /// Value holder for one compliance template; its properties match DlpClcUpdater.Update's
    /// arguments.
    /// </summary>
    internal struct DlpComplianceTemplate
    {
        string _guid;
        string _name;
        string _severity;
        string _language;

        public string Guid { get { return _guid; } set { _guid = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Severity { get { return _severity; } set { _severity = value; } }
        public string Language { get { return _language; } set { _language = value; } }
    }

    /// <summary>
    /// Value holder for one identifier; its properties match DlpIdentifierUpdater.Update's
    /// arguments.
    /// </summary>
    internal struct DlpIdentifier
    {
        string _guid;
        string _name;
        string _language;

        public string Guid { get { return _guid; } set { _guid = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Language { get { return _language; } set { _language = value; } }
    }

    /// <summary>
    /// Value holder for one language and severity pair with its numeric code; its properties match
    /// SeverityMappingUpdater.Update's arguments.
    /// </summary>
    internal struct SeverityMapping
    {
        string _language;
        string _severity;
        int _code;

        public string Language { get { return _language; } set { _language = value; } }
        public string Severity { get { return _severity; } set { _severity = value; } }
        public int Code { get { return _code; } set { _code = value; } }
    }
}

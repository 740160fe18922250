/*
 * Contract for installer file work: reading schema XML, running SQL against a database, editing
 * configuration values, unpacking zips and copying files to install folders. Results come back as
 * an Adapter or AdapterBase.
 */
using System.Xml;
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IFile
    {
        XmlDocument SaftReadSchemaFile(string xmlPath, string fileName, string fileDtdName);
        AdapterBase SqlExecute(string distPath, string readFile, string dbName, string regODBC, string dbUser, string dbPwd);
        /// <summary>
        /// The defaults are XPath expressions for the system configuration message node and its
        /// m_apiKey parameter, so callers usually pass only the two paths.
        /// </summary>
        Adapter GuaranteeSystemConfApiKey(string targetPath, string sourcePath, string szNode = "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']", string szApiKey = "/P[@Name='m_apiKey']");
        AdapterBase EditConf(string targetPath, string szNode, string szValue);
        AdapterBase ExtractFiles(string zipPath, string extractPath);
        AdapterBase InstallFileToDestination(string sourceDir, string destDir);
        AdapterBase InstallBravibexDmFileToDestination(string szDMServerDir, string szBRAVIBEXDir);
        AdapterBase InstallAcKeyFileToDestination(string sourceDir, string destDir);
        AdapterBase InstallUiFileToDestination(string sourceDir, string destDir);
    }
}

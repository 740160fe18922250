// Declared in no part: AlmeZo.CALLEDOR.Utilities.AzureUtility.StorageBlob, written from its callers
// (004 CmdHandler_CDT, 088 BackupUtility) over the NuGet package WindowsAzure.Storage. The parameterless
// form takes the storage account from SystemConfiguration.xml (m_strAzureStorageConnectionString); the
// account form takes its blob endpoint from there where that setting names one.
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace AlmeZo.CALLEDOR.Utilities.AzureUtility
{
    public class StorageBlob
    {
        private readonly CloudBlobClient m_client;
        private readonly string m_container;

        public StorageBlob()
        {
            var sysXml = new SystemConfigurationXmlWrapper(true);
            m_client = CloudStorageAccount.Parse(sysXml.GetValueByParameterName("m_strAzureStorageConnectionString")).CreateCloudBlobClient();
        }

        /// <summary>The account at Azure's endpoint, or at the BlobEndpoint that the console's storage setting
        /// (m_strAzureStorageConnectionString of SystemConfiguration.xml) names, e.g. an emulator's.</summary>
        public StorageBlob(string containerName, string account, string key)
        {
            var setting = new System.Data.Common.DbConnectionStringBuilder
                { ConnectionString = new SystemConfigurationXmlWrapper(true).GetValueByParameterName("m_strAzureStorageConnectionString") };
            object endpoint;
            m_client = setting.TryGetValue("BlobEndpoint", out endpoint)
                ? new CloudBlobClient(new Uri((string)endpoint), new StorageCredentials(account, key))
                : new CloudStorageAccount(new StorageCredentials(account, key), true).CreateCloudBlobClient();
            m_container = containerName;
        }

        private CloudBlobContainer Container(string name)
        {
            // Container names are lower case in Azure.
            return m_client.GetContainerReference((name ?? m_container).ToLowerInvariant());
        }

        public List<Uri> ListBlob(string containerName)
        {
            return Container(containerName).ListBlobs(null, true).Select(b => b.Uri).ToList();
        }

        public void DeleteAllBlob(string containerName)
        {
            foreach (var blob in Container(containerName).ListBlobs(null, true).OfType<CloudBlob>())
                blob.DeleteIfExists();
        }

        /// <summary>Uploads the file as the named block blob (replacing one of that name); returns its URI.</summary>
        public string UploadFile(string containerName, string blobName, string filePath)
        {
            var container = Container(containerName);
            container.CreateIfNotExists();
            var blob = container.GetBlockBlobReference(blobName);
            blob.UploadFromFile(filePath);
            return blob.Uri.ToString();
        }
    }
}

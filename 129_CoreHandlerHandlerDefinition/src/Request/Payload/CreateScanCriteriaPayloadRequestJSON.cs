/*
 * Carries the scan criteria of a scan request and turns them back into a name, a content string
 * and a hash id. File-based criteria arrive as `FileContentCriteria`. Its dictionary constructor
 * stores the content through `m_fileUtil.EncryptFileContentToBase64String`, and `GetCriteriaInfo`
 * reverses that with the matching decrypt call. Retro and registry criteria stay as raw JSON
 * tokens. Which member `GetCriteriaInfo` reads depends on the scan type: `fileContentCriteria` for
 * Ioc, Ioa and Edr, `retroCriteria` for Retro, `registryCriteria` for Registry. That member must
 * be set, or dereferencing it throws `NullReferenceException`.
 */
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Utility.CommandUtil;
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class CreateScanCriteriaPayloadRequestJson
    {
        /// <summary>
        /// Each instance builds its own helpers from `CommandUtilFactory` when it is constructed,
        /// including when it is created by deserialization.
        /// </summary>
        private readonly IUploadedFileUtil m_fileUtil = CommandUtilFactory.CreateUploadedFileUtil();
        private readonly IScanCriteriaUtil m_scanCriteriaUtil = CommandUtilFactory.CreateScanCriteriaUtil();

        public class FileContentCriteria
        {
            [JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
            public string criteriaHashId { get; set; }
            [JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
            public string base64EncodedContent { get; set; }            
            [JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
            public string fileName { get; set; }

            /// <summary>
            /// The nested class cannot reach the outer instance's fields, so it creates its own
            /// uploaded-file helper.
            /// </summary>
            private IUploadedFileUtil m_fileUtil = CommandUtilFactory.CreateUploadedFileUtil();

            public FileContentCriteria() { }

            /// <summary>
            /// Reads the dictionary keys `criteriaContent`, `criteriaHashId` and `criteriaName`.
            /// `criteriaName` is stored as `fileName`, and the content is kept only in its base64
            /// form.
            /// </summary>
            public FileContentCriteria(ParmDictionary scanCriteriaDic)
            {
                string content = scanCriteriaDic.GetString("criteriaContent");
                criteriaHashId = scanCriteriaDic.GetString("criteriaHashId");
                fileName = scanCriteriaDic.GetString("criteriaName");
                base64EncodedContent = m_fileUtil.EncryptFileContentToBase64String(content);
            }
        }

        /// <summary>
        /// `NullValueHandling.Ignore` leaves the two unset criteria members out of the JSON, so a
        /// serialized request carries only the one that matches its scan type.
        /// </summary>
        [JsonProperty(Order = 11, NullValueHandling = NullValueHandling.Ignore)]
        public FileContentCriteria fileContentCriteria { get; set; }
        [JsonProperty(Order = 12, NullValueHandling = NullValueHandling.Ignore)]
        public JObject registryCriteria { get; set; }
        [JsonProperty(Order = 13, NullValueHandling = NullValueHandling.Ignore)]
        public JToken retroCriteria { get; set; }
        
        /// <summary>
        /// Runs three parallel switches over the same scan types, one per output. An unsupported
        /// `scanType` throws `BaseApiError` in the first switch, before any output beyond the empty
        /// name is set.
        /// </summary>
        public void GetCriteriaInfo(int scanType, out string criteriaName, out string criteriaContent, out string criteriaHashId)
        {
            criteriaName = string.Empty;
            switch (scanType)
            {
                case (int)ScanType.Ioc:
                case (int)ScanType.Ioa:
                case (int)ScanType.Edr:
                    criteriaName = fileContentCriteria.fileName;
                    break;
                case (int)ScanType.Retro:
                    criteriaName = "retro";
                    break;
                case (int)ScanType.Registry:
                    criteriaName = "registry";
                    break;
                default:
                    throw new BaseApiError(CMEFErrorCode.GetScanCriteriaFailed, string.Format("Fail to get scan criteria. [scanType={0}]", scanType));
            }

            criteriaContent = string.Empty;
            switch (scanType)
            {
                case (int)ScanType.Ioc:
                case (int)ScanType.Ioa:
                case (int)ScanType.Edr:
                    criteriaContent = m_fileUtil.DecryptFileContentFromBase64String(fileContentCriteria.base64EncodedContent);
                    break;
                case (int)ScanType.Retro:
                    // `JToken.ToString()` produces indented JSON. Inputs that differ only in
                    // whitespace therefore give the same content text, while a different property
                    // order gives different text.
                    criteriaContent = retroCriteria.ToString();
                    break;
                case (int)ScanType.Registry:
                    criteriaContent = registryCriteria.ToString();
                    break;
                default:
                    throw new BaseApiError(CMEFErrorCode.GetScanCriteriaFailed, string.Format("Fail to get scan criteria. [scanType={0}]", scanType));
            }

            criteriaHashId = string.Empty;
            switch (scanType)
            {
                case (int)ScanType.Ioc:
                case (int)ScanType.Ioa:
                case (int)ScanType.Edr:
                    criteriaHashId = fileContentCriteria.criteriaHashId;
                    break;
                case (int)ScanType.Retro:
                    // Retro and registry hash ids are computed from the same JSON text returned as
                    // content and lowercased, so equal criteria text always yields the same id.
                    // File-based types instead return the hash id supplied with the file.
                    criteriaHashId = m_scanCriteriaUtil.GenerateScanCriteriaHashId(retroCriteria.ToString()).ToLower();
                    break;
                case (int)ScanType.Registry:
                    criteriaHashId = m_scanCriteriaUtil.GenerateScanCriteriaHashId(registryCriteria.ToString()).ToLower();
                    break;
                default:
                    throw new BaseApiError(CMEFErrorCode.GetScanCriteriaFailed, string.Format("Fail to get scan criteria. [scanType={0}]", scanType));
            }
        }
    }
}

/*
 * Request models that Newtonsoft.Json fills from client JSON and that validation attributes check
 * before the database utilities use them. Properties marked JsonIgnore are never read from JSON,
 * so server code must set them; examples are FileHashIDs, UploadedBy and UploadedFrom. The hash-ID
 * length (160/8)*2 works out to 40 characters and applies both to single IDs and to every item of
 * the ID lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// Paging, sorting and filtering input for GetFilingCabinet. Without any JSON values it asks
    /// for page 1 of 10 rows, sorted by FileAddedDatetime in DESC order.
    /// </summary>
    public class FilingCabinetParam
    {
        /// <summary>
        /// Starts as an empty array rather than null, so code that reads the list before JSON sets
        /// it sees zero items.
        /// </summary>
        private string[] m_FileHashIDList = new List<string>().ToArray();
        [JsonProperty(PropertyName = "FileHashIDList")]
        [CollectionValidation(ValidationType = typeof(string), MaximumLength = (int)(160/8) *2, MinimumLength = (int)(160/8) *2)]
        public string[] FileHashIDList
        {
            get
            {
                return m_FileHashIDList;
            }
            set
            {
                m_FileHashIDList = value;
            }
        }


        /// <summary>
        /// Passed to the query procedures as one string. While it stays empty they send NULL, which
        /// applies no hash filter.
        /// </summary>
        private string m_FileHashIDs = String.Empty;
        [JsonIgnore]
        public string FileHashIDs
        {
            get
            {
                return m_FileHashIDs;
            }
            set
            {
                m_FileHashIDs = value;
            }
        }

        private string m_FuzzyMatchString = String.Empty;
        [JsonProperty(PropertyName = "FuzzyMatchString")]
        public string FuzzyMatchString
        {
            get
            {
                return m_FuzzyMatchString;
            }
            set
            {
                m_FuzzyMatchString = value;
            }
        }

        /// <summary>
        /// Range allows values from 0 to int.MaxValue, so only negative values fail validation;
        /// PageNumber follows the same rule.
        /// </summary>
        private int m_PageSize = 10;
        [JsonProperty(PropertyName = "PageSize")]
        [Range(0, int.MaxValue)]
        public int PageSize
        {
            get
            {
                return m_PageSize;
            }
            set
            {
                m_PageSize = value;
            }
        }

        private int m_PageNumber = 1;
        [JsonProperty(PropertyName = "PageNumber")]
        [Range(0, int.MaxValue)]
        public int PageNumber
        {
            get
            {
                return m_PageNumber;
            }
            set
            {
                m_PageNumber = value;
            }
        }

        /// <summary>
        /// Sent to the procedures as the enum's integer value.
        /// </summary>
        private IOCFileDataColumn m_SortingColumn = IOCFileDataColumn.FileAddedDatetime;
        [JsonProperty(PropertyName = "SortingColumn")]
        public IOCFileDataColumn SortingColumn
        {
            get
            {
                return m_SortingColumn;
            }
            set
            {
                m_SortingColumn = value;
            }
        }

        private DataSortingDirection m_SortingDirection = DataSortingDirection.DESC;
        [JsonProperty(PropertyName = "SortingDirection")]
        public DataSortingDirection SortingDirection
        {
            get
            {
                return m_SortingDirection;
            }
            set
            {
                m_SortingDirection = value;
            }
        }
    }

    /// <summary>
    /// Wraps a list of files to upload; the list starts empty rather than null.
    /// </summary>
    public class FileUploadedListParam
    {
        private List<FileParam> m_FileUploadedList = new List<FileParam>();
        [JsonProperty(PropertyName = "FileUploadedList")]
        public List<FileParam> FileUploadedList
        {
            get
            {
                return m_FileUploadedList;
            }
            set
            {
                m_FileUploadedList = value;
            }
        }
    }

    /// <summary>
    /// Input for AddFile. Only FileName and FileContentBase64 come from JSON; every other property
    /// keeps its default until server code sets it, and UploadedFrom defaults to RequestFrom.API.
    /// </summary>
    public class FileParam
    {
        private string m_FileHashID = String.Empty;
        [JsonIgnore]
        public string FileHashID
        {
            get
            {
                return m_FileHashID;
            }
            set
            {
                m_FileHashID = value;
            }
        }

        /// <summary>
        /// The 256-character limit matches the size given to the FileName parameter in the OpenIOC
        /// AddFile call.
        /// </summary>
        private string m_FileName = String.Empty;
        [JsonProperty(PropertyName = "FileName")]
        [Required]
        [StringLength(256)]
        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        private string m_FileContent_BASE64 = String.Empty;
        /// <summary>
        /// The JSON key is FileContentBase64, without the underscore that the property name has.
        /// </summary>
        [JsonProperty(PropertyName = "FileContentBase64")]
        [Required]
        public string FileContent_BASE64
        {
            get
            {
                return m_FileContent_BASE64;
            }
            set
            {
                m_FileContent_BASE64 = value;
            }
        }

        private RequestFrom m_UploadedFrom = RequestFrom.API;
        [JsonIgnore]
        public RequestFrom UploadedFrom
        {
            get
            {
                return m_UploadedFrom;
            }
            set
            {
                m_UploadedFrom = value;
            }
        }

        private string m_UploadedBy = String.Empty;
        [JsonIgnore]
        public string UploadedBy
        {
            get
            {
                return m_UploadedBy;
            }
            set
            {
                m_UploadedBy = value;
            }
        }

        /// <summary>
        /// Only the STIX AddFile sends Title. Only the OpenIOC AddFile sends ShortDesc, as NULL
        /// when empty and cut to 1024 characters otherwise.
        /// </summary>
        private string m_Title = String.Empty;
        [JsonIgnore]
        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
            }
        }

        private string m_ShortDesc = String.Empty;
        [JsonIgnore]
        public string ShortDesc
        {
            get
            {
                return m_ShortDesc;
            }
            set
            {
                m_ShortDesc = value;
            }
        }

        private bool m_IsPassValidation = true;
        [JsonIgnore]
        public bool IsPassValidation
        {
            get
            {
                return m_IsPassValidation;
            }
            set
            {
                m_IsPassValidation = value;
            }
        }

    }

    /// <summary>
    /// The ID must be exactly 40 characters, since StringLength gets the same value as its maximum
    /// and minimum, and Required rejects a missing value.
    /// </summary>
    public class FileDownloadedParam
    {
        private string m_FileHashID = String.Empty;
        [JsonProperty(PropertyName = "FileHashID")]
        [Required]
        [StringLength((int)(160/8) *2, MinimumLength = (int)(160/8) *2)]
        public string FileHashID
        {
            get
            {
                return m_FileHashID;
            }
            set
            {
                m_FileHashID = value;
            }
        }
    }

    /// <summary>
    /// Applies the same 40-character rule per item as FilingCabinetParam.FileHashIDList, but
    /// IsRequired is set here and the collection is a List rather than an array.
    /// </summary>
    public class FileHashIDListParam
    {
        private List<string> m_FileHashIDList = new List<string>(); 
        [JsonProperty(PropertyName = "FileHashIDList")]
        [CollectionValidation(IsRequired = true, ValidationType = typeof(string), MaximumLength = (int)(160/8) *2, MinimumLength = (int)(160/8) *2)]
        public List<string> FileHashIDList
        {
            get
            {
                return m_FileHashIDList;
            }
            set
            {
                m_FileHashIDList = value;
            }
        }
    }
}

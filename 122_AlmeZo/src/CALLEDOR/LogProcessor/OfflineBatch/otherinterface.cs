

/*
 * Enumerates codes for destination formats, TMIA lookup key kinds, threat intelligence rating and
 * type, and TMIA lookup status.
 */
using AlmeZo.CALLEDOR.LogProcessor.InsertAction;


namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
	public enum CCCA_DEST
	{
		SLF_CCCA_DEST_FORMAT_IP_DOMAIN = 0,
		SLF_CCCA_DEST_FORMAT_IP_DOMAIN_PORT = 1,
		SLF_CCCA_DEST_FORMAT_URL = 2,
		SLF_CCCA_DEST_FORMAT_EMAIL = 3,
		SLF_CCCA_DEST_INVALID = 4,
	};

	//  TMIA
	public enum TMIA_Type
	{
		/// <summary>
		/// These values are passed as the iType argument of fnType_TMIA_lookupCnCDB.
		/// </summary>
		TMIA_kURL = 0,
		TMIA_kEMail = 1,
	};
    public enum ThreatIntelligenceInfoRating
    {
        Low = 0,
        Medium = 1,
        High = 2
    };

    public enum ThreatIntelligenceInfoType
    {
        Archived = 0,
        Static = 1,
        Dynamic = 2
    };

	internal enum TMIA_LookUpStatus
	{
		/// <summary>
		/// Zero is the unprocessed starting value.
		/// </summary>
		STATUS_UNPROCESSED = 0,
		STATUS_OK = 1,
		STATUS_NO_RESULT = 2,
		STATUS_INVALID_KEY = 3,
		STATUS_JSON_ERROR = 4,
		STATUS_ENGINE_ERROR = 5,
		STATUS_UNKNOWN_ERROR = 6
	};


}

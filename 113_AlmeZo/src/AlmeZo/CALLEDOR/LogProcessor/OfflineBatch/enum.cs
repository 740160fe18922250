// The migration tool uses the enum
namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    public enum TMIA_Type
    {
        TMIA_kURL = 0,
        TMIA_kEMail = 1,
    }

    /// <summary>
    /// Numeric order matters. IsAPTCnC rejects any value at or above SLF_CCCA_DEST_INVALID (4), and
    /// the migration tool builds these numbers from database strings.
    /// </summary>
    public enum CCCA_DEST
    {
        SLF_CCCA_DEST_FORMAT_IP_DOMAIN = 0,
        SLF_CCCA_DEST_FORMAT_IP_DOMAIN_PORT,
        SLF_CCCA_DEST_FORMAT_URL,
        SLF_CCCA_DEST_FORMAT_EMAIL,
        SLF_CCCA_DEST_INVALID,
    }

    enum TMIA_LookUpStatus
    {
		STATUS_UNPROCESSED,
		STATUS_OK,
		STATUS_NO_RESULT,
		STATUS_INVALID_KEY,
		STATUS_JSON_ERROR,
		STATUS_ENGINE_ERROR,
		STATUS_UNKNOWN_ERROR
	}
}

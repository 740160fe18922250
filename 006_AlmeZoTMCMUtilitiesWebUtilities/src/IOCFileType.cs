namespace AlmeZo.TMCM.Utilities.WebUtilities
{
	public enum IOCFileType
	{
		/// <summary>
		/// Values start at 1, and the members after it count upward from that.
		/// </summary>
		OpenIOC = 1,
		STIX,
		YARA,
		// the name 099's STIXDataService uses
		STIXV1 = STIX
	}
}

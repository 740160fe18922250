namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// This class is used to convert network addresses.
    /// </summary>
    internal interface INetworkUtil
    {
        /// <summary>
        /// Convert an IP string to int
        /// </summary>
        /// <param name="addr">IP string</param>
        /// <returns>IP int</returns>
        long IPv4StrToInt(string addr);

        /// <summary>
        /// Convert an int to IP string
        /// </summary>
        /// <param name="address">IP int</param>
        /// <returns>IP string</returns>
        string IPv4IntToStr(long address);
    }
}

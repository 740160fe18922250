namespace TicAgent4MDR
{
    public enum ValidateMsgType
    {
        /// <summary>
        /// Success is 0, so an unset value reads as Success.
        /// </summary>
        Success = 0,
        NotRegistry,
        NetworkError,
        UnknownError,
        LUWAK_MSG_SUCCESS = Success // the name LogSender reads Success by
    }
}

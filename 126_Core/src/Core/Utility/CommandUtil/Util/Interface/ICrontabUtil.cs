namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// Turns a repeat type and a repeat value into a Cm cron expression string.
    /// </summary>
    public interface ICrontabUtil
    {
        string Convert2CmCronExpression(int repeatType, string repeatValue);
    }
}

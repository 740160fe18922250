/*
 * Turns a colon-separated schedule value into a five-field cron string (minute hour day-of-month
 * month weekday), choosing the field layout from a numeric repeat type. Malformed values and
 * unknown types are rejected with a BaseApiError carrying E_COMMON_INCORRECT_PARMS.
 */
using System;
using log4net;
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    public class CrontabUtil : ICrontabUtil
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public string Convert2CmCronExpression(int repeatType, string repeatValue)
        {
            m_log.Debug(">>");

            string cronExpression = string.Empty;

            // An empty repeatValue yields one empty part, which fails the parse check below and
            // throws.
            string[] buffer = repeatValue.Split(new char[] { ':' });
            int length = buffer.Length;

            // for check
            if (length > 4)
            {
                throw new BaseApiError(CMEFErrorCode.E_COMMON_INCORRECT_PARMS, "Incorrect Parms - Wrong repeat value.");
            }
            int number;
            for (int i = 0; i < length; ++i)
            {
                // Each part must be at most two characters and parse as an int, but the original
                // text goes into the cron string, not the parsed number, so "08" stays "08".
                if (buffer[i].Length > 2 || !int.TryParse(buffer[i], out number))
                {
                    throw new BaseApiError(CMEFErrorCode.E_COMMON_INCORRECT_PARMS, "Incorrect Parms - Wrong repeat value.");
                }
            }

            switch (repeatType)
            {
                case 3:
                    // daily, e.g. HH:mm
                    cronExpression = string.Format("{0} {1} * * *", buffer[1], buffer[0]);
                    break;
                case 6:
                    // weekly, e.g. WeekDay:HH:mm
                    cronExpression = string.Format("{0} {1} * * {2}", buffer[2], buffer[1], buffer[0]);
                    break;
                case 2:
                    // monthly, e.g. DD:HH:mm
                    cronExpression = string.Format("{0} {1} {2} * *", buffer[2], buffer[1], buffer[0]);
                    break;
            }
            // Any repeatType other than 3, 6 or 2 leaves the expression empty and ends up here.
            if (string.IsNullOrEmpty(cronExpression))
            {
                throw new BaseApiError(CMEFErrorCode.E_COMMON_INCORRECT_PARMS, string.Format("Incorrect Parms - [repeatType={0}][repeatValue={1}].", repeatType, repeatValue));
            }

            return cronExpression;
        }
    }
}

/*
 * Repeat intervals; WEEKLY is 6, after MINUTELY, so the numbers are not in size order.
 */
using System;

namespace Core.Common.CommonDefinition.Type
{
    public enum RepeatType
    {
        YEARLY = 1,
        MONTHLY = 2,
        DAILY = 3,
        HOURLY = 4,
        MINUTELY = 5,
        WEEKLY = 6,
    }
}

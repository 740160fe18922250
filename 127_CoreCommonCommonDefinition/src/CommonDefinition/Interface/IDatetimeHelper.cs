/*
 * Contract for turning a Unix timestamp, given as a double, into a DateTime.
 */
using System;

namespace CommonDefinition.Interface
{
    public interface IDatetimeHelper
    {
        DateTime UnixTimeStampToDateTime(double unixTimeStamp);
    }
}

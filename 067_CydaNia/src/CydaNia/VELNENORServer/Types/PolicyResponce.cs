/*
 * Pairs a GroupID string with a non-nullable DateTime that defaults to DateTime.MinValue.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class PolicyResponce
    {
        public string GroupID;
        public DateTime modTimeStamp;
    }
}

/*
 * Carries five string fields for a key request, with nothing here that checks or encodes them.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class CommKeyRequest
    {
        public String CommKeyVersion;
        public String CommKeyType;
        public String KnownValue;
        public String KeyingBytes;
        public String IVBytes;
    }
}

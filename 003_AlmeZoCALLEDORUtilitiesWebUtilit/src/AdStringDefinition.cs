/*
 * Shared directory strings: LDAP and GC path prefixes, DN component prefixes, schema class names
 * and two type labels.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public static class AdStringDefinition
    {

        /// <summary>
        /// These are writable static fields rather than constants, so any assignment changes the
        /// value every reader sees.
        /// </summary>
        public static string STR_LDAP_PREFIX = "LDAP://";
        public static string STR_GC_PREFIX = "GC://";
        public static string STR_DC_PREFIX = "DC=";
        public static string STR_OU_PREFIX = "OU=";
        public static string STR_CN_PREFIX = "CN=";

        public static string STR_CON_SCHEMANAME = "container";
        public static string STR_OU_SCHEMANAME = "organizationalUnit";
        public static string STR_BUILTIN_SCHEMANAME = "builtinDomain";
        public static string STR_COMPUTER_SCHEMANAME = "computer";

        public static string STR_TYPE_DOMAIN = "domain";
        public static string STR_TYPE_OU = "ou";
    }
}

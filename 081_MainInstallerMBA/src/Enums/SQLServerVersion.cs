/*
 * Holds SQL Server version numbers as doubles, so 2008 R2 at 10.5 sorts between 2008 (10.0) and
 * 2012 (11.0).
 */
namespace MainInstallerMBA.Enums
{
    public static class SQLServerVersion
    {
        public const double SQL_SERVER_2008R2 = 10.5;
        public const double SQL_SERVER_2008 = 10.0;
        public const double SQL_SERVER_2012 = 11.0;
        public const double SQL_SERVER_2014 = 12.0;
        public const double SQL_SERVER_2016 = 13.0;
        public const double SQL_SERVER_2017 = 14.0;
    }
}

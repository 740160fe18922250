using System;

namespace Core.Common.CommonDefinition.Type
{
    /// <summary>
    /// Stored as numbers; UNKNOWN is -1, and RETRO takes 0.
    /// </summary>
    public enum ScanType
    {
        UNKNOWN = -1,
        RETRO = 0,
        WINDOWS_REGISTRY = 1,
        YARA = 2,
        IOC = 3,
        HUNTING = 4,
        SWEEPING = 5,
        DISKSCAN = 6,
        LOG = 7,
        INSTALL = 8,
        UNINSTALL = 9,
        PIVOT_QUERY = 10,

        // Names 129 uses for these scan types
        Retro = RETRO, RetrospectiveScan = RETRO,
        Registry = WINDOWS_REGISTRY, RegistryScan = WINDOWS_REGISTRY,
        Ioa = YARA, FileContentScan = YARA,
        Ioc = IOC, SystemFileScan = IOC,
        Edr = DISKSCAN, ServerFileScan = DISKSCAN,
        // Names 132's audit handlers use, one for each scan type 129 takes: RETRO is the RCA (sCloudProcessor's RCA task sends 0)
        BOOT_UP_SCAN = Retro, DAILY_SCAN = Registry, WEEKLY_SCAN = Ioa, MONTHLY_SCAN = Ioc, USER_DEFINED_SCAN = Edr,

    }
}

/*
 * Signed installer state codes: negative members (-99, then -7 to -1) name failures, None is zero,
 * and positive members run from Initializing to RestartRequired.
 */
namespace MainInstallerMBA
{
    public enum ActionState
    {
        InstallFail = -99,
        InvalidUserInfo = -7,
        InvalidCmKeyBackupPath = -6,
        InvalidWebInfo = -5,
        InvalidActivationKey = -4,
        DiskSpaceNotEnough = -3,
        InstallPathInvliad = -2,
        EnvCheckFail = -1,
        None = 0,
        Initializing = 1,
        Planing = 2,
        Applying = 3,
        Cancelled = 4,
        Completed = 5,
        RestartRequired = 6,
    }
}

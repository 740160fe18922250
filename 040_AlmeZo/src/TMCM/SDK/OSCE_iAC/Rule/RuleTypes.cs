// Written from their caller (RuleDao's web <-> database conversion): the database numbers of a rule's
// type and method.
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public enum RuleType
    {
        UNKNOWN = -1,
        ALLOW = 0,
        BLOCK = 1,
        REPORT_ONLY = 2
    }

    public enum RuleMethodType
    {
        UNKNOWN = -1,
        CSS = 0,
        CERT = 1,
        SHA1 = 2,
        SHA256 = 3,
        PATH = 4,
        GRAY = 5
    }
}

/*
 * Lists three modes with no set values, so Import is 0, Create 1 and Update 2.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public enum RuleAgentFormatConvertMode
    {
        Import,
        Create,
        Update
    }
}

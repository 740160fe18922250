/*
 * Kinds of target; RESERVE is 0, so an unset value reads as RESERVE.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum TargetType
    {
        RESERVE = 0,
        META_TYPE = 1,
        META_CATEGORY = 2,
    }
}

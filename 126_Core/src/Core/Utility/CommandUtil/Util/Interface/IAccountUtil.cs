namespace Core.Utility.CommandUtil.Util.Interface
{
    using Core.Common.CommonDefinition.Error;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

    /// <summary>
    /// Hands back the super user's guid through an out parameter, with a CMEFErrorCode as status.
    /// </summary>
    public interface IAccountUtil
    {
        CMEFErrorCode GetSuperUserGuid(out string guid);
    }
}

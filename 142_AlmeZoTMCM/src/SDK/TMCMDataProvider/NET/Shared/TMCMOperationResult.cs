/*
 * A two-state result where failed is 0, so the default value is failed.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum TMCMOperationResult
    {
        failed,
		success
    }
}

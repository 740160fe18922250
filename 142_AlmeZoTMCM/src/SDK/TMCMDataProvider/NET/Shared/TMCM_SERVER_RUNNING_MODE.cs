/*
 * Server mode. ON_PREMISE and ENTERPRISE both equal 0, and SAAS is 1.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum TMCM_SERVER_RUNNING_MODE
    {
        ON_PREMISE,
        ENTERPRISE = ON_PREMISE,
        SAAS
    }
}

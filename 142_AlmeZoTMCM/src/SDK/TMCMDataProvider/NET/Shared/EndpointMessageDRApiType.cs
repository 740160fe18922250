/*
 * Selects which API request IEndpointMessageDRProvider.Reset prepares the dataset for.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum EndpointMessageDRApiType
    {
        CAS_SweepForEmailMessage,
        CAS_ImpactAssessment
    }
}

/*
 * Response carrying one integer status, serialized as {"status": n}.
 */
namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowMailStatusResultDataResponseJson : ResponseJson
    {
        public int status { get; set; }
        public V1TaskShowMailStatusResultDataResponseJson(int statusInput)
        {
            status = statusInput;
        }
    }
}

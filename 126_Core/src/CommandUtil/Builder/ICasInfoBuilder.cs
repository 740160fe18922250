/*
 * Single-method contract that returns the finished output JObject, as CasInfoBuilder does.
 */
namespace CommandUtil.Builder
{
    using Newtonsoft.Json.Linq;

    public interface ICasInfoBuilder
    {
        JObject Build();
    }
}

using Newtonsoft.Json.Linq;

namespace Core.Utility.Aggregator.Interface
{
    /// <summary>
    /// Looks up a token at a path inside a JSON object, working through the path recursively.
    /// </summary>
    public interface IResponseAggregatorHelper
    {
        /// <summary>
        /// 指定パスのトークンを取得する（再帰処理）
        /// </summary>
        /// <param name="path">pathValue</param>
        /// <param name="jsonObj">取得元</param>
        /// <param name="jsonToken">戻り値（JToken）</param>
        /// <returns>true：取得成功、false：取得失敗</returns>
        bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken);
    }
}

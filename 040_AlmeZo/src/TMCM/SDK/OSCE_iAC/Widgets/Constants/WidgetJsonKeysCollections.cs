/*
 * JSON key names for widget requests and responses: WidgetController reads start, end, top, RFKEY
 * and nameType from the parameters and wraps results under data and error.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants
{
    class WidgetJsonKeysCollections
    {
        public const string DATA_BODY = "data";
        public const string ERROR_BODY = "error";
        public const string DATA_BODY_ID = "id";
        public const string DATA_BODY_NAME = "name";
        public const string DATA_BODY_HITS = "hits";

        public const string PARAM_START = "start";
        public const string PARAM_END = "end";
        public const string PARAM_TOP = "top";
        public const string PARAM_SCOPE = "scope";
        public const string PARAM_RFKEY = "RFKEY";
        public const string PARAM_NAME_TYPE = "nameType";
    }
}

/*
 * Wrapper matching a reply's top-level PROXY_SETTING object, so that PostDataToOSCE can
 * deserialize the whole reply string at once.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
    using Newtonsoft.Json;

    public class ProxySettingObject
    {
        [JsonProperty(PropertyName = "PROXY_SETTING")]
        public ProxySetting Setting
        {
            get { return setting_; }
            set { setting_ = value; }
        }

        private ProxySetting setting_;
    }
}

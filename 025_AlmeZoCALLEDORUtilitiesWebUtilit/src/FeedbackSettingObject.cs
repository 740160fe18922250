/*
 * Wrapper whose single property takes the object under the top-level SPN_FEEDBACK_SETTING key, so
 * a whole reply deserializes into it at once.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
    using Newtonsoft.Json;

    public class FeedbackSettingObject
    {
        [JsonProperty(PropertyName = "SPN_FEEDBACK_SETTING")]
        public FeedbackSetting Setting
        {
            get { return setting_; }
            set { setting_ = value; }
        }

        private FeedbackSetting setting_;
    }
}

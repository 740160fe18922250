/*
 * Maps the feedback-setting fields of a JSON reply onto seven int properties through Json.NET,
 * each one a plain get/set over a private field with no validation. PostDataToOSCE fills it,
 * wrapped in FeedbackSettingObject, when a reply carries the SPN_FEEDBACK_SETTING key.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
    using Newtonsoft.Json;

    public class FeedbackSetting
    {
        /// <summary>
        /// Json.NET reads and writes these properties under the uppercase names in the attributes.
        /// The C# names can change freely, but the attribute strings must match the keys in the
        /// reply.
        /// </summary>
        [JsonProperty(PropertyName = "ENABLE_FEEDBACK")]
        public int EnableFeedback
        {
            get { return enableFeedback_; }
            set { enableFeedback_ = value; }
        }

        [JsonProperty(PropertyName = "INDUSTRY")]
        public int Industry
        {
            get { return industry_; }
            set { industry_ = value; }
        }

        [JsonProperty(PropertyName = "ENABLE_FILE_FEEDBACK")]
        public int EnableFileFeedback
        {
            get { return enableFileFeedback_; }
            set { enableFileFeedback_ = value; }
        }

        /// <summary>
        /// Both intervals are stored as the raw ints received, with no unit conversion or range
        /// check here.
        /// </summary>
        [JsonProperty(PropertyName = "FREQ_MIN_SINCE_LAST")]
        public int FeedbackInterval
        {
            get { return feedbackInterval_; }
            set { feedbackInterval_ = value; }
        }

        [JsonProperty(PropertyName = "FREQ_DETECT_SINCE_LAST")]
        public int DetectionInterval
        {
            get { return detectionInterval_; }
            set { detectionInterval_ = value; }
        }

        [JsonProperty(PropertyName = "ENABLE_LIMIT_BANDWIDTH")]
        public int EnableLimitBandwidth
        {
            get { return enableLimitBandwidth_; }
            set { enableLimitBandwidth_ = value; }
        }

        [JsonProperty(PropertyName = "LIMIT_BANDWIDTH")]
        public int LimitBandwidth
        {
            get { return limitBandwidth_; }
            set { limitBandwidth_ = value; }
        }

        /// <summary>
        /// A key absent from the JSON leaves its field at 0.
        /// </summary>
        private int enableFeedback_;
        private int industry_;
        private int enableFileFeedback_;
        private int feedbackInterval_;
        private int detectionInterval_;
        private int enableLimitBandwidth_;
        private int limitBandwidth_;
    }
}

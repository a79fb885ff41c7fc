using System;
using Newtonsoft.Json;

namespace SolriBex.Studio
{
    [Serializable]
    public struct BytesTrialResponse
    {
        [JsonProperty("account_id")]
        public int AccountId;
        /// <summary>
        /// Times stay as raw strings here; a missing key leaves them null.
        /// </summary>
        [JsonProperty("current_time")]
        public string CurrentTime;
        [JsonProperty("trial_ended_at")]
        public string TrialEndedAt;
        /// <summary>
        /// A missing numeric or boolean key leaves the struct default, 0 or false, not an error.
        /// </summary>
        [JsonProperty("trial_countdown")]
        public int TrialCountdown;
        [JsonProperty("original_token_id")]
        public int OriginalTokenId;
        [JsonProperty("original_token_symbol")]
        public string OriginalTokenSymbol;
        [JsonProperty("is_trial_finished")]
        public bool IsTrialFinished;
        [JsonProperty("is_start_dialogue_displayed")]
        public bool IsStartDialogueDisplayed;
        [JsonProperty("is_end_dialogue_displayed")]
        public bool IsEndDialogueDisplayed;
    }
}

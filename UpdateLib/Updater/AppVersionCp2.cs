/*
 * Maps the install server's update-info JSON onto properties through the JsonProperty names. Only
 * PromptInCp1 is read, deciding whether the Cp2 ribbon icon is shown as normal or hidden; booleans
 * missing from the JSON stay false.
 */
using Newtonsoft.Json;

namespace UpdateLib.Updater
{
    public class AppVersionCp2
    {
        [JsonProperty("latestVersion")]
        public string LatestVersion { get; set; }

        [JsonProperty("promptRestart")]
        public bool PromptRestart { get; set; }

        [JsonProperty("promptReleaseNote")]
        public bool PromptReleaseNote { get; set; }

        [JsonProperty("updateMsi")]
        public string UpdateMsi { get; set; }

        [JsonProperty("updateMsi32")]
        public string UpdateMsi32 { get; set; }

        [JsonProperty("releaseNoteUrl")]
        public string ReleaseNoteUrl { get; set; }

        [JsonProperty("promptInCp1")]
        public bool PromptInCp1 { get; set; }
    }
}

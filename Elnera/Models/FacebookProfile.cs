/*
 * Newtonsoft.Json shapes for a Facebook profile; JsonProperty maps the snake_case keys, and the
 * picture URL sits nested as picture.data.url.
 */
using Newtonsoft.Json;

namespace Elnera.Models
{
    /// <summary>
    /// The Facebook client's user data JSON.
    /// </summary>
    public class FacebookProfile
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("picture")]
        public FacebookPicture Picture { get; set; }
    }

    /// <summary>
    /// Where the JSON has no picture object, Picture stays null, so reading its URL needs null
    /// checks.
    /// </summary>
    public class FacebookPicture
    {
        [JsonProperty("data")]
        public FacebookPictureData Data { get; set; }
    }

    public class FacebookPictureData
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}

namespace Elnera.Models
{
    /// <summary>
    /// The profile a social sign-in returned, with its network's look.
    /// </summary>
    public class NetworkAuthData
    {
        public string Id { get; set; }
        public string Logo { get; set; }
        public string Foreground { get; set; }
        public string Background { get; set; }
        public string Picture { get; set; }
        public string Name { get; set; }
    }
}

namespace Elnera.Models
{
    /// <summary>
    /// How a social sign-in network is shown.
    /// </summary>
    public class AuthNetwork
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Foreground { get; set; }
        public string Background { get; set; }
    }
}

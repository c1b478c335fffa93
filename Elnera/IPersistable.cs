namespace Elnera
{
    /// <summary>
    /// A row that ElneraDatabase stores: its own key and the key the server knows it by.
    /// </summary>
    public interface IPersistable
    {
        int internal_id { get; set; }
        int server_id { get; set; }
    }
}

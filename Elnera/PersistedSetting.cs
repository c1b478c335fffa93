/*
 * A name/value settings row keyed by an auto-increment internal_id; server_id is not stored as a
 * column.
 */
using SQLite;

namespace Elnera
{
    public class PersistedSetting:IPersistable
    {
        [PrimaryKey, AutoIncrement]
        public int internal_id{ get; set; }
        [Ignore]
        public int server_id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public PersistedSetting()
        {
        }
    }
}

using SQLite;

namespace ZalvaZo.Models
{
    public class LogResult
    {
        /// <summary>
        /// The primary key, which InsertOrReplace uses to overwrite.
        /// </summary>
        [PrimaryKey]
        public int id { get; set; }
        public int status { get; set; }
        public string response { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string balance { get; set; }
        public string txRef { get; set; }
        public string flwRef { get; set; }
        public string amount { get; set; }
    }
}

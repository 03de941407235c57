namespace ZalvaZo.Models
{
    public class Outbox
    {
        /// <summary>
        /// Outbox has no primary key; RestockDataBase replaces all rows.
        /// </summary>
        public string Message { get; set; }
        public int Status { get; set; }
        public string Type { get; set; }
    }
}

using System;

namespace ZalvaZo.Models
{
    public class History
    {
        /// <summary>
        /// History has no primary key, so rows are replaced or deleted only by query.
        /// </summary>
        public DateTime TransactionDate { get; set; }
        public string Amount { get; set; }
        public string Description { get; set; }
        public string final_bal { get; set; }
    }
}

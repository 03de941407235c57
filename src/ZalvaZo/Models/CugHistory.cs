using System.Collections.Generic;

namespace ZalvaZo.Models
{
    public class CugHistory
    {
        public List<Cug> HistoryList { get; set; }
        public string Message1 { get; set; }
        public string Message2 { get; set; }
        public string Pop { get; set; }
    }
}

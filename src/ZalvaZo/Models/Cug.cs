namespace ZalvaZo.Models
{
    public class Cug
    {
        public string Network { get; set; }
        public string Phone { get; set; }
        public string Status { get; set; }
    }
}

namespace ZalvaZo.Models
{
    public class Card
    {
        public string CardNo { get; set; }
        public string Pin { get; set; }
        public string Data1 { get; set; }
    }
}

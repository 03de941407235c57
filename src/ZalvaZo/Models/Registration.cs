namespace ZalvaZo.Models
{
    public class Registration
    {
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string ReferalId { get; set; }
        public string LeaderId { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Otp { get; set; }
        public string Sender { get; set; }
        public string TransactionPas { get; set; }
        public string TxRef { get; set; }
        public string FlwRef { get; set; }
        public string Amount { get; set; }
    }
}

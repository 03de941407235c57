namespace ZalvaZo.Models
{
    public class Profile
    {
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Response { get; set; }
    }
}

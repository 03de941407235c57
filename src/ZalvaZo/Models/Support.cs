using Xamarin.Forms;

namespace ZalvaZo.Models
{
    public class Support
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Green only for Status 1; any other value is red.
        /// </summary>
        public Color StatusColor => Status == 1 ? Color.Green : Color.Red;
    }
}

/*
 * Loads the signed-in user's profile as JSON from a web endpoint and fills the page's labels with
 * it, and sends the hardware back button to the home menu entry. The credentials stored on App are
 * URL-escaped into the query string, and a failed load shows a status message.
 */
using ZalvaZo.Models;
using ZalvaZo.ViewModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        public AccountPage()
        {
            InitializeComponent();
        }

        private async void LoadData(object sender, EventArgs e)
        {
            IsBusy = true;
            // Null credentials become empty strings, so escaping never receives null.
            string parameters = string.Format("username={0}&password={1}",
               Uri.EscapeDataString(App.Username ?? string.Empty),
               Uri.EscapeDataString(App.Password ?? string.Empty));
            string url = "https://www.mobileapi.example/loadprofile.php?" + parameters;

            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);

                // Any status other than OK leaves the fields unchanged and shows no message.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string content = await response.Content.ReadAsStringAsync();
                    Profile profile = JsonConvert.DeserializeObject<Profile>(content);

                    Username.Text = profile.Username;
                    Firstname.Text = profile.Firstname;
                    Lastname.Text = profile.Lastname;
                    Phone.Text = profile.Phone;
                    Email.Text = profile.Email;
                }
            }
            catch
            {
                // This also catches a JSON body that deserializes to null, which throws when its
                // fields are read.
                ProfileStatus.Text = "Unable to load profile";
            }
            IsBusy = false;
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });
            // Returning true consumes the press, so the default page pop never runs.
            return true;
        }
    }
}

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
            string Params = string.Format("username={0}&password={1}",
               Uri.EscapeDataString(App.Username ?? string.Empty),
               Uri.EscapeDataString(App.Password ?? string.Empty));
            string URL = "https://www.mobileapi.example/loadprofile.php?" + Params;

            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(URL);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string content = await response.Content.ReadAsStringAsync();
                    Profile pf = JsonConvert.DeserializeObject<Profile>(content);

                    Username.Text = pf.Username;
                    Firstname.Text = pf.Firstname;
                    Lastname.Text = pf.Lastname;
                    Phone.Text = pf.Phone;
                    Email.Text = pf.Email;
                }
            }
            catch
            {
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
            return true;
        }
    }
}

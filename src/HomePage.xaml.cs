/*
 * Home screen that bounces in, shows any stored notice in an alert and, after two seconds, fetches
 * a notice page, adding a fixed-height web view of it to DashboardScroll only when the reply body
 * is long enough. Each button pushes a service page onto the navigation stack, and the balance on
 * the root page is refreshed on every appearance and before opening airtime. Back presses ask for
 * confirmation before closing the app through a platform service.
 */
using ZalvaZo.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Created in the constructor but attached to DashboardScroll only by addScroll.
        /// </summary>
        private WebView noticeView;
        /// <summary>
        /// Null when the main page is not a MainPage, so Airtime_Clicked would then throw.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public HomePage()
        {
            InitializeComponent();          
            // Both calls are async void, so the animation and the delayed fetch run on without the
            // constructor waiting for them.
            bounce();
            noticeView = new WebView()
            { HeightRequest=40,
                Source = "https://mobileapi.topup.example/dashboard_scroll_notice.php"
            };
            addScroll();
        }
        public async void addScroll()
        {
            await Task.Delay(2000);    
        using(HttpClient client=new HttpClient())
            {
                try
                {
                    var response = await client.GetAsync("https://mobileapi.topup.example/dashboard_scroll_notice.php");
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var notice = await response.Content.ReadAsStringAsync();
                        if (notice != null)
                        {
                            // The body must have at least six characters: a five-character reply
                            // leaves the scroll hidden.
                            if (notice.Length > 5)
                            {
                                DashboardScroll.Children.Add(noticeView);
                                DashboardScroll.IsVisible = true;
                            }
                        }
                    }
                }
                catch
                {
                   
                }
            }
        }
        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 500, Easing.BounceOut);
            await this.ScaleTo(1, 500, Easing.BounceOut);
            try
            {
                // A null HomeNotice throws here, and the catch simply skips the alert.
                if (App.HomeNotice.Length > 2)
                {
                    await this.DisplayAlert("Notice", App.HomeNotice, "Ok");
                }
            }
            catch
            {

            }
        }       
        void Airtime_Clicked(object sender, EventArgs e)
        {
            RootPage.Balance();
            Navigation.PushAsync(new AirtimePage());
            
        }
        void Data_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DataPage());
        }
        void Cable_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TvSubPage());
        }
        void DISCO_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DISCOPage());
        }
        void SMS_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BulkSms());
        }
        void Waec_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WaecPage());
        }
        protected override bool OnBackButtonPressed()
        {
            // True is returned at once, so the default back action never runs, and the app closes
            // only if Yes is chosen.
            Device.BeginInvokeOnMainThread(async() =>
            {

                var res = await this.DisplayAlert("Exit", "Do you really want to exit?", "Yes", "No");
                if (res)
                {
                    DependencyService.Get<ICloseApplication>().closeApplication();
                }
            });

            return true;
        }   
       protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs again each time a pushed page is popped and this page reappears.
            App.RootPage.Balance();
        }
    }
}

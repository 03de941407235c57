/*
 * Application entry point that holds app-wide state in static properties, starts on a login page
 * inside a navigation stack, and refreshes data when the app sleeps or resumes. Refresh runs a
 * chain of view-model manager calls on a background task. It fetches news first, runs the
 * remaining calls only when the manager reports a connection, and then passes true or false to the
 * RefreshState callback on the main thread. A continuation disposes the task and the manager once
 * the work ends.
 */
using System;
using System.Threading.Tasks;
using ZalvaZo.DependencyInjections;
using ZalvaZo.Views;
using Xamarin.Forms;
using ZalvaZo.Local.Repositories;
using ZalvaZo.Models;
using Xamarin.Forms.Xaml;

namespace ZalvaZo
{
    public partial class App : Application
    {

        public static readonly string BaseUrl = @"http://app.example";

        /// <summary>
        /// Set by a page to learn whether a refresh found a connection; Refresh checks it for null
        /// before calling, so leaving it unset is allowed.
        /// </summary>
        public static Func<bool, Task> RefreshState { get; set; }

        /// <summary>
        /// Pages such as ActivateCug assign their own dialog method here, and each assignment
        /// replaces the previous one.
        /// </summary>
        internal static Action<string> Display { get; set; }

        public static MainPage RootPage { get; set; }

        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string Balance { get; set; }
        public static int UserId { get; set; }
        public static LoginRepository DbCon { get; } = new LoginRepository();
        public static string LogNotice { get; set; }
        public static string HomeNotice { get; set; }
        public static Registration RegData { get; set; }
        public static string SKey { get; set; }
        public static string Ref { get; set; }
        public static string Amount { get; set; }
        public static Card AtmCard { get; set; }
        public static string TxRef { get; set; }
        public static string FlwRef { get; set; }


        public App()
        {
            InitializeComponent();
            // Both flags are reset on every construction, overwriting any persisted values stored
            // under these keys.
            Current.Properties["RememberMe"] = 0;
            Current.Properties["IsStillFirstTime"] = 1;
            MainPage = new NavigationPage(new LoginPage());
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSleep()
        {
            Refresh();
        }

        protected override void OnResume()
        {
            Refresh();
        }

        public void Refresh()
        {
            var manager = ViewModelManager.Instance();
            var task =
                Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            // Each Wait blocks this background thread until its call finishes, so
                            // the steps run strictly in this order. An exception from any step
                            // ends the chain and is swallowed by the catch below, and RefreshState
                            // is then not called.
                            manager.GetNews().Wait();
                            if (manager.IsConnected)
                            {
                                manager.GetBonus().Wait();
                                manager.RestockDataBase().Wait();
                                manager.GetCugHistory().Wait();
                                manager.GetRequeryCode().Wait();
                                manager.GetMyDataBundle().Wait();
                                manager.DeleteOldHistoryDataBase().Wait();
                                manager.GetSupportPhone().Wait();

                                Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        if (RefreshState != null)
                                            await RefreshState(true);
                                    });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (RefreshState != null)
                                        await RefreshState(false);
                                });
                            }
                        }
                        catch
                        {
                        }
                    });
            // This runs whether the task completed or faulted, and the task has already finished
            // here, so it can be disposed.
            task.ContinueWith((refresh) =>
                {
                    if (refresh != null)
                        refresh.Dispose();

                    if (manager != null)
                        manager.Dispose(false);
                });
        }


    }
}

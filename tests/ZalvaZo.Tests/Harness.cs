extern alias server;
using System;
using System.IO;
using PhoneStub;
using server::WalletServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaZo.Tests
{
    /// <summary>
    /// The server's stand-in in this process, on the proxy address and CA file that tests/run.sh
    /// sets, and the app on the phone's stand-in, with its local database in a folder of the run.
    /// </summary>
    public static class Harness
    {
        private static readonly string SeedFile = Path.Combine(AppContext.BaseDirectory, "seed.json");
        public static readonly Proxy Server;
        public static int Quits;

        static Harness()
        {
            var proxy = Environment.GetEnvironmentVariable("HTTPS_PROXY") ?? throw new InvalidOperationException("run the tests with tests/run.sh");
            Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "home")).FullName);
            Server = new Proxy(new Uri(proxy).Port, Environment.GetEnvironmentVariable("SSL_CERT_FILE"), new Wallet(SeedFile));
            Phone.OnQuit = () => Quits++;
        }

        public static Wallet Wallet => Server.Wallet;

        /// <summary>A fresh server state and the app started anew on its sign-in page.</summary>
        public static string Start()
        {
            Server.Wallet = new Wallet(SeedFile);
            // A new launch has no notices yet.
            App.HomeNotice = App.LogNotice = null;
            return Phone.Start();
        }

        /// <summary>Runs the commands in order and returns the last screen.</summary>
        public static string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = Phone.Execute(command);
            return screen;
        }

        public static string SignIn(string username = "ada", string password = "ada-pass1")
        {
            return Do("type Username " + username, "type Password " + password, "click Sign in");
        }

        /// <summary>Starts the app and signs in, then opens a menu entry.</summary>
        public static string Open(string entry)
        {
            Start();
            SignIn();
            return Do("menu", "select " + entry);
        }
    }
}

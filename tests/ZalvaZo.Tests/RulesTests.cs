using System;
using System.Linq;
using EncryptionService;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalvaZo.DependencyInjections;
using ZalvaZo.Models;
using static ZalvaZo.Tests.Harness;

namespace ZalvaZo.Tests
{
    public class RulesTests
    {
        [Fact]
        public void PaymentEncodingDerivesTheKeyAndReadsTheServersData()
        {
            var encryption = new RavePaymentDataEncryption();
            // The key: the secret key without "FLWSECK-", its first 12 characters, then the last 12
            // hex characters of the MD5 of the whole secret key; the data: 3DES as openssl makes it.
            var key = encryption.GetEncryptionKey("FLWSECK-0123456789abcdef-X");
            Assert.Equal("0123456789ab8b7665a1ed2f", key);
            Assert.Equal("nZDdgbwae5s=", encryption.EncryptData(key, "1234"));
            Assert.Equal("1234", encryption.DecryptData("nZDdgbwae5s=", key));
            // A key without the prefix keeps its first 12 characters as they are.
            Assert.Equal("<PAYMENT_SEC", encryption.GetEncryptionKey("<PAYMENT_SECRET_KEY>").Substring(0, 12));

            Start();
            // Calls the server state directly, without the phone or the proxy.
            var (_, body) = Wallet.Handle("/generate_aref.php", "?username=ada&amount=2500");
            // The reference comes back encrypted under the key derived from the same secret, so
            // the app can read it.
            var reference = JObject.Parse(encryption.DecryptData((string)JObject.Parse(body)["response"], encryption.GetEncryptionKey("<PAYMENT_SECRET_KEY>")));
            Assert.Equal("2500", (string)reference["amount"]);
            Assert.StartsWith("ZZ-", (string)reference["txRef"]);
        }

        [Fact]
        public void ManagerIsNotConnectedWhenTheServerCannotBeReached()
        {
            Start();
            // The shared manager is disposed first, so connection state left by earlier tests does
            // not decide the result.
            ViewModelManager.Instance().Dispose(false);
            var manager = ViewModelManager.Instance();
            Server.Stop();
            try
            {
                // With no server, loading the news leaves the manager marked as not connected.
                manager.GetNews().Wait();
                Assert.False(manager.IsConnected);
            }
            finally
            {
                Server.Start();
            }
            manager.GetNews().Wait();
            Assert.True(manager.IsConnected);
            Assert.Equal("Transfers between wallets are now free.", App.HomeNotice);
            // Disposed again so later tests do not get this manager.
            manager.Dispose(false);
        }

        [Fact]
        public void OldHistoryIsDeletedAndRecentKept()
        {
            Start();
            // Cleared first, so Single sees only the two rows inserted here.
            LocalDb.database.DeleteAll<History>();
            // One row falls on each side of the cutoff: 31 days old is deleted and 29 days old is
            // kept.
            LocalDb.database.InsertAll(new[]
            {
                new History { TransactionDate = DateTime.Now.AddDays(-31), Description = "old" },
                new History { TransactionDate = DateTime.Now.AddDays(-29), Description = "recent" },
            });
            ViewModelManager.Instance().DeleteOldHistoryDataBase().Wait();
            Assert.Equal("recent", LocalDb.database.Table<History>().Single().Description);
        }
    }
}

using System.Linq;
using PhoneStub;
using Xunit;
using ZalvaZo.Models;
using static ZalvaZo.Tests.Harness;

namespace ZalvaZo.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Logging out and back in makes the app load the account from the server again.
        /// </summary>
        private static string SignInAgain(string password = "ada-pass1")
        {
            Do("menu", "select Log Out", "yes");
            return SignIn("ada", password);
        }

        [Fact]
        public void HomeShowsTheNewsAfterARefreshAndAsksBeforeExit()
        {
            Start();
            SignIn();
            // Sleep and resume trigger a refresh; the notice only shows on the next sign-in.
            Do("sleep", "resume");
            Assert.Contains("alert: Notice: Transfers between wallets are now free.", SignInAgain());

            // Quits is a shared static, so take the count before the exit.
            var quits = Quits;
            // The first "yes" closes the notice alert, and back on home asks before exiting.
            Assert.Contains("alert: Exit: Do you really want to exit?", Do("yes", "back"));
            Do("yes");
            Assert.Equal(quits + 1, Quits);
        }

        [Fact]
        public void MenuOpensEachPageAndLogsOut()
        {
            Start();
            SignIn();
            // Signing in stores exactly one login row, and its password is not kept as typed.
            var login = LocalDb.database.Table<LogResult>().Single();
            Assert.Equal("ada", login.username);
            Assert.NotEqual("ada-pass1", login.password);

            foreach (var (entry, shows) in new[] { ("Account", "-- Personal Info --"), ("Transfer", "== Transfer =="), ("Fund Wallet", "== Fund Wallet =="),
                ("Withdraw Cash", "== Withdraw =="), ("History", "== History =="), ("Chat with us", "== Support =="), ("CUG", "== Activate Cug =="),
                ("About", "== About =="), ("Home", "[airtime.png]") })
                Assert.Contains(shows, Do("menu", "select " + entry));

            Assert.Contains("alert: Logout: Do you really want to Logout?", Do("menu", "select Log Out"));
            Assert.Contains("[Sign in]", Do("yes"));
            // Logging out clears the stored login.
            Assert.Empty(LocalDb.database.Table<LogResult>());
        }

        [Fact]
        public void AccountUpdatesTheProfileAndPasswords()
        {
            Assert.Contains("entry Firstname: Ada", Open("Account"));
            Assert.Contains("Profile Updated Successfully", Do("type Firstname Adaeze", "click Update"));

            // The mismatch is rejected in the app, with no call to the server.
            Do("type Current_Password ada-pass1", "type New_Password new-pass", "type Confirm_Password other");
            Assert.Contains("Password and confirmation do not match", Do("click Password_btn"));
            Assert.Contains("Password Updated Successfully", Do("type Confirm_Password new-pass", "click Password_btn"));

            // 1357 is the seeded transaction password the other tests use.
            Do("type T_Current_Password 1357", "type T_New_Password 9999", "type T_Confirm_Password 9999");
            Assert.Contains("Password Updated Successfully", Do("click T_Password_btn"));

            // Signing in with the new password shows it changed on the server; the balance stays
            // at the seeded 50000.
            Assert.Contains("Balance: N50000", SignInAgain("new-pass"));
            Assert.Contains("entry Firstname: Adaeze", Do("menu", "select Account"));
        }

        [Fact]
        public void TransferMovesMoneyToAKnownReceiver()
        {
            Open("Transfer");
            // An unknown receiver keeps the Transfer button hidden.
            var screen = Do("type Receiver nobody", "click Validate");
            Assert.Contains("Receiver not found (red)", screen);
            Assert.DoesNotContain("[Transfer]", screen);

            Assert.Contains("Bayo Adeyemi (green)", Do("type Receiver bayo", "click Validate"));
            // 50000 - 700 = 49300 for the sender; the receiver goes from 300 to 1000.
            Assert.Contains("alert: Transfer: Transfer to bayo successful. Balance: N49300", Do("type Amount 700", "type Transaction_Psd 1357", "click Transfer"));
            Assert.Equal(49300, Wallet.BalanceOf("ada"));
            Assert.Equal(1000, Wallet.BalanceOf("bayo"));
        }

        [Fact]
        public void FundWalletByCardOnlyWhenPaidAndByBankNotice()
        {
            Open("Fund Wallet");
            var card = new[] { "type CardNo 5399000011112222", "type Mnth 09", "type Yr 29", "type Cvv 123", "type Pin 4321", "click Continue" };
            Do("type Amount 2000", "click Card");
            // While billing is unpaid the card is refused and nothing is credited.
            Assert.Contains("Payment not completed (red)", Do(card));

            Wallet.Billing.Paid = true;
            // "yes" closes what the failed attempt left open before the card details are entered
            // again.
            Assert.Contains("== Token ==", Do(card.Prepend("yes").ToArray()));
            var firstOtp = Wallet.Billing.LastOtp;
            // Resending issues a new token, so the first one must fail.
            Assert.Contains("Token Resent Successfully (green)", Do("click Resend"));
            Assert.Contains("Payment not completed", Do("type Otp " + firstOtp, "click Proceed"));
            // 50000 + 2000 = 52000.
            Assert.Contains("alert: Wallet funded with N2000. Balance: N52000", Do("yes", "type Otp " + Wallet.Billing.LastOtp, "click Proceed"));
            Assert.Equal(52000, Wallet.BalanceOf("ada"));

            // A bank deposit only notifies, so the balance stays at 52000 until it is reviewed.
            Do("yes", "back", "back", "click Bank deposit", "type Depositor Ada Okafor", "type Description TR-1", "type Amount 5000");
            Assert.Contains("Payment notification received; it will be reviewed (green)", Do("click Send"));
            Assert.Equal(52000, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void WithdrawNeedsTheTransactionPassword()
        {
            Open("Withdraw Cash");
            Assert.Contains("Invalid transaction password (red)", Do("type Amount 1000", "type Transaction_Psd 0000", "click Withdraw"));
            Assert.Contains("alert: Withdraw: Withdrawal to bank successful. Balance: N49000", Do("yes", "type Transaction_Psd 1357", "click Withdraw"));
            Assert.Equal(49000, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void HistoryListsTheTransactionsNewestFirst()
        {
            Start();
            SignIn();
            // Two purchases, then sleep and resume so the history reloads from the server.
            Do("click airtime.png", "pick Network Mtn", "type Amount 100", "type MobileNumber 0803", "click Buy", "yes");
            Do("type Amount 200", "type MobileNumber 0804", "click Buy", "yes", "back", "sleep", "resume");

            var rows = Do("menu", "select History").Split('\n').Where(line => line.StartsWith("- ")).ToList();
            Assert.Equal(2, rows.Count);
            Assert.StartsWith("- Mtn airtime for 0804 | N200", rows[0]);
            Assert.StartsWith("- Mtn airtime for 0803 | N100", rows[1]);
            Assert.Contains("Amount: 200", Do("select Mtn airtime for 0804"));
        }

        [Fact]
        public void SupportSendsAMessageThatComesBackAfterARefresh()
        {
            Assert.Contains("picker Department: (Select Department) {Accounts, Technical, General}", Open("Chat with us"));
            Assert.Contains("Enter a subject and a message (red)", Do("click Send"));
            Assert.Contains("Message sent; support will answer soon (green)", Do("pick Department Technical", "type Subject Card", "type Body My card failed", "click Send"));

            Do("sleep", "resume");
            SignInAgain();
            Assert.Contains("- Card | My card failed", Do("menu", "select Chat with us"));
        }

        [Fact]
        public void CugAddsANumberAsPending()
        {
            Start();
            SignIn();
            // With the server down the page must alert and leave no busy state. Restarting in
            // finally keeps later tests working.
            Server.Stop();
            try
            {
                Assert.Contains("alert: Failed to load, Check connection.", Do("menu", "select CUG"));
                Assert.DoesNotContain("(busy)", Do("yes"));
            }
            finally
            {
                Server.Start();
            }

            // Open restarts from the seed, so the CUG charge of 1000 is counted from 50000.
            var screen = Open("CUG");
            Assert.Contains("picker Networks: (Select Network) {Mtn, Airtel, Glo}", screen);
            Assert.Contains("CUG numbers call each other at the group rate.", screen);

            Assert.Contains("alert: CUG for 08051112222 on Airtel successful", Do("pick Networks Airtel", "type Phone 08051112222", "type TPassword 1357", "click Submit"));
            Assert.Equal(49000, Wallet.BalanceOf("ada"));
            Do("yes");
            SignInAgain();
            Assert.Contains("- Airtel | 08051112222 | Pending", Do("menu", "select CUG"));
        }

        [Fact]
        public void AboutOpensTheAddress()
        {
            Open("About");
            Do("click Learn more");
            // The button opens the address through the phone, which records it.
            Assert.Equal("https://xamarin.com/platform", Phone.LastOpened.ToString());
        }
    }
}

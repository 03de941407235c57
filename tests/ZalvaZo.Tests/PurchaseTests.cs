using Xunit;
using static ZalvaZo.Tests.Harness;

namespace ZalvaZo.Tests
{
    public class PurchaseTests
    {
        private static string Home(string username = "ada", string password = "ada-pass1")
        {
            Start();
            return SignIn(username, password);
        }

        [Fact]
        public void AirtimeIsBoughtWithinTheBalance()
        {
            // The second user holds 300, so a 400 purchase is refused and leaves the balance as it
            // was.
            Home("bayo", "bayo-pass2");
            var buy = new[] { "click airtime.png", "pick Network Glo", "type Amount 400", "type MobileNumber 08051112222", "click Buy" };
            Assert.Contains("Insufficient balance for Glo airtime for 08051112222 (red)", Do(buy));
            Assert.Equal(300, Wallet.BalanceOf("bayo"));

            // A fresh start; the default user has 50000, and 50000 - 400 = 49600.
            Home();
            Assert.Contains("alert: Glo airtime for 08051112222 successful. Balance: N49600", Do(buy));
            Assert.Equal(49600, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void DataPlansFollowTheNetwork()
        {
            Home();
            Assert.Contains("picker Network: (Select Network) {Airtel, Mtn, Glo, 9Mobile}", Do("click data.png"));
            // The plan list follows the chosen network.
            Assert.Contains("{500MB - N350, 1.5GB - N1100}", Do("pick Network 9Mobile"));
            Do("pick Network Mtn", "pick Amount 1GB - N500", "type MobileNumber 0803");
            // 50000 - 500 = 49500.
            Assert.Contains("alert: Mtn 1GB data for 0803 successful. Balance: N49500", Do("click Subscribe"));
            Assert.Equal(49500, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void CableValidatesTheSmartcardAndSubscribes()
        {
            Home();
            Assert.Contains("Customer Name: Amaka Obi (green)", Do("click tv.png", "pick Cable DSTv", "type SmartCardNo 1023456780", "click Validate"));
            // After a failed validation, Subscribe stays disabled until a card validates.
            Do("pick Cable GOTv", "pick Package GOtv Max - N4850", "type SmartCardNo 1111111111");
            var screen = Do("click Validate");
            Assert.Contains("Could not Validate (red)", screen);
            Assert.Contains("[Subscribe] (disabled)", screen);
            Assert.Contains("Customer Name: Chinedu Eze (green)", Do("type SmartCardNo 7023456789", "click Validate"));
            // 50000 - 4850 = 45150.
            Assert.Contains("alert: GOtv Max for Chinedu Eze (7023456789) successful. Balance: N45150", Do("click Subscribe"));
            Assert.Equal(45150, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void ElectricityValidatesTheMeterAndGivesAToken()
        {
            Home();
            Assert.Contains("picker Package: (Select Type) {Prepaid}", Do("click disco.png", "pick Distributor Kaduna Electric"));
            Do("pick Distributor Ikeja Electric", "pick Package Prepaid", "type Amount 3000", "type Phone 0803", "type Meter_No 10000000000");
            Assert.Contains("Could not Validate", Do("click Validate"));
            Assert.Contains("Funke Bello", Do("type Meter_No 61234567890", "click Validate"));
            // The token is five groups of four digits; 50000 - 3000 = 47000.
            Assert.Matches(@"alert: Electricity for Funke Bello \(61234567890\) successful, token (\d{4}-){4}\d{4}\. Balance: N47000", Do("click Subscribe"));
            Assert.Equal(47000, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void BulkSmsIsChargedPerNumber()
        {
            Home();
            // Numbers split on commas, with or without spaces, count as three.
            Do("click sms.png", "type Sender Ada", "type Mobilenumber 0803, 0804,0805", "type Message Meeting at 5");
            // 50000 - 49988 = 12, which is 4 for each of the 3 numbers.
            Assert.Contains("alert: SMS from Ada to 3 number(s) successful. Balance: N49988", Do("click Send"));
            Assert.Equal(49988, Wallet.BalanceOf("ada"));
        }

        [Fact]
        public void WaecPinsAreBoughtAndShown()
        {
            Home();
            var screen = Do("click school_cap.png", "type Pins 2", "type Email ada@mail.example", "click Buy");
            // Two pins cost 7000, which is 3500 each.
            Assert.Contains("2 WAEC pin(s) successful. Balance: N43000", screen);
            Assert.Matches(@"PIN \d{12} SERIAL WRN\d{9}\nPIN \d{12}", screen);
            Assert.Equal(43000, Wallet.BalanceOf("ada"));

            // A password with '+' and '&' reaches the server as it was typed.
            Home("chi", "chi+pass&3");
            // After one pin at 3500 this user is left with 6500, so they started with 10000.
            Assert.Contains("1 WAEC pin(s) successful. Balance: N6500", Do("click school_cap.png", "type Pins 1", "type Email chi@mail.example", "click Buy"));
        }
    }
}

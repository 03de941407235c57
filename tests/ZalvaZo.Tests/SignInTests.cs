using Xunit;
using static ZalvaZo.Tests.Harness;

namespace ZalvaZo.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInShowsTheBalanceOrTheServersMessage()
        {
            Start();
            // A failed sign-in must keep the sign-in button on screen.
            var screen = SignIn("ada", "wrong");
            Assert.Contains("Invalid username or password (red)", screen);
            Assert.Contains("[Sign in]", screen);

            screen = SignIn();
            Assert.Contains("toolbar: [Balance: N50000]", screen);
            Assert.Contains("[airtime.png]", screen);
        }

        /// <summary>
        /// Every field is filled except that username and confirmation vary, and the password is
        /// always cy-pass, which later sign-ins rely on.
        /// </summary>
        private static string Register(string username, string confirm)
        {
            return Do("type Username " + username, "type Firstname Cy", "type Lastname Udo", "type Email cy@mail.example",
                "type Phone 0809", "type ReferralId ada", "type Password cy-pass", "type ConfirmPassword " + confirm, "click Submit");
        }

        [Fact]
        public void SignUpWithAWalletCreatesTheUser()
        {
            Start();
            Assert.Contains("Pls fill all required field (red)", Do("click Sign up", "type Username cy", "click Submit"));
            Assert.Contains("Password does not match (red)", Register("cy", "other"));
            Register("cy", "cy-pass");
            // Transaction password 0000 is rejected; 1357 below is accepted.
            Assert.Contains("Invalid transaction password (red)", Do("click Wallet", "type Sender ada", "type TPassword 0000", "click Activate"));

            var screen = Do("type TPassword 1357", "click Activate");
            Assert.Contains("alert: Registration: Activation of cy successful", screen);
            Assert.Contains("Activation Successfull (green)", Do("yes"));
            // ada signs in with N50000 in the first test, so 47500 means 2500 was taken from the
            // sender's wallet for the activation.
            Assert.Equal(47500, Wallet.BalanceOf("ada"));
            Assert.Contains("Balance: N0", SignIn("cy", "cy-pass"));
        }

        [Fact]
        public void SignUpWithACardNeedsThePayment()
        {
            Start();
            Do("click Sign up");
            Register("dee", "cy-pass");
            // The pin 4321 encrypts to a pin block with a '+' in it.
            var card = new[] { "click Card", "type CardNo 5399000011112222", "type Mnth 09", "type Yr 29", "type Cvv 123", "type Pin 4321", "click Continue" };
            Assert.Contains("Payment not completed (red)", Do(card));

            Do("yes", "back");
            // Until this flag is set, the card path stops at "Payment not completed".
            Wallet.Billing.Paid = true;
            Assert.Contains("== Activation Token ==", Do(card));
            // A wrong OTP gives the same "Payment not completed" message as an unpaid card.
            Assert.Contains("Payment not completed", Do("type Otp 000000", "click Proceed"));
            // Only the most recently issued OTP is accepted.
            var screen = Do("yes", "type Otp " + Wallet.Billing.LastOtp, "click Proceed");
            Assert.Contains("alert: Account dee activated", screen);

            Do("yes");
            Assert.Contains("Balance: N0", SignIn("dee", "cy-pass"));
        }

        [Fact]
        public void ResetPasswordChecksTheEmail()
        {
            Start();
            Do("click Reset Password", "type Username ada", "type Email bayo@mail.example");
            Assert.Contains("Username and email do not match (red)", Do("click Submit"));
            Assert.Contains("A new password has been sent to ada@mail.example (green)", Do("type Email ada@mail.example", "click Submit"));
        }
    }
}

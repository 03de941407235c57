// Stand-in for the app's web server: the wallet service's state, seeded from seed.json and kept
// in memory, and the endpoints the app calls, routed by path alone.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using EncryptionService;

namespace WalletServer
{
    public sealed class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string TPassword { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public decimal Balance { get; set; }
        public decimal Bonus { get; set; }
        public List<Transaction> Transactions { get; } = new List<Transaction>();
        public List<SupportMessage> Messages { get; } = new List<SupportMessage>();
        public List<CugNumber> Cug { get; } = new List<CugNumber>();
        public List<string> Deposits { get; } = new List<string>();
        public List<string> Bundles { get; } = new List<string>();
    }

    public sealed record Transaction(DateTime TransactionDate, string Amount, string Description, string final_bal);
    public sealed record SupportMessage(string Subject, string Body, string Department, int Status);
    public sealed record CugNumber(string Network, string Phone, string Status);
    public sealed record Priced(string Name, decimal Price);
    public sealed record Customer(string Name, string Address);

    public sealed class Seed
    {
        public List<User> Users { get; set; }
        public string PaymentSecretKey { get; set; }
        public decimal ActivationFee { get; set; }
        public List<string> Networks { get; set; }
        public Dictionary<string, List<Priced>> DataPlans { get; set; }
        public Dictionary<string, List<Priced>> CablePackages { get; set; }
        public decimal WaecPinPrice { get; set; }
        public decimal SmsPrice { get; set; }
        public decimal CugFee { get; set; }
        public List<string> CugNetworks { get; set; }
        public string CugMessage1 { get; set; }
        public string CugMessage2 { get; set; }
        public string CugNotice { get; set; }
        public List<string> Distributors { get; set; }
        /// <summary>The provider names of verifytvuser.php, in the order of the cable codes 01, 02, 03.</summary>
        public List<string> CableProviders { get; set; }
        /// <summary>The customer of each smartcard, by provider name.</summary>
        public Dictionary<string, Dictionary<string, string>> Smartcards { get; set; }
        public Dictionary<string, Customer> Meters { get; set; }
        public string News { get; set; }
        public string ScrollNotice { get; set; }
        public string SupportPhone { get; set; }
        public string RequeryCode { get; set; }
    }

    public sealed class Wallet
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly Seed seed;
        private readonly Dictionary<string, User> users;
        /// <summary>The amount of each payment reference given out and not yet paid.</summary>
        private readonly Dictionary<string, decimal> references = new Dictionary<string, decimal>();
        private readonly Dictionary<string, Func<NameValueCollection, string>> routes;
        private readonly object gate = new object();

        public Billing Billing { get; } = new Billing();

        public Wallet(string seedFile)
        {
            seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            users = seed.Users.ToDictionary(user => user.Username);
            routes = new Dictionary<string, Func<NameValueCollection, string>>
            {
                ["authenticatelogin.php"] = q => Signed(q, user => Ok("Login successful", new { username = user.Username, password = user.Password, balance = Money(user.Balance) })),
                ["loadprofile.php"] = q => Signed(q, user => Json(new { status = 1, user.Username, user.Firstname, user.Lastname, user.Phone, user.Email, Response = "Profile loaded" })),
                ["account.php"] = q => Signed(q, user => Account(user, q)),
                ["reset_password.php"] = q => users.TryGetValue(q["username"] ?? "", out var user) && string.Equals(user.Email, q["email"], StringComparison.OrdinalIgnoreCase)
                    ? Ok("A new password has been sent to " + user.Email) : Refuse("Username and email do not match"),
                ["activate_account.php"] = q => ActivateWithWallet(JsonNode.Parse(q["data"] ?? "{}")),
                ["generate_aref.php"] = q => Reference(q["username"], q["amount"]),
                ["rave_activate.php"] = q => StartCharge(q),
                ["rave_pay.php"] = q => Signed(q, user => StartCharge(q)),
                ["confirm_token.php"] = q => Signed(q, user => ConfirmFunding(user, q)),
                ["confirm_reg_token.php"] = q => ConfirmRegistration(JsonNode.Parse(q["data"] ?? "{}")),
                ["validate_receiver.php"] = q => users.TryGetValue(q["receiver"] ?? "", out var receiver)
                    ? Ok(receiver.Firstname + " " + receiver.Lastname) : Refuse("Receiver not found"),
                ["authenticateFundTransfer.php"] = q => Signed(q, user => Transfer(user, q)),
                ["submitwithdrawal.php"] = q => Signed(q, user => WithTPassword(user, q["tpsd"], () => Purchase(user, q["amount"], "Withdrawal to bank"))),
                ["robot.php"] = q => Signed(q, user => DepositNotice(user, q)),
                ["recharge2.php"] = q => Signed(q, user => Airtime(user, q)),
                ["list_data_providers.php"] = q => Json(seed.Networks),
                ["data_prices.php"] = q => Json(Labels(seed.DataPlans, q["net"])),
                ["subscribedata.php"] = q => Signed(q, user => Data(user, q)),
                ["cable_prices.php"] = q => Json(Labels(seed.CablePackages, q["cable"])),
                ["subscribetv.php"] = q => Signed(q, user => Cable(user, q)),
                ["verifytvuser.php"] = q => Smartcard(q["provider"], q["cardnumber"]) ?? "",
                ["load_disco.php"] = q => Json(seed.Distributors),
                ["verifyeuser.php"] = q => Meter(q["provider"], q["type"], q["meternumber"]) is Customer customer ? Ok(customer.Name + "\n" + customer.Address) : Json(new { status = 0, response = "" }),
                ["subscribe_electricity.php"] = q => Signed(q, user => Electricity(user, q)),
                ["send_sms.php"] = q => Signed(q, user => Sms(user, q)),
                ["buywaec.php"] = q => Signed(q, user => Waec(user, q)),
                ["cug_networks.php"] = q => Json(seed.CugNetworks),
                ["cug_history.php"] = q => Signed(q, user => Json(new { status = 1, HistoryList = user.Cug, Message1 = seed.CugMessage1, Message2 = seed.CugMessage2, Pop = string.IsNullOrEmpty(seed.CugNotice) ? null : seed.CugNotice })),
                ["process_cug.php"] = q => Signed(q, user => AddCug(user, q)),
                ["send_support.php"] = q => Signed(q, user => SendSupport(user, q)),
                ["dashboard_scroll_notice.php"] = q => seed.ScrollNotice ?? "",
                ["news.php"] = q => seed.News ?? "",
                ["transactions.php"] = q => Signed(q, user => Json(user.Transactions)),
                ["support_messages.php"] = q => Signed(q, user => Json(user.Messages.AsEnumerable().Reverse().Take(10).Select(m => new { Message = m.Body, m.Status, Type = m.Subject }))),
                ["bonus.php"] = q => Signed(q, user => Money(user.Bonus)),
                ["requery_code.php"] = q => seed.RequeryCode ?? "",
                ["data_bundle.php"] = q => Signed(q, user => Json(user.Bundles)),
                ["support_phone.php"] = q => seed.SupportPhone ?? "",
            };
        }

        /// <summary>Answers a request for a path and query: the HTTP status and the body.</summary>
        public (int, string) Handle(string path, string query)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (!routes.TryGetValue(name, out var route))
                return (404, "Not found");
            lock (gate)
                return (200, route(HttpUtility.ParseQueryString(query)));
        }

        /// <summary>A user's current balance, for checks from outside.</summary>
        public decimal BalanceOf(string username)
        {
            lock (gate)
                return users[username].Balance;
        }

        // ---- answers ----

        private static string Json(object value) => JsonSerializer.Serialize(value);

        private static string Ok(string response, object extra = null)
        {
            var answer = JsonSerializer.SerializeToNode(extra ?? new { }).AsObject();
            answer["status"] = 1;
            answer["response"] = response;
            return answer.ToJsonString();
        }

        private static string Refuse(string reason) => Json(new { status = 0, response = reason });

        private static string Money(decimal amount) => amount.ToString("0.##", Invariant);

        private string Signed(NameValueCollection q, Func<User, string> answer)
        {
            return users.TryGetValue(q["username"] ?? "", out var user) && user.Password == q["password"]
                ? answer(user) : Refuse("Invalid username or password");
        }

        private static string WithTPassword(User user, string tpassword, Func<string> answer)
        {
            return tpassword == user.TPassword ? answer() : Refuse("Invalid transaction password");
        }

        private static bool TryAmount(string text, out decimal amount)
        {
            return decimal.TryParse(text, NumberStyles.Number, Invariant, out amount) && amount > 0;
        }

        private static void Record(User user, decimal amount, string description)
        {
            user.Transactions.Add(new Transaction(DateTime.Now, Money(amount), description, Money(user.Balance)));
        }

        /// <summary>Takes a price from the balance and records it; the answer names what was bought.</summary>
        private static bool Charged(User user, decimal amount, string what, out string answer, string extra = "")
        {
            if (amount > user.Balance)
            {
                answer = Refuse("Insufficient balance for " + what);
                return false;
            }
            user.Balance -= amount;
            Record(user, amount, what);
            answer = Ok($"{what} successful{extra}. Balance: N{Money(user.Balance)}");
            return true;
        }

        private static string Charge(User user, decimal amount, string what, string extra = "")
        {
            Charged(user, amount, what, out var answer, extra);
            return answer;
        }

        private static string Purchase(User user, string amountText, string what)
        {
            return TryAmount(amountText, out var amount) ? Charge(user, amount, what) : Refuse("Enter a valid amount");
        }

        private static List<string> Labels(Dictionary<string, List<Priced>> prices, string key)
        {
            return prices.GetValueOrDefault(key ?? "")?.Select(p => $"{p.Name} - N{Money(p.Price)}").ToList() ?? new List<string>();
        }

        /// <summary>The item at a 1-based index, as the pages send it ("3" or "03").</summary>
        private static T Pick<T>(List<T> items, string index)
        {
            return int.TryParse(index, out var i) && items != null && i >= 1 && i <= items.Count ? items[i - 1] : default;
        }

        private static string Digits(int count)
        {
            return string.Concat(Enumerable.Range(0, count).Select(_ => RandomNumberGenerator.GetInt32(10)));
        }

        // ---- account ----

        private static string Account(User user, NameValueCollection q)
        {
            switch (q["action"])
            {
                case "user":
                    user.Firstname = q["firstname"];
                    user.Lastname = q["lastname"];
                    return Ok("Profile updated");
                case "password":
                    return Change(user.Password, q["old_password"], q["new_password"], q["password_confirm"], value => user.Password = value, "Password");
                case "transfer":
                    return Change(user.TPassword, q["old_tpassword"], q["new_tpassword"], q["tpassword_confirm"], value => user.TPassword = value, "Transaction password");
                default:
                    return Refuse("Unknown action");
            }
        }

        private static string Change(string current, string old, string value, string confirm, Action<string> set, string what)
        {
            if (old != current)
                return Refuse("Current " + what.ToLowerInvariant() + " is wrong");
            if (string.IsNullOrEmpty(value) || value != confirm)
                return Refuse(what + " and confirmation do not match");
            set(value);
            return Ok(what + " changed");
        }

        private string CreateUser(JsonNode data)
        {
            var username = (string)data["Username"];
            if (string.IsNullOrWhiteSpace(username) || users.ContainsKey(username))
                return "Username is not available";
            if (string.IsNullOrEmpty((string)data["Password"]) || (string)data["Password"] != (string)data["ConfirmPassword"])
                return "Password does not match";
            users[username] = new User
            {
                Username = username,
                Password = (string)data["Password"],
                TPassword = "",
                Firstname = (string)data["Firstname"],
                Lastname = (string)data["Lastname"],
                Email = (string)data["Email"],
                Phone = (string)data["Phone"]
            };
            return null;
        }

        private string ActivateWithWallet(JsonNode data)
        {
            if (!users.TryGetValue((string)data["Sender"] ?? "", out var sender))
                return Refuse("Wallet owner not found");
            if ((string)data["TransactionPas"] != sender.TPassword)
                return Refuse("Invalid transaction password");
            if (sender.Balance < seed.ActivationFee)
                return Refuse("Insufficient balance for activation");
            var error = CreateUser(data);
            if (error != null)
                return Refuse(error);
            return Charge(sender, seed.ActivationFee, "Activation of " + (string)data["Username"], "; the account can now sign in");
        }

        // ---- card payments ----

        private string Reference(string username, string amountText)
        {
            if (string.IsNullOrEmpty(username) || !TryAmount(amountText, out var amount))
                return Refuse("Enter a valid amount");
            var txRef = "ZZ-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            references[txRef] = amount;
            var encryption = new RavePaymentDataEncryption();
            var key = encryption.GetEncryptionKey(seed.PaymentSecretKey);
            return Ok(encryption.EncryptData(key, Json(new { txRef, amount = Money(amount) })));
        }

        private string StartCharge(NameValueCollection q)
        {
            if (!references.TryGetValue(q["txref"] ?? "", out var reference) || !TryAmount(q["amount"], out var amount) || amount != reference)
                return Refuse("Unknown payment reference");
            try
            {
                var encryption = new RavePaymentDataEncryption();
                var pin = encryption.DecryptData(q["post_data"] ?? "", encryption.GetEncryptionKey(seed.PaymentSecretKey));
                if (pin.Length != 4 || string.IsNullOrWhiteSpace(q["cardno"]))
                    return Refuse("Invalid card details");
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return Refuse("Invalid card details");
            }
            var charge = Billing.Start(q["txref"], amount);
            return charge == null ? Refuse("Payment not completed")
                : Ok("A token has been sent to the card holder's phone", new { txRef = charge.TxRef, flwRef = charge.FlwRef });
        }

        private string ConfirmFunding(User user, NameValueCollection q)
        {
            var charge = Billing.Confirm(q["txref"], q["flwref"], q["otp"]);
            if (charge == null)
                return Refuse("Payment not completed");
            references.Remove(charge.TxRef);
            user.Balance += charge.Amount;
            Record(user, charge.Amount, "Wallet funding by card");
            return Ok($"Wallet funded with N{Money(charge.Amount)}. Balance: N{Money(user.Balance)}");
        }

        private string ConfirmRegistration(JsonNode data)
        {
            var charge = Billing.Confirm((string)data["TxRef"], (string)data["FlwRef"], (string)data["Otp"]);
            if (charge == null)
                return Refuse("Payment not completed");
            references.Remove(charge.TxRef);
            var error = CreateUser(data);
            return error == null ? Ok("Account " + (string)data["Username"] + " activated; you can now sign in") : Refuse(error);
        }

        // ---- wallet ----

        private string Transfer(User user, NameValueCollection q)
        {
            return WithTPassword(user, q["tpsd"], () =>
            {
                if (!users.TryGetValue(q["rwallet"] ?? "", out var receiver) || receiver == user)
                    return Refuse("Receiver not found");
                if (!TryAmount(q["amount"], out var amount))
                    return Refuse("Enter a valid amount");
                if (Charged(user, amount, "Transfer to " + receiver.Username, out var answer))
                {
                    receiver.Balance += amount;
                    Record(receiver, amount, "Transfer from " + user.Username);
                }
                return answer;
            });
        }

        private static string DepositNotice(User user, NameValueCollection q)
        {
            if (string.IsNullOrWhiteSpace(q["depositor"]) || !TryAmount(q["amount"], out var amount))
                return Refuse("Enter the depositor and a valid amount");
            user.Deposits.Add($"{q["dateofpayment"]} {q["depositor"]} {q["teller"]} N{Money(amount)}");
            return Ok("Payment notification received; it will be reviewed");
        }

        // ---- purchases ----

        private string Airtime(User user, NameValueCollection q)
        {
            var network = Pick(seed.Networks, q["network"]);
            if (network == null || string.IsNullOrWhiteSpace(q["mobilenumber"]))
                return Refuse("Select a network and enter a phone number");
            return Purchase(user, q["amount"], $"{network} airtime for {q["mobilenumber"]}");
        }

        private string Data(User user, NameValueCollection q)
        {
            var network = Pick(seed.Networks, q["network"]);
            var plan = network == null ? null : Pick(seed.DataPlans.GetValueOrDefault(q["network"]), q["amount"]);
            if (plan == null || string.IsNullOrWhiteSpace(q["mobilenumber"]))
                return Refuse("Select a network, a plan and enter a phone number");
            if (Charged(user, plan.Price, $"{network} {plan.Name} data for {q["mobilenumber"]}", out var answer))
                user.Bundles.Add($"{network} {plan.Name} {q["mobilenumber"]}");
            return answer;
        }

        private string Cable(User user, NameValueCollection q)
        {
            var cable = q["cable"] ?? "";
            var package = Pick(seed.CablePackages.GetValueOrDefault(cable), q["amount"]);
            if (package == null)
                return Refuse("Select a decoder and a package");
            var customer = Smartcard(Pick(seed.CableProviders, cable), q["smartcardno"]);
            if (customer == null)
                return Refuse("Unknown smartcard number");
            return Charge(user, package.Price, $"{package.Name} for {customer} ({q["smartcardno"]})");
        }

        private string Smartcard(string provider, string number)
        {
            return seed.Smartcards.GetValueOrDefault(provider ?? "")?.GetValueOrDefault(number ?? "");
        }

        /// <summary>The customer of a known meter, where the distributor sells that type (01 prepaid, 02 postpaid; the fourth sells prepaid only).</summary>
        private Customer Meter(string provider, string type, string meter)
        {
            var distributor = Pick(seed.Distributors, provider);
            bool sold = type == "01" || (type == "02" && seed.Distributors.IndexOf(distributor) != 3);
            return distributor != null && sold ? seed.Meters.GetValueOrDefault(meter ?? "") : null;
        }

        private string Electricity(User user, NameValueCollection q)
        {
            var customer = Meter(q["provider"], q["package"], q["meterno"]);
            if (customer == null)
                return Refuse("Unknown meter for this distributor");
            if (!TryAmount(q["amount"], out var amount))
                return Refuse("Enter a valid amount");
            var token = string.Join("-", Enumerable.Range(0, 5).Select(_ => Digits(4)));
            return Charge(user, amount, $"Electricity for {customer.Name} ({q["meterno"]})", $", token {token}");
        }

        private string Sms(User user, NameValueCollection q)
        {
            var numbers = (q["mobilenumber"] ?? "").Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            if (string.IsNullOrWhiteSpace(q["sender"]) || string.IsNullOrWhiteSpace(q["message"]) || numbers.Count == 0)
                return Refuse("Enter a sender, a message and at least one number");
            return Charge(user, numbers.Count * seed.SmsPrice, $"SMS from {q["sender"]} to {numbers.Count} number(s)");
        }

        private string Waec(User user, NameValueCollection q)
        {
            if (!int.TryParse(q["pins"], out var count) || count < 1)
                return Refuse("Enter the number of pins");
            if (!Charged(user, count * seed.WaecPinPrice, $"{count} WAEC pin(s)", out var answer))
                return answer;
            var pins = JsonNode.Parse(answer);
            pins["pinresult"] = string.Join("\n", Enumerable.Range(0, count).Select(_ => "PIN " + Digits(12) + " SERIAL WRN" + Digits(9)));
            return pins.ToJsonString();
        }

        // ---- CUG and support ----

        private string AddCug(User user, NameValueCollection q)
        {
            return WithTPassword(user, q["tpassword"], () =>
            {
                if (!seed.CugNetworks.Contains(q["network"] ?? "") || string.IsNullOrWhiteSpace(q["phone"]))
                    return Refuse("Select a network and enter a phone number");
                if (Charged(user, seed.CugFee, $"CUG for {q["phone"]} on {q["network"]}", out var answer))
                    user.Cug.Add(new CugNumber(q["network"], q["phone"], "Pending"));
                return answer;
            });
        }

        private static string SendSupport(User user, NameValueCollection q)
        {
            if (string.IsNullOrWhiteSpace(q["heading"]) || string.IsNullOrWhiteSpace(q["message"]))
                return Refuse("Enter a subject and a message");
            user.Messages.Add(new SupportMessage(q["heading"], q["message"], q["department"], 0));
            return Ok("Message sent; support will answer soon");
        }
    }
}

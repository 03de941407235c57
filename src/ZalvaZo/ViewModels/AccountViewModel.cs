/*
 * Backs the account screen with bindable profile fields and three sets of current, new and confirm
 * values for the login and transaction passwords. Separate status strings report on the profile,
 * login-password and transaction-password panels. Every operation follows the same path: it sets a
 * status or the Indicate busy flag and sends the signed-in username and password from App, plus
 * its own fields, as an escaped GET query. It then waits 2.5 seconds, deserializes the JSON reply
 * and writes the result into the matching status property. The constructor starts LoadData at
 * once, and the commands start the async void methods without awaiting them. Only a successful
 * login-password change touches shared state, updating App.Password and the saved login record.
 */
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;
using ZalvaZo.Models;
using System;
using System.Net.Http.Headers;
using ZalvaZo.HelperClasses;

namespace ZalvaZo.ViewModels
{
    public class AccountViewModel : ZalvaZo.HelperClasses.Notify
    {
        #region PROPERTIES

        private string _firstname;
        private string _lastname;
        private string currentPassword;
        private string newPassword;
        private string confirmPassword;
        private string currentTPassword;
        private string newTPassword;
        private string confirmTPassword;
        private string email;
        private string phone;
        private string username;
        private string profileStatus;
        private string loginStatus;
        private string transferStatus;
        /// <summary>
        /// Busy flag: each method sets it at the start and clears it after its try/catch, on
        /// success or on a caught failure.
        /// </summary>
        private bool indicate;
        /// <summary>
        /// LoadData dims to 0.5 while the profile loads and restores 1.0 when it ends.
        /// </summary>
        private double _aOpacity;

        /// <summary>
        /// Each setter compares first and calls SetProperty only when the value differs, so
        /// assigning the same value again does nothing.
        /// </summary>
        public string Firstname
        {
            get => _firstname;
            set
            {
                if (_firstname != value)
                {
                    this.SetProperty(ref _firstname, value, nameof(Firstname));
                }
            }
        }
        public string Lastname
        {
            get => _lastname;
            set
            {
                if (_lastname != value)
                {
                    this.SetProperty(ref _lastname, value, nameof(Lastname));
                }
            }
        }
        public string Email
        {
            get => email;
            set
            {
                if (email != value)
                {
                    this.SetProperty(ref email, value, nameof(Email));
                }
            }
        }
        public string Phone
        {
            get => phone;
            set
            {
                if (phone != value)
                {
                    this.SetProperty(ref phone, value, nameof(Phone));
                }
            }
        }
        public string Username
        {
            get => username;
            set
            {
                if (username != value)
                {
                    this.SetProperty(ref username, value, nameof(Username));
                }
            }
        }
        public string CurrentPassword
        {
            get => currentPassword;
            set
            {
                if (currentPassword != value)
                {
                    this.SetProperty(ref currentPassword, value, nameof(CurrentPassword));
                }
            }
        }
        public string NewPassword
        {
            get => newPassword;
            set
            {
                if (newPassword != value)
                {
                    this.SetProperty(ref newPassword, value, nameof(NewPassword));
                }
            }
        }
        public string ConfirmPassword
        {
            get => confirmPassword;
            set
            {
                if (confirmPassword != value)
                {
                    this.SetProperty(ref confirmPassword, value, nameof(ConfirmPassword));
                }
            }
        }
        public string CurrentTPassword
        {
            get => currentTPassword;
            set
            {
                if (currentTPassword != value)
                {
                    this.SetProperty(ref currentTPassword, value, nameof(CurrentTPassword));
                }
            }
        }
        public string NewTPassword
        {
            get => newTPassword;
            set
            {
                if (newTPassword != value)
                {
                    this.SetProperty(ref newTPassword, value, nameof(NewTPassword));
                }
            }
        }
        public string ConfirmTPassword
        {
            get => confirmTPassword;
            set
            {
                if (confirmTPassword != value)
                {
                    this.SetProperty(ref confirmTPassword, value, nameof(ConfirmTPassword));
                }
            }
        }
        public string ProfileStatus
        {
            get => profileStatus;
            set
            {
                if (profileStatus != value)
                {
                    this.SetProperty(ref profileStatus, value, nameof(ProfileStatus));
                }
            }
        }
        public string LoginStatus
        {
            get => loginStatus;
            set
            {
                if (loginStatus != value)
                {
                    this.SetProperty(ref loginStatus, value, nameof(LoginStatus));
                }
            }
        }
        public string TransferStatus
        {
            get => transferStatus;
            set
            {
                if (transferStatus != value)
                {
                    this.SetProperty(ref transferStatus, value, nameof(TransferStatus));
                }
            }
        }
        public bool Indicate
        {
            get => indicate;
            set
            {
                if (indicate != value)
                {
                    this.SetProperty(ref indicate, value, nameof(Indicate));
                }
            }
        }
        public double AOpacity
        {
            get => _aOpacity;
            set
            {
                if (_aOpacity != value)
                {
                    this.SetProperty(ref _aOpacity, value, nameof(AOpacity));
                }
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Called from the constructor and from LoadDataCommand. As async void it returns to the
        /// caller at the first await, so the fields fill in later and callers can neither wait for
        /// it nor catch its errors.
        /// </summary>
        public async void LoadData()
        {
            Indicate = true;
            AOpacity = 0.5;
            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password);
            string url = "https://www.mobileapi.walletservice.example/loadprofile.php?" + parameters;
            var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                // A reply other than 200 leaves every field and ProfileStatus unchanged; the busy
                // state is cleared below and nothing else happens.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var profile = JsonConvert.DeserializeObject<Profile>(json);

                    // A JSON body of null yields a null profile, so this line throws and the catch
                    // shows Unable to load profile.
                    Username = profile.Username;
                    Firstname = profile.Firstname;
                    Lastname = profile.Lastname;
                    Phone = profile.Phone;
                    Email = profile.Email;
                    ProfileStatus = profile.Response;
                    Indicate = false;
                }
            }
            catch (Exception)
            {
                ProfileStatus = "Unable to load profile";
            }
            // Reached after success or a caught failure, restoring full opacity and clearing
            // Indicate.
            client.Dispose();
            Indicate = false;
            AOpacity = 1.0;
        }

        /// <summary>
        /// Sends only Firstname and Lastname with action=user; Email and Phone are not part of this
        /// request.
        /// </summary>
        public async void UpdateProfile()
        {
            ProfileStatus = "Updating...";
            Indicate = true;

            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&action=user&firstname=" + Encode(Firstname) + "&lastname=" + Encode(Lastname);
            string url = "https://www.mobileapi.walletservice.example/account.php?" + parameters;
            var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                // Without a 200 reply, ProfileStatus keeps showing Updating... after Indicate is
                // cleared.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var logResult = JsonConvert.DeserializeObject<LogResult>(json);

                    // Status 1 gets a fixed success text, and any other status shows the server's
                    // own response string. A null reply throws and shows the catch text.
                    if (logResult.status == 1)
                    {
                        ProfileStatus = "Profile Updated Successfully";
                    }
                    else
                    {
                        ProfileStatus = logResult.response;
                    }
                }
            }
            catch (Exception)
            {
                ProfileStatus = "Err Updating Profile";
            }
            client.Dispose();
            Indicate = false;
        }

        /// <summary>
        /// Sends the new, old and confirmation values exactly as entered, with action=password. The
        /// stored App.Password is used to authenticate the request itself.
        /// </summary>
        public async void ChangePassword()
        {
            LoginStatus = "Updating...";
            Indicate = true;

            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&action=password&new_password=" + Encode(NewPassword) + "&old_password=" + Encode(CurrentPassword) + "&password_confirm=" + Encode(ConfirmPassword);
            string url = "https://www.mobileapi.walletservice.example/account.php?" + parameters;
            var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var logResult = JsonConvert.DeserializeObject<LogResult>(json);

                    // On success the reply object is reused as the local login record and filled
                    // from App state before it is saved.
                    if (logResult.status == 1)
                    {
                        logResult.username = App.Username;
                        logResult.balance = App.Balance;
                        // App.Password changes before the save, so later requests use the new
                        // password even if SaveLoginAsync then throws and the catch shows that
                        // error.
                        App.Password = NewPassword;
                        // Every saved login record gets id 1, and only the encrypted form of the
                        // new password is written into it.
                        logResult.id = 1;
                        logResult.password = EncryptionHelper.Encrypt(NewPassword);
                        await App.DbCon.SaveLoginAsync(logResult);
                        LoginStatus = "Password Updated Successfully";
                    }
                    else
                    {
                        LoginStatus = logResult.response;
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this shows the raw exception message, for example a
                // JSON parse error or a failure from SaveLoginAsync.
                LoginStatus = e.Message;
            }
            client.Dispose();
            Indicate = false;
        }

        /// <summary>
        /// Same request shape as ChangePassword, with action=transfer and the transaction-password
        /// fields. Success changes no local state, so App.Password and the stored login stay as
        /// they are.
        /// </summary>
        public async void ChangeTPassword()
        {
            TransferStatus = "Updating...";
            Indicate = true;

            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&action=transfer&new_tpassword=" + Encode(NewTPassword) + "&old_tpassword=" + Encode(CurrentTPassword) + "&tpassword_confirm=" + Encode(ConfirmTPassword);
            string url = "https://www.mobileapi.walletservice.example/account.php?" + parameters;
            var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var logResult = JsonConvert.DeserializeObject<LogResult>(json);

                    if (logResult.status == 1)
                    {
                        TransferStatus = "Password Updated Successfully";
                    }
                    else
                    {
                        TransferStatus = logResult.response;
                    }
                }
            }
            catch
            {
                TransferStatus = "Err Updating Transaction Password";
            }
            client.Dispose();
            Indicate = false;
        }

        private static string Encode(string value)
        {
            // Turns null into an empty value and percent-escapes the rest, so a name like A&B is
            // sent as A%26B instead of splitting the query.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        #endregion

        #region COMMANDS
        /// <summary>
        /// Each read of a command property builds a new Command. The command parameter is ignored
        /// and the method starts without being awaited.
        /// </summary>
        public HelperClasses.Command UpdateCommand
        {
            get
            {
                return new ZalvaZo.HelperClasses.Command((obj) =>
                {
                    UpdateProfile();
                });
            }
        }
        public HelperClasses.Command UpdatePCommand
        {
            get
            {
                return new ZalvaZo.HelperClasses.Command((obj) =>
                {
                    ChangePassword();
                });
            }
        }
        public HelperClasses.Command TUpdatePCommand
        {
            get
            {
                return new ZalvaZo.HelperClasses.Command((obj) =>
                {
                    ChangeTPassword();
                });
            }
        }
        public HelperClasses.Command LoadDataCommand
        {
            get
            {
                return new ZalvaZo.HelperClasses.Command((obj) =>
                {
                    LoadData();
                });
            }
        }
        #endregion

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public AccountViewModel()
        {
            // Starts loading when the view model is created; construction finishes before the
            // request does.
            LoadData();
        }
    }
}

/*
 * Collects the sign-up form's entries, checks that the required fields have text and that the two
 * password fields match, then stores the values in the app-wide App.RegData and pushes
 * ActivationOptionPage. When a check fails, it shows a red message in the Result label and stays
 * on this page.
 */
using ZalvaZo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationPage : ContentPage
	{
		public RegistrationPage ()
		{
			// Builds the XAML-defined controls, so the named entries exist before the click
			// handler reads them.
			InitializeComponent ();
          
        }

        private  async void RegBtn_Clicked(object sender, EventArgs e)
        {

            // Only null text counts as missing here; an empty string passes this check.
            if (Email.Text != null
            && Username.Text != null
            && ConfirmPassword.Text != null
            && Password.Text != null
            && Phone.Text != null
            && ReferralId.Text != null
            && Lastname.Text != null
        )
            {
                if (ConfirmPassword.Text == Password.Text)
                {
                  
                    // Replaces any previous App.RegData with the current form values.
                    App.RegData = new Registration
                    {
                        ConfirmPassword = ConfirmPassword.Text,
                        Email = Email.Text,
                        Firstname = Firstname.Text,
                        Lastname = Lastname.Text,
                        Username = Username.Text,
                        ReferalId= ReferralId.Text,
                        LeaderId=LeaderId.Text,
                        Password = Password.Text,
                        Phone = Phone.Text
                    };

                    await Navigation.PushAsync(new ActivationOptionPage());

                }
                else
                {
                    Result.Text = "Password does not match";
                    Result.TextColor = Color.Red;
                    Result.IsVisible = true;

                }
            }
            else
            {
                 // The same Result label shows both error messages, and this code makes it visible
                 // only when a check fails.
                 Result.Text = "Pls fill all required field";
                    Result.TextColor = Color.Red;
                    Result.IsVisible = true;


            }

        }
    }
}

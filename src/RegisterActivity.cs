/*
 * Registers a new account and, on success, saves a local profile through GetData.createProfile and
 * closes the screen. Validation and the network request run on a background thread while a
 * progress dialog is shown. Alerts and the dialog's dismissal are posted back to the UI thread
 * with RunOnUiThread. The form values are sent to a remote registration service as escaped query
 * parameters. The response text decides between success, an existing-account message and a generic
 * error.
 */
using System;
using System.Text.RegularExpressions;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Net;
using System.Net;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Threading;
using Android.Locations;
using Android.Views.InputMethods;
using System.Linq;
namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class RegisterActivity : Activity
    {
		
		Button registerButton;
		EditText tbUserName;
		EditText tbPhoneNumber;
		EditText tbEmailAddress;
		EditText tbPassword;
		EditText tbConfirmPassword;
		Button cancelButton;
		RadioGroup languageGroup;
		RadioButton englishButton;
		RadioButton spanishButton;
		/// <summary>
		/// Stays null until a language radio button is clicked. In that case EncodeQueryValue sends
		/// an empty L value.
		/// </summary>
		string defaultLanguage;

		protected override void OnCreate (Bundle bundle){
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.register);

			// Initialize variables

			registerButton = FindViewById<Button> (Resource.Id.registerButton);
			tbUserName = FindViewById<EditText> (Resource.Id.username);
			tbPhoneNumber = FindViewById<EditText> (Resource.Id.phoneNumber);
			tbEmailAddress = FindViewById<EditText> (Resource.Id.email);
			tbPassword = FindViewById<EditText> (Resource.Id.password);
			tbConfirmPassword = FindViewById<EditText> (Resource.Id.confirmPassword);
			cancelButton = FindViewById<Button> (Resource.Id.registercancelButton);
			languageGroup = FindViewById<RadioGroup> (Resource.Id.radios);
			englishButton = FindViewById<RadioButton> (Resource.Id.eng);
			spanishButton = FindViewById<RadioButton> (Resource.Id.span);
			// Both radio buttons share one handler, which goes by the clicked button's text.
			englishButton.Click += new EventHandler(RadioButtonClick);
			spanishButton.Click += new EventHandler(RadioButtonClick);


			// When cancel button is clicked

			cancelButton.Click += delegate {
				Finish ();
			};

			// When register button is clicked

			registerButton.Click += delegate(object sender, EventArgs e) {
				// The dialog is indeterminate. It is dismissed at the end of the thread whichever
				// branch ran.
				var progressDialog = ProgressDialog.Show (this, "Please Wait", "Creating Account...", true);

				// Accepts only word characters, that is letters, digits and underscore. For
				// example "john_doe1" passes and "john.doe" fails.
				Regex namePattern = new Regex ("^\\w+$");
				new Thread(new ThreadStart(delegate{
					// The checks run in order and stop at the first failure, so one tap shows at
					// most one alert. Spaces are tested before the pattern so they get their own
					// message.
					if (tbUserName.Text.Length < 3) {

						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("Please enter a user name.(Must be at least 3 characters)");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());


					} else if (tbUserName.Text.Contains (" ")) {
						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("User name cannot have spaces.");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());

					} else if (!namePattern.IsMatch (tbUserName.Text)) {
						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("User name has invalid characters.");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());

					} else if (tbPhoneNumber.Text.Length < 10 || tbPhoneNumber.Text.Length > 10) {
						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("Your phone number must be 10 digits long.(Please include area code)");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());

					} else if (tbPassword.Text.Length < 6) {
						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("Please enter a password.(Must be at least 6 characters)");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());

					}  else if (tbPassword.Text != tbConfirmPassword.Text) {
						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("Passwords do not match!");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());

					} else if (tbEmailAddress.Text == string.Empty || !tbEmailAddress.Text.Contains ("@")) {

						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage ("Please enter a valid email address.");
						builder.SetNeutralButton ("OK",delegate {

						});

						RunOnUiThread (() => builder.Create ().Show ());
					} else {

						WebRequest request;

						WebResponse response;

						StreamReader reader;

						string newUser = tbUserName.Text;
						string newPassword = tbPassword.Text;
						string newEmail = tbEmailAddress.Text;
						string newPhone = tbPhoneNumber.Text;


						// Each value is escaped so that characters such as & or spaces can't split
						// the query. For example "a&b" becomes "a%26b".
						StringBuilder parameters = new StringBuilder();
						string uri = @"https://service.example/register.aspx?";					
						parameters.Append(uri);

						parameters.Append("U=" + EncodeQueryValue(newUser));
						// The password is sent in encrypted form; the local profile below keeps a
						// salted hash of it.
						parameters.Append("&P=" + EncodeQueryValue(GetData.Encrypt(newPassword)));
						parameters.Append("&E=" + EncodeQueryValue(newEmail));
						parameters.Append("&N=" + EncodeQueryValue(newPhone));
						parameters.Append("&L=" + EncodeQueryValue(defaultLanguage));
			
						string result;
						// A request that fails (no network, an error status) falls to the generic error.
						try {
							// WebRequest.Create on an http or https address issues a GET with the
							// query built above.
							request = WebRequest.Create (parameters.ToString ());
							response = request.GetResponse ();
							Stream stream = response.GetResponseStream ();
							reader = new StreamReader (stream);
							result = reader.ReadToEnd ();

							reader.Close ();
							response.Close();
						} catch (Exception) {
							result = string.Empty;
						}

						// The response body is matched by substring, so extra text around these
						// phrases doesn't matter. Only the success branch calls Finish; every
						// other branch leaves the form filled in for another try.
						if (result.Contains ("Account created Successfully")) {
							GetData.createProfile (newUser, newPassword, newEmail, newPhone, defaultLanguage);
							Finish ();
						}else if(result.Contains("Account already exists")){
							global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
							builder.SetMessage ("Account already exsists!");
							builder.SetNeutralButton ("OK",delegate {

							});

							RunOnUiThread (() => builder.Create ().Show ());

						}
						else {

							global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
							builder.SetMessage ("There was an error creating the account, please try again.");
							builder.SetNeutralButton ("OK",delegate {

							});

							RunOnUiThread (() => builder.Create ().Show ());

						}
					}
					RunOnUiThread(() => progressDialog.Dismiss());
				})).Start();
			};
		}
		/// <summary>
		/// Null becomes an empty string. EscapeDataString percent-encodes everything except
		/// unreserved characters, so "a b@c" becomes "a%20b%40c".
		/// </summary>
		private static string EncodeQueryValue(string value)
		{
			return global::System.Uri.EscapeDataString(value ?? string.Empty);
		}

		private void RadioButtonClick(object sender, EventArgs e)
		{
			var button = (RadioButton)sender;


			// Compares the displayed label. Any text other than exactly "Spanish" sets "english".
			if(button.Text == "Spanish"){
				defaultLanguage = "spanish";
			}else{
				defaultLanguage = "english";
			}
		}

    }
}

/*
 * Signs a user in against the order server and sends them to MainActivity. This happens either at
 * once through a stored auto-login user or after a successful login request. OnCreate calls
 * GetData.checkDatabase first, then wires the buttons. The login handler runs its request on a
 * worker thread and treats any reply containing "Authenticated" as success. After a success it
 * updates the local password, profile, auto-login flag and language. The public statics
 * loggedinUser, language, fromLogout and isAuth are read by other screens.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Json;

namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.NoSensor)]
	public class LoginActivity : Activity
	{
		Button loginButton, registerButton, forgotButton;
		EditText tbUserName, tbPassword;
		CheckBox rbAutoLogin;
		/// <summary>
		/// language starts as "english" and is replaced from the local profile after sign-in; other
		/// screens compare it with "spanish".
		/// </summary>
		public static string loggedinUser, language = "english";
		public static bool fromLogout, isAuth;
		public static Activity loginActivity;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.activity_login);
			loginActivity = this;
			GetData.checkDatabase ();
			loginButton = FindViewById<Button> (Resource.Id.btnSignIn);
			registerButton = FindViewById<Button> (Resource.Id.btnRegister);
			forgotButton = FindViewById<Button> (Resource.Id.btnForgotPassword);
			tbUserName = FindViewById<EditText> (Resource.Id.tbUserName);
			tbPassword = FindViewById<EditText> (Resource.Id.tbPassword);
			rbAutoLogin = FindViewById<CheckBox> (Resource.Id.rbAutoLogin);
			// A stored auto-login user skips the form unless fromLogout is true; this activity is
			// not finished, so it stays below MainActivity.
			if (GetData.autoLoginUser () != null && fromLogout == false) {
				loggedinUser = GetData.autoLoginUser ();
				language = GetData.returnLang (loggedinUser);
				Intent intent = new Intent (Application.Context, typeof(MainActivity));
				StartActivity (intent);
			}


			loginButton.Click += (d, e) => {
				var progressDialog = ProgressDialog.Show (this, "Please Wait", "Logging In...", true);
				new Thread (new ThreadStart (delegate {
					WebRequest request;
					WebResponse response;
					Stream datastream;
					StreamReader reader;
					string user = tbUserName.Text;
					string pass = tbPassword.Text;

					StringBuilder builder = new StringBuilder ();
					String TRConnect = "https://orders.cabservice.example/login.aspx?";
					builder.Append (TRConnect);
					builder.Append ("U=" + Uri.EscapeDataString (user));
					// The user name is percent-escaped; the password is sent as GetData.Encrypt
					// returns it.
					builder.Append ("&P=" + GetData.Encrypt (pass));

					string responseData;
					// A request that fails (no network, an error status) reads as a failed sign-in.
					try {
						request = WebRequest.Create (builder.ToString ());
						response = request.GetResponse ();  
						datastream = response.GetResponseStream ();      
						reader = new StreamReader (datastream);
						responseData = reader.ReadToEnd ();
						reader.Close ();
						response.Close ();
					} catch (Exception) {
						responseData = string.Empty;
					}

					// Any reply containing "Authenticated" anywhere counts as success; an empty
					// string from a failed request never does.
					if (responseData.Contains ("Authenticated")) {
						isAuth = true;
						GetData.updatePassword (user, pass);
						loggedinUser = user;
						// A local profile is created only when none exists for this user, using
						// fields cut from the reply and the current language value.
						if (GetData.profileCreated (user) == false) {
							// The text between the EM: and PH: markers is passed as the phone
							// argument, and the text between PH: and :ED as the email argument.
							var phone = getData (responseData, "EM:", "PH:");
							var email = getData (responseData, "PH:", ":ED");
							GetData.createProfile (user, pass, phone, email, language);
						}
						if (rbAutoLogin.Checked == true) {
							GetData.autoLoginOn (user);
						} else {
							GetData.autoLoginOff (user);
						}

						fromLogout = false;
						language = GetData.returnLang (loggedinUser);

						Intent intent = new Intent (Application.Context, typeof(MainActivity));
						StartActivity (intent);
					} else {
						AlertDialog.Builder errorBuilder = new AlertDialog.Builder (this);
						errorBuilder.SetMessage ("Login Failed, please try again.");
						errorBuilder.SetNeutralButton ("OK", delegate {
						});
						RunOnUiThread (() => {
							errorBuilder.Create ().Show ();
						});
						isAuth = false;
					}
					RunOnUiThread (() => {
						progressDialog.Dismiss ();
					});
				})).Start ();
			};

			registerButton.Click += (d, e) => {
				Intent intent = new Intent (Application.Context, typeof(RegisterActivity));
				StartActivity (intent);
			};

			forgotButton.Click += (d, e) => {
				Intent intent = new Intent (Application.Context, typeof(ForgotPasswordActivity));
				StartActivity (intent);
			};
		}

		/// <summary>
		/// Returns the text from just after startCode up to the first endCode: the length is (len -
		/// s) - 3 - (len - e) = e - s - 3. For "AuthenticatedEM:abcPH:xyz:ED" with "EM:" at 13 and
		/// "PH:" at 19 it returns "abc". startCode must be three characters long, and both markers
		/// must be present with endCode after startCode; otherwise Substring throws.
		/// </summary>
		private string getData (string response, string startCode, string endCode)
		{
			string valueReturned = string.Empty;
			string tempString = string.Empty;
			string stringToRemove = string.Empty;
			tempString = response.Substring (response.IndexOf (startCode));
			stringToRemove = response.Substring (response.IndexOf (endCode));
			valueReturned = response.Substring (response.IndexOf (startCode) + 3, (tempString.Length - 3) - stringToRemove.Length);
			return valueReturned;
		}

		public override void OnBackPressed ()
		{
			Finish ();
		}
	}
}

using Xunit;

namespace Tests
{
	public class AccountTests
	{
		[Fact]
		public void RegisterSignInRememberedAndBackLeaves ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				var screen = app.Do ("tap btnRegister", "type username " + user, "type phoneNumber " + App.PhoneOf (user), "type email " + user + "@example.com",
					"type password secret1", "type confirmPassword secret1", "tap eng", "tap registerButton");
				Assert.StartsWith ("LoginActivity", screen);
				screen = app.Do ("type tbUserName " + user, "type tbPassword secret1", "tap rbAutoLogin", "tap btnSignIn");
				Assert.StartsWith ("MainActivity", screen);
				Assert.Contains ("tabs: *Quick Order [quick_on] | Full Order [orders] | Status [status] | Profile [profile]", screen);
				Assert.Contains ("[QuickFragment (quickCreate)]", screen);
			}
			// With newData false, the second App keeps the first run's database, so the sign-in
			// remembered through rbAutoLogin opens the main screen directly. Pressing back there
			// ends the app.
			using (var app = new App (newData: false)) {
				Assert.Contains ("tabs: *Quick Order", app.Screen);
				app.Do ("back");
				Assert.True (app.Ended);
			}
		}

		/// <summary>
		/// The register screen reports one problem at a time, in a fixed order. Each step fixes
		/// only the field just reported, so the next check surfaces: spaces, then characters, then
		/// a 9-digit phone, then a 5-character password, then "secret" against "secrets", then the
		/// email "nobody". Reordering the app's checks breaks this test.
		/// </summary>
		[Fact]
		public void RegisterChecksRunInOrderAndRefuseATakenName ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.Do ("tap btnRegister", "type username al ice", "type phoneNumber 555555010", "type password secret", "type confirmPassword secrets", "type email nobody", "tap span");
				Assert.Contains ("dialog: User name cannot have spaces.", app.Do ("tap registerButton"));
				Assert.Contains ("dialog: User name has invalid characters.", app.Do ("press OK", "type username al-ice", "tap registerButton"));
				Assert.Contains ("dialog: Your phone number must be 10 digits long.(Please include area code)", app.Do ("press OK", "type username " + user, "tap registerButton"));
				Assert.Contains ("dialog: Please enter a password.(Must be at least 6 characters)", app.Do ("press OK", "type phoneNumber " + App.PhoneOf (user), "type password secre", "tap registerButton"));
				Assert.Contains ("dialog: Passwords do not match!", app.Do ("press OK", "type password secret", "tap registerButton"));
				Assert.Contains ("dialog: Please enter a valid email address.", app.Do ("press OK", "type confirmPassword secret", "tap registerButton"));
				app.Do ("press OK", "type email " + user + "@example.com");
				// The same valid form fails while the server is unreachable. Retried online, it
				// creates the account and returns to the login screen.
				Assert.Contains ("dialog: There was an error creating the account, please try again.", app.DoOffline ("tap registerButton"));
				Assert.StartsWith ("LoginActivity", app.Do ("press OK", "tap registerButton"));
				// The phone and email differ here, so only the taken name can cause the refusal;
				// the dialog text is matched exactly as the app writes it.
				Assert.Contains ("dialog: Account already exsists!", app.Do ("tap btnRegister", "type username " + user, "type phoneNumber 5555550000",
					"type email other@example.com", "type password secret", "type confirmPassword secret", "tap registerButton"));
			}
		}

		/// <summary>
		/// SignUp taps the "span" language option during registration, and the main screen's tab
		/// titles follow the account's language.
		/// </summary>
		[Fact]
		public void SpanishAccountGetsSpanishTabs ()
		{
			using (var app = new App ())
				Assert.Contains ("tabs: *Orden Rápida [quick_on] | Orden Completa [orders] | Estado [status] | Perfil [profile]", app.SignUp (App.NewUser (), "span"));
		}

		[Fact]
		public void SignInFailsForAWrongPasswordAndAnUnknownUser ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				app.Do ("tab 3", "tap btnLogout");
				// "secret2" differs from the "secret1" that SignUp registers.
				var screen = app.Do ("type tbUserName " + user, "type tbPassword secret2", "tap btnSignIn");
				Assert.StartsWith ("LoginActivity", screen);
				Assert.Contains ("dialog: Login Failed, please try again. [OK]", screen);
				screen = app.Do ("press OK", "type tbUserName nobody" + user, "type tbPassword secret1", "tap btnSignIn");
				Assert.Contains ("dialog: Login Failed, please try again. [OK]", screen);
				// The password field still holds "secret1" from the previous step. With the right
				// user name, the unreachable server is the only cause of failure left.
				app.Do ("press OK", "type tbUserName " + user);
				Assert.Contains ("dialog: Login Failed, please try again. [OK]", app.DoOffline ("tap btnSignIn"));
			}
		}

		[Fact]
		public void RecoverPasswordForAKnownEmailOnly ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				// Logging out from the profile tab (tab 3) returns to the login screen, where the
				// forgotten-password screen opens.
				app.Do ("tab 3", "tap btnLogout", "tap btnForgotPassword");
				var screen = app.Do ("type fpEmailAddress nobody@example.com", "tap fpRecoverPasswordButton");
				Assert.StartsWith ("ForgotPasswordActivity", screen);
				Assert.Contains ("dialog: Unable to find your email address. please try again or register a new account.", screen);
				screen = app.Do ("press OK", "type fpEmailAddress " + user + "@example.com", "tap fpRecoverPasswordButton");
				Assert.StartsWith ("ForgotPasswordActivity", screen);
				Assert.Contains ("dialog: You should recieve an email with your username and a temporary password shortly.", screen);
				// Only after a successful recovery does OK leave the recovery screen for the login
				// screen; after a failure the screen stays put.
				Assert.StartsWith ("LoginActivity", app.Do ("press OK"));
			}
		}
	}
}

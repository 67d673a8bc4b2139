/*
 * Exercises the profile tab through the App harness: each test signs up a fresh user, drives
 * screens with Do or DoOffline, and asserts on the returned screen text or on Profile rows read
 * back with App.Query. The edit test signs up two accounts in one session so the second can
 * collide with the first one's phone and email. Where DoOffline makes a save fail, the same tap is
 * then repeated online to show it succeeds. The last test disposes one App and starts another with
 * newData false to see what survives a restart.
 */
using Xunit;

namespace Tests
{
	public class ProfileTests
	{
		[Fact]
		public void EditCancelRefuseAnotherAccountsPhoneOrEmailThenSave ()
		{
			// other is signed up first and logged out, so its phone and email already exist when
			// user edits the profile.
			var other = App.NewUser ();
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (other);
				app.Do ("tab 3", "tap btnLogout");
				app.SignUp (user);
				// Query binds its second argument to @value, so this reads each account's own
				// Profile row by username.
				const string password = "SELECT password FROM Profile WHERE username = @value";
				Assert.NotEqual (App.Query (password, other), App.Query (password, user));
				var screen = app.Do ("tab 3");
				// Before Edit is tapped every field is disabled and Cancel is hidden.
				Assert.Contains ("tbNameEdit EditText \"" + user + "\" disabled", screen);
				Assert.Contains ("tbPhoneEdit EditText \"" + App.PhoneOf (user) + "\" disabled", screen);
				Assert.Contains ("tbEmailEdit EditText \"" + user + "@example.com\" disabled", screen);
				Assert.Contains ("btnCancel Button \"Cancel\" hidden", screen);

				screen = app.Do ("tap btnEdit", "type tbPhoneEdit 5550000000");
				Assert.Contains ("btnEdit Button \"Save Profile\"", screen);
				// The trailing newline means the line ends without "disabled" or "hidden", so the
				// field is now enabled and Cancel is visible.
				Assert.Contains ("tbPhoneEdit EditText \"5550000000\"\n", screen);
				Assert.Contains ("btnCancel Button \"Cancel\"\n", screen);
				// Cancel drops the typed number and restores the stored one, and the button label
				// returns to Edit Profile.
				screen = app.Do ("tap btnCancel");
				Assert.Contains ("tbPhoneEdit EditText \"" + App.PhoneOf (user) + "\" disabled", screen);
				Assert.Contains ("btnEdit Button \"Edit Profile\"", screen);

				// The second tap on btnEdit, now labelled Save Profile, is what submits the edit.
				screen = app.Do ("tap btnEdit", "type tbPhoneEdit " + App.PhoneOf (other), "tap btnEdit");
				Assert.Contains ("dialog: The Phone Number you entered already exists.", screen);
				// The phone is reset to an unused number so that the email check is reached; a
				// duplicate phone is reported before a duplicate email.
				screen = app.Do ("press OK", "type tbPhoneEdit 5550000000", "type tbEmailEdit " + other + "@example.com", "tap btnEdit");
				Assert.Contains ("dialog: The Email Address you entered already exists.", screen);
				app.Do ("press OK", "type tbEmailEdit " + user + "@example.com");
				Assert.Contains ("dialog: There was an error updating your account. please try again later.", app.DoOffline ("tap btnEdit"));
				screen = app.Do ("press OK", "tap btnEdit");
				Assert.Contains ("lblResults TextView \"Profile Saved Successfully\"", screen);
				Assert.Contains ("tbPhoneEdit EditText \"5550000000\" disabled", screen);
				// Leaving the tab and returning reloads the profile, so this shows the new number
				// was stored and not only displayed.
				Assert.Contains ("tbPhoneEdit EditText \"5550000000\" disabled", app.Do ("tab 0", "tab 3"));
			}
		}

		[Fact]
		public void SpanishChosenInTheProfileStaysAfterSigningInAgain ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				// radio1 is picked while editing and saved by the second btnEdit tap.
				var screen = app.Do ("tab 3", "tap btnEdit", "tap radio1", "tap btnEdit");
				Assert.Contains ("radio1 RadioButton \"Spanish\" checked disabled", screen);
				Assert.Contains ("tvPhonenum TextView \"Número de Teléfono\"", app.Do ("tab 0", "tab 3"));
				Assert.Contains ("btnCreate Button \"Crear Orden\"", app.Do ("tab 0"));
				app.Do ("tab 3", "tap btnLogout");
				// After signing in again with the same user, the tab titles are still in Spanish.
				screen = app.Do ("type tbUserName " + user, "type tbPassword secret1", "tap btnSignIn");
				Assert.Contains ("tabs: *Orden Rápida", screen);
			}
		}

		[Fact]
		public void ChangePasswordChecksThenChangesTwice ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				app.Do ("tab 3", "tap btnChange");
				// The checks run in order: wrong old password, then a five-letter new password
				// (six is the minimum), then a mismatch.
				var screen = app.Do ("type cpOldPassword wrong1", "type cpNewPassword secret2", "type cpConfirmPassword secret2", "tap cpSaveButton");
				Assert.Contains ("dialog: The password was incorrect.", screen);
				screen = app.Do ("press OK", "type cpOldPassword secret1", "type cpNewPassword secr2", "type cpConfirmPassword secr2", "tap cpSaveButton");
				Assert.Contains ("dialog: Your new password must be atleast 6 characters long.", screen);
				// Only the new password is retyped, so confirm still holds secr2 and the mismatch
				// check fires.
				screen = app.Do ("press OK", "type cpNewPassword secret2", "tap cpSaveButton");
				Assert.Contains ("dialog: Passwords do not match!", screen);
				app.Do ("press OK", "type cpConfirmPassword secret2");
				Assert.Contains ("dialog: There was a problem updating your password. Please try again later.", app.DoOffline ("tap cpSaveButton"));
				screen = app.Do ("press OK", "tap cpSaveButton");
				// The success dialog is shown over ChangePasswordActivity; only pressing OK
				// returns to MainActivity.
				Assert.StartsWith ("ChangePasswordActivity", screen);
				Assert.Contains ("dialog: Your password has been changed.", screen);
				Assert.StartsWith ("MainActivity", app.Do ("press OK"));

				// secret2 is accepted as the old password, which proves the first change was
				// stored.
				screen = app.Do ("tap btnChange", "type cpOldPassword secret2", "type cpNewPassword secret3", "type cpConfirmPassword secret3", "tap cpSaveButton");
				Assert.Contains ("dialog: Your password has been changed.", screen);
				app.Do ("press OK", "tap btnLogout");
				Assert.StartsWith ("MainActivity", app.Do ("type tbUserName " + user, "type tbPassword secret3", "tap btnSignIn"));
			}
		}

		[Fact]
		public void CardChecksThenTheCardIsStoredEncrypted ()
		{
			using (var app = new App ()) {
				var user = App.NewUser ();
				app.SignUp (user);
				// Every field is valid except the missing name; each later step breaks one field
				// and restores the previous one.
				app.Do ("tab 3", "tap btnUpdateCard", "type newCardCardNumber 4111111111111111", "type newCardExpDate 1230", "type newCardCvv 123");
				Assert.Contains ("dialog: Please enter the name on the card", app.Do ("tap newCardAddButton"));
				Assert.Contains ("dialog: Please enter a valid credit card number", app.Do ("press OK", "type newCardName Card Holder", "type newCardCardNumber 41111111111111", "tap newCardAddButton"));
				Assert.Contains ("dialog: Please enter a valid security code", app.Do ("press OK", "type newCardCardNumber 4111111111111111", "type newCardCvv 12", "tap newCardAddButton"));
				Assert.Contains ("dialog: Please enter a valid expiration date. MMYY", app.Do ("press OK", "type newCardCvv 123", "type newCardExpDate 123", "tap newCardAddButton"));
				Assert.StartsWith ("MainActivity", app.Do ("press OK", "type newCardExpDate 1230", "tap newCardAddButton"));
				var stored = (string)App.Query ("SELECT cardnumber FROM Profile WHERE username = @value", user);
				Assert.NotEmpty (stored);
				// The stored value must be non-empty and not contain the leading digits, so the
				// number is not kept as typed.
				Assert.DoesNotContain ("4111", stored);
			}
		}

		[Fact]
		public void LogOutReturnsToSignInAndTheNextStartDoesNotSignIn ()
		{
			using (var app = new App ()) {
				app.SignUp (App.NewUser (), remember: true);
				// Logging out while an edit is still unsaved still lands on LoginActivity.
				Assert.StartsWith ("LoginActivity", app.Do ("tab 3", "tap btnEdit", "type tbNameEdit someone", "tap btnLogout"));
			}
			// newData false keeps the stored data, so this shows the remembered sign-in is not
			// used after a logout.
			using (var app = new App (newData: false))
				Assert.StartsWith ("LoginActivity", app.Screen);
		}
	}
}

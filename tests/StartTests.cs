/*
 * Checks that the app opens at sign-in and that register rejects a two-letter user name. The
 * attribute runs all test classes one at a time, since they share static App state.
 */
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsAtSignInAndRegisterChecksTheUserName ()
		{
			using (var app = new App ()) {
				Assert.StartsWith ("LoginActivity (activity_login)", app.Screen);
				Assert.Contains ("btnSignIn Button \"Sign In\"", app.Screen);
				Assert.StartsWith ("RegisterActivity (register)", app.Do ("tap btnRegister"));
				var screen = app.Do ("type username al", "tap registerButton");
				Assert.Contains ("dialog: Please enter a user name.(Must be at least 3 characters) [OK]", screen);
			}
		}
	}
}

/*
 * Tests the quick order tab: a GPS fix or a picked address suggestion moves the map, the form
 * checks run in a fixed order before the card is charged, and a placed order is recorded on
 * App.Server and in the local Reservations table. The fix and gps commands feed the app locations
 * or switch location off.
 */
using System.Linq;
using Xunit;

namespace Tests
{
	public class QuickOrderTests
	{
		[Fact]
		public void GpsFixAndAPickedSuggestionMoveTheMap ()
		{
			using (var app = new App ()) {
				app.SignUp (App.NewUser ());
				var screen = app.Do ("fix 38.5342 -77.0211");
				// The fix is turned into a street address that fills the box, and a marker is
				// placed at the fix.
				Assert.Contains ("tbAutoAddress AutoCompleteTextView \"100 Main St, Fairview, VA 22001, USA\"", screen);
				Assert.Contains ("map FrameLayout map camera 38.5342, -77.0211 zoom 12; marker \"Your Current Location\" 38.5342, -77.0211", screen);
				screen = app.Do ("type tbAutoAddress oak");
				// Suggestions are listed by index from 0; picking one moves the camera and marker
				// to that address.
				Assert.Contains ("    0. 250 Oak Ave, Fairview, VA 22001, USA", screen);
				screen = app.Do ("item tbAutoAddress 0");
				Assert.Contains ("map FrameLayout map camera 38.5301, -77.0199 zoom 12; marker \"250 Oak Ave, Fairview, VA 22001, USA\" 38.5301, -77.0199", screen);
			}
		}

		[Fact]
		public void WithoutAnAddressOrACardThenConfirmChecksInOrderAndTheDeclinedCard ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				// With no address the card is not checked at all.
				Assert.Contains ("dialog: Please enter an address.", app.Do ("tap btnCreate"));
				// An address but no card on file sends the user to NewCardActivity first.
				var screen = app.Do ("press OK", "type tbAutoAddress 18 Market Sq, Fairview, VA 22001, USA", "tap btnCreate");
				Assert.StartsWith ("NewCardActivity", screen);
				screen = app.EnterCard ();
				Assert.StartsWith ("QuickCreateActivity", screen);
				// After the card is entered, the form is filled from the typed address and the
				// profile's phone and name.
				Assert.Contains ("tbQuickAddress EditText \"18 Market Sq, Fairview, VA 22001, USA\"", screen);
				Assert.Contains ("tbQuickPhoneNumber EditText \"" + App.PhoneOf (user) + "\"", screen);
				Assert.Contains ("tbQuickPassengerName EditText \"" + user + "\"", screen);

				// Passenger checks run in order: at least three characters, no spaces, valid
				// characters, then a ten-digit phone (nine is rejected).
				Assert.Contains ("dialog: Please enter a name for the passenger.(Must be atleast 3 characters long)", app.Do ("type tbQuickPassengerName al", "tap btnConfirmQuickOrder"));
				Assert.Contains ("dialog: Passenger name cannot have spaces.", app.Do ("press OK", "type tbQuickPassengerName al ice", "tap btnConfirmQuickOrder"));
				Assert.Contains ("dialog: Passenger name has invalid characters", app.Do ("press OK", "type tbQuickPassengerName al-ice", "tap btnConfirmQuickOrder"));
				Assert.Contains ("dialog: Your phone number must be 10 digits long.(please include area code)", app.Do ("press OK", "type tbQuickPassengerName alice", "type tbQuickPhoneNumber 555555010", "tap btnConfirmQuickOrder"));
				screen = app.Do ("press OK", "type tbQuickPhoneNumber 5555550101", "tap btnConfirmQuickOrder");
				Assert.StartsWith ("NewCardActivity", screen);
				// With every field valid the card on file is refused, the app returns to
				// NewCardActivity, and no order reaches the server.
				Assert.Contains ("dialog: Unable to process the card you have on file. Please update your card and try again.", screen);
				Assert.DoesNotContain (App.Server.Orders, o => o.User == user);
			}
		}

		[Fact]
		public void ApprovedCardPlacesTheOrderStoresItAndOpensItsStatus ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				app.AddCard ();
				app.Do ("tab 0", "fix 38.5342 -77.0211", "tap btnCreate");
				// An offline confirm fails; Cancel leaves the form so PlaceQuickOrder can start
				// over.
				Assert.Contains ("dialog: Unable to create order. Please try again later.", app.DoOffline ("tap btnConfirmQuickOrder"));
				app.Do ("press OK", "tap btnCancelQuickOrder");
				var rid = app.PlaceQuickOrder (user);
				Assert.StartsWith ("StatusActivity (Status)", app.Screen);
				var order = App.Server.Orders.Single (o => o.Id == rid);
				// The server got the fixed address under key a and SEDAN under vt.
				Assert.Equal ("100 Main St, Fairview, VA 22001, USA", order.Parameters ["a"]);
				Assert.Equal ("SEDAN", order.Parameters ["vt"]);
				// The same address is stored locally in the Reservations row keyed by the returned
				// RID.
				Assert.Equal ("100 Main St, Fairview, VA 22001, USA", App.Query ("SELECT PUAddress FROM Reservations WHERE RID = @value", rid));
			}
		}

		[Fact]
		public void WithGpsOffTheTabSaysSo ()
		{
			using (var app = new App ()) {
				app.SignUp (App.NewUser ());
				// The message appears when tab 0 is opened again after location is switched off.
				var screen = app.Do ("gps off", "tab 1", "tab 0");
				Assert.Contains ("dialog: gps is not available. Please ensure location services are enabled.", screen);
			}
		}
	}
}

/*
 * Tests how the status tab and StatusActivity follow an order while App.Server.Dispatch moves it
 * through status codes. Expect sets a status, reopens the tab, and checks its text and which of
 * the three buttons show. On StatusActivity, "wait 11" lets time pass so the screen polls again. A
 * cancel confirmed offline leaves the order at status I; confirmed online it shows "Cancelling
 * order..." and then the cancelled text on the next poll.
 */
using System.Linq;
using Xunit;

namespace Tests
{
	public class StatusTests
	{
		// Each button's line when it shows.
		const string Cancel = "\"Cancel Order\"\n", Driver = "\"View Driver\"\n", Review = "\"Review Ride\"\n";

		[Fact]
		public void WithNoOrderTodayTheTabSaysSo ()
		{
			using (var app = new App ()) {
				app.SignUp (App.NewUser ());
				var screen = app.Do ("tab 2");
				Assert.Contains ("EditText1 EditText \"No current order found. please create a new order.\"", screen);
				Assert.Contains ("cancelButton Button \"Cancel Order\" hidden", screen);
			}
		}

		[Fact]
		public void TheTabFollowsEachStatusOfTodaysOrder ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				app.AddCard ();
				var rid = app.PlaceQuickOrder (user);
				app.Do ("tap btnReturn", "tab 2");
				Expect (app, rid, "I", "", "", "No cab has been assigned to your order yet.", Cancel);
				app.Do ("tap cancelButton");
				// An offline cancel returns to MainActivity, shows no cancelling text, and the
				// server status stays I.
				var screen = app.DoOffline ("press Yes");
				Assert.StartsWith ("MainActivity", screen);
				Assert.DoesNotContain ("Cancelling order...", screen);
				Assert.Equal ("I", App.Server.Orders.Single (o => o.Id == rid).Status);
				Expect (app, rid, "A", "", "", "Currently searching for the closest available cab to your location.", Cancel);
				Expect (app, rid, "H", "7", "", "The closest cab to your location has been located and will be dispatched shortly.", Cancel);
				// With status J and a parseable location, the map centres on the cab and View
				// Driver appears.
				screen = Expect (app, rid, "J", "42", "38.5301, -77.0199", "Your cab has been dispatched! It is on its way to your location. Your cab's number is: 42", Cancel, Driver);
				Assert.Contains ("map FrameLayout map camera 38.5301, -77.0199 zoom 12; marker \"Cab Number: 42\" 38.5301, -77.0199", screen);
				// A location that cannot be read as coordinates shows the reconnecting text and
				// hides View Driver.
				Expect (app, rid, "J", "42", "somewhere", "No response from server. reconnecting....", Cancel);
				Expect (app, rid, "L", "42", "38.5320, -77.0205", "Enjoy the Ride, and have a safe trip!", Driver);
				// Status F shows none of the three buttons.
				Expect (app, rid, "F", "42", "", "Your cab arrived at your location but was unable to locate you. please call ###-###-#### for more assitance.");
				Expect (app, rid, "O", "42", "", "Your order has been completed, thank you for choosing renviZo!", Review);
				// Status Q, like F, shows no buttons.
				Expect (app, rid, "Q", "42", "", "This order has been cancelled.");
			}
		}

		// Sets the order's status through the dispatcher's stand-in, opens the tab anew (which polls at
		// once) and checks its text and which of the three buttons show.
		static string Expect (App app, string rid, string status, string cab, string location, string text, params string[] shown)
		{
			App.Server.Dispatch (rid, status, cab, location);
			var screen = app.Do ("tab 1", "tab 2");
			Assert.Contains ("EditText1 EditText \"" + text, screen);
			// Each button is checked both ways: a listed one must appear and an unlisted one must
			// not. Because of the trailing newline, a line ending in "hidden" does not count as
			// shown.
			foreach (var button in new[] { Cancel, Driver, Review })
				Assert.Equal (shown.Contains (button), screen.Contains (button));
			return screen;
		}

		[Fact]
		public void TheStatusScreenCancelsShowsTheDriverAndTakesOneReview ()
		{
			var user = App.NewUser ();
			using (var app = new App ()) {
				app.SignUp (user);
				app.AddCard ();
				var rid = app.PlaceQuickOrder (user);
				var screen = app.Screen;
				Assert.Contains ("textInput EditText \"No cab has been assigned to your order yet.\"", screen);
				Assert.Contains ("btnCanOrder Button \"Cancel Order\"\n", screen);
				// The confirm dialog offers Yes and No; No leaves the order at I.
				Assert.Contains ("dialog: If you wish to cancel your order tap yes. You will not be charged a cancellation fee at this time. [Yes] [No]", app.Do ("tap btnCanOrder"));
				app.Do ("press No");
				Assert.Equal ("I", App.Server.Orders.Single (o => o.Id == rid).Status);
				app.Do ("tap btnCanOrder");
				// On StatusActivity an offline Yes keeps the user on the same screen instead of
				// returning to MainActivity.
				screen = app.DoOffline ("press Yes");
				Assert.StartsWith ("StatusActivity", screen);
				Assert.DoesNotContain ("Cancelling order...", screen);
				Assert.Equal ("I", App.Server.Orders.Single (o => o.Id == rid).Status);
				Assert.Contains ("textInput EditText \"Cancelling order...\"", app.Do ("tap btnCanOrder", "press Yes"));
				// The next poll reports the cancel and hides the button.
				screen = app.Do ("wait 11");
				Assert.Contains ("textInput EditText \"This order has been cancelled.\"", screen);
				Assert.Contains ("btnCanOrder Button \"Cancel Order\" hidden", screen);

				// A second order is placed for the same user, and rid now refers to it.
				rid = app.PlaceQuickOrder (user);
				App.Server.Dispatch (rid, "A", "", "");
				Assert.Contains ("textInput EditText \"Currently searching for the closest available cab to your location.\"", app.Do ("wait 11"));
				App.Server.Dispatch (rid, "H", "42", "");
				Assert.Contains ("textInput EditText \"The closest cab to your location has been located and will be dispatched shortly.\"", app.Do ("wait 11"));
				App.Server.Dispatch (rid, "J", "42", "38.5301, -77.0199");
				screen = app.Do ("wait 11");
				Assert.Contains ("textInput EditText \"Your cab has been dispatched! It is on its way to your location. Your cab's number is: 42\"", screen);
				Assert.Contains ("Statusmap FrameLayout map camera 38.5301, -77.0199 zoom 12; marker \"Cab Number: 42\" 38.5301, -77.0199", screen);
				// View Driver opens FaceCard with a 120x160 driver image.
				screen = app.Do ("tap btnDriver");
				Assert.StartsWith ("FaceCard (FaceCard)", screen);
				Assert.Contains ("facecard_iv_image ImageView image 120x160", screen);

				App.Server.Dispatch (rid, "L", "42", "38.5320, -77.0205");
				// The status changed while FaceCard was open, so returning shows the new text at
				// once and Review stays hidden.
				screen = app.Do ("tap facecard_button_back");
				Assert.Contains ("textInput EditText \"Enjoy the Ride, and have a safe trip!\"", screen);
				Assert.Contains ("btnReview Button \"Review Ride\" hidden", screen);
				App.Server.Dispatch (rid, "O", "42", "");
				screen = app.Do ("tap btnDriver", "tap facecard_button_back");
				Assert.Contains ("textInput EditText \"Your order has been completed, thank you for choosing ezTaxi!\"", screen);
				// Review Ride appears only after completion.
				Assert.Contains ("btnReview Button \"Review Ride\"\n", screen);

				app.Do ("tap btnReview", "rate review_rb_driverRating 4", "rate review_rb_carRating 5", "type review_et_comments Great ride");
				Assert.Contains ("dialog: Sorry, could not post your review. Please try again later.", app.DoOffline ("tap review_button_submit"));
				screen = app.Do ("press OK", "tap review_button_submit");
				Assert.StartsWith ("ReviewActivity", screen);
				Assert.Contains ("dialog: Thank you! Your review has been posted!", screen);
				// After one posted review the button is hidden, so the ride cannot be reviewed
				// again.
				Assert.Contains ("btnReview Button \"Review Ride\" hidden", app.Do ("press OK"));
				var review = App.Server.Orders.Single (o => o.Id == rid).Review;
				// The server stores driver rating, car rating and comment under dr, cr and c.
				Assert.Equal (new[] { "4", "5", "Great ride" }, new[] { "dr", "cr", "c" }.Select (p => review [p]));

				App.Server.Dispatch (rid, "F", "42", "");
				// Status F after completion still updates the text on the next poll.
				Assert.Contains ("textInput EditText \"Your cab arrived at your location but was unable to locate you. please call 555-555-0100 for more assitance.\"", app.Do ("wait 11"));
			}
		}
	}
}

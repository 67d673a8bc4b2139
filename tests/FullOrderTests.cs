using System;
using System.Linq;
using Xunit;

namespace Tests
{
	public class FullOrderTests
	{
		const string Main = "100 Main St, Fairview, VA 22001, USA", Market = "18 Market Sq, Fairview, VA 22001, USA";

		[Fact]
		public void AddressesVehiclePassengerPaymentAndCodeReachTheConfirmation ()
		{
			using (var app = new App ()) {
				var user = App.NewUser ();
				app.SignUp (user);
				app.AddCard ();
				var screen = app.Do ("tab 1");
				// The vehicle list shows the server's vehicles in the server's order, so item 1 is
				// MINIVAN and item 2 is WHEELCHAIR VAN.
				Assert.Contains ("listview1 ListView\n    0. SEDAN\n    1. MINIVAN\n    2. WHEELCHAIR VAN\n", screen);
				Assert.Contains ("dialog: Please enter a new address or choose a previous address.", app.Do ("tap nextButton"));

				Assert.Contains ("tbNewFromAddress Button \"" + Main + "\"", app.Do ("press OK", "tap tbNewFromAddress", "fix 38.5342 -77.0211", "tap addaddress_button_add"));
				screen = app.Do ("tap tbNewToAddress", "type addaddress_et_address market", "item addaddress_et_address 0");
				// The marker prints -77.0260 as -77.026, the shortest form of the double.
				Assert.Contains ("marker \"" + Market + "\" 38.5388, -77.026", screen);
				Assert.Contains ("tbNewToAddress Button \"" + Market + "\"", app.Do ("tap addaddress_button_add"));
				screen = app.Do ("tap tbPreviousFromAddress");
				// With a fresh database and no order placed yet, the previous-address list is
				// empty: the confirm button follows it directly.
				Assert.Contains ("previousaddress_list_options ListView\n  previousaddress_button_confirm", screen);

				screen = app.Do ("back", "item listview1 1", "type tbSpecial child seat", "tap nextButton");
				Assert.StartsWith ("FullResActivity (FullRes)", screen);
				Assert.Contains ("fullres_et_username EditText \"" + user + "\"", screen);
				Assert.Contains ("fullres_et_phonenumber EditText \"" + App.PhoneOf (user) + "\"", screen);
				// The pickup defaults to an hour from now. The time button shows a 12-hour clock,
				// so 13:xx gives 1 and 0:xx or 12:xx give 12; only the hour and colon are checked.
				var inAnHour = DateTime.Now.AddHours (1);
				Assert.Contains ("fullres_button_setDate Button \"" + inAnHour.ToString ("d") + "\"", screen);
				Assert.Contains ("fullres_button_setTime Button \"" + (inAnHour.Hour % 12 == 0 ? 12 : inAnHour.Hour % 12) + ":", screen);

				// Passenger checks run in order: fewer than 3 characters ("al"), spaces, invalid
				// characters, then a 9-digit phone.
				Assert.Contains ("dialog: Please enter a name.(Must be at least 3 charactes)", app.Do ("type fullres_et_username al", "tap fullres_button_next"));
				Assert.Contains ("dialog: Passenger name cannot have spaces.", app.Do ("press OK", "type fullres_et_username al ice", "tap fullres_button_next"));
				Assert.Contains ("dialog: Passenger name has invalid characters.", app.Do ("press OK", "type fullres_et_username al-ice", "tap fullres_button_next"));
				Assert.Contains ("dialog: Your phone number must be 10 digits long.(please include area code)", app.Do ("press OK", "type fullres_et_username alice", "type fullres_et_phonenumber 555555010", "tap fullres_button_next"));

				var day = DateTime.Today.AddDays (7);
				// The date picker opens on the default pickup date. A week ahead at 14:07 then
				// shows on the buttons as that date and "2:07 PM".
				Assert.Contains ("date picker: " + inAnHour.ToString ("yyyy-MM-dd"), app.Do ("press OK", "type fullres_et_phonenumber 5555550101", "tap fullres_button_setDate"));
				screen = app.Do ("date " + day.ToString ("yyyy-MM-dd"), "tap fullres_button_setTime", "time 14:07");
				Assert.Contains ("fullres_button_setDate Button \"" + day.ToString ("d") + "\"", screen);
				Assert.Contains ("fullres_button_setTime Button \"2:07 PM\"", screen);

				screen = app.Do ("tap fullres_button_next");
				Assert.StartsWith ("PaymentActivity (payment)", screen);
				Assert.Contains ("usecardButton Button \"Use Card ********* 1111\"", screen);
				Assert.Contains ("dialog: Please enter a code to apply to this trip.", app.Do ("tap btnApply"));
				Assert.Contains ("lblCodeResults TextView \"Code not Valid\" red", app.Do ("press OK", "type txtCode NOSUCHCODE", "tap btnApply"));
				screen = app.Do ("press OK", "type txtCode welcome5", "tap btnApply", "press OK");
				Assert.Contains ("lblCodeResults TextView \"$5.00 off this trip\" green", screen);
				Assert.Contains ("txtCode EditText \"welcome5\" disabled", screen);

				screen = app.Do ("tap usecardButton");
				Assert.StartsWith ("FullCreateActivity (fullCreateOrder)", screen);
				// The confirmation is expected to show the chosen day at 14:10, not the 14:07
				// picked, formatted with the current culture. "Card" is the payment type and
				// MINIVAN is list item 1.
				foreach (var value in new[] { "alice", "5555550101", day.Add (new TimeSpan (14, 10, 0)).ToString (), Main, Market, "child seat", "Card", "MINIVAN" })
					Assert.Contains ("TextView \"" + value + "\"\n", screen);
				// ApproveCards is still false here, so the gateway declines. OK goes back to the
				// payment screen.
				screen = app.Do ("tap btnFullConfirm");
				Assert.StartsWith ("FullCreateActivity", screen);
				Assert.Contains ("dialog: Unable to process the card you have on file. please update your credit card and try again.", screen);
				Assert.StartsWith ("PaymentActivity", app.Do ("press OK"));
			}
		}

		[Fact]
		public void ApprovedOrdersCarryTheirChoicesByCardThenByCashFromPreviousAddresses ()
		{
			using (var app = new App ()) {
				var user = App.NewUser ();
				app.SignUp (user);
				app.AddCard ();
				app.Do ("tab 1", "tap tbNewFromAddress", "fix 38.5342 -77.0211", "tap addaddress_button_add");
				app.Do ("tap tbNewToAddress", "type addaddress_et_address market", "item addaddress_et_address 0", "tap addaddress_button_add");
				app.Do ("item listview1 2", "type tbSpecial wheelchair ramp", "tap nextButton", "tap fullres_button_next", "type txtCode welcome5", "tap btnApply", "press OK", "tap usecardButton");
				// While offline the order can't be created. After OK, the same confirmation
				// succeeds with the gateway approving.
				Assert.Contains ("dialog: Unable to create order. Please try again later.", app.DoOffline ("tap btnFullConfirm"));
				app.Do ("press OK");
				Assert.StartsWith ("StatusActivity", app.DoApproved ("tap btnFullConfirm"));
				var order = App.Server.Orders.Last (o => o.User == user);
				// The server keeps the request's query: a and d are the from and to addresses, r
				// the special request, vt the vehicle and pc the code as typed. A non-empty c
				// marks the card payment.
				Assert.Equal (new[] { Main, Market, "wheelchair ramp", "WHEELCHAIR VAN", "welcome5" }, new[] { "a", "d", "r", "vt", "pc" }.Select (p => order.Parameters [p]));
				Assert.NotEmpty (order.Parameters ["c"]);
				// The app also stores the order locally, keyed by the RID the server returned.
				Assert.Equal (Market, App.Query ("SELECT DOAddress FROM Reservations WHERE RID = @value", order.Id));

				// The server refuses a new reservation while this user has an order whose status
				// is neither Q nor O. Marking the first order O lets the second one be placed.
				App.Server.Dispatch (order.Id, "O", "", "");
				var screen = app.Do ("tap btnReturn", "tap tbPreviousFromAddress");
				Assert.Contains ("previousaddress_list_options ListView\n    0. " + Main + "\n", screen);
				screen = app.Do ("item previousaddress_list_options 0", "tap previousaddress_button_confirm", "tap tbPreviousToAddress", "item previousaddress_list_options 0", "tap previousaddress_button_confirm");
				// Choosing a previous address puts the new-address button back to its placeholder
				// text.
				Assert.Contains ("tbNewFromAddress Button (Enter a New Address)", screen);
				Assert.Contains ("tbPreviousFromAddress Button \"" + Main + "\"", screen);
				Assert.Contains ("tbPreviousToAddress Button \"" + Market + "\"", screen);
				app.Do ("tap nextButton", "tap fullres_button_next", "tap cashButton");
				Assert.StartsWith ("StatusActivity", app.DoApproved ("tap btnFullConfirm"));
				order = App.Server.Orders.Last (o => o.User == user);
				Assert.Equal (new[] { Main, Market }, new[] { "a", "d" }.Select (p => order.Parameters [p]));
				// With cash chosen, the request carries no c parameter at all.
				Assert.Null (order.Parameters ["c"]);
			}
		}
	}
}

/*
 * Collects the pickup address, destination, vehicle type and extra requests for a trip, then
 * passes them on through static fields to the payment step. Addresses come from the address-entry
 * screen, which reports back through AddressActivity's static fields, or from the previous-address
 * screen. Before the entry screen opens, the sendFromAddress and sendToAddress flags are set to
 * say which address button gets the entered text. OnResume applies that text and then clears the
 * flag. Next opens payment or card entry, depending on whether a card is on file.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Database;
using Mono.Data.Sqlite;
using System.Data.Common;
namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class Full2Activity : Activity
    {
		Button tbNewAddress;
		Button tbPreviousAddress;
		Button tbNewToAddress;
		Button tbPreviousToAddress;
		EditText tbAdditional;
		ListView vehicleList;
		Button nextButton;
		Button backButton;
		public static bool fromAddressReceived = false;
		public static bool toAddressReceived = false;
		public static bool isReturning = false;
		/// <summary>
		/// Set to the tapped row's text. It stays null until a row is picked, and because it is
		/// static it keeps the last choice across instances.
		/// </summary>
		public static string vehicleType;

		protected override void OnCreate (Bundle bundle){
			base.OnCreate (bundle);


			SetContentView (Resource.Layout.full2);

			tbNewAddress = FindViewById<Button> (Resource.Id.txtNewAddress);
			tbPreviousAddress = FindViewById<Button> (Resource.Id.txtPreviousAddress);
			tbNewToAddress = FindViewById<Button> (Resource.Id.txtNewToAddress);
			tbPreviousToAddress = FindViewById<Button> (Resource.Id.txtPreviousToAddress);
			tbAdditional = FindViewById<EditText> (Resource.Id.txtAdditional);
			vehicleList = FindViewById<ListView> (Resource.Id.listview1);
			nextButton = FindViewById<Button> (Resource.Id.buttonNext);
			backButton = FindViewById<Button> (Resource.Id.backButton);

			var addressIntent = new Intent (global::Android.App.Application.Context, typeof(AddressActivity));
			var previousIntent = new Intent (global::Android.App.Application.Context, typeof(PreviousAddress));

			// Single choice mode lets only one row be checked at a time, and each tap overwrites
			// vehicleType.
			vehicleList.Adapter = new ArrayAdapter (this,Resource.Layout.vehicletypes, GetData.vehicleTypes ());
			vehicleList.ChoiceMode = ChoiceMode.Single;
			vehicleList.ItemClick += listview_ItemClick;

			// This is the same hand-over that OnResume does, except that the flags stay set here.
			// OnResume runs after OnCreate, applies the text again and then clears the flags.
			if (AddressActivity.enteredFullAddress != null) {

				if (AddressActivity.sendFromAddress) {
					tbNewAddress.Text = AddressActivity.enteredFullAddress;
					tbPreviousAddress.Enabled = false;
				}

				if (AddressActivity.sendToAddress) {
					tbNewToAddress.Text = AddressActivity.enteredFullAddress;
					tbPreviousToAddress.Enabled = false;
				}
			}


			// Both previous-address buttons open the same screen and set no flag.
			tbPreviousAddress.Click += delegate {
				StartActivity(previousIntent);
			};

			tbNewAddress.Click += delegate {
				// The two flags are always set as a pair, so exactly one address button receives
				// the next entered address.
				AddressActivity.sendFromAddress = true;
				AddressActivity.sendToAddress = false;
				StartActivity(addressIntent);
			};

			tbNewToAddress.Click += delegate {
				AddressActivity.sendFromAddress = false;
				AddressActivity.sendToAddress = true;
				StartActivity(addressIntent);
			};

			tbPreviousToAddress.Click += delegate {
				StartActivity(previousIntent);
			};

			backButton.Click += delegate(object sender, EventArgs e) {
				Finish ();
			};


			nextButton.Click += delegate(object sender, EventArgs e) {
						if (tbNewAddress.Text == string.Empty && tbPreviousAddress.Text == string.Empty) {
							Toast.MakeText (global::Android.App.Application.Context, "Please enter a new address or choose a previous one", ToastLength.Long).Show ();
						} else {
							// The two addresses use opposite precedence. The from address prefers
							// the typed text over the previous one. The to address prefers the
							// previous-address button's text whenever it is non-empty, even if a
							// new to address was typed.
							if (tbNewAddress.Text == string.Empty) {
								FullCreateActivity.fullFromAddress = tbPreviousAddress.Text;
							} else {
								FullCreateActivity.fullFromAddress = tbNewAddress.Text;
							}

							if (tbPreviousToAddress.Text == string.Empty) {
								FullCreateActivity.fullToAddress = tbNewToAddress.Text;
							} else {
								FullCreateActivity.fullToAddress = tbPreviousToAddress.Text;

							}
							FullCreateActivity.fullRequests = tbAdditional.Text;

							// If the card check throws, the exception is swallowed and nothing
							// opens, so the user stays on this screen.
							try {

								if (GetData.doesHaveCard ()) {
									var paymentIntent = new Intent (global::Android.App.Application.Context, typeof(PaymentActivity));
									StartActivity (paymentIntent);
								} else {
									var newCardIntent = new Intent (global::Android.App.Application.Context, typeof(NewCardActivity));
									StartActivity (newCardIntent);
								}
							} catch (System.Exception) {
							}
						}
					};
		}

		// Get the ListView Item
		void listview_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// GetItemAtPosition returns the adapter's object, and its ToString gives the row text.
			var item = vehicleList.GetItemAtPosition (e.Position);
			vehicleType = item.ToString ();
		}


		protected override void OnResume() {
			base.OnResume();

			// Runs on return from the address-entry screen. Clearing the flag after use stops the
			// same address from being copied again on a later resume, for example when coming back
			// from the payment step.
			if (AddressActivity.enteredFullAddress != null) {

				if (AddressActivity.sendFromAddress) {
					tbNewAddress.Text = AddressActivity.enteredFullAddress;
					tbPreviousAddress.Enabled = false;
					AddressActivity.sendFromAddress = false;
				}

				if (AddressActivity.sendToAddress) {
					tbNewToAddress.Text = AddressActivity.enteredFullAddress;
					tbPreviousToAddress.Enabled = false;
					AddressActivity.sendToAddress = false;
				}
			}
		}
    }
}

/*
 * Places an immediate pick-up order from a short form prefilled with QuickFragment.quickAddress
 * and with the name and number that GetData returns. OnCreate also loads the signed-in user's card
 * details from the local Profile table. The confirm handler runs on a worker thread and checks
 * name, phone, address and card in that order, stopping at the first failure with a dialog; a bad
 * card also opens NewCardActivity. When every check passes it sends the order with a pick-up time
 * near now. A reply carrying a reservation id is stored in the local Reservations table before
 * StatusActivity opens.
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
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using System.Json;

namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.NoSensor)]
	public class QuickCreateActivity : Activity
	{
		Button confirmButton, cancelButton;
		EditText tbAddress, tbPhoneNumber, tbPassengerName;
		/// <summary>
		/// Unlike the full form, card details are instance fields filled once in OnCreate; they
		/// stay null when no Profile row matches or the read fails.
		/// </summary>
		string ccnum, expdate, cvv;
		TextView tvMessage;

		public static Activity QuickCreateA;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			QuickCreateA = this;
			SetContentView (Resource.Layout.quickCreateOrder);

			confirmButton = FindViewById<Button> (Resource.Id.btnConfirmQuickOrder);
			cancelButton = FindViewById<Button> (Resource.Id.btnCancelQuickOrder);
			tbAddress = FindViewById<EditText> (Resource.Id.tbQuickAddress);
			tbPhoneNumber = FindViewById<EditText> (Resource.Id.tbQuickPhoneNumber);
			tbPassengerName = FindViewById<EditText> (Resource.Id.tbQuickPassengerName);
			tvMessage = FindViewById<TextView> (Resource.Id.tvQuickPrompt);

			tbAddress.Text = QuickFragment.quickAddress;
			tbPhoneNumber.Text = GetData.getNumber ();
			tbPassengerName.Text = GetData.getName ();

			// Only the exact value "spanish" changes the prompt and the button captions.
			if (LoginActivity.language == "spanish") {
				tvMessage.Text = "Por favor asegurese de que la informacion anterior es correcta. Toque de confirmacion para crear su orden para ser recogidos lo antes posible.";
				confirmButton.Text = "Confirma";
				cancelButton.Text = "Atrás";
			}

			string documents =  System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments);
			string dbPath = Path.Combine (documents, "telletia.db3");
			var conn = new SqliteConnection ("Data Source=" + dbPath);
			conn.Open ();

			using (var command = conn.CreateCommand ()) {
				command.CommandText = "SELECT * FROM Profile where username = @username";
				command.Parameters.AddWithValue ("@username", LoginActivity.loggedinUser);
				// Exceptions from the profile read are ignored, leaving the card fields null.
				try {
					var reader = command.ExecuteReader ();
					if (reader.Read ()) {
						ccnum = GetData.Decrypt (reader ["cardnumber"].ToString ());
						cvv = GetData.Decrypt (reader ["cvv"].ToString ());
						expdate = GetData.Decrypt (reader ["expdate"].ToString ());
					}
					reader.Close ();
				} catch (Exception) {

				}
			}
			// Because the read's exceptions are caught, this close runs whenever Open succeeded.
			conn.Close ();

			cancelButton.Click += delegate {
				Finish ();
			};

			// The dialog title and message are chosen here, on the UI thread, before the worker
			// starts.
			confirmButton.Click += (d, e) => {
				String message, title;
				if (LoginActivity.language == "spanish") {
					title = "Por Favor Espera";
					message = "Creando Orden...";
				} else {
					title = "Please Wait";
					message = "Creating Order...";
				}
				var progressDialog = ProgressDialog.Show (this, title, message, true);
				// Matches one or more word characters (letters, digits, underscore) and nothing
				// else.
				Regex namePattern = new Regex ("^\\w+$");
				new Thread (new ThreadStart (delegate {
					// A request that fails (no network, an error status) leaves the order uncreated.
					try {
						// Only the first failing check shows a dialog. For example, "Al" fails the
						// length check, "Al B" fails the space check and "Al-B" fails the pattern.
						if (tbPassengerName.Text.Length < 3) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Por favor ingrese un nombre para el pasajero.(Necesita ser al menos 3 caracteres largo)");
							} else {
								builder.SetMessage ("Please enter a name for the passenger.(Must be atleast 3 characters long)");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});	
						} else if (tbPassengerName.Text.Contains (" ")) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Nombre del pasajero no puede tener espacios");
							} else {
								builder.SetMessage ("Passenger name cannot have spaces.");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});	
						} else if (!namePattern.IsMatch (tbPassengerName.Text)) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Nombre del pasajero tiene caracteres invalidos");
							} else {
								builder.SetMessage ("Passenger name has invalid characters");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});
						}else if (tbPhoneNumber.Text.Length < 10 || tbPhoneNumber.Text.Length > 10) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Tu numero de telefono necesita ser 10 digitos.(Por favor incluye codigo de area)");	
							} else {
								builder.SetMessage ("Your phone number must be 10 digits long.(please include area code)");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});
						} else if (tbAddress.Text.Length < 1) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Por favor ingresa direccion de donde ser recogido");
							} else {
								builder.SetMessage ("Please enter an address to be picked up at.");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});
						} else if (!GetData.checkValidity (ccnum, cvv, expdate)) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Incapaz de procesar la tarjeta en tu expediente. Por favor actualiza tu tarjea e intenta de nuevo.");
							} else {
								builder.SetMessage ("Unable to process the card you have on file. Please update your card and try again.");
							}
							builder.SetNeutralButton ("OK", delegate {
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});
							NewCardActivity.updatingCard = true;
							Intent intent = new Intent (Application.Context, typeof(NewCardActivity));
							StartActivity (intent);
						} else {
							WebRequest request;
							WebResponse response;
							Stream dataStream;
							StreamReader reader;
							String pickupAddress = tbAddress.Text;
							String pNumber = tbPhoneNumber.Text;
							String pName = tbPassengerName.Text;
							// The pick-up time is the current moment in the device's local zone.
							// It passes through ToString and Parse and then goes to
							// GetData.RoundUp with a five-minute span.
							DateTime puTime = TimeZoneInfo.ConvertTime (DateTime.UtcNow, TimeZoneInfo.Utc, TimeZoneInfo.FindSystemTimeZoneById (TimeZoneInfo.Local.Id));
							puTime = GetData.RoundUp (System.DateTime.Parse (puTime.ToString ()), TimeSpan.FromMinutes (5));
							StringBuilder builder = new StringBuilder ();
							String TRConnect = "https://orders.cabservice.example/newres.aspx?";
							builder.Append (TRConnect);
							builder.Append ("a=" + Uri.EscapeDataString (pickupAddress));
							builder.Append ("&p=" + Uri.EscapeDataString (pName));
							builder.Append ("&n=" + Uri.EscapeDataString (pNumber));
							builder.Append ("&t=" + Uri.EscapeDataString (puTime.ToString ()));
							builder.Append ("&u=" + Uri.EscapeDataString (LoginActivity.loggedinUser ?? string.Empty));
							// Quick orders always ask for SEDAN with an empty promo code and send
							// no destination, requests or card data.
							builder.Append ("&vt=SEDAN");
							builder.Append ("&pc=");
							request = WebRequest.Create (builder.ToString ());
							response = request.GetResponse ();
							dataStream = response.GetResponseStream ();
							reader = new StreamReader (dataStream);
							string responseData = reader.ReadToEnd ();

							reader.Close ();
							response.Close ();
							// The id is cut from between RID: and :RID as in FullCreateActivity;
							// for "RID:7:RID", afterRid has 9 characters and beforeRid 4, so the
							// length is 9 - 4 - 4 = 1, giving "7".
							if (responseData.Contains ("RID:")) {
								String afterRid = responseData.Substring (responseData.IndexOf ("RID:"));
								String beforeRid = responseData.Substring (responseData.IndexOf (":RID"));
								String rid = responseData.Substring (responseData.IndexOf ("RID:") + 4, (afterRid.Length - 4) - beforeRid.Length);
								var conn2 = new SqliteConnection ("Data Source=" + dbPath);
								string[] commands = new string[] { "INSERT INTO [Reservations] " +
									"(RID, name, phone, puaddress, putime) VALUES (@rid, @name, @phone, @puaddress, @putime)"
								};

								// Open sits outside the inner catch, so a failure here goes to the
								// outer handler and no status screen opens.
								conn2.Open ();
								foreach (string commandString in commands) {
									using (var command = conn2.CreateCommand ()) {
										command.CommandText = commandString;
										command.Parameters.AddWithValue ("@rid", rid);
										command.Parameters.AddWithValue ("@name", pName);
										command.Parameters.AddWithValue ("@phone", pNumber);
										command.Parameters.AddWithValue ("@puaddress", pickupAddress);
										command.Parameters.AddWithValue ("@putime", puTime);
										// A failed insert is ignored; the status screen opens
										// either way.
										try {
											command.ExecuteNonQuery ();
										} catch (Exception) {

										}
										conn2.Close ();
										// These run inside the loop, but the command list holds
										// one entry, so StatusActivity starts once; fromQuick set
										// to true marks the quick path.
										StatusActivity.sRid = rid;
										StatusActivity.sPhone = pNumber;
										StatusActivity.fromQuick = true;
										StatusActivity.fromOrder = true;
										Intent intent = new Intent (Application.Context, typeof(StatusActivity));
										StartActivity (intent);
									}
								}
							} else {
								AlertDialog.Builder errorBuilder = new AlertDialog.Builder (this);
								if (LoginActivity.language == "spanish") {
									errorBuilder.SetMessage ("Incapaz de crear orden. Si ya tienes una orden para hoy, por favor cancela la primero.");
								} else {
									errorBuilder.SetMessage ("Unable to create order. If you already have an order for today, please cancel it first. Your address may not be in the area of service.");
								}
								errorBuilder.SetNeutralButton ("OK", delegate {
								});
								RunOnUiThread (() => {
									errorBuilder.Create ().Show ();
								});
							}
						}
					} catch (Exception) {
						AlertDialog.Builder builder = new AlertDialog.Builder (this);
						if (LoginActivity.language == "spanish") {
							builder.SetMessage ("Incapaz de crear orden. Por favor intentalo mas tarde.");
						} else {
							builder.SetMessage ("Unable to create order. Please try again later.");
						}
						builder.SetNeutralButton ("OK", delegate {
						});
						RunOnUiThread (() => {
							builder.Create ().Show ();
						});
					}
					// Dismissal follows the try/catch, so it runs after validation failures as
					// well as after a request.
					RunOnUiThread (() => {
						progressDialog.Dismiss ();
					});
				})).Start ();
			};
		}
	}
}

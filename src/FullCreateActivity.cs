/*
 * Shows a summary of a ride order whose details other screens place in this class's static fields,
 * then submits it to the order server when the user confirms. OnCreate fills the labels from those
 * statics, switches captions to Spanish when LoginActivity.language asks for it, and loads the
 * signed-in user's stored card number, CVV and expiry from the local Profile table through
 * GetData.Decrypt. The confirm handler runs on a worker thread. It checks the card with
 * GetData.checkValidity and sends the order as a query string. If the reply carries a reservation
 * id, it records the order in the local Reservations table and opens StatusActivity. Dialogs are
 * built on the worker thread but shown through RunOnUiThread.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using System.Json;

namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.NoSensor)]
	public class FullCreateActivity : Activity
	{

		TextView lblPassengerName, lblPhoneNumber, lblPickupTime, lblPickupAddress, lblToAddress, lblRequests,
		lblPayment, lblVehicleType, lPassenger, lPhone, lPTime, lPAddress, lDestination, lAdditional, lForm, lVehicle, lOrder;
		Button confirmButton, backButton;

		/// <summary>
		/// The order fields are filled by other screens before this activity starts; OnCreate only
		/// reads them, so they must be set first or the labels stay blank.
		/// </summary>
		public static string fullPassengerName;
		public static string fullPassengerNumber;
		public static DateTime fullPUTime;
		public static string fullToAddress;
		public static string fullFromAddress;
		public static string fullRequests;
		public static string formOfPayment;
		/// <summary>
		/// Card details loaded in OnCreate from the Profile row; being static, they keep their
		/// previous values when no row matches, since nothing clears them.
		/// </summary>
		public static string cvv, expdate, ccnum;
		public static bool isReturning;
		public static string promoCode;
		public static string vehicleType;
		public static Activity fullCreateA;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.fullCreateOrder);
			fullCreateA = this;
			lblPassengerName = FindViewById<TextView> (Resource.Id.tvFullPassengerName);
			lblPhoneNumber = FindViewById<TextView> (Resource.Id.tvFullPhoneNumber);
			lblPickupTime = FindViewById<TextView> (Resource.Id.tvFullTime);
			lblPickupAddress = FindViewById<TextView> (Resource.Id.tvFullPickupLocation);
			lblToAddress = FindViewById<TextView> (Resource.Id.tvFullDropOffLocation);
			lblRequests = FindViewById<TextView> (Resource.Id.tvFullAdditionalRequests);
			lblPayment = FindViewById<TextView> (Resource.Id.tvFullFormPayment);
			lblVehicleType = FindViewById<TextView> (Resource.Id.tvFullVehicleType);
			backButton = FindViewById<Button> (Resource.Id.btnFullBack);
			confirmButton = FindViewById<Button> (Resource.Id.btnFullConfirm);
			lOrder = FindViewById<TextView> (Resource.Id.tvFull1);
			lPassenger = FindViewById<TextView> (Resource.Id.tvFull2);
			lPhone = FindViewById<TextView> (Resource.Id.tvFull3);
			lPTime = FindViewById<TextView> (Resource.Id.tvFull4);
			lPAddress = FindViewById<TextView> (Resource.Id.tvFull5);
			lDestination = FindViewById<TextView> (Resource.Id.tvFull6);
			lAdditional = FindViewById<TextView> (Resource.Id.tvFull7);
			lForm = FindViewById<TextView> (Resource.Id.tvFull8);
			lVehicle = FindViewById<TextView> (Resource.Id.tvFull9);

			// Only the exact value "spanish" swaps the captions; any other value keeps the
			// layout's own text.
			if (LoginActivity.language == "spanish") {
				lOrder.Text = "Detalles de la Orden:";
				lPassenger.Text = "Nombre del Pasajero:";
				lPhone.Text = "Número de Teléfono:";
				lPTime.Text = "Hora de Recogida:";
				lPAddress.Text = "Dirección de Recogida:";
				lDestination.Text = "Dirección de Destino:";
				lAdditional.Text = "Solicitud Adicional:";
				lForm.Text = "Forma de Pago:";
				lVehicle.Text = "Tipo de Vehículo:";
				confirmButton.Text = "Confirma";
				backButton.Text = "Atrás";
			}
			lblPassengerName.Text = fullPassengerName;
			lblPhoneNumber.Text = fullPassengerNumber;
			// Shown with the current culture's default date and time format, the same form that is
			// sent to the server.
			lblPickupTime.Text = fullPUTime.ToString ();
			lblPickupAddress.Text = fullFromAddress;
			lblToAddress.Text = fullToAddress;
			lblPayment.Text = formOfPayment;
			lblVehicleType.Text = vehicleType;
			if (fullRequests != null) {
				lblRequests.Text = fullRequests;
			} else {
				lblRequests.Text = string.Empty;
			}
			// The database sits in the app's documents folder under a fixed file name;
			// QuickCreateActivity opens the same path and table.
			string documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments);
			string dbPath = Path.Combine (documents, "telletia.db3");
			var conn = new SqliteConnection ("Data Source=" + dbPath);
			conn.Open ();
			using (var command = conn.CreateCommand ()) {
				command.CommandText = "SELECT * FROM Profile where username = @username";
				command.Parameters.AddWithValue ("@username", LoginActivity.loggedinUser);
				try {
					var reader = command.ExecuteReader ();
					// Only the first matching row is read, and each stored card value is decrypted
					// before it is kept.
					if (reader.Read ()) {
						ccnum = GetData.Decrypt (reader ["cardnumber"].ToString ());
						cvv = GetData.Decrypt (reader ["cvv"].ToString ());
						expdate = GetData.Decrypt (reader ["expdate"].ToString ());
					}
					reader.Close ();
					conn.Close ();
				} catch (Exception) {
					conn.Close ();
				}
				conn.Close ();
			}

			backButton.Click += delegate {
				Finish ();
			};

			// The progress dialog is shown on the UI thread before the worker starts and is
			// dismissed at the very end of the worker, after the try/catch, so it closes on every
			// branch.
			confirmButton.Click += (d, e) => {
				var progressDialog = ProgressDialog.Show (this, "Please Wait", "Creating Order...", true);
				new Thread (new ThreadStart (delegate {
					// A request that fails (no network, an error status) leaves the order uncreated.
					try {
						// checkValidity receives whatever OnCreate loaded, which is null for each
						// field when no Profile row has ever been read.
						if (!GetData.checkValidity (ccnum, cvv, expdate)) {
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							if (LoginActivity.language == "spanish") {
								builder.SetMessage ("Incapaz de procesar la tarjeta en tu expediente. Por favor actualiza tu tarjea e intenta de nuevo.");
							} else {
								builder.SetMessage ("Unable to process the card you have on file. please update your credit card and try again.");
							}
							// The screen closes once the message is read.
							builder.SetNeutralButton ("OK", delegate {
								Finish ();
							});

							RunOnUiThread (() => {
								builder.Create ().Show ();
							});
						} else {
							WebRequest request;
							WebResponse response;
							Stream dataStream;
							StreamReader reader;
							// The statics are copied to locals once, so the request and the local
							// insert below use the same values.
							String pickupAddress = fullFromAddress;
							String pNumber = fullPassengerNumber;
							String pName = fullPassengerName;
							String doAddress = fullToAddress;
							String additionalRequests = fullRequests;
							DateTime puTime = fullPUTime; 
							StringBuilder builder = new StringBuilder ();
							String TRConnect = "https://orders.cabservice.example/newres.aspx?";
							builder.Append (TRConnect);
							// Each text value is percent-escaped and a null value is sent as an
							// empty parameter; the time uses DateTime.ToString, so its format
							// follows the device culture.
							builder.Append ("a=" + Uri.EscapeDataString (pickupAddress ?? string.Empty));
							builder.Append ("&p=" + Uri.EscapeDataString (pName ?? string.Empty));
							builder.Append ("&n=" + Uri.EscapeDataString (pNumber ?? string.Empty));
							builder.Append ("&t=" + Uri.EscapeDataString (puTime.ToString ()));
							builder.Append ("&d=" + Uri.EscapeDataString (doAddress ?? string.Empty));
							builder.Append ("&r=" + Uri.EscapeDataString (additionalRequests ?? string.Empty));
							builder.Append ("&u=" + Uri.EscapeDataString (LoginActivity.loggedinUser ?? string.Empty));
							// Card data is added only when the payment label is "Card" or its
							// Spanish form "Tarjeta"; it is joined as number, expiry and CVV with
							// commas and passed through GetData.Encrypt.
							if (formOfPayment == "Card" || formOfPayment == "Tarjeta") {
								builder.Append ("&c=" + GetData.Encrypt (ccnum + "," + expdate + "," + cvv));
							}
							builder.Append ("&vt=" + Uri.EscapeDataString (vehicleType ?? string.Empty));
							builder.Append ("&pc=" + Uri.EscapeDataString (promoCode ?? string.Empty));
							request = WebRequest.Create (builder.ToString ());
							response = request.GetResponse ();
							dataStream = response.GetResponseStream ();
							reader = new StreamReader (dataStream);
							string responseData = reader.ReadToEnd ();

							reader.Close ();
							response.Close ();
							// The reply marks the id as RID:<id>:RID. For "xRID:42:RIDy", afterRid
							// is "RID:42:RIDy" (11 chars) and beforeRid is ":RIDy" (5), so the id
							// is 11 - 4 - 5 = 2 characters starting at index 1 + 4, giving "42".
							if (responseData.Contains ("RID:")) {
								String afterRid = responseData.Substring (responseData.IndexOf ("RID:"));
								String beforeRid = responseData.Substring (responseData.IndexOf (":RID"));
								String rid = responseData.Substring (responseData.IndexOf ("RID:") + 4, (afterRid.Length - 4) - beforeRid.Length);
								var conn2 = new SqliteConnection ("Data Source=" + dbPath);
								string[] commands = new string[] { "INSERT INTO [Reservations] " +
									"(RID, name, phone, puaddress, putime, doaddress) VALUES (@rid, @name, @phone, @puaddress, @putime, @doaddress)"
								};
								// A failure while saving the reservation locally is swallowed, so
								// the status screen still opens with the server's id.
								try {
									foreach (string commandString in commands) {
										using (var command = conn2.CreateCommand ()) {
											conn2.Open ();
											command.CommandText = commandString;
											command.Parameters.AddWithValue ("@rid", rid);
											command.Parameters.AddWithValue ("@name", pName);
											command.Parameters.AddWithValue ("@phone", pNumber);
											command.Parameters.AddWithValue ("@puaddress", pickupAddress);
											command.Parameters.AddWithValue ("@putime", puTime);
											command.Parameters.AddWithValue ("@doaddress", doAddress);
											command.ExecuteNonQuery ();
											conn2.Close ();
										}
									}
								} catch (Exception) {
									conn2.Close ();
								}
								// StatusActivity reads these statics; fromQuick set to false marks
								// the order as coming from this full form rather than the quick
								// one.
								StatusActivity.sRid = rid;
								StatusActivity.sPhone = pNumber;
								StatusActivity.fromOrder = true;
								StatusActivity.fromQuick = false;
								Intent intent = new Intent (Application.Context, typeof(StatusActivity));
								StartActivity (intent);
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
					RunOnUiThread (() => {
						progressDialog.Dismiss ();
					});
				})).Start ();
			};

		}
	}
}

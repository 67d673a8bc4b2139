/*
 * Lets the user pay cash or use the card stored in the local profile, and optionally apply a
 * promotion code, before trip creation opens. The Profile row of the logged-in user is read in
 * OnCreate and read again in OnResume, so a card changed on the card screen shows up on return.
 * The chosen payment type, card fields and promo code are passed on through FullCreateActivity's
 * static fields. Labels and payment names follow LoginActivity.language.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mono.Data.Sqlite;
using System.IO;
using Android.Database;
using Android.Net;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Data.SqlClient;
using System.Data.Common;

namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class PaymentActivity : Activity
	{
		Button cashButton;
		Button cardButton;
		Button changeButton;
		Button applyButton;
		EditText tbCode;
		Button backButton;
		TextView lblCodeResults;
		/// <summary>
		/// These hold the column text exactly as read. Only the button label goes through
		/// GetData.Decrypt; these values are handed on unchanged.
		/// </summary>
		string ccnum;
		string cvv;
		string expdate;
		/// <summary>
		/// Holds the most recently created instance and is assigned in OnCreate.
		/// </summary>
		public static Activity paymentA;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.payment);

			paymentA = this;

			cashButton = FindViewById<Button> (Resource.Id.cashButton);
			cardButton = FindViewById<Button> (Resource.Id.usecardButton);
			changeButton = FindViewById<Button> (Resource.Id.changecardButton);
			applyButton = FindViewById<Button> (Resource.Id.btnApply);
			tbCode = FindViewById<EditText> (Resource.Id.txtCode);
			backButton = FindViewById<Button> (Resource.Id.backButton);
			lblCodeResults = FindViewById<TextView> (Resource.Id.lblCodeResults);

			// Any language value other than "spanish" keeps the layout's own labels.
			if (LoginActivity.language == "spanish") {
				cashButton.Text = "Pagar en efectivo";
				cardButton.Text = "Usar tarjeta existente en perfil";
				changeButton.Text = "Cambia tarjeta en perfil";
				tbCode.Hint = "Ingresa código de promoción";
				applyButton.Text = "Aplica Código";
				backButton.Text = "Atrás";

			}
				
			backButton.Click += delegate {
				this.Finish();	
			};

			// check for local data base

			string folder = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments);
			string dbPath = System.IO.Path.Combine( folder, "telletia.db3" );
			// The lookup is parameterized on the logged-in user name, and the connection is closed
			// on both the success path and the exception path.
			var db = new SqliteConnection("Data Source=" + dbPath);
			db.Open ();

			using (var command = db.CreateCommand ()) {
				command.CommandText = "SELECT * FROM Profile where username = @username";
				command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);

				try{
					
					SqliteDataReader reader = command.ExecuteReader ();
					// If no row matches, the column lookups throw. The catch then closes the
					// connection, the card button keeps its earlier text, and ccnum, cvv and
					// expdate keep their previous values.
					reader.Read ();
					if (LoginActivity.language == "spanish") {
						// Substring(12) keeps the characters from index 12 onward. For a 16-digit
						// number that is the last four digits. A decrypted value shorter than 12
						// characters throws and ends in the catch.
						cardButton.Text = "Usar tarjeta ********* " + GetData.Decrypt (reader ["cardnumber"].ToString ()).Substring (12);
					} else {
						cardButton.Text = "Use Card ********* " + GetData.Decrypt (reader ["cardnumber"].ToString ()).Substring (12);
					}
					ccnum = reader ["cardnumber"].ToString ();
					cvv = reader["cvv"].ToString();
					expdate = reader["expdate"].ToString();
					db.Close();



				}catch(System.Exception) {
					db.Close ();
				}
			}

			applyButton.Click += delegate(object sender, EventArgs e) {
				// An empty field only shows a prompt; no lookup is made.
				if(tbCode.Text == string.Empty){

					global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
					if (LoginActivity.language == "spanish") {
						builder.SetMessage ("Por favor ingresa un código para aplicar a este viaje.");
					} else {
						builder.SetMessage ("Please enter a code to apply to this trip.");
					}
					builder.SetNeutralButton ("OK",delegate {

					});

					builder.Create ().Show ();

				}else{
					// Only the exact text "Code not Valid" counts as a rejection. Any other
					// returned text is treated as an accepted code and shown in green and in a
					// dialog.
					string codeResult = GetData.codeResults(tbCode.Text.Trim());

					if(codeResult != "Code not Valid"){

						lblCodeResults.Text = codeResult;
						lblCodeResults.SetTextColor (Color.Green);
						// The field is locked once a code is accepted, so the stored promo code
						// can't be changed from here afterwards.
						tbCode.Enabled = false;
						global::Android.Views.InputMethods.InputMethodManager imm = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService); 
						// Disabling the field can leave no view with focus, so the field's own window is used.
						imm.HideSoftInputFromWindow(tbCode.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.NotAlways); 



						// Stores the same trimmed text that was checked.
						FullCreateActivity.promoCode = tbCode.Text.Trim();

						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage (codeResult);
						builder.SetNeutralButton ("OK",delegate {

						});

						builder.Create ().Show ();

					}else{

						// In this branch the field stays enabled, so the user can correct the code
						// and tap Apply again.
						lblCodeResults.Text = codeResult;
						lblCodeResults.SetTextColor (Color.Red);
						global::Android.Views.InputMethods.InputMethodManager imm = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService); 
						imm.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.NotAlways); 



						global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder (this);
						builder.SetMessage (codeResult);
						builder.SetNeutralButton ("OK",delegate {

						});

						builder.Create ().Show ();
					}
				}

			};

			cashButton.Click += delegate(object sender, EventArgs e) {
				if (LoginActivity.language == "spanish") {
					// The stored value is the localized word, for example "Efectivo" when the
					// language is Spanish. No card fields are written on the cash path.
					FullCreateActivity.formOfPayment = "Efectivo";
				} else {
					FullCreateActivity.formOfPayment = "Cash";
				}
						
				var intent = new Intent(global::Android.App.Application.Context, typeof(FullCreateActivity));
				StartActivity(intent);
			};

			cardButton.Click += delegate(object sender, EventArgs e) {
				if (LoginActivity.language == "spanish") {
					FullCreateActivity.formOfPayment = "Tarjeta";
				} else {
					FullCreateActivity.formOfPayment = "Card";
				}
				// Copies whatever the last profile read produced. If that read failed, these may
				// still be null.
				FullCreateActivity.ccnum = ccnum;
				FullCreateActivity.cvv = cvv;
				FullCreateActivity.expdate = expdate;
				var intent = new Intent(global::Android.App.Application.Context, typeof(FullCreateActivity));
				StartActivity(intent);
			};

			changeButton.Click += delegate(object sender, EventArgs e) {
				// The flag is set before the card screen opens. When this screen comes back,
				// OnResume reads the profile again, so the label and card fields reflect the new
				// card.
				NewCardActivity.updatingCard = true;
				var newCardIntent = new Intent (global::Android.App.Application.Context, typeof(NewCardActivity));
				StartActivity (newCardIntent);
			};
		}

		/// <summary>
		/// Also runs right after OnCreate, so on first display the profile is read twice.
		/// </summary>
		protected override void OnResume() {
			base.OnResume();

			string folder = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments);
			string dbPath = System.IO.Path.Combine( folder, "telletia.db3" );
			var db = new SqliteConnection("Data Source=" + dbPath);
			db.Open ();

			using (var command = db.CreateCommand ()) {
				command.CommandText = "SELECT * FROM Profile where username = @username";
				command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);

				try{

					SqliteDataReader reader = command.ExecuteReader ();
					reader.Read ();
					if (LoginActivity.language == "spanish") {
						cardButton.Text = "Usar tarjeta ********* " + GetData.Decrypt (reader ["cardnumber"].ToString ()).Substring (12);
					} else {
						cardButton.Text = "Use Card ********* " + GetData.Decrypt (reader ["cardnumber"].ToString ()).Substring (12);
					}
					ccnum = reader ["cardnumber"].ToString ();
					cvv = reader["cvv"].ToString();
					expdate = reader["expdate"].ToString();
					db.Close();

				}catch(System.Exception) {
					db.Close ();
				}
			}
		}
	}
}

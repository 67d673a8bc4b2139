/*
 * Collects a card's name, number, security code and expiry date and stores them in the logged-in
 * user's local Profile row. Pressing add starts a worker thread that checks, in order, a non-empty
 * name, a 15–16 character number, a 3–4 character code and a 4 character expiry, and shows the
 * first failure. When all four pass, it saves the name as plain text and the other three through
 * GetData.Encrypt, then leaves the screen. Where it goes next depends on two static flags set
 * before the screen opens: updatingCard just closes it, isQuickCard opens QuickCreateActivity, and
 * otherwise PaymentActivity opens. Labels and messages switch to Spanish when
 * LoginActivity.language is "spanish".
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Locations;
using Android.Util;
using Android.Content.PM;
using Android.Graphics;
using Android.Telephony;

namespace TelleTia.Android {
    [Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewCardActivity : Activity {

        EditText tbName;
        EditText tbCardNumber;
        EditText tbExp;
        EditText tbCvv;
        Button addButton;
        Button backButton;
        TextView tvInfo;

        /// <summary>
        /// This flag is static, so it is set before the screen starts and outlives any one
        /// instance. It is cleared by the back button or when its save branch runs.
        /// </summary>
        public static bool updatingCard = false;
        /// <summary>
        /// This flag is only checked when updatingCard is false, so updatingCard wins if both flags
        /// are set; it is cleared the same way.
        /// </summary>
        public static bool isQuickCard = false;

        protected override void OnCreate (Bundle bundle) {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.NewCard);
            tbName = FindViewById<EditText> (Resource.Id.newCardName);
            tbCardNumber = FindViewById<EditText> (Resource.Id.newCardCardNumber);
            tbExp = FindViewById<EditText> (Resource.Id.newCardExpDate);
            tbCvv = FindViewById<EditText> (Resource.Id.newCardCvv);
            backButton = FindViewById<Button> (Resource.Id.backButton);
            addButton = FindViewById<Button> (Resource.Id.newCardAddButton);
            tvInfo = FindViewById<TextView>(Resource.Id.newCardInfo);
            // Only the exact lowercase value "spanish" switches the text; any other value keeps
            // the layout's strings. The code-field hint is not changed.
            if (LoginActivity.language == "spanish") {
                tbName.Hint = "Nombre en la Tarjeta";
                tbCardNumber.Hint = "Número de Tarjeta";
                tbExp.Hint = "Fecha Exp.";
                backButton.Text = "Atrás";
                addButton.Text = "Siguiente";
                tvInfo.Text = "Una tarjeta de crédito oh débito es requerida en orden de verificar su identidad y que su información de la cuenta de ezTaxi es correcta. Adicionalmente cuando usted ordena un viaje atreves de ezTaxi, nosotros colocamos un monto de $5.00 a su cuenta de crédito almacenada oh a su tarjeta débito. Estos fondos serán retirados de su tarjeta si fallas en aparecer, dentro de 8 minutos después del tiempo programado a ser recogido sin cancelar su viaje; oh si usted cancela después que un vehiculo ha sido asignado a usted. Para más información por favor visita http://cabservice.example/terms_of_use";
            }
            // Clearing both flags here means the next time this screen opens, it starts in the
            // default mode that leads to PaymentActivity.
            backButton.Click += (sender, e) => {
                isQuickCard = false;
                updatingCard = false;
                Finish();
            };
            addButton.Click += (object d, EventArgs e) => {
                // The dialog is indeterminate and is dismissed at the end of the worker thread for
                // every outcome.
                ProgressDialog loadingDialog = ProgressDialog.Show(this, "Please Wait", "Updating Card...", true);
                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                    // Only the empty string is rejected: a name of spaces passes this check and is
                    // stored as an empty value after Trim.
                    if(tbName.Text == String.Empty) {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        if (LoginActivity.language == "spanish") {
                            builder.SetMessage("Por favor ingresa el nombre en la tarjeta.");
                        }
                        else {
                            builder.SetMessage("Please enter the name on the card");
                        }
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                        
                    }
                    else if(tbCardNumber.Text.Length < 15 || tbCardNumber.Text.Length > 16){
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        if (LoginActivity.language == "spanish") {
                            builder.SetMessage("Por favor ingresa un numero de tarjeta valido");
                        }
                        else {
                            builder.SetMessage("Please enter a valid credit card number");
                        }
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                        
                    }
                    else if(tbCvv.Text.Length < 3 || tbCvv.Text.Length > 4){
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        if (LoginActivity.language == "spanish") {
                            builder.SetMessage("Por favor ingresa un código de seguridad valido.");
                        }
                        else {
                            builder.SetMessage("Please enter a valid security code");
                        }
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                        
                    }
                    else if(tbExp.Text.Length < 4 || tbExp.Text.Length > 4){
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        if (LoginActivity.language == "spanish") {
                            builder.SetMessage("Por favor ingresa un dia de expiracion valido. MMYY");
                        }
                        else {
                            builder.SetMessage("Please enter a valid expiration date. MMYY");
                        }
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                        
                    }
                    else {
                        string dpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
                        Mono.Data.Sqlite.SqliteConnection conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dpath); 
                        // The array holds one statement, so the loop runs once; the parameters are
                        // added inside the loop, once for each command.
                        System.String[] statements = { "UPDATE [Profile] set cid = @cid, cardnumber = @ccnum, name = @name, cvv = @cvv, expdate = @expdate where username = @username" };
                        conn.Open();
                        foreach ( System.String stmt in statements )
                        {
                            using ( Mono.Data.Sqlite.SqliteCommand cmd = conn.CreateCommand() )
                            {
                                cmd.CommandText = stmt;
                                // Each save resets cid to an empty value along with the new card
                                // fields.
                                cmd.Parameters.AddWithValue("@cid", string.Empty);
                                cmd.Parameters.AddWithValue("@name", tbName.Text.Trim());
                                // The number, code and expiry are trimmed and then stored through
                                // GetData.Encrypt; the name is stored as plain text.
                                cmd.Parameters.AddWithValue("@ccnum", GetData.Encrypt(tbCardNumber.Text.Trim()));
                                cmd.Parameters.AddWithValue("@cvv", GetData.Encrypt(tbCvv.Text.Trim()));
                                cmd.Parameters.AddWithValue("@expdate", GetData.Encrypt(tbExp.Text.Trim()));
                                // The row is chosen by the logged-in username. An UPDATE that
                                // matches no row affects zero rows without throwing, so navigation
                                // still goes ahead.
                                cmd.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                                try {
                                    cmd.ExecuteNonQuery();
                                    // Each flag is cleared before Finish, so a later opening of
                                    // this screen does not inherit the mode.
                                    if(updatingCard == true) {
                                        updatingCard = false;
                                        Finish();
                                    }
											else if(isQuickCard == true) {
												isQuickCard = false;
												// The intent is built with the application context
												// rather than this activity.
												Intent intent = new Intent(global::Android.App.Application.Context, typeof(QuickCreateActivity));
												StartActivity(intent);
												Finish();
											}
                                    else {
                                        Intent intent = new Intent(global::Android.App.Application.Context, typeof(PaymentActivity));
                                        StartActivity(intent);
                                        Finish();
                                    }
                                }
                                catch (Exception ex) {
                                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                    if (LoginActivity.language == "spanish") {
                                        builder.SetMessage("Incapaz de agregar tu tarjeta. Por favor intentalo mas tarde.");
                                    }
                                    else {
                                        builder.SetMessage("Unable to add your card. Please try again later.");
                                    }
                                    builder.SetNeutralButton("OK", delegate {
                                        return;
                                    });
                                    RunOnUiThread(() => {
                                        builder.Create().Show();
                                    });
                                }
                        }
                        }
                        // The connection is closed after the loop; a failed statement is handled
                        // by the catch above, so this line is still reached.
                        conn.Close();
                    }

                    // This runs even after a success branch has called Finish, so the progress
                    // dialog is dismissed on every path.
                    RunOnUiThread(() => {
                        loadingDialog.Dismiss();
                    });
                })).Start();
            };
        }
    }
}

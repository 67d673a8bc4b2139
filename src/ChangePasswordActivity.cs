/*
 * Lets a logged-in user change their password. Pressing save shows a blocking progress dialog and
 * starts a worker thread. That thread checks the old password through GetData.checkPassword, then
 * requires the new password to be at least 6 characters and to match the confirmation, stopping at
 * the first check that fails. When all three pass, it sends the username and the encrypted new
 * password to a remote page as query parameters. A reply containing "Update Successful" makes
 * savePassword store a hash of the new password in the local SQLite Profile row. Every dialog is
 * built on the worker thread but shown through RunOnUiThread.
 */
using System;
using System.Linq;
using System.Text;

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
    public class ChangePasswordActivity : Activity {

        /// <summary>
        /// These views are set once in OnCreate and then read by the save handler's worker thread
        /// and by savePassword.
        /// </summary>
        Button saveButton;
        Button cancelButton;
        EditText tbOldPassword;
        EditText tbNewPassword;
        EditText tbConfirmPassword;

        protected override void OnCreate (Bundle bundle) {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.ChangePassword);
            saveButton = FindViewById<Button> (Resource.Id.cpSaveButton);
            cancelButton = FindViewById<Button> (Resource.Id.cpCancelButton);
            tbOldPassword = FindViewById<EditText> (Resource.Id.cpOldPassword);
            tbNewPassword = FindViewById<EditText> (Resource.Id.cpNewPassword);
            tbConfirmPassword = FindViewById<EditText> (Resource.Id.cpConfirmPassword);
            // Cancel closes the screen at once, with no checks and no request.
            cancelButton.Click += (sender, e) => {
                Finish();
            };
            saveButton.Click += (object d, EventArgs e) => {
                // The last argument makes the dialog indeterminate; it stays up until the
                // RunOnUiThread at the end of the worker thread dismisses it, whichever branch
                // ran.
                ProgressDialog loadingDialog = ProgressDialog.Show(this, "Please Wait", "Updating Password", true);
                // The checks and the blocking web request run off the UI thread; each dialog, and
                // the final dismissal, is posted back with RunOnUiThread.
                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                    // The old password is checked first, so a wrong old password is reported even
                    // when the new fields are also invalid.
                    if(!GetData.checkPassword(tbOldPassword.Text)) {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetMessage("The password was incorrect.");
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                        
                    }
                    else if(tbNewPassword.Text.Length < 6) {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetMessage("Your new password must be atleast 6 characters long.");
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                    }
                    else if (tbNewPassword.Text != tbConfirmPassword.Text) {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetMessage("Passwords do not match!");
                        builder.SetNeutralButton("OK", delegate {
                            return;
                        });
                        RunOnUiThread(() => {
                            builder.Create().Show();
                        });
                    }
                    else {
                        // A null logged-in user becomes an empty U parameter through the ?? below.
                        var username = LoginActivity.loggedinUser;
                        var newpassword = tbNewPassword.Text;
                        StringBuilder url = new StringBuilder();
                        string baseUrl = "https://portal.cabservice.example/password.aspx?";
                        url.Append(baseUrl);
                        // EscapeDataString percent-encodes the value, so characters such as '&',
                        // '=' or '+' cannot split or alter the query string.
                        url.Append("U=" + Uri.EscapeDataString(username ?? string.Empty));
                        // The server receives GetData.Encrypt of the new password, while
                        // savePassword stores GetData.hashPassword of it, which is a different
                        // transform of the same text.
                        url.Append("&P=" + Uri.EscapeDataString(GetData.Encrypt(newpassword) ?? string.Empty));
                        string data;
                        // A request that fails (no network, an error status) reads as a failed update.
                        try {
                            System.Net.WebRequest request = System.Net.WebRequest.Create(url.ToString());
                            System.Net.WebResponse response = request.GetResponse();
                            System.IO.Stream dataStream = response.GetResponseStream();
                            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
                            data = reader.ReadToEnd();
                            reader.Close();
                            response.Close();
                        }
                        catch (Exception) {
                            data = string.Empty;
                        }
                        // Success is a substring test on the reply body; any other body, including
                        // the empty string set by the catch, takes the failure branch.
                        if(data.Contains("Update Successful")) {
                            // The local hash changes only after the server reports success; if the
                            // update fails, the stored hash stays as it was.
                            savePassword();
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetMessage("Your password has been changed.");
                            // The screen closes once the message is read.
                            builder.SetNeutralButton("OK", delegate {
                                Finish();
                            });
                            RunOnUiThread(() => {
                                builder.Create().Show();
                            });
                        }
                        else {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetMessage("There was a problem updating your password. Please try again later.");
                            builder.SetNeutralButton("OK", delegate {
                                return;
                            });
                            RunOnUiThread(() => {
                                builder.Create().Show();
                            });
                        }
                        
                    }
                    // This dismissal runs after every branch, including the validation failures.
                    RunOnUiThread(() => {
                        loadingDialog.Dismiss();
                    });
                })).Start();
            };
        }

        /// <summary>
        /// Opens telletia.db3 in the personal folder and sets the password column of the Profile
        /// row whose username is the logged-in user. If no row matches, nothing changes and no
        /// error is raised.
        /// </summary>
        void savePassword() {
            string dpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            Mono.Data.Sqlite.SqliteConnection conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dpath); 
            conn.Open();
            using ( Mono.Data.Sqlite.SqliteCommand cmd = conn.CreateCommand() )
            {
                // The values are bound as named parameters, so neither the username nor the hash
                // is spliced into the SQL text.
                cmd.CommandText = "UPDATE Profile set password = @password where username = @username";
                cmd.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                cmd.Parameters.AddWithValue("@password", GetData.hashPassword(tbNewPassword.Text));
                try {
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex) {
                    conn.Close();
                }
            }
        }
    }
}

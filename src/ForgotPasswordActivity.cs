/*
 * Asks a remote page to start password recovery for an email address. The recover handler sends
 * the trimmed address as the E query parameter and reads the whole reply. A reply containing
 * "Success" shows a confirmation dialog whose OK closes the screen; any other reply shows a
 * not-found message and leaves the screen open. Unlike the change-password screen, the request
 * runs inside the click handler itself, with no progress dialog.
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
    public class ForgotPasswordActivity : Activity {

        Button recoverButton;
        EditText tbEmailAddress;
        Button cancelButton;

        protected override void OnCreate (Bundle bundle) {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.ForgotPassword);
            recoverButton = FindViewById<Button> (Resource.Id.fpRecoverPasswordButton);
            tbEmailAddress = FindViewById<EditText> (Resource.Id.fpEmailAddress);
            cancelButton = FindViewById<Button> (Resource.Id.cpCancelButton);
            cancelButton.Click += (sender, e) => {
                Finish();
            };
            recoverButton.Click += (object d, EventArgs e) => {
                var emailaddress = tbEmailAddress.Text.Trim();
                StringBuilder url = new StringBuilder();
                string baseUrl = "https://portal.cabservice.example/recoverpassword.aspx?";
                url.Append(baseUrl);
                url.Append("E=" + Uri.EscapeDataString(emailaddress));
                System.Net.WebRequest request = System.Net.WebRequest.Create(url.ToString());
                System.Net.WebResponse response = request.GetResponse();
                System.IO.Stream dataStream = response.GetResponseStream();
                System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
                string data = reader.ReadToEnd();
                reader.Close();
                response.Close();
                // This is a substring test, so "Success" anywhere in the body counts as success.
                if(data.Contains("Success")) {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetMessage("You should recieve an email with your username and a temporary password shortly.");
                    // The screen closes once the message is read.
                    builder.SetNeutralButton("OK", delegate {
                        Finish();
                    });
                    builder.Create().Show();
                }
                else {
                    // This branch leaves the screen open so the user can correct the address and
                    // try again.
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetMessage("Unable to find your email address. please try again or register a new account.");
                    builder.SetNeutralButton("OK", delegate {
                        return;
                    });
                    builder.Create().Show();
                }
            };

        }
    }
}

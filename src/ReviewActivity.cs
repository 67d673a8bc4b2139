/*
 * Lets a rider rate the driver and car, add a comment, and post the review for the ride in the
 * static rid field. Submitting shows a progress dialog, then a background thread sends the values
 * as a GET query and reads the reply. Success is judged by the reply text. Dialogs and the
 * progress dismissal are posted back with RunOnUiThread, and a success also sets the isReviewed
 * flags on StatusActivity and StatusFragment.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using System.Net;
using Android.App;
using Android.Locations;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Content;
using Android.Provider;
using Android.Text;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;

namespace TelleTia.Android
{
	[Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class ReviewActivity : Activity
	{
		private Button submitButton;		
		private Button backButton;
		private RatingBar driverRating;
		private RatingBar carRating;
		private EditText tbComments;
		
		public static string vid;
		public static string rid;
		
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			 
			SetContentView (Resource.Layout.Review);	  
			backButton = FindViewById<Button> (Resource.Id.facecard_button_back);
			submitButton = FindViewById<Button> (Resource.Id.review_button_submit);		
			driverRating = FindViewById<RatingBar>(Resource.Id.review_rb_driverRating);
			carRating = FindViewById<RatingBar>(Resource.Id.review_rb_carRating);
			tbComments = FindViewById<EditText>(Resource.Id.review_et_comments);
			
			backButton.Click += delegate {
				Finish();				
			};
			
			submitButton.Click += (object sender, EventArgs e) => {	
				ProgressDialog progressDialog = ProgressDialog.Show (this, "Please Wait", "Posting Review...", true);
			
				new Thread (new ThreadStart (delegate {
					WebRequest request;
					WebResponse response;
					StreamReader reader;
					
					StringBuilder sb = new StringBuilder();
					
					string url = "https://connect.example/Review.aspx?";
					sb.Append(url);
					sb.Append("&r=" + QueryValue(rid));
								
					sb.Append("&u=" + QueryValue(LoginActivity.loggedinUser));
					// Ratings are sent as the RatingBar's float in the current culture's number
					// format. For example, 3.5 becomes "3.5" in a culture that uses a decimal
					// point.
					sb.Append("&dr=" + QueryValue(driverRating.Rating.ToString()));
					sb.Append("&cr=" + QueryValue(carRating.Rating.ToString()));
					sb.Append("&c=" + QueryValue(tbComments.Text.Trim()));
		
					string responseData;
					// A request that fails (no network, an error status) reads as a review not posted.
					try {
						request = WebRequest.Create(sb.ToString());

						response = request.GetResponse();
						var stream = response.GetResponseStream();

						reader = new StreamReader(stream);

						responseData = reader.ReadToEnd();
						reader.Close();
						response.Close();	
					} catch (Exception) {
						responseData = string.Empty;
					}
											
					// Any reply without this exact text, including the empty string from a failed
					// request, is shown as a failure and leaves the review flags unchanged.
					if (responseData.Contains("Review Posted!")){
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetMessage("Thank you! Your review has been posted!");
						// The screen closes once the message is read.
						builder.SetNeutralButton("OK", delegate {
						Finish();
						});
						this.RunOnUiThread(() => {builder.Create().Show();});
						
						StatusActivity.isReviewed = true;
						StatusFragment.isReviewed = true;
						
					}else {
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetMessage("Sorry, could not post your review. Please try again later.");
						builder.SetNeutralButton("OK", delegate {
						return;
						});
						this.RunOnUiThread(() => {builder.Create().Show();});
					}
					// Queued after the result dialog, so the progress spinner closes once the
					// outcome is known.
					this.RunOnUiThread(() => {progressDialog.Dismiss();});
				})).Start ();
			};
	
		}
		
		/// <summary>
		/// Escapes each value for the query string, with null becoming empty. Example: "fast &amp;
		/// friendly" becomes "fast%20%26%20friendly", so an ampersand cannot start a new parameter.
		/// </summary>
		private static string QueryValue(object value)
		{
			return Uri.EscapeDataString(Convert.ToString(value) ?? string.Empty);
		}
		
		
	}
}

/*
 * Shows the face image for the pair of ids in the static fcVid and fcRid fields, which the caller
 * sets before starting this screen. OnCreate asks GetData for a face id, builds an image URL from
 * it, downloads and decodes the picture, and puts it in the image view. Any failure leaves the
 * view as laid out.
 */
using System;
using System.Net;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Database;
using Android.Content.PM;
using Android.Locations;
using Android.Graphics;

namespace TelleTia.Android
{
	[Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class FaceCard : Activity
	{
		private ImageView faceImage;
		private Button backButton;
		public static string fcVid;
		public static string fcRid;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			 
			SetContentView (Resource.Layout.FaceCard);

			faceImage = FindViewById<ImageView>(Resource.Id.facecard_iv_image);	  
			backButton = FindViewById<Button>(Resource.Id.facecard_button_back);	 
					
			try {
				string completeUrl = "http://facecards.example/" + GetData.getFaceID(fcVid, fcRid) + ".png";
				Bitmap bitmap = GetImageBitmapFromUrl(completeUrl);
				faceImage.SetImageBitmap(bitmap);
			}catch (Exception e){
			}
			
			backButton.Click += delegate {
				Finish();
			};
			
		}
		
		/// <summary>
		/// Downloads the whole response synchronously and decodes it. An empty body returns null,
		/// and the caller passes that null to the image view.
		/// </summary>
		private Bitmap GetImageBitmapFromUrl(string url)
	    {
	        Bitmap imageBitmap = null;
	
	        using (var webClient = new WebClient())
	        {
	            var imageBytes = webClient.DownloadData(url);
	            if (imageBytes != null && imageBytes.Length > 0)
	            {
	                imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
	            }
	        }
	        return imageBitmap;
	    }
	}
	
}

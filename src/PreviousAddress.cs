/*
 * Lists earlier addresses and lets the user pick one for the reservation. The static sendToAddress
 * flag chooses the list: destination addresses when set, otherwise GetData.previousAddress.
 * Tapping a row stores its text, and confirm copies that text to FullResFragment.pFromA or pToA
 * before closing.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Database;
using Android.Content.PM;
namespace TelleTia.Android
{
	[Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class PreviousAddress : Activity
	{
		private Button confirmButton;		
		private Button backButton;
		private ListView addressList;
		
		public static bool sendToAddress;
		public static bool sendFromAddress;
		
		private string pAddress;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.PreviousAddress);
			confirmButton = FindViewById<Button> (Resource.Id.previousaddress_button_confirm);		
			backButton = FindViewById<Button> (Resource.Id.facecard_button_back);	
			
			addressList = FindViewById<ListView> (Resource.Id.previousaddress_list_options);
			addressList.Adapter = new ArrayAdapter(this, Resource.Layout.ListItem, sendToAddress ? GetData.previousToAddress() : GetData.previousAddress());
			addressList.ChoiceMode = ChoiceMode.Single;
			addressList.ItemClick += new EventHandler <AdapterView.ItemClickEventArgs>(listview_ItemClick);
			
			if (LoginActivity.language == "spanish") {
				backButton.Text = "Atrás";
				confirmButton.Text = "Confirma";
			}
				
			backButton.Click += (sender, e) => {				
					Finish();
			};
			
			confirmButton.Click += (sender, e) => {	
				// sendFromAddress is checked first here. If no row was tapped, pAddress is still
				// null and null is written.
				if(sendFromAddress)
					FullResFragment.pFromA = pAddress;
				else if(sendToAddress)
					FullResFragment.pToA = pAddress;
				
				Finish();
			};
		}
		
		void listview_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
    		var item = addressList.GetItemAtPosition (e.Position);
    		// Only the last tap counts, because each tap overwrites the stored text.
    		pAddress = item.ToString();
        }
	}
}

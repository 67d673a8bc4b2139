/*
 * Builds the main screen as four action-bar tabs (Quick Order, Full Order, Status and Profile),
 * with labels in the language that LoginActivity chose. Selecting a tab swaps a new fragment into
 * the shared fragmentContainer view and shows the tab's highlighted "_on" icon, and unselecting
 * restores the normal icon. Pressing back closes both this activity and the login activity.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using TelleTia.Android;
using System.Json;

namespace TelleTia.Android
{
	[Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation=ScreenOrientation.Portrait)]
    public class MainActivity : Activity
	{	
		public static Activity main;
		int count = 1;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.Main);
			// In tab mode, the first tab added becomes the selected one, so the Quick Order screen
			// appears when the activity opens.
			ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;		

			ActionBar.Tab quickTab = ActionBar.NewTab ();
			// Any language value other than "english" gets the Spanish label here, while the later
			// tabs set a label only for "english" or "spanish".
			if (LoginActivity.language == "english") {
				quickTab.SetText ("Quick Order");
			} else  {
				quickTab.SetText ("Orden Rápida");
			}
			quickTab.SetIcon (Resource.Drawable.quick);

			// The action bar supplies the fragment transaction and commits it, so the handler only
			// queues the replacement.
			quickTab.TabSelected += (sender, e) => {
				quickTab.SetIcon (Resource.Drawable.quick_on);
				// A new fragment is created on every selection, so returning to a tab starts its
				// screen fresh instead of keeping earlier input.
				e.FragmentTransaction.Replace (Resource.Id.fragmentContainer, new QuickFragment ());
				
			};

			quickTab.TabUnselected += (sender, e) => {
				quickTab.SetIcon (Resource.Drawable.quick);
			};

			ActionBar.AddTab (quickTab);


			ActionBar.Tab fullTab = ActionBar.NewTab ();
			// If the language is neither "english" nor "spanish", no text is set and this tab
			// shows only its icon.
			if (LoginActivity.language == "english") {
				fullTab.SetText ("Full Order");
			} else if (LoginActivity.language == "spanish") {
				fullTab.SetText ("Orden Completa");
			}
			fullTab.SetIcon (Resource.Drawable.orders);

			fullTab.TabSelected += (sender, e) => {
				fullTab.SetIcon (Resource.Drawable.orders_on);
				e.FragmentTransaction.Replace (Resource.Id.fragmentContainer, new FullResFragment ());
			};

			fullTab.TabUnselected += (sender, e) => {
				fullTab.SetIcon (Resource.Drawable.orders);
			};

			ActionBar.AddTab (fullTab);

			ActionBar.Tab statusTab = ActionBar.NewTab ();
			if (LoginActivity.language == "english") {
				statusTab.SetText ("Status");
			} else if (LoginActivity.language == "spanish") {
				statusTab.SetText ("Estado");
			}
			statusTab.SetIcon (Resource.Drawable.status);

			statusTab.TabSelected += (sender, e) => {
				statusTab.SetIcon (Resource.Drawable.status_on);
				e.FragmentTransaction.Replace (Resource.Id.fragmentContainer, new StatusFragment ());
			};

			statusTab.TabUnselected += (sender, e) => {
				statusTab.SetIcon (Resource.Drawable.status);
			};

			ActionBar.AddTab (statusTab);


			ActionBar.Tab profileTab = ActionBar.NewTab ();
			if (LoginActivity.language == "english") {
				profileTab.SetText ("Profile");
			} else if (LoginActivity.language == "spanish") {
				profileTab.SetText ("Perfil");
			}
			profileTab.SetIcon (Resource.Drawable.profile);

			profileTab.TabSelected += (sender, e) => {
				profileTab.SetIcon (Resource.Drawable.profile_on);
				e.FragmentTransaction.Replace (Resource.Id.fragmentContainer, new ProfileFragment ());

			};

			profileTab.TabUnselected += (sender, e) => {
				profileTab.SetIcon (Resource.Drawable.profile);
			};

			ActionBar.AddTab (profileTab);
		}
		public override void OnBackPressed ()
		{
			this.Finish ();
			// Closes the sign-in screen too, so back leaves the app instead of returning to it;
			// this relies on loginActivity having been set.
			LoginActivity.loginActivity.Finish ();
		}
	}
}

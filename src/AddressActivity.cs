/*
 * Lets the user pick one address, either by typing with Places autocomplete suggestions or from
 * the device's GPS fix, and shows it on a map. GPS fixes are reverse-geocoded into the text box.
 * Typing stops further GPS updates and refreshes the suggestion list on every change. Choosing a
 * suggestion geocodes it and moves the map to a marker. The add button hands the trimmed text to
 * FullResFragment through one of two static fields, chosen by the static sendToAddress and
 * sendFromAddress flags that the caller sets before opening this screen.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Locations;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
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
	public class AddressActivity : Activity, ILocationListener
	{		
		private GoogleMap addressMap;
		private MapFragment addressMapFragment;
		private LocationManager locMgr;
		private AutoCompleteTextView addressText;
		private Button addButton;
		/// <summary>
		/// Coordinates of the fix before the latest one, kept as text so OnLocationChanged can
		/// measure how far the device moved.
		/// </summary>
		private string oldLat;
		private string oldLong;
		/// <summary>
		/// Set while a GPS fix writes the address, so that only the user's typing stops the updates.
		/// </summary>
		private bool fromLocation;
		private LatLng startLocation = new LatLng(38.5342, -77.0211);
		/// <summary>
		/// Starts as "0.00", so on the first fix the previous position reads as 0,0 and the
		/// measured distance is large, which lets the first slow fix move the camera.
		/// </summary>
		private string currentLat = "0.00";
		private string currentLong = "0.00";

		public static String enteredFullAddress;
		public static bool fullAddressFound;
		public static bool sendToAddress;
		public static bool sendFromAddress;

		public static ArrayAdapter<string> autoCompleteAdapter;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.AddAddress);
			
			try{
				InitMapFragment();
				
				addButton = FindViewById<Button> (Resource.Id.addaddress_button_add);
				
				if (LoginActivity.language == "spanish") {
					addButton.Text = "Agregar Dirección";
				}
				
				addressText = FindViewById<AutoCompleteTextView> (Resource.Id.addaddress_et_address);
				// Fires for GPS-written text too. The fromLocation flag lets those changes keep
				// location updates running, while any user edit stops them. Every change,
				// including each keystroke, rebuilds the suggestion adapter from a fresh
				// autocomplete request.
				addressText.TextChanged += delegate {
					if (!fromLocation)
						locMgr.RemoveUpdates(this);
					autoCompleteAdapter = new ArrayAdapter<string>(global::Android.App.Application.Context, global::Android.Resource.Layout.SimpleDropDownItem1Line, getAddresses(addressText.Text));
					addressText.Adapter = autoCompleteAdapter;
				};
							
											
				locMgr = global::Android.App.Application.Context.GetSystemService (Context.LocationService) as LocationManager;

				string provider = LocationManager.GpsProvider;
				
				// With GPS on, asks for fixes at most every 2000 ms and only after 1 m of
				// movement. Otherwise the user is told that location is off and can still type an
				// address.
				if (locMgr.IsProviderEnabled (provider)) {
					locMgr.RequestLocationUpdates(provider, 2000, 1, this);					
				} else {
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage(provider + " is not available. Please ensure location services are enabled.");
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					builder.Create().Show();	
				}
				
				// sendToAddress wins when both flags are set. With neither set, the text is
				// dropped and the screen just closes.
				addButton.Click += (sender, e) => {
					if(sendToAddress){
						FullResFragment.newToA = addressText.Text.Trim();
					}else if(sendFromAddress){
						FullResFragment.newFromA = addressText.Text.Trim();
					}
					Finish();
				};
				
				addressText.ItemClick += delegate {
					try {
						InputMethodManager imm = (InputMethodManager)this.GetSystemService (Context.InputMethodService);
						imm.HideSoftInputFromWindow (CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);	
						
						LatLng startL = new LatLng(Convert.ToDouble(GeoCoding.getLat(addressText.Text)), Convert.ToDouble(GeoCoding.getLong(addressText.Text)));
						CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
						builder.Target (startL);
						// Zoom 12 with a 10 degree tilt, the same framing OnLocationChanged uses
						// for the current location.
						builder.Zoom (12);
						builder.Bearing (0);
						builder.Tilt (10);
						CameraPosition cameraPosition = builder.Build ();				
						CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);
						
						MapFragment mapFrag = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.addaddress_mf_map);
					   	GoogleMap map = mapFrag.Map;
						map.Clear();
						
						MarkerOptions markerOpt1 = new MarkerOptions ();
						markerOpt1.SetPosition (startL);
						markerOpt1.SetTitle (addressText.Text);	
						
						if (map != null) {
							map.MoveCamera (cameraUpdate);
							map.AddMarker (markerOpt1);
						}
					}
                	catch (Exception ex) {
                		// Any failure while geocoding or drawing is shown to the user as the full
                		// exception text.
                		AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetMessage(ex.ToString());
						builder.SetNeutralButton("OK", delegate {
						return;
					});
						builder.Create().Show();
					}
				};
				
			}catch (Exception e) {
			}
		}
				
		protected override void OnResume ()
		{
			base.OnResume();
			try
			{
				string provider = LocationManager.GpsProvider;
				
				if (locMgr.IsProviderEnabled (provider)) {
					// OnResume also runs right after OnCreate, so this registers the same listener
					// again, here with a 200 ms interval. It also restores updates that OnPause or
					// typing removed.
					locMgr.RequestLocationUpdates(provider, 200, 1, this);
				} else {
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage(provider + " is not available. Please ensure location services are enabled.");
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					builder.Create().Show();	
				}
			}catch (Exception e){
			}
		}

		public void OnProviderEnabled (string provider)
		{
			
		}

		public void OnProviderDisabled (string provider)
		{
			
		}

		public void OnStatusChanged (string provider, Availability status, Bundle extras)
		{
		}

		public void OnLocationChanged (global::Android.Locations.Location location)
		{
			// Location.Speed is in metres per second, and it gates the camera move below.
			double curSpeed = location.Speed;			
			oldLat = currentLat;
			oldLong = currentLong;
			
			currentLat = location.Latitude.ToString();
			currentLong = location.Longitude.ToString();
						
			fromLocation = true;
			addressText.Text = GeoCoding.getAddress(location.Latitude.ToString(), location.Longitude.ToString());			
			fromLocation = false;
			
			try {
				// Recentres only when the device is slower than 5 m/s and GetDistance between the
				// new and previous fix exceeds 0.5. Example: on the first fix the previous point
				// is 0,0, so a slow device gets the camera move and marker. Conversion or map
				// errors are dropped, and the text box keeps the new address.
				if (curSpeed < 5 && GeoCoding.GetDistance(Convert.ToDecimal(currentLat), Convert.ToDecimal(currentLong), Convert.ToDecimal(oldLat), Convert.ToDecimal(oldLong)) > Convert.ToDecimal(0.5)) {									
					LatLng currentLocation = new LatLng (location.Latitude, location.Longitude);
					CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
					builder.Target (currentLocation);
					builder.Zoom (12);
					builder.Bearing (0);
					builder.Tilt (10);
					CameraPosition cameraPosition = builder.Build ();				
					CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);
					
					MapFragment mapFrag = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.addaddress_mf_map);
				   	GoogleMap map = mapFrag.Map;
					map.Clear();
					
					MarkerOptions markerOpt1 = new MarkerOptions ();
					markerOpt1.SetPosition (currentLocation);
					markerOpt1.SetTitle ("Your Current Location");				
					
					if (map != null) {
						map.MoveCamera (cameraUpdate);
						map.AddMarker (markerOpt1);
					}
					
				}
			}catch (Exception e){
			}
		}
		
		protected override void OnPause ()
		{
			base.OnPause();
			// Stops GPS delivery while the screen is hidden; OnResume asks for it again.
			locMgr.RemoveUpdates(this);			
		}
		
		public void InitMapFragment() {
		    // Reuses a map fragment already placed under this id, such as one declared in the
		    // layout. Only when none exists is a new one created with the normal map type and zoom
		    // controls, then committed.
		    this.addressMapFragment = (MapFragment) FragmentManager.FindFragmentById( Resource.Id.addaddress_mf_map);
		    if (this.addressMapFragment == null) {
		        GoogleMapOptions mapOptions = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeNormal).InvokeZoomControlsEnabled(true);
		        FragmentTransaction fragTx = FragmentManager.BeginTransaction();
		        this.addressMapFragment = MapFragment.NewInstance( mapOptions );
		        fragTx.Add (Resource.Id.addaddress_mf_map, this.addressMapFragment, "map");
		        fragTx.Commit();

		        this.addressMap = this.addressMapFragment.Map;
			}			
		}
		
		protected override void OnDestroy() 
		{
		    base.OnDestroy();

		    // Removes the map fragment found under the map id, if any, when the activity is
		    // destroyed.
		    var fragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.addaddress_mf_map);

		    if (fragment != null) 
		        FragmentManager.BeginTransaction().Remove(fragment).Commit();
		}
		
		public string[] getAddresses(string input) {
			// Escaping keeps spaces and symbols from breaking the query, and null input becomes an
			// empty query. Example: "12 Main St" becomes "12%20Main%20St".
			string escapedInput = Uri.EscapeDataString(input ?? string.Empty);
			
			// Loads the autocomplete response synchronously and returns only after it arrives.
			// Results are geocode types biased toward a fixed centre within a 50000 m radius.
			XDocument doc = XDocument.Load("https://maps.googleapis.com/maps/api/place/autocomplete/xml?input=" + escapedInput + "&types=geocode&location=38.5342,-77.0211&radius=50000&sensor=false&key=YOUR_GOOGLE_PLACES_API_KEY");
			
			// Each description element anywhere in the response becomes one suggestion, in
			// response order. No matches gives an empty array.
			var elements = doc.Descendants("description");
			List<string> list = new List<string>();
			
			foreach (XElement item in elements) {	
					if (item.Value != null){			
						list.Add(item.Value);
					}else {
						list.Add("test");
					}
			}
			return list.ToArray();
		}
		
		
	}
}

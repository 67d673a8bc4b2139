/*
 * Lets the user pick a pickup address on a map screen. The address is either filled in from GPS
 * fixes through GeoCoding.getAddress, or typed with suggestions from Google Places autocomplete.
 * The fragment registers itself as a location listener in OnCreateView and OnResume, and removes
 * itself in OnPause or when the user types. Picking a suggestion geocodes it and moves the map and
 * marker there. The create button stores the address in the static quickAddress, then opens
 * QuickCreateActivity when GetData.doesHaveCard() reports a card, or else NewCardActivity with
 * isQuickCard set.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Locations;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Xml.Linq;

namespace TelleTia.Android
{
	public class QuickFragment : Fragment, ILocationListener
	{
		private GoogleMap quickMap;
		private MapFragment quickMapFragment;
		private Button createButton;
		private LocationManager locMgr;
		private AutoCompleteTextView addressText;
		/// <summary>
		/// Coordinates are kept as text. Before a new fix is stored, the last one is moved into
		/// oldLat and oldLong for the distance check, so the first fix is compared against "0.00",
		/// "0.00".
		/// </summary>
		private string currentLat = "0.00";
		private string currentLong = "0.00";
		private string oldLat;
		private string oldLong;
		// Set while a GPS fix writes the address, so that only the user's typing stops the updates.
		private bool fromLocation;
		public static string quickAddress;
		/// <summary>
		/// Static; it holds the same coordinates used as the location bias in the autocomplete
		/// request.
		/// </summary>
		public static LatLng startLocation = new LatLng(38.5342, -77.0211);
		public static ArrayAdapter<string> autoCompleteAdapter;


		public QuickFragment()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			var view = inflater.Inflate (Resource.Layout.quickCreate, container, false);
			createButton = view.FindViewById<Button>(Resource.Id.btnCreate);
			InitMapFragment ();

			addressText = view.FindViewById<AutoCompleteTextView>(Resource.Id.tbAutoAddress);
			addressText.TextChanged += delegate(object sender, global::Android.Text.TextChangedEventArgs e) {
				// Any change not made by OnLocationChanged stops GPS updates. Every change,
				// whether typed or written by a fix, then fetches a fresh suggestion list and
				// replaces the adapter.
				if (!fromLocation)
					locMgr.RemoveUpdates(this);
				autoCompleteAdapter = new ArrayAdapter<string>(global::Android.App.Application.Context, global::Android.Resource.Layout.SimpleDropDownItem1Line, getAddresses (addressText.Text));
				addressText.Adapter = autoCompleteAdapter;
			};

			if (LoginActivity.language == "english") {
				createButton.Text = "Create Order";
			}else if (LoginActivity.language == "spanish") {
				createButton.Text = "Crear Orden";
				addressText.Hint = "Obteniendo Localidad... Presiona aquí para ingresar dirección";
			}
			locMgr = global::Android.App.Application.Context.GetSystemService (Context.LocationService) as LocationManager;

			string locationProvider = LocationManager.GpsProvider;

			if(locMgr.IsProviderEnabled(locationProvider)){
				// Asks for fixes no more often than every 2000 ms, and only after at least 1 metre
				// of movement.
				locMgr.RequestLocationUpdates(locationProvider, 2000, 1, this);
			}else{
				var builder = new global::Android.App.AlertDialog.Builder (this.Activity);
				if (LoginActivity.language == "english") {
				// The message is set only for "english" or "spanish"; with any other language the
				// dialog shows just the OK button.
				builder.SetMessage (locationProvider + " is not available. Please ensure location services are enabled.");
				}else if (LoginActivity.language == "spanish") {
				builder.SetMessage (locationProvider + " no está disponible. Por favor asegurar que servicios de locación sean permitidos.");
				}

				builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
				});
				builder.Create ().Show ();						}

			createButton.Click += delegate {
				// Only emptiness is checked, so an address of spaces is accepted.
				if (addressText.Text.Length > 0)
				{
					quickAddress = addressText.Text;
					if (GetData.doesHaveCard()) {
						var myIntent = new Intent (global::Android.App.Application.Context, typeof(QuickCreateActivity));
						StartActivity (myIntent);
					}else {
						NewCardActivity.isQuickCard = true;
						var myIntent = new Intent (global::Android.App.Application.Context, typeof(NewCardActivity));
						StartActivity(myIntent);
					}

				}else{
					var builder = new global::Android.App.AlertDialog.Builder (this.Activity);
					if (LoginActivity.language == "english") {
						builder.SetMessage ("Please enter an address.");
					}else if (LoginActivity.language == "spanish"){
						builder.SetMessage ("Por favor ingresar dirección.");
					}
					builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
					});
					builder.Create ().Show ();
				}

			};

			addressText.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e) {
				var inputManager = (InputMethodManager) this.Activity.GetSystemService(Context.InputMethodService);
				// Hides the soft keyboard through the currently focused view's window token before
				// the map moves.
				inputManager.HideSoftInputFromWindow(this.Activity.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);

				var lati = System.Convert.ToDouble(GeoCoding.getLat(addressText.Text));
				var longi = System.Convert.ToDouble(GeoCoding.getLong(addressText.Text));

				LatLng latLng = new LatLng(lati, longi) ;
				CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
				builder.Target (latLng);
				builder.Zoom (12);
				builder.Bearing (0);
				builder.Tilt (10);
				CameraPosition cameraPosition = builder.Build ();
				CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);
				// The map is looked up again by id rather than through quickMap, and the null
				// check keeps Clear, MoveCamera and AddMarker from running without a map.
				MapFragment myMap = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
				GoogleMap googleMap = myMap.Map;
				MarkerOptions markerOpt1 = new MarkerOptions();
				markerOpt1.SetPosition(latLng);
				markerOpt1.SetTitle(addressText.Text);
				if (googleMap != null) {
					googleMap.Clear();
					googleMap.MoveCamera (cameraUpdate);
					googleMap.AddMarker (markerOpt1);
				}
			};
			return view;
		}


		/// <summary>
		/// URL-encodes the input and synchronously loads the Places Autocomplete XML, limited to
		/// geocode results and biased to a 50000-metre radius around the start location. It returns
		/// the text of every description element in document order, which is an empty array when
		/// there are none.
		/// </summary>
		public string[] getAddresses(string input)
		{
			string myInput = System.Net.WebUtility.UrlEncode (input);
			XDocument doc = XDocument.Load ("https://maps.googleapis.com/maps/api/place/autocomplete/xml?input=" + myInput + "&types=geocode&location=38.5342,-77.0211&radius=50000&sensor=false&key=YOUR_GOOGLE_API_KEY");
			IEnumerable<XElement> elements = doc.Descendants("description");
			var list = new List<string>();
			foreach(XElement item in elements)
			{
				if(item.Value != null){
					list.Add(item.Value);
				}else{
					list.Add("test");
				}
			}
			return list.ToArray ();
		}

		public override void OnResume(){
			base.OnResume ();
			string locationProvider = LocationManager.GpsProvider;

			if (locMgr.IsProviderEnabled (locationProvider)) {
				// Re-registers with a 200 ms minimum interval, shorter than the first request; the
				// same listener object is passed, so Android replaces the earlier request for it.
				locMgr.RequestLocationUpdates (locationProvider, 200, 1, this);
			} else {
				Toast.MakeText (global::Android.App.Application.Context, locationProvider + " is not available. does the device have location services enabled?", ToastLength.Long).Show ();
			}
		}
		public void OnProviderEnabled(string provider){
		}
		public void OnProviderDisabled(string provider){
		}
		public void OnStatusChanged(string provider, Availability status, Bundle extras){
		}
		/// <summary>
		/// Each fix overwrites the address box. fromLocation is raised around that write, so the
		/// TextChanged handler keeps updates running.
		/// </summary>
		public void OnLocationChanged(Location location){
			double speed = location.Speed;
			oldLat = currentLat;
			oldLong = currentLong;
			currentLat = location.Latitude.ToString ();
			currentLong = location.Longitude.ToString ();
			fromLocation = true;
			addressText.Text = GeoCoding.getAddress (location.Latitude.ToString (), location.Longitude.ToString ());
			fromLocation = false;
			try{
				// The camera moves only when the reported speed is below 5 (Location.Speed is in
				// metres per second) and GetDistance between the new and previous fix exceeds
				// 0.01. Any exception in this block is swallowed.
				if (speed < 5 && (GeoCoding.GetDistance(System.Convert.ToDecimal(currentLat), System.Convert.ToDecimal(currentLong), System.Convert.ToDecimal(oldLat), System.Convert.ToDecimal(oldLong))) > System.Convert.ToDecimal(.01) ){
					LatLng latLng = new LatLng(location.Latitude, location.Longitude) ;
					CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
					builder.Target (latLng);
					builder.Zoom (12);
					builder.Bearing (0);
					builder.Tilt (10);
					CameraPosition cameraPosition = builder.Build ();
					CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);
					MapFragment myMap = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
					GoogleMap googleMap = myMap.Map;
					googleMap.Clear();
					MarkerOptions markerOpt1 = new MarkerOptions();
					markerOpt1.SetPosition(latLng);
					if (LoginActivity.language == "english")
					{
						markerOpt1.SetTitle("Your Current Location");
					}else if(LoginActivity.language == "spanish"){
						markerOpt1.SetTitle("Tu Locación Corriente");
					}
					if (googleMap != null) {
						googleMap.MoveCamera (cameraUpdate);
						googleMap.AddMarker (markerOpt1);
					}
				}
			}catch(Exception){
			}
		}
		public override void OnPause(){
			base.OnPause ();
			// Stops fixes while the fragment is paused; OnResume registers again.
			locMgr.RemoveUpdates(this);
		}

		/// <summary>
		/// Creates and commits a MapFragment with the normal map type and zoom controls only when
		/// no fragment is already attached under the map id. quickMap is read straight after the
		/// commit.
		/// </summary>
		public void InitMapFragment()
		{
			quickMapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
			if (quickMapFragment == null)
			{
				GoogleMapOptions mapOptions = new GoogleMapOptions()
					.InvokeMapType(GoogleMap.MapTypeNormal)
						.InvokeZoomControlsEnabled(true);
				FragmentTransaction fragTx = FragmentManager.BeginTransaction();
				quickMapFragment = MapFragment.NewInstance(mapOptions);
				fragTx.Add(Resource.Id.map, quickMapFragment, "map");
				fragTx.Commit();
				quickMap = quickMapFragment.Map;
			}
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();
			// Removes the map fragment with the view, so the next InitMapFragment finds none and
			// adds a fresh one.
			MapFragment f = (MapFragment)FragmentManager.FindFragmentById (Resource.Id.map);
			if (f != null) 
				FragmentManager.BeginTransaction ().Remove (f).Commit ();
		}
	}
}

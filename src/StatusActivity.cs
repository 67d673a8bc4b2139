/*
 * Shows the live state of one taxi order and lets the user cancel it, open the driver card or
 * review the trip. OnCreate closes the screens that led here, chosen by fromQuick, and wires the
 * buttons. When the screen was not opened straight from an order, OnCreate also takes the most
 * recent order id into sRid. OnResume starts a timer that polls at once and then every 10 seconds;
 * on each tick loadData fetches order details on the timer thread and parses them on the UI
 * thread. The parsed status code drives the text, the buttons, cancelMessage and the map. OnPause
 * disposes the timer, so polling happens only while the screen is in front.
 */
using System;

using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;

namespace TelleTia.Android
{
	[Activity(Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class StatusActivity : Activity
	{
		private MapFragment statusMapFragment;
		private GoogleMap statusMap;
		private LatLng startLocation = new LatLng (38.5342, -77.0211);

		/// <summary>
		/// This is the order id used by every request here. It is static and public, so it must
		/// hold a value before OnResume runs, or be filled by OnCreate.
		/// </summary>
		public static string sRid;
		public static string sPhone;
		/// <summary>
		/// When true, the return button is shown and OnCreate skips the recent-order lookup.
		/// </summary>
		public static bool fromOrder;

		/// <summary>
		/// This is the cancel-dialog text. loadData sets it for statuses I, A, H and J, so it
		/// always follows the last status polled.
		/// </summary>
		static string cancelMessage;
		private Button btnReturn;
		private Button btnCancel;
		private Button btnDriver;
		private Button btnReview;
		private EditText textInput;
		/// <summary>
		/// This is read only when the status is O; while it is false, the review button is offered.
		/// </summary>
		public static bool isReviewed;
		/// <summary>
		/// This holds the cab number of a completed order and is written only in the O branch of
		/// loadData.
		/// </summary>
		static string vid;

		/// <summary>
		/// The timer is kept in a field so that OnPause can dispose the one OnResume started.
		/// </summary>
		static Timer timer;

		public static bool fromQuick;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.Status);
			InitMapFragment ();
			// Finish is called directly on these static activity references, so each must point at
			// a live instance. A quick order closes only its own creation screen.
			if (!fromQuick) {
				FullCreateActivity.fullCreateA.Finish ();
				FullResActivity.fullresActivity.Finish ();
				PaymentActivity.paymentA.Finish ();
			} else { 
				QuickCreateActivity.QuickCreateA.Finish ();
			}
			btnReturn = FindViewById<Button> (Resource.Id.btnReturn);
			btnCancel = FindViewById<Button> (Resource.Id.btnCanOrder);
			btnDriver = FindViewById<Button> (Resource.Id.btnDriver);
			btnReview = FindViewById<Button> (Resource.Id.btnReview);
			textInput = FindViewById<EditText> (Resource.Id.textInput);

			if (LoginActivity.language == "spanish") {
				btnReturn.Text = "Retorno";
				btnCancel.Text = "Cancelar Orden";
				btnReview.Text = "Criticar Viaje";
				btnDriver.Text = "Ver Chofer";
			}
			if (fromOrder) {
				btnReturn.Visibility = ViewStates.Visible;
			} else {
				btnReturn.Visibility = ViewStates.Invisible;
			}

			btnReturn.Click += (d, e) =>
			{
				Finish();
			};

			btnDriver.Click += (d, e) =>
			{
				// FaceCard reads the fcVid and fcRid values that loadData stores for statuses J
				// and L.
				Intent intent = new Intent(global::Android.App.Application.Context, typeof(FaceCard));
				StartActivity(intent);
			};

			btnReview.Click += (d, e) =>
			{
				// The review screen gets the order id through a static field, set before it
				// starts.
				ReviewActivity.rid = sRid;
				Intent intent = new Intent(global::Android.App.Application.Context, typeof(ReviewActivity));
				StartActivity(intent);
			};
					
			btnCancel.Click += (d, e) =>
			{
				AlertDialog.Builder alert = new AlertDialog.Builder (this);

				// The wording, including any cancellation-fee warning, is whatever the most recent
				// poll chose.
				alert.SetMessage (cancelMessage);

				// Runs the cancel request on a worker thread from the dialog callback. The
				// response body is not checked; the new status reaches the screen with the next
				// poll. A request that fails leaves the text as it is until that poll.
				alert.SetPositiveButton ("Yes", (sender, args) => new Thread (() =>
					{	
					try {
						// Query web server
						string url = "https://orders.example/cancel.aspx?";

						StringBuilder sb = new StringBuilder();
						sb.Append(url);
						sb.Append("&r="+sRid);

						WebRequest req  = WebRequest.Create(sb.ToString());
						WebResponse resp = req.GetResponse();

						Stream stream = resp.GetResponseStream();
						StreamReader sr   = new StreamReader(stream);

						sr.ReadToEnd();
						sr.Close();
						resp.Close();
					}catch(Exception){
						return;
					}

					// The text change is posted to the UI thread because this code runs on the
					// worker thread.
					RunOnUiThread (() => {
						if(LoginActivity.language == "spanish"){
							textInput.Text = "Cancelando orden...";
						}else{
							textInput.Text = "Cancelling order...";
						}
					});
				}).Start ());

				alert.SetNegativeButton ("No", (sender, args) =>
					{	
					return;
				});

				alert.Create().Show();
			};
			// With no recent order, a message is shown and the cancel button is hidden.
			if (fromOrder == false) {
				//get the current rideid
				//Query current orders
				if(GetData.getRecentOrder() != null){
					sRid = GetData.getRecentOrder ();

				}else{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Ordenes no han sido encontradas parra hoy día. Favor de ingresar orden nueva.";
					}else{
						textInput.Text = "No orders found for today. Please enter a new order.";
					}
					btnCancel.Visibility = ViewStates.Invisible;
				}
			}
		}
		// Method used to load the map.
		public void InitMapFragment()
		{
			statusMapFragment = (MapFragment)FragmentManager.FindFragmentById (Resource.Id.Statusmap);
			// A map fragment is created here only when the layout does not already supply one at
			// Statusmap. It uses the normal map type with zoom controls and is added under the tag
			// map.
			if (statusMapFragment == null) {
				GoogleMapOptions mapOptions = new GoogleMapOptions ().InvokeMapType (GoogleMap.MapTypeNormal).InvokeZoomControlsEnabled (true);
				FragmentTransaction fragTx = FragmentManager.BeginTransaction ();
				statusMapFragment = MapFragment.NewInstance (mapOptions);
				fragTx.Add(Resource.Id.Statusmap, statusMapFragment, "map");
				fragTx.Commit();
				statusMap = statusMapFragment.Map;
			}
		}


		protected override void OnResume(){
			base.OnResume ();
			// Both null and empty mean there is no order, so no timer starts and the cancel button
			// is hidden.
			if (sRid != string.Empty && sRid != null) {

				// A due time of 0 runs the first poll immediately, and a period of 10000 ms
				// repeats it.
				timer = new Timer (callBack,null, 0, 10000);
			} else {
				if(LoginActivity.language == "spanish"){
					textInput.Text = "Ordenes no han sido encontradas parra hoy día. Favor de ingresar orden nueva.";
				}else{
					textInput.Text = "No current order found. please create a new order.";
				}
				btnCancel.Visibility = ViewStates.Invisible;
			}
		}

		protected override void OnPause(){
			base.OnPause ();
			try{
				// timer is null when OnResume never started one, and the catch absorbs the
				// exception that follows.
				timer.Dispose ();
			}catch(Exception){

			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; loadData moves the view updates onto the UI thread.
		/// </summary>
		void callBack(object state){
			//when the call back is invoked. update the info. 
			loadData();
		}

		void loadData(){

			// The request runs on this thread and only the parse on the UI thread, so the screen
			// does not wait for the response. Any failure, whether network or parse, shows the
			// reconnecting message and is retried on the next tick.
			string all;
			try{
				// Query web server
				string url = "https://orders.example/orderdetails.aspx?";

				StringBuilder sb = new StringBuilder();
				sb.Append(url);
				sb.Append("id="+sRid);

				WebRequest req  = WebRequest.Create(sb.ToString());
				WebResponse resp = req.GetResponse();

				Stream stream = resp.GetResponseStream();
				StreamReader sr   = new StreamReader(stream);

				all = sr.ReadToEnd();

				sr.Close();
				resp.Close();
			}catch(Exception){
				// An empty reply has none of the codes, so the parse below fails into its catch.
				all = string.Empty;
			}
			RunOnUiThread(() =>{
				try{

				/*========================Get information from string response========================*/
				
				string pickupAddress = getData(all, "PA:", "PT:");
				string pickupTime = getData(all, "PT:", "ST:");
				string status = getData(all, "ST:", "CN:");
				// Inside this lambda, this local hides the static field of the same name.
				string vid = getData(all,"CN:","CL:");
				string cablocation = getData (all, "CL:", "ED:");

				double latitude = 0.0;
				double longitude = 0.0;

				// Status = I
				if (status == "I")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Ningún taxi ha sido asignado a tu orden todavía";
						cancelMessage = "Si deseas cancelar tu orden, presiona sí. No se te cargara una cuota de cancelación en este momento.";
					}else{
						textInput.Text = "No cab has been assigned to your order yet.";
						cancelMessage = "If you wish to cancel your order tap yes. You will not be charged a cancellation fee at this time.";
					}
					btnCancel.Visibility = ViewStates.Visible;
					btnReview.Visibility = ViewStates.Invisible;
				}
				// Status = A
				else if (status == "A")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Actualmente ubicando al taxi más cerca a tu locación.";
						cancelMessage = "Si deseas cancelar tu orden, presiona sí. No se te cargara una cuota de cancelación en este momento.";
					}else{
						textInput.Text = "Currently searching for the closest available cab to your location.";
						cancelMessage = "If you wish to cancel your order tap yes. You will not be charged a cancellation fee at this time.";
					}
					btnCancel.Visibility = ViewStates.Visible;
					btnReview.Visibility = ViewStates.Invisible;
				}
				// Status = Q
				else if (status == "Q")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Esta orden ha sido cancelada.";
					}else{
						textInput.Text = "This order has been cancelled.";
					}
					btnCancel.Visibility = ViewStates.Invisible;
					btnReview.Visibility = ViewStates.Invisible;
					btnDriver.Visibility = ViewStates.Invisible;
				}

				// Status =  H
				else if (status == "H")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "El taxi más cercano a tu locación ha sido ubicado y será despachado corta mente.";
						cancelMessage = "Un taxi ha sido ubicado para tu orden. Si deseas cancelar ahora presiona sí. La tarjeta enlazada con tu será cargada una cuota de cancelación de $5.";
					}else{
						textInput.Text = "The closest cab to your location has been located and will be dispatched shortly.";
						cancelMessage = "A cab has been found for your order. If you wish to cancel now tap yes. The card linked to your account will be charged a $5 cancellation fee.";
					}
					btnCancel.Visibility = ViewStates.Visible;
					btnReview.Visibility = ViewStates.Invisible;
				}
				// Status = J
				else if (status == "J")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "¡Tú taxi ha sido despachado! Está en camino a tu locación. El número de tu taxi es: " + vid;
						cancelMessage = "Un taxi ha sido ubicado para tu orden. Si deseas cancelar ahora presiona sí. La tarjeta enlazada con tu será cargada una cuota de cancelación de $5.";
					}else{
						textInput.Text = "Your cab has been dispatched! It is on its way to your location. Your cab's number is: " + vid;
						cancelMessage = "A cab has been dispatched to your location. If you wish to cancel tap yes. The card linked to your account will be charged a $5 cancellation fee.";
					}
					btnCancel.Visibility = ViewStates.Visible;
					btnReview.Visibility = ViewStates.Invisible;

					//load the cab location from the server response.
					string fromComma = cablocation.Substring (cablocation.IndexOf (", "));
					latitude = Convert.ToDouble(cablocation.Substring(0,cablocation.Length-fromComma.Length));
					longitude = Convert.ToDouble(cablocation.Substring(cablocation.IndexOf(", ")+2));

					//enable button to view driver.
					btnDriver.Visibility = ViewStates.Visible;
					FaceCard.fcVid = vid;
					FaceCard.fcRid = sRid;

					//display updated location on map
					LatLng latLng = new LatLng(latitude, longitude);
					CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
					builder.Target (latLng);
					builder.Zoom (12f);
					builder.Bearing (0);
					builder.Tilt (10);
					CameraPosition cameraPosition = builder.Build ();
					CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);

					// The camera move and marker are skipped while the fragment has no map yet.
					MapFragment mapFragment = (MapFragment)FragmentManager.FindFragmentById (Resource.Id.Statusmap);
					GoogleMap map = mapFragment.Map;
					MarkerOptions marker = new MarkerOptions ();
					marker.SetPosition (latLng);
					marker.SetTitle ("Cab Number: " + vid);
					if (map != null) 
					{
						map.MoveCamera (cameraUpdate);
						map.AddMarker (marker);
					}
					
				}
				// Status = L
				else if (status == "L")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Disfruta tu paseo, y ten un viaje seguro!";
					}else{
						textInput.Text = "Enjoy the Ride, and have a safe trip!";
					}
					btnCancel.Visibility = ViewStates.Invisible;
					btnReview.Visibility = ViewStates.Visible;

					// This parse works as in J, so a malformed CL value here also shows the
					// reconnecting message.
					string fromComma = cablocation.Substring (cablocation.IndexOf (", "));
					latitude = Convert.ToDouble(cablocation.Substring(0,cablocation.Length-fromComma.Length));
					longitude = Convert.ToDouble(cablocation.Substring(cablocation.IndexOf(", ")+2));

					btnReview.Visibility = ViewStates.Invisible;

					//enable button to view driver.
					btnDriver.Visibility = ViewStates.Visible;
					FaceCard.fcVid = vid;
					FaceCard.fcRid = sRid;
				}
				// Status =  O
				else if (status == "O")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "¡Tu orden ha sido completada, gracias por elegir ezTaxi!";
					}else{
						textInput.Text = "Your order has been completed, thank you for choosing ezTaxi!";
					}
					if (isReviewed == false) {
						btnReview.Visibility = ViewStates.Visible;
						// The class name is needed here to write the static field, because the
						// local vid hides it.
						StatusActivity.vid = vid;
					} else {
						btnReview.Visibility = ViewStates.Invisible;
					}

					btnCancel.Visibility = ViewStates.Invisible;
					btnDriver.Visibility = ViewStates.Invisible;
				}
				// Status =  F
				else if (status == "F")
				{
					if(LoginActivity.language == "spanish"){
						textInput.Text = "Tu taxi llego a tu locacion pero fue incapaz de localizarte. Por favor llama 555-555-0100 para mas asistencia.";
					}else{
						textInput.Text = "Your cab arrived at your location but was unable to locate you. please call 555-555-0100 for more assitance.";
					}
					btnCancel.Visibility = ViewStates.Invisible;
					btnReview.Visibility = ViewStates.Invisible;
					btnDriver.Visibility = ViewStates.Invisible;
				}
				else
				{
					btnReview.Visibility = ViewStates.Invisible;
					btnCancel.Visibility = ViewStates.Invisible;
					btnDriver.Visibility = ViewStates.Invisible;
				}
			
				}catch(Exception e){
					if (LoginActivity.language == "spanish") {
						textInput.Text = "No hay respuesta del servidor. reconectando...";
					} else {
						textInput.Text = "No response from server. reconnecting.... ";
					}
				}
				});
		}

		/// <summary>
		/// This assumes 3-character codes, since the value starts 3 characters past startCode.
		/// Example: for PA:12 Main StPT:9:00, start runs from PA: to the end and end runs from PT:,
		/// so the value is 12 Main St. Only the first occurrence of each code is used.
		/// </summary>
		string getData(string response, string startCode, string endCode) {
			string value = string.Empty;
			string start = string.Empty;
			string end = string.Empty; 

			start = response.Substring (response.IndexOf(startCode));
			end = response.Substring(response.IndexOf(endCode));
			value = response.Substring(response.IndexOf(startCode)+3, start.Length-3-end.Length); 

			return value;
		}
	}
}
